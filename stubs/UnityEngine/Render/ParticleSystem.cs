// Stand-in for Unity's ParticleSystem (UnityEngine): settings kept and the play state followed over time
// (no particles are simulated). A system lives from Play for startDelay + duration + startLifetime (scaled by
// playbackSpeed), or for ever when it loops; with playOnAwake it counts as playing from when it is first asked.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		// Unity's default duration of one emission cycle, in seconds.
		private const float Duration = 5f;

		private enum State
		{
			NotStarted,
			Playing,
			Stopped,
		}

		private State mState = State.NotStarted;
		private float mStartTime;

		public bool enableEmission { get; set; } = true;

		public float emissionRate { get; set; } = 10f;

		public float gravityModifier { get; set; }

		public bool loop { get; set; } = true;

		public int maxParticles { get; set; } = 1000;

		public float playbackSpeed { get; set; } = 1f;

		public ParticleSystemSimulationSpace simulationSpace { get; set; } = ParticleSystemSimulationSpace.Local;

		public Color startColor { get; set; } = Color.white;

		public float startDelay { get; set; }

		public float startLifetime { get; set; } = 5f;

		public float startRotation { get; set; }

		public float startSize { get; set; } = 1f;

		public float startSpeed { get; set; } = 5f;

		public bool playOnAwake { get; set; } = true;

		// Starts the system unless it is already playing (then it goes on as it was).
		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (!system.Playing())
				{
					system.mState = State.Playing;
					system.mStartTime = Time.time;
				}
			}
		}

		// No particles are simulated, so there are none to remove; the play state is kept.
		public void Clear(bool withChildren = true)
		{
		}

		// True while the system (or, with children, any system below it) is playing.
		public bool IsAlive(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (system.Playing())
				{
					return true;
				}
			}
			return false;
		}

		private ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		private bool Playing()
		{
			if (mState == State.NotStarted && playOnAwake && gameObject.activeInHierarchy)
			{
				mState = State.Playing;
				mStartTime = Time.time;
			}
			if (mState == State.Playing && !loop && (Time.time - mStartTime) * playbackSpeed >= startDelay + Duration + startLifetime)
			{
				mState = State.Stopped;
			}
			return mState == State.Playing;
		}
	}
}
