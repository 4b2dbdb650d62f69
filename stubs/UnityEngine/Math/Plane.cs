// Stand-in for Unity's Plane (UnityEngine): a plane as a unit normal and a distance from the origin.
using System;

namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 mNormal;
		private float mDistance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			mNormal = inNormal.normalized;
			mDistance = -Vector3.Dot(mNormal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			mNormal = inNormal.normalized;
			mDistance = d;
		}

		public Vector3 normal
		{
			get { return mNormal; }
			set { mNormal = value; }
		}

		// Signed distance from the plane to the origin, along the normal.
		public float distance
		{
			get { return mDistance; }
			set { mDistance = value; }
		}

		// Signed: positive on the side the normal points to.
		public float GetDistanceToPoint(Vector3 inPt)
		{
			return Vector3.Dot(mNormal, inPt) + mDistance;
		}

		// True when the ray hits the plane ahead of its origin; enter is the distance along the ray
		// (0 for a parallel ray, negative when the plane is behind).
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, mNormal);
			float toPlane = -Vector3.Dot(ray.origin, mNormal) - mDistance;
			if (Math.Abs(along) < 1e-6f)
			{
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}

		public override string ToString()
		{
			return string.Format("(normal:{0}, distance:{1})", mNormal, NumberFormat.Fixed(mDistance, "F1"));
		}
	}
}
