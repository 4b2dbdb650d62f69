// Stand-in for Unity's CharacterController (UnityEngine): an upright capsule that Move slides along solid colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class CharacterController : Collider
	{
		private float mRadius = 0.5f;
		private float mHeight = 2f;
		private Vector3 mCenter = Vector3.zero;
		private bool mIsGrounded;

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

		public Vector3 center
		{
			get { return mCenter; }
			set { mCenter = value; }
		}

		// Whether the last Move touched something below the capsule.
		public bool isGrounded
		{
			get { return mIsGrounded; }
		}

		// Moves by motion in small steps, pushing the capsule out of every solid collider it runs into, and
		// tells which sides touched. Triggers, colliders of this object's own hierarchy and pairs given to
		// Physics.IgnoreCollision do not block. A disabled controller does not move, as in Unity.
		public CollisionFlags Move(Vector3 motion)
		{
			CollisionFlags flags = CollisionFlags.None;
			if (!IsLive())
			{
				return flags;
			}
			Vector3 a;
			Vector3 b;
			float r;
			GetWorldCapsule(out a, out b, out r);
			float stepLength = Math.Max(r * 0.5f, 0.01f);
			int steps = Math.Min(Math.Max(1, (int)Math.Ceiling(motion.magnitude / stepLength)), 1000);
			Vector3 step = motion / steps;
			List<Collider> solids = Physics.SolidsFor(this);
			for (int i = 0; i < steps; i++)
			{
				transform.position += step;
				flags |= Physics.PushOut(this, solids);
			}
			mIsGrounded = (flags & CollisionFlags.Below) != 0;
			return flags;
		}

		// The segment of sphere centres and the radius in world space; the capsule stays upright whatever the
		// object's rotation.
		internal void GetWorldCapsule(out Vector3 a, out Vector3 b, out float worldRadius)
		{
			Vector3 s = transform.lossyScale;
			worldRadius = mRadius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
			float half = Math.Max(mHeight * Math.Abs(s.y) * 0.5f - worldRadius, 0f);
			Vector3 c = transform.TransformPoint(mCenter);
			a = c - Vector3.up * half;
			b = c + Vector3.up * half;
		}

		internal override Bounds WorldBounds()
		{
			Vector3 a;
			Vector3 b;
			float r;
			GetWorldCapsule(out a, out b, out r);
			return CapsuleCollider.CapsuleBounds(a, b, r);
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
	}
}
