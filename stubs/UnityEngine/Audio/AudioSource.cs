// Stand-in for Unity's AudioSource (UnityEngine): plays clips in time only (no sound); keeps the settings the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		private bool mPlaying;
		private double mScheduledEnd;
		// Seconds left of each sound started with PlayOneShot.
		private readonly List<float> mOneShots = new List<float>();

		private static readonly List<AudioSource> sAwake = new List<AudioSource>();

		private float mVolume = 1f;

		public AudioClip clip { get; set; }

		// True from Play until the clip has run out (never for a looping clip), and while a one-shot sounds.
		public bool isPlaying
		{
			get
			{
				return mPlaying || mOneShots.Count > 0;
			}
		}

		// The playback position in the clip, in seconds; Play starts from it and Stop puts it back to 0.
		public float time { get; set; }

		public float volume
		{
			get
			{
				return mVolume;
			}
			set
			{
				mVolume = Mathf.Clamp01(value);
			}
		}

		public float pitch { get; set; } = 1f;

		public bool loop { get; set; }

		public bool mute { get; set; }

		public bool playOnAwake { get; set; } = true;

		public float minDistance { get; set; } = 1f;

		public float maxDistance { get; set; } = 500f;

		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

		public float spread { get; set; }

		public float dopplerLevel { get; set; } = 1f;

		public int priority { get; set; } = 128;

		public float pan { get; set; }

		public float panLevel { get; set; } = 1f;

		public bool bypassEffects { get; set; }

		public bool ignoreListenerVolume { get; set; }

		public bool ignoreListenerPause { get; set; }

		public AudioVelocityUpdateMode velocityUpdateMode { get; set; } = AudioVelocityUpdateMode.Auto;

		// Starts the clip from time, or goes on after Pause. Without a clip nothing plays.
		public void Play()
		{
			mPlaying = clip != null;
		}

		public void Stop()
		{
			StopPlayback();
		}

		// Stops where it is; Play goes on from there.
		public void Pause()
		{
			mPlaying = false;
		}

		// Another sound over whatever plays, for the clip's length.
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (clip != null)
			{
				mOneShots.Add(clip.length);
			}
		}

		// Unity ends a scheduled sound at this time of its audio clock. Nothing is scheduled here (Play starts
		// at once), so the time is only kept.
		public void SetScheduledEndTime(double time)
		{
			mScheduledEnd = time;
		}

		// Advances every enabled source on an active object by dt seconds (the clip runs at pitch speed);
		// run by Engine.Frame.
		internal static void Step(float dt)
		{
			for (int i = sAwake.Count - 1; i >= 0; i--)
			{
				AudioSource awake = sAwake[i];
				if (awake == null || !awake.enabled || !awake.gameObject.activeInHierarchy)
				{
					// A disabled or deactivated source stops, as in Unity.
					if (awake != null)
					{
						awake.StopPlayback();
					}
					awake.awakeId = 0;
					sAwake.RemoveAt(i);
				}
			}
			foreach (Object found in Object.FindObjectsOfType(typeof(AudioSource)))
			{
				AudioSource source = found as AudioSource;
				if (source != null && source.enabled)
				{
					source.Advance(dt);
				}
			}
		}

		internal static void Reset()
		{
			sAwake.Clear();
		}

		// Unity plays a playOnAwake source with a clip when it wakes: when it is enabled on an active object
		// outside a scene build, and again after being put away.
		internal override void Woken()
		{
			sAwake.Add(this);
			if (playOnAwake && clip != null)
			{
				Play();
			}
		}

		private void StopPlayback()
		{
			mPlaying = false;
			time = 0f;
			mOneShots.Clear();
		}

		private void Advance(float dt)
		{
			for (int i = mOneShots.Count - 1; i >= 0; i--)
			{
				mOneShots[i] -= dt;
				if (mOneShots[i] <= 0f)
				{
					mOneShots.RemoveAt(i);
				}
			}
			if (!mPlaying)
			{
				return;
			}
			if (clip == null)
			{
				StopPlayback();
				return;
			}
			float length = clip.length;
			time += dt * System.Math.Abs(pitch);
			if (time >= length)
			{
				if (loop && length > 0f)
				{
					time %= length;
				}
				else
				{
					mPlaying = false;
					time = 0f;
				}
			}
		}
	}
}
