/*
 * A persistent singleton that turns gameplay and level results into achievement reports sent to
 * SocialManager. Static entry points and stats handlers look up an AchievementDef by identifier,
 * then report either completion or fractional progress. At each level start it subscribes to the
 * StatsModel's StatsEvent and clears the per-level counters, and at level end it unsubscribes.
 * Start must have loaded the definitions before any lookup runs. Completions are suppressed
 * during, or just after, a tutorial level for definitions whose AllowOnTutorial is false.
 */
using System;
using UnityEngine;

public class AchievementManager : SingletonMonoBehaviour<AchievementManager>
{
	/// <summary>
	/// Filled once in Start; every identifier lookup scans this array in order.
	/// </summary>
	AchievementDef[] _achievements;
	
	protected override bool persistent { get { return true; } }
	
	/// <summary>
	/// ResetLevelCounts clears ConsecutiveHeadshots, StealthTakedowns and Spotted at each level
	/// start, but not ProjectilesShot or MaxExplosionKills, so those keep growing for the
	/// singleton's lifetime.
	/// </summary>
	public int ConsecutiveHeadshots = 0;
	public int StealthTakedowns = 0;
	public int ProjectilesShot = 0;
	public int MaxExplosionKills = 0;
	public int Spotted = 0;
	
	public static void CheckLinkedProfile()
	{
	}
	
	public static void AllObjectsSabotaged()
	{
		ReportAchievementComplete( "ACH_SABOTEUR");
	}
	
	public static void AllObjectsSearched()
	{
		ReportAchievementComplete( "ACH_IDLE_HANDS");
	}

	public static void NotSpotted()
	{
		// Spotted counts SensedByEnemy events since the level started, so this completes only if
		// no enemy sensed the player in that level.
		if (instance.Spotted == 0)
		{
			ReportAchievementComplete( "ACH_SUPER_SPY" );
		}
	}
	
	public static void EndLevelScore(int points)
	{
		instance.CheckEventCount( "ACH_PROFESSIONAL", points );
	}
	
	public static void CompletedLevels(int levels)
	{
		AchievementDef ach = instance.GetDefinitionFromId( "ACH_FIRST_STRIKE" );	
		// Only ACH_FIRST_STRIKE is held back when the previous level was a tutorial; ACH_ON_TARGET
		// below always receives the count.
		if( ach != null && ach.AllowOnTutorial == false && 
		    GameStateManager.levelFlow.PreviousLevel != null && GameStateManager.levelFlow.PreviousLevel.LevelType == LevelDef.LevelTypes.Tutorial )
		{
			//Don't progress if the achievement is set to not progress on the tutorial
		}
		else
		{
			instance.CheckEventCount( "ACH_FIRST_STRIKE", levels );
		}
		instance.CheckEventCount( "ACH_ON_TARGET", levels );
	}
	
	public static void TutorialComplete()
	{
		ReportAchievementComplete( "ACH_TUTORIAL" );
	}
	
	public static void CampaignComplete()
	{
		ReportAchievementComplete( "ACH_WORLD_PEACE" );
	}
	
	public static void EndLevelTimeRemaining(float seconds)
	{
		AchievementDef ach = instance.GetDefinitionFromId( "ACH_IMPECCABLE_TIMING" );	
		// EventCount acts as an upper bound here: with EventCount 30, 12.5 seconds remaining
		// completes the achievement and 45 does not.
		if ( ach != null && seconds <= ach.EventCount )
		{
			ReportAchievementComplete( "ACH_IMPECCABLE_TIMING" );
		}
	}
	
	public static void WeaponsEquipped(int count)
	{
		instance.CheckEventCount( "ACH_LOAD_EM_UP", count );
	}
	
	void Start()
	{
		// These could change, but since we don't load new level scripts between levels we'll
		// only pull the new definitions once.
		_achievements = DefinitionManager.GetDefinitions<AchievementDef>();
		// Without a LevelFlow, OnLevelStart never runs, so the stats subscription and the counter
		// resets never happen.
		if( LevelFlow.Instance != null )
		{
			LevelFlow.Instance.LevelStartEvent += OnLevelStart;
			LevelFlow.Instance.LevelEndEvent += OnLevelEnd;
		}
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy();
		if( LevelFlow.Instance != null )
		{
			LevelFlow.Instance.DeRegisterStartEvent(OnLevelStart);
			LevelFlow.Instance.LevelEndEvent -= OnLevelEnd;
		}
	}
	
	private void OnLevelStart( object sender, LevelFlowEventArgs args )
	{
		// A fresh subscription is made at each level start and OnLevelEnd removes it, so a
		// start/end pair leaves no handler behind.
		StatsModel stats = StatsModel.GetStatsModel();
		if( stats != null )
		{
			stats.StatsEvent += OnStatsEvent;
		}
		else
		{
			Debug.LogError( "Couldn't find StatsModel instance. Achievements will not be tracked." );
		}

		ResetLevelCounts();
	}
	
	private void OnLevelEnd( object sender, LevelFlowEventArgs args )
	{
		StatsModel stats = StatsModel.GetStatsModel();
		if( stats != null )
		{
			stats.StatsEvent -= OnStatsEvent;
		}
	}	
	
	private static bool IsAchievementComplete(string achievementId)
	{
		return SingletonMonoBehaviour<SocialManager>.instance.IsAchievementComplete(achievementId);
	}
	
	private static float GetAchievementProgress(string achievementId)
	{
		return SingletonMonoBehaviour<SocialManager>.instance.GetAchievementProgress(achievementId);
	}
	
