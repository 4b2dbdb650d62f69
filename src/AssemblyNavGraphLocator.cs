using UnityEngine;
using Pathfinding;
using Pathfinding.Serialization;

/// <summary>
/// Demarcates an object that has navmesh associated with it. Pretty much just handles generating
/// the graph and cleaning it up. Creates a NavmeshGraph from a prefabricated serialization (manual nav)
/// </summary>
/// 
[ExecuteInEditMode]
public class AssemblyNavGraphLocator : MonoBehaviour
{
    NavGraph graph;

    private void OnDestroy()
    {
        // Everything should be destroying its own graph.. but if not, we need to get rid of it on
        // our own, since we have some custom code in there for handling prefab instances that needs
        // to be changed.
        DestroyGraph();
    }
    
    public bool HasGraph()
    {
        return graph != null;
    }

    public NavGraph GetGraph()
    {
        return graph;
    }

    // Used when generating the graph to store that result
    public void SetGraph(NavGraph g)
    {
		// The existing graph is removed first so it does not remain in the active pathfinding data
		// with no owner.
		if (graph != null)
		{
			DMDebug.LogError("Cannot set graph when graph already exists!");
			DestroyGraph();
		}

        graph = g;
    }

    // Called to get rid of the graph if we have one
    public void DestroyGraph()
    {
        // Without an active AstarPath the reference is kept, so a later call can still remove the
        // graph.
        if (graph != null && AstarPath.active != null)
        {
            // We could destroy our own graph directly, but that would require our code to contain
            // knowledge of how our assembly prefabs are created and changed. We want the instantiating
            // object (AssemblyPrefabInstance) to take ownership of the graph so that it can deal with things...
            if (AstarPath.active.astarData.RemoveGraph(graph) == false)
            {
                // False means the graph was no longer in the active data; the reference is cleared
                // either way.
                DMDebug.LogWarning("NavGraph on {0} was destroyed without notifying the NavGraphLocator", gameObject.name);
            }
            graph = null;
        }

        // Otherwise we have no graph so there is nothing to do :(
    }

    // Used when the graph is constructed bty the instantiating object
    public void AssumeOwnership(NavGraph newGraph)
    {
        // Releases any graph held before, so exactly one graph is owned afterwards.
        DestroyGraph();
        graph = newGraph;
    }

	public static NavGraph CreateGraph(AssemblyMetadata assembly, Vector3 position)
	{
		if (AstarPath.active == null)
		{
			DMDebug.LogError("Cannot instantiate graph, no AstarPath active.");
			return null;
		}

		if (assembly.SerializedNavMesh == null || assembly.SerializedNavMesh.IsEmpty())
		{
			DMDebug.LogError("Cannot instantiate navgraph, data is missing (assembly {0})", assembly.name);
			return null;
		}

		AstarPath active = AstarPath.active;
		// Additive deserialization adds these graphs alongside those already active instead of
		// replacing them.
		NavGraph[] deserializeGraphsAdditive = active.astarData.DeserializeGraphsAdditive(assembly.SerializedNavMesh);

		if (deserializeGraphsAdditive == null)
		{
			DMDebug.LogError("Unable to deserialize cached NavGraph from {0}!", assembly.name);
			return null;
		}

		// Pretty hacky right now.. need to have this fully nav graph abstracted..
		// For some reason we dont keep the same types when serializing
		foreach (NavGraph g in deserializeGraphsAdditive)
		{
			NavMeshGraph nmg = g as NavMeshGraph;
			RecastGraph rcg = g as RecastGraph;
			if (nmg != null)
			{
				// NavMeshGraph keeps its own offset, so nodes shift by the change from that offset
				// to position.
				Vector3 delta = position - nmg.offset;
				nmg.offset = position;
				nmg.GenerateMatrix();
				nmg.TranslateNodes((Int3)delta);
			}
			else if (rcg != null)
			{
				// RecastGraph shifts relative to the origin stored at generation: origin (0,0,0)
				// and position (20,0,5) move the bounds and nodes by (20,0,5).
				Vector3 delta = position - assembly.NavMeshOrigin;
				rcg.forcedBoundsCenter += delta;
				rcg.TranslateNodes((Int3)delta);
			}
			else
			{
				DMDebug.LogError("Unknown graph type! Cannot move to final location");
			}
		}

		if (deserializeGraphsAdditive.Length != 1)
		{
			DMDebug.LogError("Unexpected graph count: {0} != 1!", deserializeGraphsAdditive.Length);
		}

		// Only the first graph goes back to the caller; any others stay in the active data.
		return deserializeGraphsAdditive[0];
	}
}
