// Stand-in for NGUI's UITweener: base of the tweens; moves a factor between 0 and 1 over duration seconds (after delay), forward or backward, once, looping or ping-ponging, and applies it through OnUpdate.
using UnityEngine;

public abstract class UITweener : IgnoreTimeScale
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Method method = Method.Linear;
	public Style style = Style.Once;
	// Advance on real time, so the tween runs while the game is paused (Time.timeScale 0).
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	// When false, the tween does not run by itself when it starts; it runs once Play is called.
	public bool tweenOnStart = true;
	// When a Once tween ends, callWhenFinished is sent to eventReceiver with the tween as argument.
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mFactor;
	// The way the factor moves now (ping-pong turns it), and the way it was last played.
	float mDirection = 1f;
	bool mForward = true;
	bool mStarted;
	float mDelayLeft;
	bool mPlayed;
	int mRestarts;

	public float tweenFactor
	{
		get { return mFactor; }
	}

	void Start()
	{
		if (!tweenOnStart && !mPlayed)
		{
			enabled = false;
		}
	}

	void Update()
	{
		float delta = ignoreTimeScale ? UpdateRealTimeDelta() : Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
		}
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if (mDelayLeft > 0f)
			{
				return;
			}
			// What the delay did not use of this frame's time goes to the tween.
			delta = -mDelayLeft;
			mDelayLeft = 0f;
		}

		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;
		if (style == Style.Loop)
		{
			if (mFactor > 1f || mFactor < 0f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mDirection = -mDirection;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mDirection = -mDirection;
			}
		}

		if (style == Style.Once && (mFactor >= 1f && mDirection > 0f || mFactor <= 0f && mDirection < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			int restarts = mRestarts;
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}
			// The receiver may have played the tween again.
			if (restarts == mRestarts)
			{
				enabled = false;
			}
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	// Applies the state at this point of the tween (0 = from, 1 = to) through the easing method.
	public void Sample(float factor, bool isFinished)
	{
		float t = Mathf.Clamp01(factor);
		if (method == Method.EaseIn)
		{
			t = t * t;
		}
		else if (method == Method.EaseOut)
		{
			t = 1f - (1f - t) * (1f - t);
		}
		else if (method == Method.EaseInOut)
		{
			t = t * t * (3f - 2f * t);
		}
		OnUpdate(t, isFinished);
	}

	// Plays toward 1 (forward) or toward 0; reset starts over from that direction's start, delay included.
	public void Play(bool forward, bool reset)
	{
		mPlayed = true;
		mRestarts++;
		mForward = forward;
		mDirection = forward ? 1f : -1f;
		if (reset)
		{
			mFactor = forward ? 0f : 1f;
			mStarted = false;
		}
		enabled = true;
	}

	// Back to the start of the direction it was last played in (delay included) and stopped; sample applies that
	// state at once.
	public void Reset(bool sample)
	{
		mRestarts++;
		mStarted = false;
		mDirection = mForward ? 1f : -1f;
		mFactor = mForward ? 0f : 1f;
		if (sample)
		{
			Sample(mFactor, false);
		}
		enabled = false;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
