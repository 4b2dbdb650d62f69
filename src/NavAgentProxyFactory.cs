/*
 * Chooses the navigation backend for an object: the A* adapter when an AstarPath is active,
 * otherwise a wrapper around its NavMeshAgent, otherwise null.
 */
using UnityEngine;
using Pathfinding;

public static class  NavAgentProxyFactory
{
    public static NavAgentProxy Create( GameObject navigationObject )
    {
        NavAgentProxy result;

        NavMeshAgent navMeshAgent = navigationObject.GetComponent<NavMeshAgent>();

        if (AstarPath.active != null)
        {
            NavAgentAstarPath navAgentAstarPath = navigationObject.GetComponent<NavAgentAstarPath>();
            if (navAgentAstarPath == null)
            {
                navAgentAstarPath = navigationObject.AddComponent<NavAgentAstarPath>();
            }
            if (navMeshAgent != null)
            {
                // The NavMeshAgent is disabled so that only the A* components steer the object.
                navMeshAgent.enabled = false;
            }
            result = navAgentAstarPath;


        }
        else if (navMeshAgent != null)
        {
            // A new wrapper is built on every call; no component is added to the object.
            result = new NavAgentUnity(navMeshAgent);
        }
        else
        {
            result = null;
        }

        return result;
    }
}
