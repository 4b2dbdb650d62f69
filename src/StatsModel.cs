/*
 * Counts gameplay events in three tallies kept in a persisted StatsPersistence: a lifetime total,
 * the current campaign and the current level. Every AddEvent and AddEventToAll overload ends in
 * one method, which updates the tallies and raises StatsEvent with the new counts. OnLevelStart
 * clears the level tally and records the start time. LevelFlow's level-end event then calls
 * FinalizeLevel, which adds play time, a level count and the outcome once. OnLoadGame resizes
 * loaded arrays so they keep one slot per StatsEventTypes value.
 */
using UnityEngine;
using System;
using System.Collections;

[AddComponentMenu("Welvidex/Systems/Stats/Stats Model")]
public class StatsModel : PersistentModel
{

	public event StatsEventHandler StatsEvent;

	/// <summary>
	/// Each getter indexes by the enum's numeric value, so StatsEventTypes values must run from 0
	/// to count minus 1 to stay inside arrays sized by the enum count.
	/// </summary>
	public int GetTotal( StatsEventTypes type )
	{
		return mPersistence.TotalEvents[ (int)type ];
	}
	
	public int GetCurrentCampaign( StatsEventTypes type )
	{
		return mPersistence.CurrentCampaignEvents[ (int)type ];
	}
	
	public int GetCurrentLevel( StatsEventTypes type )
	{
		return mPersistence.CurrentLevelEvents[ (int)type ];
	}
	
	/// <summary>
	/// Reads the same counter as GetCurrentLevel; no separate last-level tally is kept.
	/// </summary>
	public int GetLastLevel( StatsEventTypes type )
	{
		return GetCurrentLevel(type);
	}
	
	
	/// <summary>
	/// Integer percentage of hits over shots, truncated: 2 hits of 3 shots gives 200 / 3 = 66. With
	/// no shots fired it returns 0 instead of dividing by zero.
	/// </summary>
	public int TotalAccuracy
	{
		get
		{
			return (GetTotal( StatsEventTypes.ShotFired ) != 0) ? (GetTotal( StatsEventTypes.ShotHit ) * 100 / GetTotal( StatsEventTypes.ShotFired )) : 0;
		}
	}
	
	/// <summary>
	/// Same calculation over the current-campaign tally.
	/// </summary>
	public int CurrentCampaignAccuracy
	{
		get
		{
			return (GetCurrentCampaign( StatsEventTypes.ShotFired ) != 0) ? (GetCurrentCampaign( StatsEventTypes.ShotHit ) * 100 / GetCurrentCampaign( StatsEventTypes.ShotFired )) : 0;
		}
	}


    #region StatsPersistence

    #region ConcretePersistence override

    public override Type PersistenceType
    {
        get
        {
            return typeof(StatsPersistence);
        }
    }

    public override Persistence PersistenceState
    {
        get
        {
            return mPersistence;
        }
        protected set
        {
            mPersistence = (StatsPersistence)value;
        }
    }

    /// <summary>
    /// Starts with zero-filled arrays so counting works before any save is loaded; the
    /// PersistenceState setter replaces it with the loaded object.
    /// </summary>
    private StatsPersistence mPersistence = new StatsPersistence();
    
    #endregion

    
    /// <summary>
    /// The total always grows. The campaign and level tallies grow only while LevelFlow exists and
    /// is in Level mode, so events outside levels reach the lifetime total alone. Listeners receive
    /// the increment plus all three running counts after the update.
    /// </summary>
    public void AddEvent( StatsEventTypes type, int count, GameObject refObject, Vector3 position )
    {
        mPersistence.TotalEvents[(int)type] += count;

        if( LevelFlow.Instance != null && LevelFlow.Instance.Mode == LevelFlowModes.Level )
        {
            mPersistence.CurrentCampaignEvents[(int)type] += count;
            mPersistence.CurrentLevelEvents[(int)type] += count;
        }

        if( StatsEvent != null )
        {
            StatsEvent( this, new StatsEventArgs( type, count, refObject, position, mPersistence.TotalEvents[(int)type], mPersistence.CurrentCampaignEvents[(int)type], mPersistence.CurrentLevelEvents[(int)type] ) );
        }
    }
    
