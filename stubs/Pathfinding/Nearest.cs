// Stand-in for the A* Pathfinding Project's nearest-node query types (Pathfinding): NNInfo, NNConstraint, GraphNode.
using UnityEngine;

namespace Pathfinding
{
	/// <summary>Limits on which nodes a nearest-node query may return; the default allows all.</summary>
	public class NNConstraint
	{
	}

	/// <summary>A node of a graph.</summary>
	public class GraphNode
	{
		internal GraphNode()
		{
		}
	}

	/// <summary>The result of a nearest-node query: the node (null if none) and the point on it.</summary>
	public struct NNInfo
	{
		public GraphNode node;
		public Vector3 clampedPosition;
	}
}
