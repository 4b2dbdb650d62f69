using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of what help events have been triggered or not.
/// </summary>
public class HelpEventsModel : PersistentModel 
{
	public const int MissionSelectProgressIndex = 2;

	public static HelpEventsModel Instance
	{
		get;
		private set;
	}

	/// <summary>
	/// A table that gives relationships between help events, help def ids, and overrides.
	/// </summary>
	private static EventData[] mEventData = new EventData[] 
	{
		new EventData { HelpDefIds = new []{ "HELP_DIALOG_GAME_THREAT_03" } }, 
		new EventData { HelpEvent = HelpEvents.AlertedEnemiesIgnored,	HelpDefIds = new []{ "HELP_DIALOG_GAME_THREAT_01" } },
		new EventData { HelpEvent = HelpEvents.EnemyRadio,				HelpDefIds = new []{ "HELP_DIALOG_GAME_RADIO_01" } },
		new EventData { HelpEvent = HelpEvents.EnemyGrenade,			HelpDefIds = new []{ "HELP_DIALOG_GAME_GRENADE_01" } },
		new EventData { HelpEvent = HelpEvents.PlayerSabotage,			HelpDefIds = new []{ "HELP_DIALOG_GAME_SABOTAGE_01" } },
		new EventData { HelpEvent = HelpEvents.PlayerMultipleWeapons,	HelpDefIds = new []{ "HELP_DIALOG_GAME_WEAPONS_01", "HELP_DIALOG_GAME_WEAPONS_02" } },
		new EventData { HelpEvent = HelpEvents.PlayerDownedAgent,		HelpDefIds = new []{ "HELP_DIALOG_GAME_DOWNEDAGENT_01" } },
		new EventData { HelpEvent = HelpEvents.PlayerDeadDrop,			HelpDefIds = new []{ "HELP_DIALOG_GAME_DEADDROP_01" }, IsRecurrent = true },
		new EventData { HelpEvent = HelpEvents.PlayerDeadDropLinked,	HelpDefIds = new []{ "HELP_DIALOG_GAME_DEADDROP_02" } },
		new EventData { HelpEvent = HelpEvents.PlayerBlueprint,			HelpDefIds = new []{ "HELP_DIALOG_GAME_BLUEPRINT_01" } },
		new EventData { HelpEvent = HelpEvents.PlayerFormula,			HelpDefIds = new []{ "HELP_DIALOG_GAME_FORMULA_01" } },
		new EventData { HelpEvent = HelpEvents.PlayerDossier,			HelpDefIds = new []{ "HELP_DIALOG_GAME_DOSSIER_01" } },
		new EventData { HelpEvent = HelpEvents.ThreatLevelStart,		HelpDefIds = new []{ "HELP_DIALOG_GAME_THREAT_02" } },

		///////////////////////////
		// Loadout and Gameover UI

		//Start Level: Low Ammo Warning from Loadout Screen.
		new EventData { HelpEvent = HelpEvents.StartLevelLowAmmoWarning, HelpDefIds = new []{ "HELP_DIALOG_MENU_LOADOUT_WARNING" }, IsRecurrent = true },
		
		//Gameover: Unlocks not earned.
		new EventData { HelpEvent = HelpEvents.GameoverUnlockInfo, HelpDefIds = new []{ "HELP_DIALOG_MENU_GAMEOVER_UNLOCKS" } },
		new EventData { HelpEvent = HelpEvents.FormulasLastForMissionOnly, HelpDefIds = new []{ "HELP_DIALOG_MENU_FORMULA_INFO" } },

		
		//////////////////
		//Gameplay Events 

		//Level 1.3
		new EventData { HelpEvent = HelpEvents.EnemyHearsSafeOrComputerExplosion,	HelpDefIds = new []{ "HELP_DIALOG_GAME_SAFE_COMPUTER_NOISY" } },

		//Level 4.5
		new EventData { HelpEvent = HelpEvents.EliteTryToMelee, HelpDefIds = new []{ "HELP_DIALOG_GAME_ELITE_NO_MELEE" } },
		new EventData { HelpEvent = HelpEvents.ArmoredCameraTryToShoot, HelpDefIds = new []{ "HELP_DIALOG_GAME_ARMORED_CAMERA" } },
		
		//Level 6.5
		new EventData { HelpEvent = HelpEvents.DefconReachesMax, HelpDefIds = new []{ "HELP_DIALOG_GAME_DEFCON_REACHES_MAX" } },
		new EventData { HelpEvent = HelpEvents.DefconStartsLauchCountDown, HelpDefIds = new []{ "HELP_DIALOG_GAME_COUNTDOWN_STARTS" } },
		new EventData { HelpEvent = HelpEvents.OfficerKilled, HelpDefIds = new []{ "HELP_DIALOG_GAME_OFFICER_KILLED" } },
		
		//////////////////
		//Main Menu Events

		new EventData { HelpEvent = HelpEvents.NoLaunchPlansCollected, HelpDefIds = new []{ "HELP_DIALOG_MENU_NO_LAUNCH_PLANS_FOUND" } },
		new EventData { HelpEvent = HelpEvents.OfficerIgnored, HelpDefIds = new []{ "HELP_DIALOG_GAME_OFFICER_IGNORED" } },
		new EventData { HelpEvent = HelpEvents.RivalsNoFriendsWarning, HelpDefIds = new []{ "HELP_DIALOG_MENU_RIVALS_NO_FRIENDS_WARNING" } }, 
		new EventData { HelpEvent = HelpEvents.RivalsCorpseInNextLevel, HelpDefIds = new []{ "HELP_DIALOG_MENU_RIVALS_CORPSE_NEXT_LEVEL" } }, 

		//////////////////////////////////
		//Post Launch Mission Select Events

		new EventData { HelpEvent = HelpEvents.MissionSelectMenuLaunchPlans, HelpDefIds = new []{ "HELP_DIALOG_MENU_MISSION_01" } },
		new EventData { HelpEvent = HelpEvents.MissionSelectMenuLaunchData, HelpDefIds = new []{ "HELP_DIALOG_MENU_MISSION_02" } },
		new EventData { HelpEvent = HelpEvents.MissionSelectMenuThreatLevel, HelpDefIds = new []{ "HELP_DIALOG_MENU_MISSION_MOB_03" } },
		new EventData { HelpEvent = HelpEvents.MissionSelectMenuRewards, HelpDefIds = new []{ "HELP_DIALOG_MENU_MISSION_04" } },

		////////////////////////////
		//Final Mission Select Events

		//Extraction Mission (Escape) is unlocked.
		new EventData { HelpEvent = HelpEvents.MissionSelectMenuFinalUnlockedPt1, HelpDefIds = new []{ "HELP_DIALOG_MENU_FINALMISSION_MOB_00" } },
		
		//Extraction MIssion (Escape) is unlocked and more SR.
		new EventData { HelpEvent = HelpEvents.MissionSelectMenuFinalUnlockedPt2, HelpDefIds = new []{ "HELP_DIALOG_MENU_FINALMISSION_MOB_01" } },

		//SR is high from Defence
		new EventData { HelpEvent = HelpEvents.LaunchReadinessHighEast, HelpDefIds = new [] { "HELP_DIALOG_MENU_FINALMISSION_03" } },
		new EventData { HelpEvent = HelpEvents.LaunchReadinessHighWest, HelpDefIds = new [] { "HELP_DIALOG_MENU_FINALMISSION_02" } },

		//SR is geater than DF.
		new EventData { HelpEvent = HelpEvents.LaunchReadinessGreaterEast, HelpDefIds = new [] { "HELP_DIALOG_MENU_FINALMISSION_05" } },
		new EventData { HelpEvent = HelpEvents.LaunchReadinessGreaterWest, HelpDefIds = new [] { "HELP_DIALOG_MENU_FINALMISSION_04" } },

		//SR is lowered by 100.
		new EventData { HelpEvent = HelpEvents.LaunchReadinessMaxEast, HelpDefIds = new [] { "HELP_DIALOG_MENU_RECOVERYMISSION_02" } },
		new EventData { HelpEvent = HelpEvents.LaunchReadinessMaxWest, HelpDefIds = new [] { "HELP_DIALOG_MENU_RECOVERYMISSION_01" } },

		//TL reaches Max and Stronghold missoon on Final Mission unlocked.
		new EventData { HelpEvent = HelpEvents.ThreatLevelMaxEast, HelpDefIds = new [] { "HELP_DIALOG_MENU_FINALMISSION_07" } },
		new EventData { HelpEvent = HelpEvents.ThreatLevelMaxWest, HelpDefIds = new [] { "HELP_DIALOG_MENU_FINALMISSION_06" } },

		//Finished East with SR being the same or higher as DF.
		new EventData { HelpEvent = HelpEvents.RecoveryMissionFailedEast, HelpDefIds = new [] { "HELP_DIALOG_MENU_READINESSFAIL_02" } },
		new EventData { HelpEvent = HelpEvents.RecoveryMissionFailedWest, HelpDefIds = new [] { "HELP_DIALOG_MENU_READINESSFAIL_01" } },

		///////////////////
		//Menus and Screens

		//Loadout
		new EventData 
		{ 
			HelpEvent = HelpEvents.LoadoutMenu, HelpDefIds = new [] 
			{ 
				"HELP_DIALOG_MENU_LOADOUT_01", 
				"HELP_DIALOG_MENU_LOADOUT_02", 
				"HELP_DIALOG_MENU_LOADOUT_03" 
			} 
		},

		//Intel
		new EventData { HelpEvent = HelpEvents.IntelMenu, HelpDefIds = new [] { "HELP_DIALOG_MENU_INTEL_01" } },

		//Score
		new EventData { HelpEvent = HelpEvents.MissionCompleteMenu, HelpDefIds = new [] { "HELP_DIALOG_MENU_SCORE_01" } },
		new EventData 
		{
		    HelpEvent = HelpEvents.MissionCompleteMenuRival, HelpDefIds = new [] { "HELP_DIALOG_MENU_RIVAL_01" }, 
		    IsRecurrent = true
		},

		//Competitive
		new EventData { HelpEvent = HelpEvents.LeaderboardsMenu, HelpDefIds = new [] { "HELP_DIALOG_MENU_LEADERBOARD_01" } },

		//Narrative.
		new EventData { HelpEvent = HelpEvents.NarrativeTutorialStart01A, HelpDefIds = new []{ "HELP_NARRATIVE_TUTORIAL_START_01A" } },
		new EventData { HelpEvent = HelpEvents.NarrativeTutorialStartMobile01A, HelpDefIds = new []{ "HELP_NARRATIVE_TUTORIAL_START_MOB01A" } },
		new EventData { HelpEvent = HelpEvents.NarrativePostTutorial01A, HelpDefIds = new []{ "HELP_NARRATIVE_POST_TUTORIAL_01A" } },
		new EventData { HelpEvent = HelpEvents.NarrativePostTutorialMobile01A, HelpDefIds = new []{ "HELP_NARRATIVE_POST_TUTORIAL_MOB_01A" } },
		new EventData { HelpEvent = HelpEvents.NarrativeLaunchDataSet01A, HelpDefIds = new []{ "HELP_NARRATIVE_LAUNCH_DATA_SET_01A" } },
		new EventData { HelpEvent = HelpEvents.NarrativeLaunchDataSet02A, HelpDefIds = new []{ "HELP_NARRATIVE_LAUNCH_DATA_SET_02A" } },
		new EventData { HelpEvent = HelpEvents.NarrativeLaunchDataSet03A, HelpDefIds = new []{ "HELP_NARRATIVE_LAUNCH_DATA_SET_03A" } },
		new EventData { HelpEvent = HelpEvents.NarrativeLaunchDataSet04A, HelpDefIds = new []{ "HELP_NARRATIVE_LAUNCH_DATA_SET_04A" } },
		new EventData { HelpEvent = HelpEvents.NarrativeLaunchDataSet05A, HelpDefIds = new []{ "HELP_NARRATIVE_LAUNCH_DATA_SET_05A" } }
	};