    /// <summary>
    /// These overloads fill the missing arguments with null and Vector3.zero.
    /// </summary>
    public void AddEvent( StatsEventTypes type, int count, GameObject refObject )
    {
        AddEvent( type, count, refObject, Vector3.zero );
    }

    public void AddEvent( StatsEventTypes type, int count, Vector3 position )
    {
        AddEvent( type, count, null, position );
    }

    public void AddEvent( StatsEventTypes type, int count )
    {
        AddEvent( type, count, null, Vector3.zero );
    }





    public static StatsModel GetStatsModel()
    {
        return Instance;
    }

    /// <summary>
    /// Forwards to the registered instance. If there is none, the event is dropped and an error
    /// naming the reference object is logged.
    /// </summary>
    public static void AddEventToAll( StatsEventTypes type, int count, GameObject refObject, Vector3 position )
    {
        StatsModel AllStats = GetStatsModel();
        if( AllStats != null )
        {
            AllStats.AddEvent( type, count, refObject, position );
        }
        else
        {
            DMDebug.LogError( "StatsModel.AddEventToAll: Failed to find StatsModel.  Are all AI being spawned with CharacterSpawnPoints? "+refObject);
        }
    }
    
    public static void AddEventToAll( StatsEventTypes type, int count, GameObject refObject )
    {
        AddEventToAll( type, count, refObject, Vector3.zero );
    }

    public static void AddEventToAll( StatsEventTypes type, int count, Vector3 position )
    {
        AddEventToAll( type, count, null, position );
    }

    public static void AddEventToAll( StatsEventTypes type, int count )
    {
        AddEventToAll( type, count, null, Vector3.zero );
    }

    #endregion

    
    #region GameStatePersistable implementation
	
    /// <summary>
    /// Zeroes counters in place, keeping the array length set at construction or by OnLoadGame.
    /// </summary>
    public void ResetCampaignStats()
    {
        for (int i = 0; i < mPersistence.CurrentCampaignEvents.Length; ++i)
        {
            mPersistence.CurrentCampaignEvents[i] = 0;
        }
    }

    public void ResetLevelStats()
    {
        for (int i = 0; i < mPersistence.CurrentLevelEvents.Length; ++i)
        {
            mPersistence.CurrentLevelEvents[i] = 0;
        }
    }

