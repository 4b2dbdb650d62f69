// Stand-in for Unity's SphereCollider (UnityEngine): a sphere round a local centre, scaled by the largest axis scale.
using System;

namespace UnityEngine
{
	public sealed class SphereCollider : Collider
	{
		private Vector3 mCenter = Vector3.zero;
		private float mRadius = 0.5f;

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

		internal Vector3 WorldCenter()
		{
			return transform.TransformPoint(mCenter);
		}

		internal float WorldRadius()
		{
			Vector3 s = transform.lossyScale;
			return mRadius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}

		internal override Bounds WorldBounds()
		{
			float r = WorldRadius();
			return new Bounds(WorldCenter(), new Vector3(r, r, r) * 2f);
		}

		internal override bool RayShape(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			return RaySphere(WorldCenter(), WorldRadius(), origin, dir, out distance, out normal);
		}

		internal override Vector3 ClosestPointShape(Vector3 p)
		{
			Vector3 c = WorldCenter();
			return ClosestPointCapsule(c, c, WorldRadius(), p);
		}
	}
}