	/// <summary>
	/// One row of mEventData. A row with HelpEvent left unset holds the zero value of HelpEvents.
	/// FindEventData takes the first row that matches, so a later row for the same event is never
	/// reached.
	/// </summary>
	private class EventData
	{
		/// <summary>
		/// Which event this represents.
		/// </summary>
		public HelpEvents HelpEvent;
		/// <summary>
		/// The help definitions associated with this event.
		/// </summary>
		public string[] HelpDefIds;
		/// <summary>
		/// Determines if an event can reappear in a given level.
		/// </summary>
		public bool IsRecurrent;
	}

	public override Type PersistenceType
	{
		get
		{
			return typeof(HelpEventsPersistence);
		}
	}

	public override Persistence PersistenceState
	{
		get
		{
			return mPersistence;
		}
		// Any state object other than a HelpEventsPersistence makes this cast throw
		// InvalidCastException.
		protected set
		{
			mPersistence = (HelpEventsPersistence)value;
		}
	}

	/// <summary>
	/// Remember which events we have shown. 
	/// </summary>
	private HelpEventsPersistence mPersistence = new HelpEventsPersistence();

	/// <summary>
	/// resets delete events that are on a per-level basis. Every plummet should call this
	/// once at level end.
	/// </summary>
	public void ResetAllPerLevelEvents()
	{
		mPersistence.ResetOnLevelEnd();
	}

