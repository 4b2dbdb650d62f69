/*
 * Implements NavAgentProxy by forwarding each member to the NavMeshAgent given at construction.
 */
using UnityEngine;

public class NavAgentUnity : NavAgentProxy
{
    private NavMeshAgent mNavMeshAgent;

    public NavAgentUnity(NavMeshAgent navAgent)
    {
        mNavMeshAgent = navAgent;
    }


    public Vector3 SteeringTarget
    {
        get
        {
            return mNavMeshAgent.steeringTarget;
        }
    }

    public Vector3 DesiredVelocity
    {
        get 
        {
            return mNavMeshAgent.desiredVelocity;
        }
    }

    public void ResetPath()
    {
        mNavMeshAgent.ResetPath();
    }
    
    public bool IsPathReady
    {
        get 
        {
            // Ready once calculation has finished and the path is not invalid; a partial path
            // counts as ready.
            return !mNavMeshAgent.pathPending && mNavMeshAgent.pathStatus != NavMeshPathStatus.PathInvalid;
        }
    }

    public bool IsInaccessible
    {
        get 
        {
            // Only a partial path is reported; an invalid path does not count as inaccessible
            // here.
            return mNavMeshAgent.pathStatus == NavMeshPathStatus.PathPartial;
        }
    }

    public Vector3 Destination
    {
        get
        {
            return mNavMeshAgent.destination;
        }
        set
        {
            mNavMeshAgent.SetDestination(value);
        }
    }

    public void Stop()
    {
        mNavMeshAgent.Stop();
    }

    public void Resume()
    {
        mNavMeshAgent.Resume();
    }

    public void Move(Vector3 delta)
    {
        mNavMeshAgent.Move(delta);
    }

    public void SetUpdatePosition(bool update)
    {
        mNavMeshAgent.updatePosition = update;
    }

    public void SetUpdateRotation(bool update)
    {
        mNavMeshAgent.updateRotation = update;
    }

    public bool FindNearestPoint( Vector3 position, float radius, out Vector3 point )
    {
        NavMeshHit navHit;
        // Takes the closest navmesh edge in all areas (mask -1) and accepts it only within radius.
        // For example, with radius 2 and the edge 3 away, the result is false and point is zero.
        if (NavMesh.FindClosestEdge(position, out navHit, -1))
        {
            if (navHit.distance <= radius)
            {
                point = navHit.position;
                return true;
            }
        }

        point = Vector3.zero;
        return false;
    }
}
