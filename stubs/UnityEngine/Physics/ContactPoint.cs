// Stand-in for Unity's ContactPoint (UnityEngine): one point where two colliders touch.
namespace UnityEngine
{
	public struct ContactPoint
	{
		private Vector3 mPoint;
		private Vector3 mNormal;
		private Collider mOtherCollider;

		public Vector3 point
		{
			get { return mPoint; }
		}

		// Points away from the other collider, towards the one receiving the message.
		public Vector3 normal
		{
			get { return mNormal; }
		}

		public Collider otherCollider
		{
			get { return mOtherCollider; }
		}

		internal ContactPoint(Vector3 point, Vector3 normal, Collider otherCollider)
		{
			mPoint = point;
			mNormal = normal;
			mOtherCollider = otherCollider;
		}
	}
}