	/// <summary>
	/// Check if a given help event has occurred already.
	/// </summary>
	/// <param name="helpEvent"> The help event we are checking against. </param>
	/// <returns> Has this help event already occurred (determined by the help event's persistence setting). </returns>
	public static bool IsShown(HelpEvents helpEvent)
	{
		//Instance is null is scenes with no gui and a default alert. Besides, an ensure at each call site seems too much.
		if (Instance != null)
		{			
			//if event reference data points at additional help defs, try to find id and grab check its persistence type.
			var persistType = HelpEventsPersistence.PersistenceType.NeverReshow;
			// The list to search is chosen from the event's help defs. With several defs, the last
			// one's TimeToResetEvent wins. An event missing from the table is looked up in the
			// NeverReshow list.
			var data = Instance.FindEventData(helpEvent);
			if (data != null)
			{
				foreach (var helpDefId in data.HelpDefIds)
				{
					var helpDef = DefinitionManager.Get<HelpDef>(helpDefId);
					if (helpDef == null)
					{
						DMDebug.LogError("DefinitionManager.Get<HelpDef>: can't find HelpDef for id:{0}", helpDefId);

						// A missing def makes the event count as not shown, so ShowImpl goes on to
						// attempt it.
						return false;
					}
					persistType = helpDef.TimeToResetEvent;
				}
			}

			//find out what list we need to look for the help event in.
			var list = Instance.mPersistence.GetShownEventList(persistType);
			// Events are stored by enum name, so renaming a HelpEvents member leaves earlier saved
			// records unmatched.
			int index = list.IndexOf(helpEvent.ToString());
			return index >= 0;
		}
		else
        	DMDebug.LogError("HelpEventsModel Instance is null for IsShown({0}).", helpEvent);

		// Without an instance, every event reads as not shown.
		return false;
	}

