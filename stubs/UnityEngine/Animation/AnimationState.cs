// Stand-in for Unity's AnimationState (UnityEngine): the playback state of one clip on an Animation (time, speed, weight).
namespace UnityEngine
{
	public sealed class AnimationState : TrackedReference
	{
		private readonly Animation mOwner;
		private readonly string mName;
		private AnimationClip mClip;
		private bool mEnabled;
		private float mTime;
		private float mSpeed = 1f;
		private float mWeight;
		private int mLayer;
		private WrapMode mWrapMode;
		private AnimationBlendMode mBlendMode = AnimationBlendMode.Blend;

		// A weight fade started by CrossFade, Blend or a cross-fading Play: weight per second towards the
		// target, and whether the state stops when it has faded out.
		private bool mFading;
		private float mTargetWeight;
		private float mFadeRate;
		private bool mStopWhenFaded;

		internal AnimationState(Animation owner, string name, AnimationClip clip)
		{
			mOwner = owner;
			mName = name;
			SetClip(clip);
		}

		public string name
		{
			get { return mName; }
		}

		public AnimationClip clip
		{
			get { return mClip; }
		}

		public bool enabled
		{
			get { return mEnabled; }
			set { mEnabled = value; }
		}

		public float time
		{
			get { return mTime; }
			set { mTime = value; }
		}

		// Time in clip lengths; it passes 1 when a looping or clamped clip goes on playing.
		public float normalizedTime
		{
			get { return length > 0f ? mTime / length : 0f; }
			set { mTime = value * length; }
		}

		public float speed
		{
			get { return mSpeed; }
			set { mSpeed = value; }
		}

		// Speed in clip lengths per second.
		public float normalizedSpeed
		{
			get { return length > 0f ? mSpeed / length : 0f; }
			set { mSpeed = value * length; }
		}

		public float length
		{
			get { return mClip != null ? mClip.length : 0f; }
		}

		public float weight
		{
			get { return mWeight; }
			set
			{
				mWeight = value;
				mFading = false;
			}
		}

		public int layer
		{
			get { return mLayer; }
			set { mLayer = value; }
		}

		public WrapMode wrapMode
		{
			get { return mWrapMode; }
			set { mWrapMode = value; }
		}

		public AnimationBlendMode blendMode
		{
			get { return mBlendMode; }
			set { mBlendMode = value; }
		}

		// A new clip under the same name takes the clip's wrap mode.
		internal void SetClip(AnimationClip clip)
		{
			mClip = clip;
			mWrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		// Plays at full weight at once.
		internal void Start()
		{
			mEnabled = true;
			mWeight = 1f;
			mFading = false;
		}

		// Stops and rewinds.
		internal void Stop()
		{
			mEnabled = false;
			mTime = 0f;
			mWeight = 0f;
			mFading = false;
		}

		internal void FadeTo(float target, float fadeLength, bool stopWhenFaded)
		{
			if (fadeLength <= 0f)
			{
				mWeight = target;
				mFading = false;
				if (stopWhenFaded && target <= 0f)
				{
					Stop();
				}
				return;
			}
			mFading = true;
			mTargetWeight = target;
			mFadeRate = 1f / fadeLength;
			mStopWhenFaded = stopWhenFaded;
		}

		// Advances an enabled state by dt seconds. Once (and Default, which Unity plays as Once) stops and
		// rewinds at the end; Loop, PingPong and ClampForever go on, with time passing the length.
		internal void Advance(float dt, WrapMode fallback)
		{
			if (!mEnabled)
			{
				return;
			}
			if (mFading)
			{
				float step = mFadeRate * dt;
				if (mWeight < mTargetWeight)
				{
					mWeight = System.Math.Min(mWeight + step, mTargetWeight);
				}
				else
				{
					mWeight = System.Math.Max(mWeight - step, mTargetWeight);
				}
				if (mWeight == mTargetWeight)
				{
					mFading = false;
					if (mStopWhenFaded && mTargetWeight <= 0f)
					{
						Stop();
						return;
					}
				}
			}
			mTime += dt * mSpeed;
			if (mClip != null)
			{
				mClip.Sample(mOwner.transform, mTime);
			}
			WrapMode mode = mWrapMode == WrapMode.Default ? fallback : mWrapMode;
			if (mode == WrapMode.Default || mode == WrapMode.Once)
			{
				if ((mSpeed > 0f && mTime >= length) || (mSpeed < 0f && mTime <= 0f))
				{
					Stop();
				}
			}
		}
	}
}
