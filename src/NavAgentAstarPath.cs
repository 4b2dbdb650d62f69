/*
 * Adapts the A* Pathfinding Project's Seeker and AIPath to the NavAgentProxy interface. Awake
 * makes sure both components exist and creates a separate target GameObject, parented under one
 * static root that all instances share. Setting Destination moves that target and runs exactly one
 * path search. OnDestroy removes the target, and the shared root too once no targets remain. Stop,
 * Resume and Move have no effect with this backend.
 */
using Pathfinding;
using UnityEngine;

public class NavAgentAstarPath : MonoBehaviour, NavAgentProxy
{
    private Seeker m_seeker;
    private AIPath m_aiPath;
    private GameObject m_targetObject;
    
    private static Transform m_rootTransform;

    public void Awake()
    {
        m_seeker = this.gameObject.GetComponent<Seeker>();
        // The funnel and radius modifiers are added only together with a freshly added Seeker; an
        // existing Seeker keeps whatever modifiers it already has.
        if (m_seeker == null)
        {
            m_seeker = this.gameObject.AddComponent<Seeker>();
            this.gameObject.AddComponent<FunnelModifier>();
            RadiusModifier radius = this.gameObject.AddComponent<RadiusModifier>();
            radius.radius = 0.5f;
            radius.detail = 8.0f;
        }        
        
        m_aiPath = this.gameObject.GetComponent<AIPath>();
        if (m_aiPath == null)
        {
            m_aiPath = this.gameObject.AddComponent<AIPath>();
        }

        // AIPath follows a Transform, so the destination is held as its own object; Owner lets
        // code that finds the target get back to the agent.
        m_targetObject = new GameObject( "A*Target: " + gameObject.name, typeof(AstarPathTarget) );
        m_targetObject.GetComponent<AstarPathTarget>().Owner = gameObject;
        // DontSave keeps these runtime targets out of saved scenes.
        m_targetObject.hideFlags = HideFlags.DontSave;
        
        // The first agent to wake creates the shared root, and later agents reuse it through the
        // static field.
        if (m_rootTransform == null)
        {
            m_rootTransform = new GameObject("A*Targets").transform;
        }
        m_targetObject.transform.parent = m_rootTransform;
    }

    public void OnDestroy()
    {
        DestroyImmediate(m_targetObject);
        m_targetObject = null;
        
        // DestroyImmediate removes the target synchronously, so childCount already counts only the
        // targets of other agents still alive.
        if( m_rootTransform != null && m_rootTransform.childCount == 0)
        {
            DestroyImmediate(m_rootTransform.gameObject);
            m_rootTransform = null;
        }

        m_seeker = null;
        m_aiPath = null;
    }
    
    
    public Vector3 SteeringTarget { get { return m_aiPath.DesiredTarget(); } }
    public Vector3 DesiredVelocity { get { return m_aiPath.DesiredVelocity(); } }

    public void ResetPath()
    {
        m_aiPath.target = null;
    }
    
    public bool IsPathReady
    {
        get 
        {
            Path path = m_seeker.GetCurrentPath();

            // ResetPath clears the target, which makes this false. A path that ended in Error
            // still counts as ready, and IsInaccessible tells that case apart.
            bool pathReady = m_aiPath.target != null && path != null && path.CompleteState != PathCompleteState.NotCalculated;

            return pathReady;
        }
    }

    public bool IsInaccessible
    {
        get
        {
            Path path = m_seeker.GetCurrentPath();
            // Both a failed search and a path that reaches only part of the way count as
            // inaccessible.
            return path != null && ( path.CompleteState == PathCompleteState.Error || path.CompleteState == PathCompleteState.Partial );
        }
    }

    public Vector3 Destination
    {
        get
        {
            return m_targetObject.transform.position;
        }
        set
        {
            m_targetObject.transform.position = value;
            
            // canSearch is switched on only around the explicit SearchPath call and left off
            // afterwards, so a new search happens each time Destination is assigned.
            m_aiPath.target = m_targetObject.transform;
            if (!m_aiPath.canSearch)
            {
                m_aiPath.canSearch = true;
            }
            m_aiPath.SearchPath();
            m_aiPath.canSearch = false;
        }
    }

    public void Stop()
    {
        
    }

    public void Resume()
    {
        
    }

    public void Move(Vector3 delta)
    {
        
    }

    public void SetUpdatePosition(bool update)
    {
        m_aiPath.canMove = update;
    }

    public void SetUpdateRotation(bool update)
    {
        m_aiPath.canRotate = update;
    }

    public bool FindNearestPoint( Vector3 position, float radius, out Vector3 point )
    {
        // The radius plays no part here. The nearest node on the active graph is accepted at any
        // distance, and its clamped position is returned.
        NNInfo nnInfo = AstarPath.active.GetNearest(position, new NNConstraint());
        if (nnInfo.node != null)
        {
            point = nnInfo.clampedPosition;
            return true;
        }

        point = Vector3.zero;
        return false;
    }
}
