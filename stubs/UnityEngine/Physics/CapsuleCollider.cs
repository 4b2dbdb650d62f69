// Stand-in for Unity's CapsuleCollider (UnityEngine): a capsule along a local axis (0 = X, 1 = Y, 2 = Z).
using System;

namespace UnityEngine
{
	public sealed class CapsuleCollider : Collider
	{
		private Vector3 mCenter = Vector3.zero;
		private float mRadius = 0.5f;
		private float mHeight = 2f;
		private int mDirection = 1;

		public Vector3 center
		{
			get { return mCenter; }
			set { mCenter = value; }
		}

		public float radius
		{
			get { return mRadius; }
			set { mRadius = value; }
		}

		public float height
		{
			get { return mHeight; }
			set { mHeight = value; }
		}

		// The axis the capsule lies along, for scene builders; Y by default.
		public int direction
		{
			get { return mDirection; }
			set { mDirection = value; }
		}

		// The segment of centres and the radius in world space: the radius scales with the larger of the two
		// cross axes, the height with the capsule's own axis.
		internal void GetWorldCapsule(out Vector3 a, out Vector3 b, out float worldRadius)
		{
			Vector3 s = transform.lossyScale;
			int axis = Mathf.Clamp(mDirection, 0, 2);
			float axisScale = Math.Abs(s[axis]);
			float crossScale = Math.Max(Math.Abs(s[(axis + 1) % 3]), Math.Abs(s[(axis + 2) % 3]));
			worldRadius = mRadius * crossScale;
			float half = Math.Max(mHeight * axisScale * 0.5f - worldRadius, 0f);
			Vector3 localAxis = Vector3.zero;
			localAxis[axis] = 1f;
			Vector3 worldAxis = (transform.rotation * localAxis).normalized;
			Vector3 c = transform.TransformPoint(mCenter);
			a = c - worldAxis * half;
			b = c + worldAxis * half;
		}

		internal override Bounds WorldBounds()
		{
			Vector3 a;
			Vector3 b;
			float r;
			GetWorldCapsule(out a, out b, out r);
			return CapsuleBounds(a, b, r);
		}

		internal override bool RayShape(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			Vector3 a;
			Vector3 b;
			float r;
			GetWorldCapsule(out a, out b, out r);
			return RayCapsule(a, b, r, origin, dir, out distance, out normal);
		}

		internal override Vector3 ClosestPointShape(Vector3 p)
		{
			Vector3 a;
			Vector3 b;
			float r;
			GetWorldCapsule(out a, out b, out r);
			return ClosestPointCapsule(a, b, r, p);
		}

		internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r)
		{
			Bounds result = new Bounds(a, new Vector3(r, r, r) * 2f);
			result.Encapsulate(new Bounds(b, new Vector3(r, r, r) * 2f));
			return result;
		}
	}
}
