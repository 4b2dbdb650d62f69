// Stand-in for Unity's BoxCollider (UnityEngine): a box given by centre and size in the object's local space.
namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		private Vector3 mCenter = Vector3.zero;
		private Vector3 mSize = Vector3.one;

		public Vector3 center
		{
			get { return mCenter; }
			set { mCenter = value; }
		}

		public Vector3 size
		{
			get { return mSize; }
			set { mSize = value; }
		}

		internal override void GetLocalBox(out Vector3 boxCenter, out Vector3 boxSize)
		{
			boxCenter = mCenter;
			boxSize = mSize;
		}
	}
}
