// Stand-in for the A* Pathfinding Project's path modifiers (Pathfinding): FunnelModifier and RadiusModifier.
using UnityEngine;

namespace Pathfinding
{
	/// <summary>
	/// A component that post-processes the paths of the Seeker on its object. Paths here are
	/// straight lines, which funnelling and corner rounding leave as they are.
	/// </summary>
	public abstract class MonoModifier : MonoBehaviour
	{
	}

	/// <summary>Pulls a path tight along the graph's edges.</summary>
	public class FunnelModifier : MonoModifier
	{
	}

	/// <summary>Rounds a path's corners with the given radius and points per corner.</summary>
	public class RadiusModifier : MonoModifier
	{
		public float radius = 1f;
		public float detail = 10f;
	}
}
