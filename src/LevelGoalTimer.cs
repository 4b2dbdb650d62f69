using System;
using UnityEngine;

/// <summary>
/// The level's countdown as a goal: it fails the level when the countdown runs out. It uses the
/// level's LevelTimer, or adds one if the level has none. It is not needed for success.
/// </summary>
public class LevelGoalTimer : LevelGoal
{
	public LevelTimer Timer { get; private set; }

	public override bool IsRequired
	{
		get { return false; }
	}

	public void Awake()
	{
		Timer = LevelTimer.Instance != null ? LevelTimer.Instance : FindObjectOfType(typeof(LevelTimer)) as LevelTimer;
		if (Timer == null)
		{
			Timer = gameObject.AddComponent<LevelTimer>();
		}
		Timer.TimerExpiredEvent += OnTimerExpired;
	}

	public void OnDestroy()
	{
		if (Timer != null)
		{
			Timer.TimerExpiredEvent -= OnTimerExpired;
		}
	}

	private void OnTimerExpired(object sender, LevelTimerEventArgs args)
	{
		SetComplete(false);
	}
}
