// Stand-in for Unity's AudioSource (UnityEngine): plays clips in time only (no sound); keeps the settings the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		private AudioClip mClip;
		private bool mPlaying;
		private float mTime;
		private double mScheduledEnd;
		// Seconds left of each sound started with PlayOneShot.
		private readonly List<float> mOneShots = new List<float>();

		// The instance id this source had when it woke (a copy has another id, so it wakes by itself).
		private int mAwakeId;
		private static readonly List<AudioSource> sAwake = new List<AudioSource>();

		private float mVolume = 1f;
		private float mPitch = 1f;
		private bool mLoop;
		private bool mMute;
		private bool mPlayOnAwake = true;
		private float mMinDistance = 1f;
		private float mMaxDistance = 500f;
		private AudioRolloffMode mRolloffMode = AudioRolloffMode.Logarithmic;
		private float mSpread;
		private float mDopplerLevel = 1f;
		private int mPriority = 128;
		private float mPan;
		private float mPanLevel = 1f;
		private bool mBypassEffects;
		private bool mIgnoreListenerVolume;
		private bool mIgnoreListenerPause;
		private AudioVelocityUpdateMode mVelocityUpdateMode = AudioVelocityUpdateMode.Auto;

		public AudioClip clip
		{
			get
			{
				Wake();
				return mClip;
			}
			set
			{
				Wake();
				mClip = value;
			}
		}

		// True from Play until the clip has run out (never for a looping clip), and while a one-shot sounds.
		public bool isPlaying
		{
			get
			{
				Wake();
				return mPlaying || mOneShots.Count > 0;
			}
		}

		// The playback position in the clip, in seconds; Play starts from it and Stop puts it back to 0.
		public float time
		{
			get
			{
				Wake();
				return mTime;
			}
			set
			{
				Wake();
				mTime = value;
			}
		}

		public float volume
		{
			get
			{
				Wake();
				return mVolume;
			}
			set
			{
				Wake();
				mVolume = Mathf.Clamp01(value);
			}
		}

		public float pitch
		{
			get
			{
				Wake();
				return mPitch;
			}
			set
			{
				Wake();
				mPitch = value;
			}
		}

		public bool loop
		{
			get
			{
				Wake();
				return mLoop;
			}
			set
			{
				Wake();
				mLoop = value;
			}
		}

		public bool mute
		{
			get
			{
				Wake();
				return mMute;
			}
			set
			{
				Wake();
				mMute = value;
			}
		}

		public bool playOnAwake
		{
			get
			{
				Wake();
				return mPlayOnAwake;
			}
			set
			{
				Wake();
				mPlayOnAwake = value;
			}
		}

		public float minDistance
		{
			get
			{
				Wake();
				return mMinDistance;
			}
			set
			{
				Wake();
				mMinDistance = value;
			}
		}

		public float maxDistance
		{
			get
			{
				Wake();
				return mMaxDistance;
			}
			set
			{
				Wake();
				mMaxDistance = value;
			}
		}

		public AudioRolloffMode rolloffMode
		{
			get
			{
				Wake();
				return mRolloffMode;
			}
			set
			{
				Wake();
				mRolloffMode = value;
			}
		}

		public float spread
		{
			get
			{
				Wake();
				return mSpread;
			}
			set
			{
				Wake();
				mSpread = value;
			}
		}

		public float dopplerLevel
		{
			get
			{
				Wake();
				return mDopplerLevel;
			}
			set
			{
				Wake();
				mDopplerLevel = value;
			}
		}

		public int priority
		{
			get
			{
				Wake();
				return mPriority;
			}
			set
			{
				Wake();
				mPriority = value;
			}
		}

		public float pan
		{
			get
			{
				Wake();
				return mPan;
			}
			set
			{
				Wake();
				mPan = value;
			}
		}

		public float panLevel
		{
			get
			{
				Wake();
				return mPanLevel;
			}
			set
			{
				Wake();
				mPanLevel = value;
			}
		}

		public bool bypassEffects
		{
			get
			{
				Wake();
				return mBypassEffects;
			}
			set
			{
				Wake();
				mBypassEffects = value;
			}
		}

		public bool ignoreListenerVolume
		{
			get
			{
				Wake();
				return mIgnoreListenerVolume;
			}
			set
			{
				Wake();
				mIgnoreListenerVolume = value;
			}
		}

		public bool ignoreListenerPause
		{
			get
			{
				Wake();
				return mIgnoreListenerPause;
			}
			set
			{
				Wake();
				mIgnoreListenerPause = value;
			}
		}

		public AudioVelocityUpdateMode velocityUpdateMode
		{
			get
			{
				Wake();
				return mVelocityUpdateMode;
			}
			set
			{
				Wake();
				mVelocityUpdateMode = value;
			}
		}

		// Starts the clip from time, or goes on after Pause. Without a clip nothing plays.
		public void Play()
		{
			Wake();
			mPlaying = mClip != null;
		}

		public void Stop()
		{
			Wake();
			StopPlayback();
		}

		// Stops where it is; Play goes on from there.
		public void Pause()
		{
			Wake();
			mPlaying = false;
		}

		// Another sound over whatever plays, for the clip's length.
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			Wake();
			if (clip != null)
			{
				mOneShots.Add(clip.length);
			}
		}

		// Unity ends a scheduled sound at this time of its audio clock. Nothing is scheduled here (Play starts
		// at once), so the time is only kept.
		public void SetScheduledEndTime(double time)
		{
			Wake();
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
					awake.mAwakeId = 0;
					sAwake.RemoveAt(i);
				}
			}
			foreach (Object found in Object.FindObjectsOfType(typeof(AudioSource)))
			{
				AudioSource source = found as AudioSource;
				if (source != null && source.enabled)
				{
					source.Wake();
					source.Advance(dt);
				}
			}
		}

		internal static void Reset()
		{
			sAwake.Clear();
		}

		// Unity plays a playOnAwake source with a clip when it wakes: here on its first use, or the first frame,
		// once it is enabled on an active object outside a scene build or copy, and again after being put away.
		private void Wake()
		{
			if (mAwakeId == GetInstanceID() || !enabled || Scene.deferDepth > 0 || gameObject.isAsset || !gameObject.activeInHierarchy)
			{
				return;
			}
			mAwakeId = GetInstanceID();
			sAwake.Add(this);
			if (mPlayOnAwake && mClip != null)
			{
				Play();
			}
		}

		private void StopPlayback()
		{
			mPlaying = false;
			mTime = 0f;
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
			if (mClip == null)
			{
				StopPlayback();
				return;
			}
			float length = mClip.length;
			mTime += dt * System.Math.Abs(mPitch);
			if (mTime >= length)
			{
				if (mLoop && length > 0f)
				{
					mTime %= length;
				}
				else
				{
					mPlaying = false;
					mTime = 0f;
				}
			}
		}
	}
}
