// Stand-in for the A* Pathfinding Project's AstarPath component (global) and its PathLog enum (Pathfinding).
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Pathfinding
{
	public enum PathLog
	{
		None,
		Normal
	}
}

/// <summary>
/// The scene's pathfinder: holds the graphs and answers nearest-point queries. Paths are
/// computed at once when asked (see Seeker), so the queue of waiting paths stays empty.
/// </summary>
public class AstarPath : MonoBehaviour
{
	/// <summary>The AstarPath of the scene, set in Awake.</summary>
	public static AstarPath active;

	/// <summary>Paths waiting to be computed.</summary>
	public static readonly Queue<Path> pathQueue = new Queue<Path>();

	public AstarData astarData = new AstarData();

	public PathLog logPathResults = PathLog.Normal;

	public float maxNearestNodeDistance = 100f;

	void Awake()
	{
		active = this;
	}

	void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	/// <summary>
	/// The node nearest to position and the closest point on it. Graphs here hold no nodes and
	/// count as covering every point: with any graph held the point itself is returned with a
	/// node, with none the node is null.
	/// </summary>
	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		NNInfo info = new NNInfo();
		info.clampedPosition = position;
		if (astarData.graphs.Count > 0)
		{
			info.node = new GraphNode();
		}
		return info;
	}

	/// <summary>Recomputes which nodes are connected; all points are connected here.</summary>
	public void FloodFill()
	{
	}
}
