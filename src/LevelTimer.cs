using System;
using UnityEngine;

/// <summary>
/// The level's countdown (started when the threat level reaches its maximum, or by the level's
/// script). Once activated it counts TimeRemaining down to zero, pausing while delayed, and then
/// raises TimerExpiredEvent. It stops when the level's result is known.
/// </summary>
public class LevelTimer : MonoBehaviour
{
	public static LevelTimer Instance { get; private set; }

	/// <summary>
	/// Raised when a level's timer comes into being; the sender is the timer.
	/// </summary>
	public static event EventHandler<LevelTimerEventArgs> TimerCreatedEvent;

	/// <summary>
	/// Raised when the countdown reaches zero.
	/// </summary>
	public event EventHandler<LevelTimerEventArgs> TimerExpiredEvent;

	public bool IsActive { get; private set; }
	public bool IsFinished { get; private set; }
	public float TimeRemaining { get; private set; }

	/// <summary>
	/// Whether the countdown was running when the level's result was set.
	/// </summary>
	public bool WasActiveAtLevelFinish { get; private set; }

	private float mDelayRemaining;
	private float mDelayDuration;

	public bool IsDelayed
	{
		get { return mDelayRemaining > 0f; }
	}

	/// <summary>
	/// How much of the current delay has passed, from 0 to 1.
	/// </summary>
	public float DelayProgress
	{
		get { return mDelayDuration > 0f ? 1f - mDelayRemaining / mDelayDuration : 0f; }
	}

	public void Awake()
	{
		Instance = this;
	}

	public void Start()
	{
		if (TimerCreatedEvent != null)
		{
			TimerCreatedEvent(this, new LevelTimerEventArgs());
		}
		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.LevelSuccessEvent += OnLevelFinished;
			LevelFlow.Instance.LevelFailEvent += OnLevelFinished;
		}
	}

	public void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.LevelSuccessEvent -= OnLevelFinished;
			LevelFlow.Instance.LevelFailEvent -= OnLevelFinished;
		}
	}

	public void SetTime(float seconds)
	{
		TimeRemaining = Mathf.Max(0f, seconds);
		IsFinished = false;
	}

	public void Activate()
	{
		IsActive = true;
		IsFinished = false;
	}

	/// <summary>
	/// Pauses the countdown for the given seconds: added to a delay under way if accumulate,
	/// otherwise in place of it.
	/// </summary>
	public void Delay(float seconds, bool accumulate)
	{
		if (accumulate && IsDelayed)
		{
			mDelayRemaining += seconds;
			mDelayDuration += seconds;
		}
		else
		{
			mDelayRemaining = seconds;
			mDelayDuration = seconds;
		}
	}

	/// <summary>
	/// Adds time to the countdown (takes it away if negative).
	/// </summary>
	public void AddTime(float seconds)
	{
		TimeRemaining = Mathf.Max(0f, TimeRemaining + seconds);
	}

	public void Update()
	{
		if (!IsActive)
		{
			return;
		}

		float dt = Time.deltaTime;
		if (mDelayRemaining > 0f)
		{
			mDelayRemaining -= dt;
			if (mDelayRemaining > 0f)
			{
				return;
			}
			// What is left of this frame after the delay counts down.
			dt = -mDelayRemaining;
			mDelayRemaining = 0f;
			mDelayDuration = 0f;
		}

		TimeRemaining -= dt;
		if (TimeRemaining <= 0f)
		{
			TimeRemaining = 0f;
			IsActive = false;
			IsFinished = true;
			if (TimerExpiredEvent != null)
			{
				TimerExpiredEvent(this, new LevelTimerEventArgs());
			}
		}
	}

	private void OnLevelFinished(object sender, LevelFlowEventArgs args)
	{
		WasActiveAtLevelFinish = IsActive;
		IsActive = false;
	}
}
