// Stand-in for Unity's Rigidbody (UnityEngine): velocity, forces and gravity, integrated by Physics.Step.
using System;

namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		// Unity's default mass; the game never changes it.
		private const float Mass = 1f;

		private bool mIsKinematic;
		private bool mUseGravity = true;
		private bool mDetectCollisions = true;
		private bool mSleeping;
		private Vector3 mVelocity = Vector3.zero;
		private Vector3 mAngularVelocity = Vector3.zero;
		private RigidbodyInterpolation mInterpolation = RigidbodyInterpolation.None;

		public bool isKinematic
		{
			get { return mIsKinematic; }
			set { mIsKinematic = value; }
		}

		public bool useGravity
		{
			get { return mUseGravity; }
			set { mUseGravity = value; }
		}

		// False takes the body's colliders out of collisions and triggers.
		public bool detectCollisions
		{
			get { return mDetectCollisions; }
			set { mDetectCollisions = value; }
		}

		public Vector3 velocity
		{
			get { return mVelocity; }
			set
			{
				mVelocity = value;
				mSleeping = false;
			}
		}

		// Radians per second about each world axis.
		public Vector3 angularVelocity
		{
			get { return mAngularVelocity; }
			set
			{
				mAngularVelocity = value;
				mSleeping = false;
			}
		}

		public RigidbodyInterpolation interpolation
		{
			get { return mInterpolation; }
			set { mInterpolation = value; }
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			mVelocity += VelocityChange(force, mode);
			mSleeping = false;
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			AddForce(transform.rotation * force, mode);
		}

		// The force also turns the body about its centre (taken as the object's position, unit inertia per mass).
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			mAngularVelocity += VelocityChange(Vector3.Cross(position - transform.position, force), mode);
		}

		// A push away from the explosion centre (lowered by upwardsModifier), fading linearly to nothing at the
		// radius; a radius of 0 pushes with full force at any distance.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 position = transform.position;
			float distance = Vector3.Distance(position, explosionPosition);
			if (explosionRadius > 0f && distance > explosionRadius)
			{
				return;
			}
			Vector3 origin = explosionPosition - Vector3.up * upwardsModifier;
			Vector3 direction = (position - origin).normalized;
			float scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			AddForce(direction * (explosionForce * scale), mode);
		}

		public void Sleep()
		{
			mSleeping = true;
		}

		public void WakeUp()
		{
			mSleeping = false;
		}

		internal bool Sleeping
		{
			get { return mSleeping; }
		}

		private Vector3 VelocityChange(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force:
					return force * (Time.fixedDeltaTime / Mass);
				case ForceMode.Acceleration:
					return force * Time.fixedDeltaTime;
				case ForceMode.Impulse:
					return force / Mass;
				default:
					return force;
			}
		}

		// One fixed step of a free body: gravity, then position and rotation from the velocities.
		internal void Integrate(float dt)
		{
			if (mUseGravity)
			{
				mVelocity += Physics.gravity * dt;
			}
			transform.position += mVelocity * dt;
			float angle = mAngularVelocity.magnitude * dt;
			if (angle > 0f)
			{
				transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, mAngularVelocity.normalized) * transform.rotation;
			}
		}

		// Takes out the part of the velocity that runs into a surface with the given normal.
		internal void StopAgainst(Vector3 normal)
		{
			float into = Vector3.Dot(mVelocity, normal);
			if (into < 0f)
			{
				mVelocity -= normal * into;
			}
		}
	}
}