	/// <summary>
	/// progressCompleted is the fraction computed in CheckEventCount, below 1 because reaching the
	/// target reports completion instead.
	/// </summary>
	private static void ReportAchievementProgress(string achievementId, float progressCompleted)
	{
		SingletonMonoBehaviour<SocialManager>.instance.ReportAchievementProgress(achievementId, progressCompleted);
	}
	
	private static void ReportAchievementComplete(string achievementId)
	{
		AchievementDef ach = instance.GetDefinitionFromId( achievementId );
		// The level being played, or in the frontend the level just played (whose results report
		// trophies), so it blocks every completion reported during or for a tutorial.
		LevelDef level = GameStateManager.levelFlow.CurrentLevel ?? GameStateManager.levelFlow.PreviousLevel;
		if( ach != null && ach.AllowOnTutorial == false && 
		    level != null && level.LevelType == LevelDef.LevelTypes.Tutorial )
		{
			//Don't report if the achievement is set to not progress on the tutorial
			return;
		}
		
		// Completion is sent as progress of exactly 1.0.
		SingletonMonoBehaviour<SocialManager>.instance.ReportAchievementProgress(achievementId, 1.0f);
	}
	
	public static void ResetHeadshotCounter()
	{
		// Unlike the other static entry points, this does nothing when no instance exists.
		if( instance != null )
		{
			instance.ConsecutiveHeadshots = 0;
		}
	}
	
	private AchievementDef GetDefinitionFromId(string identifier)
	{
		// The first matching identifier wins, and an unknown identifier yields null, which callers
		// treat as nothing to report.
		foreach( AchievementDef def in _achievements )
		{
			if( def.Identifier == identifier )
			{
				return def;
			}
		}

		return null;
	}
	
	private void CheckEventCount( string identifier, int count )
	{
		AchievementDef def = GetDefinitionFromId( identifier );
		if( def != null )
		{
			// With EventCount 10, a count of 4 and ShowProgress set reports 0.4, a count of 10 or
			// more reports completion, and a count of 0 reports nothing.
			if( count >= def.EventCount )
			{
				ReportAchievementComplete( identifier );
			}
			else if( count > 0 && def.ShowProgress )
			{
				ReportAchievementProgress( identifier, (float)count / (float)def.EventCount );
			}
		}
	}

	void ResetLevelCounts()
	{
		// A timestamp of 0 means no explosion frame is recorded.
		explosionTimestamp = 0;
		ConsecutiveHeadshots = 0;
		StealthTakedowns = 0;
		Spotted = 0;
	}
	
	void OnStatsEvent( object sender, StatsEventArgs e )
	{
		// Any other event type is ignored. Corpse and sleeping events use the running totals
		// carried by the event rather than local counters.
		switch( e.Type )
		{
		case StatsEventTypes.HeadShot:
			OnHeadshot();
			break;
		case StatsEventTypes.StealthKill:
			OnStealthKill();
			break;
		case StatsEventTypes.Explosion:
			OnExplosion();
			break;
		case StatsEventTypes.EnemyKilledExplosion:
			OnExplosionKill();
			break;
		case StatsEventTypes.ShotProjectile:
			OnShotProjectile();
			break;
		case StatsEventTypes.SensedByEnemy:
			OnSensedByEnemy();
			break;
		case StatsEventTypes.CorpseSearched:
			OnCorpseSearched( e.TotalEvents );
			break;
		case StatsEventTypes.SpottedSleeping:
			OnSpottedSleeping( e.TotalEvents );
			break;
		}
	}

	void OnHeadshot()
	{
		// The streak grows until ResetHeadshotCounter clears it or a new level starts.
		++ConsecutiveHeadshots;
		CheckEventCount( "ACH_SHARPSHOOTER", ConsecutiveHeadshots );
	}
	
	void OnExplosion()
	{
		// All explosions in one frame share a single kill count, which is cleared only by the
		// first explosion of a new frame.
		if( explosionTimestamp != Time.frameCount )
		{
			explosionTimestamp = Time.frameCount;
			explosionKillCount = 0;
		}
	}
	
	void OnExplosionKill()
	{
		// Example: an explosion at frame 500 followed by three kills in frame 500 gives counts 1,
		// 2 and 3, each checked against the definition. A kill on any later frame clears the
		// state.
		if( Time.frameCount == explosionTimestamp )
		{
			++explosionKillCount;
			MaxExplosionKills = Mathf.Max( MaxExplosionKills, explosionKillCount );
			CheckEventCount( "ACH_EXPLOSIVES_TAKEDOWN", explosionKillCount );
		}
		else
		{
			explosionTimestamp = 0;
			explosionKillCount = 0;
		}
	}
	
	void OnStealthKill()
	{
		++StealthTakedowns;
		CheckEventCount( "ACH_SILENT_KILLER", StealthTakedowns );
	}
	
	void OnShotProjectile()
	{
		++ProjectilesShot;
		CheckEventCount( "ACH_COOKING_WITH_GAS", ProjectilesShot );
	}
	
	void OnCorpseSearched( int total )
	{
		CheckEventCount( "ACH_INTERNATIONAL_NEMESIS", total );
	}
	
	void OnSpottedSleeping( int total )
	{
		CheckEventCount( "ACH_SLEEPING_ON_THE_JOB", total );
	}
	
	void OnSensedByEnemy()
	{
		// Only counted here; NotSpotted reads it.
		++Spotted;
	}

	/// <summary>
	/// Compared against Time.frameCount to group kills with the explosion of the same frame.
	/// </summary>
	int explosionTimestamp = 0;	// The frame on which any explosions occur. 
	int explosionKillCount = 0;	// The number of explosion kills on the timestamp stored above.
}
