// Stand-in for the A* Pathfinding Project's Path (Pathfinding): a computed path, its points and its state.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public enum PathCompleteState
	{
		NotCalculated,
		Error,
		Complete,
		Partial
	}

	public delegate void OnPathDelegate(Path p);

	public class Path
	{
		/// <summary>The points to follow, start first.</summary>
		public readonly List<Vector3> vectorPath = new List<Vector3>();

		public PathCompleteState CompleteState { get; internal set; }
	}
}
