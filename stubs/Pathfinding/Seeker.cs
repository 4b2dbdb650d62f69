// Stand-in for the A* Pathfinding Project's Seeker component (global): asks for paths and keeps the last one.
using Pathfinding;
using UnityEngine;

public class Seeker : MonoBehaviour
{
	Path path;

	/// <summary>The last path asked for, or null.</summary>
	public Path GetCurrentPath()
	{
		return path;
	}

	/// <summary>
	/// Computes a path at once and hands it to callback: the straight line [start, end], or an
	/// Error path with no points when the scene has no AstarPath.
	/// </summary>
	public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
	{
		Path p = new Path();
		if (AstarPath.active == null)
		{
			Debug.LogError("Seeker: there is no AstarPath in the scene.");
			p.CompleteState = PathCompleteState.Error;
		}
		else
		{
			p.vectorPath.Add(start);
			p.vectorPath.Add(end);
			p.CompleteState = PathCompleteState.Complete;
		}
		path = p;
		if (callback != null)
		{
			callback(p);
		}
		return p;
	}
}
