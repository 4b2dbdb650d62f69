// Stand-in for Unity's NavMeshAgent (UnityEngine): the navmesh is an open plane, so a path is the straight line to
// the destination, found at once; the agent steers but does not move itself.
namespace UnityEngine
{
	public sealed class NavMeshAgent : Behaviour
	{
		// Unity's default agent speed.
		private const float Speed = 3.5f;

		private Vector3 mDestination;
		private bool mHasPath;
		private bool mStopped;

		public bool updatePosition { get; set; } = true;

		public bool updateRotation { get; set; } = true;

		public Vector3 destination
		{
			get { return mHasPath ? mDestination : transform.position; }
		}

		public bool pathPending
		{
			get { return false; }
		}

		public NavMeshPathStatus pathStatus
		{
			get { return NavMeshPathStatus.PathComplete; }
		}

		// The next corner of the path: the destination itself.
		public Vector3 steeringTarget
		{
			get { return destination; }
		}

		// Straight at the destination at the agent's speed; zero when stopped, without a path or arrived.
		public Vector3 desiredVelocity
		{
			get
			{
				if (!mHasPath || mStopped)
				{
					return Vector3.zero;
				}
				Vector3 toTarget = mDestination - transform.position;
				if (toTarget.sqrMagnitude < 1e-6f)
				{
					return Vector3.zero;
				}
				return toTarget.normalized * Speed;
			}
		}

		public bool SetDestination(Vector3 target)
		{
			mDestination = target;
			mHasPath = true;
			return true;
		}

		public void ResetPath()
		{
			mHasPath = false;
		}

		public void Stop()
		{
			mStopped = true;
		}

		public void Resume()
		{
			mStopped = false;
		}

		public void Move(Vector3 offset)
		{
			transform.position += offset;
		}
	}
}