	/// <summary>
	/// Try to display what a given help event is supposed to display, if it has not been shown already.
	/// </summary>
	/// <param name="helpEvent"> The help event we are checking and attempting to show with. </param>
	/// <returns> Did the help event actually fire (false if it's already been shown). </returns>
	public static bool Show(HelpEvents helpEvent)
	{
		// Without an instance, nothing is shown or recorded and the call returns false.
		if (Instance != null)
		{
			return Instance.ShowImpl(helpEvent);
		}
		else
        DMDebug.LogError("HelpEventsModel Instance is null for Show({0}).", helpEvent);
		return false;
	}

	public override void OnLevelEnd(LevelCompleteType completeType, bool reconcile)
	{
		// The base always gets reconcile as true, whatever the caller passed. Only the per-level
		// list is cleared here.
		base.OnLevelEnd(completeType, true);
		mPersistence.ResetOnLevelEnd();
	}

    public override void OnCampaignStart(int campaignDifficulty ,PersistenceDefaults defaults)
    {
        // Starting a campaign clears the campaign and per-level lists. NeverReshow events stay
        // recorded.
        base.OnCampaignStart(campaignDifficulty ,defaults);
		mPersistence.ResetOnCampaignEnd();
    }

	public void Awake()
	{
		// The first instance wins. A later one logs and destroys its whole GameObject, not just
		// this component.
		if (Instance == null)
		{
			Instance = this;
		}
		else
        {
			DMDebug.LogError("HelpEventsModel: multiple instances in the level.");
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Unregister event handlers.
	/// </summary>
	public void OnDisable()
	{
		// Removing a handler that was never added is a no-op for a C# event, so this also holds
		// before any level start.
		if (StatsModel.GetStatsModel() != null)
		{
			StatsModel.GetStatsModel().StatsEvent -= OnStatsEvent;
		}
	}

	/// <summary>
	/// Unregister event handlers.
	/// </summary>
	public void OnDestroy()
	{
		// Only the live instance clears Instance, so destroying a duplicate leaves the original
		// registered.
		if (Instance == this)
		{
			Instance = null;
		}

		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.DeRegisterStartEvent(OnLevelStart);
		}
	}

	/// <summary>
	/// Register event handlers.
	/// </summary>
	public void Start()
	{
		var list = new List<string>();
		foreach (var id in list)
		{
			HelpDef def = DefinitionManager.Get<HelpDef>(id);
			if (def == null)
			{
				DMDebug.LogError("HelpMissionStart: Failed to find help definition {0}.", id);
			}
		}

		// Requires LevelFlow.Instance to exist by Start. Stats handlers are attached on each level
		// start, not here.
		LevelFlow.Instance.RegisterStartEvent(OnLevelStart);
	}

	/// <summary>
	/// Displays every def of the event, then records the event in the list chosen by the last def.
	/// The event is recorded even when no def displayed, for instance on another platform or with
	/// dialogs disabled, so it is not retried. The return value only reports whether anything
	/// displayed.
	/// </summary>
	private bool ShowImpl(HelpEvents helpEvent)
	{
		//find the matching event data and bail if we can't.
		var data = FindEventData(helpEvent);
		if (data == null)
		{
			return false;
		}

		//if this is not a recurrent event and already triggered, jump out.
		bool shownAlready = !data.IsRecurrent && IsShown(helpEvent);
		if (shownAlready)
		{
			return false;
		}

		//assume that if one help def defines the persistence type then all 
		//defs will also have defined the same persistence type.
		var persistType = HelpEventsPersistence.PersistenceType.NeverReshow;

		bool showedSomething = false;
		//find all the help defs that we need to show and try to show them.
		foreach (var helpDefId in data.HelpDefIds)
		{
			//try to show this.
			bool showed = SingletonMonoBehaviour<HelpManager>.instance.Show(helpDefId);
			if (showed)
			{
				showedSomething = true;
			}

			var helpDef = DefinitionManager.Get<HelpDef>(helpDefId);
			if (helpDef == null)
			{
				DMDebug.LogError("DefinitionManager.Get<HelpDef>: can't find HelpDef for id:{0}", helpDefId);
				// Aborting here skips recording, so the event can fire again.
				return false;
			}

			persistType = helpDef.TimeToResetEvent;
		}

		//find out what list we need to add the help event to.
		var list = Instance.mPersistence.GetShownEventList(persistType);
		list.Add(helpEvent.ToString());
		return showedSomething;
	}

	/// <summary>
	/// Mark the given Help Event as already shown without actually triggering the help defs.
	/// </summary>
	/// <param name="helpEvent"> The help event to mark as shown. </param>
	/// <returns> Was this successfully marked as shown. False if it has already been marked as shown. </returns>
	public bool SetAsShown(HelpEvents helpEvent)
	{
		// Records the event as ShowImpl would, without displaying anything, and writes to
		// Instance's state. Returns false when the event has no row, is already shown, or one of
		// its defs is missing.
		if (Instance == null)
		{
			DMDebug.LogError("HelpEventsModel Instance is null for SetAsShown({0}).", helpEvent);
			return false;
		}

		//find the matching event data and bail if we can't.
		var data = FindEventData(helpEvent);
		if (data == null)
		{
			return false;
		}
		
		//if this is not a recurrent event and already triggered, jump out.
		bool shownAlready = !data.IsRecurrent && IsShown(helpEvent);
		if (shownAlready)
		{
			return false;
		}

		//assume that if one help def defines the persistence type then all 
		//defs will also have defined the same persistence type.
		var persistType = HelpEventsPersistence.PersistenceType.NeverReshow;
		// As in ShowImpl, the last def decides which list is used.
		foreach (var helpDefId in data.HelpDefIds)
		{
			var helpDef = DefinitionManager.Get<HelpDef>(helpDefId);
			if (helpDef == null)
			{
				DMDebug.LogError("DefinitionManager.Get<HelpDef>: can't find HelpDef for id:{0}", helpDefId);
				return false;
			}
			
			persistType = helpDef.TimeToResetEvent;
		}

		//find out what list we need to add the help event to.
		var list = Instance.mPersistence.GetShownEventList(persistType);
		list.Add(helpEvent.ToString());
		return true;
	}

	/// <summary>
	/// DEBUG: Set the given help event as being not shown in the persistent store.
	/// </summary>
	/// <param name="helpEvent"> The help event we are setting to being not shown. </param>
	public static void DEBUG_SetAsNotShown(HelpEvents helpEvent)
	{
		//Can't rely on HelpEventsPersistence.PersistenceType for this so we shall arbitrarily remove
		//the help event from anywhere we can find it among all our persistence types.
		if (Instance != null && Instance.mPersistence != null)
		{
			// List.Remove drops only the first match, so a recurrent event added several times may
			// still read as shown after one call.
			Instance.mPersistence.ShownEvents.Remove(helpEvent.ToString());
			Instance.mPersistence.ShownCampaignEvents.Remove(helpEvent.ToString());
			Instance.mPersistence.ShownResetOnLevelEndEvents.Remove(helpEvent.ToString());
		}
	}

	/// <summary>
	/// Register for set events needing help defs.
	/// </summary>
	private void OnLevelStart(System.Object sender, LevelFlowEventArgs e)
	{
		// Attached at every level start.
		if (StatsModel.GetStatsModel() != null)
		{
			StatsModel.GetStatsModel().StatsEvent += OnStatsEvent;
		}
	}

	/// <summary>
	/// When dealing with stats events.
	/// </summary>
	private void OnStatsEvent(System.Object sender, StatsEventArgs e)
	{
		//figure out what event was sent and try to show that help definition.
		switch (e.Type)
		{
		// Only these three stats events map to help events; all other types are ignored.
		case StatsEventTypes.AttackEnemyLeft:
			Show(HelpEvents.AlertedEnemiesIgnored);
			break;
		case StatsEventTypes.DossierCollected:
			Show(HelpEvents.PlayerDossier);
			break;
		case StatsEventTypes.FormulaCollected:
			Show(HelpEvents.PlayerFormula);
			break;
		}
	}

	/// <summary>
	/// Looks up the table of help events to help def ids and returns what (if anything) was found.
	/// </summary>
	/// <returns> Event data associated with the requested 'HelpEvent'. Returns null if 'HelpEvent' is not in table (sorry it's a weird method to wrap). </returns>
	private EventData FindEventData(HelpEvents helpEvent)
	{
		// Linear scan of mEventData. Returns null when the event has no row, which callers treat
		// as nothing to show.
		EventData data = null;
		
		//try to find the associated data.
		foreach (var tableData in mEventData)
		{
			if (tableData.HelpEvent == helpEvent)
			{
				data = tableData;
				break;
			}
		}

		return data;
	}
}
