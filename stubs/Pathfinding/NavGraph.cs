// Stand-in for the A* Pathfinding Project's graphs (Pathfinding): NavGraph, RecastGraph and NavMeshGraph with the settings the game sets.
using UnityEngine;

namespace Pathfinding
{
	/// <summary>
	/// A navigation graph. Graphs here hold no nodes (paths are straight lines), so they keep
	/// their settings only.
	/// </summary>
	public abstract class NavGraph
	{
		/// <summary>Moves every node of the graph by offset; there are none to move here.</summary>
		public void TranslateNodes(Int3 offset)
		{
		}
	}

	/// <summary>A graph generated from the scene's geometry; the game sets its generation settings.</summary>
	public class RecastGraph : NavGraph
	{
		public float characterRadius = 0.5f;
		public float contourMaxError = 2f;
		public float cellSize = 0.5f;
		public float cellHeight = 0.4f;
		public float walkableHeight = 2f;
		public float walkableClimb = 0.5f;
		public float maxSlope = 30f;
		public float maxEdgeLength = 20f;
		public float regionMinSize = 3f;
		public bool rasterizeColliders;
		public bool rasterizeMeshes = true;
		public bool omitCeilingNodes;
		public LayerMask mask = -1;
		public Vector3 forcedBoundsCenter;
		public Vector3 forcedBoundsSize = new Vector3(100, 40, 100);
		public bool includeOutOfBounds;
		public bool showMeshOutline = true;
	}

	/// <summary>A graph from a given mesh, placed at offset.</summary>
	public class NavMeshGraph : NavGraph
	{
		public Vector3 offset;

		/// <summary>Rebuilds the node placement from offset; with no nodes there is nothing to place.</summary>
		public void GenerateMatrix()
		{
		}
	}
}
