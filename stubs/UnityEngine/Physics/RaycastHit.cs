// Stand-in for Unity's RaycastHit (UnityEngine): where a ray or sphere cast met a collider.
namespace UnityEngine
{
	public struct RaycastHit
	{
		private Vector3 mPoint;
		private Vector3 mNormal;
		private float mDistance;
		private Collider mCollider;

		public Vector3 point
		{
			get { return mPoint; }
			set { mPoint = value; }
		}

		public Vector3 normal
		{
			get { return mNormal; }
			set { mNormal = value; }
		}

		public float distance
		{
			get { return mDistance; }
			set { mDistance = value; }
		}

		/// <summary>
		/// Unity's RaycastHit also gives rigidbody, transform and texture coordinates; this stub
		/// does not.
		/// </summary>
		public Collider collider
		{
			get { return mCollider; }
		}

		internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
		{
			mCollider = collider;
			mPoint = point;
			mNormal = normal;
			mDistance = distance;
		}
	}
}
