// Stand-in for Unity's NavMesh (UnityEngine): the navmesh is an endless open plane, which has no edges.
namespace UnityEngine
{
	public static class NavMesh
	{
		// There is no edge to find: false, with the hit at the source position and an infinite distance.
		public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int passableMask)
		{
			hit = new NavMeshHit();
			hit.position = sourcePosition;
			hit.distance = Mathf.Infinity;
			return false;
		}
	}
}
