// Stand-in for Unity's NavMeshHit (UnityEngine): the result of a navmesh query.
namespace UnityEngine
{
	public struct NavMeshHit
	{
		private Vector3 mPosition;
		private float mDistance;

		public Vector3 position
		{
			get { return mPosition; }
			internal set { mPosition = value; }
		}

		public float distance
		{
			get { return mDistance; }
			internal set { mDistance = value; }
		}
	}
}