    /// <summary>
    /// mIsLevelActive lets this count a level at most once per OnLevelStart, even if the end event
    /// fires again. Play time is whole seconds since OnLevelStart, rounded: 125.6 seconds adds 126.
    /// Outcomes other than Success or Failure add neither a completed nor a failed level.
    /// </summary>
    public void FinalizeLevel()
    {
        if ( mIsLevelActive )
        {
            mIsLevelActive = false;

            int LevelTime = Mathf.RoundToInt(Time.time - mLevelStartTime);
            AddEvent( StatsEventTypes.LevelPlayTime, LevelTime);
            AddEvent( StatsEventTypes.LevelsPlayed, 1);
            if ( LevelFlow.Instance != null )
            {
                switch (LevelFlow.Instance.CurrentLevelCompleteType)
                {
                    case LevelCompleteType.Success:
                        AddEvent(StatsEventTypes.LevelsCompleted, 1);
                        break;
                    case LevelCompleteType.Failure:
                        AddEvent(StatsEventTypes.LevelsFailed, 1);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    #endregion

    #region PersistentModel implementation

    /// <summary>
    /// Only the campaign tally is cleared; lifetime totals carry across campaigns.
    /// </summary>
    public override void OnCampaignStart( int campaignDifficulty, PersistenceDefaults defaults )
    {
        ResetCampaignStats();
    }

    public override void OnCampaignEnd( PersistenceDefaults defaults )
    {
        base.OnCampaignEnd( defaults );
        // Goes through AddEvent, so the campaign and level tallies also count it if LevelFlow is
        // in Level mode at this point.
        AddEvent( StatsEventTypes.CampaignsPlayed, 1 );
    }
    
    public override bool OnLoadGame( Hashtable loaded )
    {
        bool result = base.OnLoadGame(loaded);

        // Patch up the stats states.
        int EventTypeCount = Enum.GetValues(typeof(StatsEventTypes)).Length;
        // Each array is rebuilt at the enum's current size with its old prefix copied. A save with
        // 10 slots loaded when the enum has 12 values keeps those 10 and zeroes the last 2; a
        // longer save is cut down to fit.
        if (mPersistence.TotalEvents.Length != EventTypeCount)
        {
            int[] OldTotalEvents = mPersistence.TotalEvents;
            mPersistence.TotalEvents = new int[EventTypeCount];
            Array.Copy(OldTotalEvents, mPersistence.TotalEvents, Mathf.Min(EventTypeCount, OldTotalEvents.Length));
        }

        if (mPersistence.CurrentCampaignEvents.Length != EventTypeCount)
        {
            int[] OldCurrentCampaignEvents = mPersistence.CurrentCampaignEvents;
            mPersistence.CurrentCampaignEvents = new int[EventTypeCount];
            Array.Copy(OldCurrentCampaignEvents, mPersistence.CurrentCampaignEvents, Mathf.Min(EventTypeCount, OldCurrentCampaignEvents.Length));
        }

        if (mPersistence.CurrentLevelEvents.Length != EventTypeCount)
        {
            int[] OldCurrentLevelEvents = mPersistence.CurrentLevelEvents;
            mPersistence.CurrentLevelEvents = new int[EventTypeCount];
            Array.Copy(OldCurrentLevelEvents, mPersistence.CurrentLevelEvents, Mathf.Min(EventTypeCount, OldCurrentLevelEvents.Length));
        }

        return result;
    }
    
    /// <summary>
    /// Records the start time that FinalizeLevel reads and arms it, then clears the level tally.
    /// </summary>
    public override void OnLevelStart()
    {
        base.OnLevelStart();
        mLevelStartTime = Time.time;
        mIsLevelActive = true;
        ResetLevelStats();
    }
    
    /// <summary>
    /// Passes true for reconcile to the base, whatever the caller supplied.
    /// </summary>
    public override void OnLevelEnd(LevelCompleteType completeType, bool reconcile)
    {
        base.OnLevelEnd( completeType, true );
    }
    #endregion
    
    #region MonoBehaviour implementation

    /// <summary>
    /// Each Awake overwrites the static instance, and OnDestroy sets it back to null.
    /// </summary>
    public void Awake()
    {
        Instance = this;
    }
    
    public void OnDestroy()
    {
        Instance = null;
    }

    public void Start()
    {
    }

    /// <summary>
    /// Subscribes only if LevelFlow already exists when this component is enabled; OnDisable
    /// removes the same handler.
    /// </summary>
    private void OnEnable()
    {
        if( LevelFlow.Instance != null )
        {
            LevelFlow.Instance.LevelEndEvent += LevelFlowEventHandler;
        }
    }

    private void OnDisable()
    {
        if( LevelFlow.Instance != null )
        {
            LevelFlow.Instance.LevelEndEvent -= LevelFlowEventHandler;
        }
    }
    
    /// <summary>
    /// Only completion of a Level-mode flow finalizes stats; every other mode and state combination
    /// is ignored.
    /// </summary>
    private void LevelFlowEventHandler( System.Object sender, LevelFlowEventArgs e )
    {
        if( e.CurrentMode == LevelFlowModes.Level && e.CurrentState == LevelFlowStates.Complete )
        {
            FinalizeLevel();
        }
    }
    
    #endregion

    // Instance Data
    private bool mIsLevelActive;
    private float mLevelStartTime;
    
    // Static
    private static StatsModel Instance;
}

public class StatsPersistence : Persistence
{
    /// <summary>
    /// One slot per StatsEventTypes value; Reset replaces all three arrays with new zeroed arrays
    /// of that size.
    /// </summary>
    public int[] TotalEvents = new int[ Enum.GetValues( typeof(StatsEventTypes) ).Length ];
    public int[] CurrentCampaignEvents = new int[ Enum.GetValues( typeof(StatsEventTypes) ).Length ];
    public int[] CurrentLevelEvents = new int[ Enum.GetValues( typeof(StatsEventTypes) ).Length ];

    public override void Reset( PersistenceDefaults defaults )
    {
        TotalEvents = new int[ Enum.GetValues( typeof(StatsEventTypes) ).Length ];
        CurrentCampaignEvents = new int[Enum.GetValues(typeof(StatsEventTypes)).Length];
        CurrentLevelEvents = new int[Enum.GetValues(typeof(StatsEventTypes)).Length];
    }
}
