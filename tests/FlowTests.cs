/*
 * Drives the game's level flow, state models and saves through a simulated engine and checks what
 * each reports. Each class builds a fresh world in its constructor. It resets the engine, points
 * persistent data at a new temporary folder, clears PlayerPrefs and registers scene names with a
 * builder called as each scene loads. It then creates the boot object, whose managers get the
 * definition tables made in code. FlowTests plays short levels by calling the flow,
 * PersistenceIntegrationFlowTests runs the game's own persistence check and compares what it logs,
 * and MissionResultsTests boots a host against a local server and drives the menus by taps. Time
 * moves only through Engine.Run, Engine.Frame or session waits, so the tests advance it after
 * calls whose effects need frames, such as scene loads and saves.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The level flow and the saved game state: a boot object with the game's Configuration,
// DefinitionManager, SaveDataManager and GameStateManager, the definitions the jobs read (levels,
// economy, score, help, achievements, files) made here, and scenes that are only names.
public class FlowTests
{
	/// <summary>
	/// Names handed to the scene builder, in load order; the first test expects Frontend followed
	/// by East1.
	/// </summary>
	readonly List<string> built = new List<string>();
	/// <summary>
	/// Arguments of each LevelStartEvent raised since the constructor subscribed; a test reads the
	/// last entry for the newest start.
	/// </summary>
	readonly List<LevelFlowEventArgs> starts = new List<LevelFlowEventArgs>();
	/// <summary>
	/// The GameStateManager on the boot object, kept for Save, LoadHandler and the two load calls.
	/// </summary>
	readonly GameStateManager states;
	readonly LevelFlow flow;
	/// <summary>
	/// Kept so tests can play these levels and compare the flow's answers with Assert.Same; the
	/// frontend definition stays local because no test names it.
	/// </summary>
	readonly LevelDef east1, east2, west1, finalEast, finalWest;

	/// <summary>
	/// xUnit constructs the class anew for each test, so this whole setup runs before every test.
	/// </summary>
	public FlowTests()
	{
		Engine.Reset();
		// A random folder name under the temp path gives each test its own save location, so a
		// later load cannot find files an earlier test wrote.
		Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "FlowTests", Path.GetRandomFileName());
		// Saves are also read from PlayerPrefs (the damaged-save test writes the SaveData1 key),
		// so clearing them keeps one test's save out of the next.
		PlayerPrefs.DeleteAll();
		// LoadLevel can only reach scenes named here; every SceneFile below must come down to one
		// of these names.
		Engine.Scenes.AddRange(new[] { "Frontend", "East1", "East2", "West1", "FinalEast", "FinalWest" });
		// Records each scene instead of building content; the flow tests need only the names.
		Engine.SceneBuilder = name => built.Add(name);

		LevelDef frontend = Level("FRONTEND", LevelDef.LevelTypes.None, "Frontend");
		frontend.InitialScene = true;
		// East1's SceneFile is a full asset path while the others are bare names; the first test
		// expects "East1" to be built and loaded, so the flow reduces the path to its scene name.
		// Its one goal is the Jump action.
		east1 = Level("EAST_1", LevelDef.LevelTypes.East, "Assets/Scenes/East1.unity", Goal("LevelGoalPlayerAction", "Jump"));
		east2 = Level("EAST_2", LevelDef.LevelTypes.East, "East2");
		// EAST_2 becomes the next East campaign level only once EAST_1 is won, as the win test
		// checks with GetNextCampaignLevel.
		east2.PreconditionLevel = "EAST_1";
		// WEST_1 has two goals; the countdown test sets and starts the timer of its LevelGoalTimer
		// goal itself.
		west1 = Level("WEST_1", LevelDef.LevelTypes.West, "West1", Goal("LevelGoalPlayerAction", "Crouch"), Goal("LevelGoalTimer", null));
		finalEast = Level("FINAL_EAST", LevelDef.LevelTypes.East, "FinalEast");
		// Both finals carry IsFinal; which one opens depends on the readiness of its side, as the
		// final-level test shows.
		finalEast.IsFinal = true;
		finalWest = Level("FINAL_WEST", LevelDef.LevelTypes.West, "FinalWest");
		finalWest.IsFinal = true;
		// Level tables go to the Configuration below, while the other tables go to the
		// DefinitionManager.
		LevelDefTable levels = ScriptableObject.CreateInstance<LevelDefTable>();
		levels.Definitions = new[] { frontend, east1, east2, west1, finalEast, finalWest };
		EconomyDefTable economy = ScriptableObject.CreateInstance<EconomyDefTable>();
		economy.Definitions = new[] { new EconomyDef { Identifier = "ECONOMY_PRODUCTION", LevelScoreToReadinessReduction = 0.01f, MaxReadinessReduction = 30 } };

		HelpDefTable help = ScriptableObject.CreateInstance<HelpDefTable>();
		help.Definitions = new[] { new HelpDef { Identifier = "HELP_DIALOG_GAME_RADIO_01" } };
		ScoreDefTable score = ScriptableObject.CreateInstance<ScoreDefTable>();
		// Three stats events carry scores: a sabotage is 100, a destroyed camera 50 and a headshot
		// 30. ShotFired has no definition, so it adds nothing to any score.
		score.Definitions = new[]
		{
			new ScoreDef { Identifier = "SCORE_SABOTAGE", ScoreCategory = ScoreCategories.StatsEvent, ScoreEvent = StatsEventTypes.Sabotage, Value = 100 },
			new ScoreDef { Identifier = "SCORE_CAMERA", ScoreCategory = ScoreCategories.StatsEvent, ScoreEvent = StatsEventTypes.CameraDestroyed, Value = 50 },
			new ScoreDef { Identifier = "SCORE_HEADSHOT", ScoreCategory = ScoreCategories.StatsEvent, ScoreEvent = StatsEventTypes.HeadShot, Value = 30 },
		};
		// ACH_ON_TARGET needs three counted events and shows progress, so one counted event reads
		// as 1/3; ACH_SABOTEUR has no count.
		AchievementDefTable achievements = ScriptableObject.CreateInstance<AchievementDefTable>();
		achievements.Definitions = new[]
		{
			new AchievementDef { Identifier = "ACH_ON_TARGET", EventCount = 3, ShowProgress = true },
			new AchievementDef { Identifier = "ACH_SABOTEUR" },
		};
		// One completed file and its two pieces, all in the AK47 blueprint category; the set total
		// counts only the two pieces.
		CollectableFileDefTable files = ScriptableObject.CreateInstance<CollectableFileDefTable>();
		files.Definitions = new[]
		{
			File("BLUEPRINT_AK47", PickupDef.Types.CompletedFile),
			File("BLUEPRINT_AK47_A", PickupDef.Types.CollectableFile),
			File("BLUEPRINT_AK47_B", PickupDef.Types.CollectableFile),
		};

		// Built inactive so the managers do not wake until their fields and tables are set; Unity
		// defers Awake on components of an inactive object until it is activated.
		GameObject boot = new GameObject("Boot");
		boot.SetActive(false);
		Configuration configuration = boot.AddComponent<Configuration>();
		configuration.InitialState = ScriptableObject.CreateInstance<ConfigurationState>();
		configuration.InitialState.LevelDefinitionTables = new[] { levels };
		configuration.InitialState.NewGameDefaults = ScriptableObject.CreateInstance<PersistenceDefaults>();
		DefinitionManager definitions = boot.AddComponent<DefinitionManager>();
		definitions.DefinitionTables = new DefinitionTable[] { economy, help, score, achievements, files };
		SaveDataManager saveData = boot.AddComponent<SaveDataManager>();
		states = boot.AddComponent<GameStateManager>();
		states.Testing = true;
		boot.SetActive(true);
		// Keeps the managers alive across the Frontend and level loads the tests make.
		Object.DontDestroyOnLoad(boot);
		// The three SetInstance calls come after activation, so each manager has woken with its
		// tables before it is registered.
		definitions.SetInstance();
		saveData.SetInstance();
		states.SetInstance();

		// Loads the initial scene as the game would; LevelFlow.Instance is read only after this.
		Application.LoadLevel("Frontend");
		// The frontend asks for the sign-in, which starts the services the save load waits for.
		SocialManager.instance.WaitUntilSignedIn(signedIn => { });
		flow = LevelFlow.Instance;
		flow.LevelStartEvent += (sender, args) => starts.Add(args);
		// One simulated second lets the frontend finish starting; the first test expects Frontend
		// mode with IsModeInitialized already true.
		Engine.Run(1f);
	}

	/// <summary>
	/// Builds a level definition; the goals array is stored as given and is empty when no goals are
	/// listed.
	/// </summary>
	static LevelDef Level(string id, LevelDef.LevelTypes type, string scene, params LevelDef.GoalData[] goals)
	{
		return new LevelDef { Identifier = id, LevelType = type, SceneFile = scene, Goals = goals };
	}

	static CollectableFileDef File(string id, PickupDef.Types type)
	{
		return new CollectableFileDef { Identifier = id, Type = type, FileType = CollectableFileTypes.Blueprint, Category = "AK47" };
	}

	/// <summary>
	/// GoalType names a goal class that the tests later look up by type through FindGoal, and
	/// Parameter is read as that goal's setting, such as the action name.
	/// </summary>
	static LevelDef.GoalData Goal(string type, string parameter)
	{
		return new LevelDef.GoalData { GoalType = type, Parameter = parameter };
	}

	/// <summary>
	/// Loading and starting a level takes frames, so the helper gives it a simulated second before
	/// the test checks the flow.
	/// </summary>
	void Play(LevelDef level)
	{
		flow.LoadLevel(level);
		Engine.Run(1f);
	}

	/// <summary>
	/// Ending a level loads the frontend scene again; the run lets that load finish.
	/// </summary>
	void EndLevel()
	{
		flow.EndLevel();
		Engine.Run(1f);
	}

	/// <summary>
	/// After Play, the flow is in Level mode and Active, a campaign has begun, and the level's
	/// goals were built from its GoalData; NextLevel stays null because nothing was queued.
	/// </summary>
	[Fact]
	public void LoadLevelLoadsItsSceneAndStartsTheLevelWithItsGoals()
	{
		Assert.Equal(LevelFlowModes.Frontend, flow.Mode);
		Assert.True(flow.IsModeInitialized);

		Play(east1);

		Assert.Equal(new[] { "Frontend", "East1" }, built);
		Assert.Equal("East1", Application.loadedLevelName);
		Assert.Equal(LevelFlowModes.Level, flow.Mode);
		Assert.Equal(LevelFlowStates.Active, flow.State);
		Assert.Equal(LevelFlowModes.Level, starts[starts.Count - 1].CurrentMode);
		Assert.Same(east1, flow.CurrentLevel);
		Assert.Null(flow.NextLevel);
		Assert.True(flow.IsLevelStarted(east1));
		Assert.Equal(LevelFlowCampaignStates.Active, flow.CampaignState);
		// The "Jump" parameter string becomes the Actions.Jump value of the built goal.
		Assert.Equal(LevelGoalPlayerAction.Actions.Jump, LevelGoalManager.Instance.FindGoal<LevelGoalPlayerAction>().Action);
	}

	[Fact]
	public void MeetingTheGoalsWinsAndEndLevelReturnsToTheFrontendWithTheResult()
	{
		Play(east1);
		bool won = false;
		// Subscribed after Play, so only the win raised below can set won.
		flow.LevelSuccessEvent += (sender, args) => won = args.CompleteType == LevelCompleteType.Success;

		// Crouch is not east1's goal action, so the level stays incomplete; only Jump meets it.
		LevelGoalPlayerAction.ActionStarted(null, LevelGoalPlayerAction.Actions.Crouch);
		Assert.False(flow.IsCurrentLevelComplete);
		LevelGoalPlayerAction.ActionStarted(null, LevelGoalPlayerAction.Actions.Jump);

		Assert.True(won);
		Assert.Equal(LevelFlowStates.Complete, flow.State);
		Assert.True(flow.IsLevelCompleted(east1));
		// Winning the first level of the campaign moves LevelIndex from 0 to 1.
		Assert.Equal(1, flow.LevelIndex);

		EndLevel();

		Assert.Equal("Frontend", Application.loadedLevelName);
		Assert.Equal(LevelFlowModes.Frontend, flow.Mode);
		Assert.Equal(LevelFlowStates.Active, flow.State);
		Assert.Same(east1, flow.PreviousLevel);
		Assert.Equal(LevelCompleteType.Success, flow.CurrentLevelCompleteType);
		Assert.Equal(LevelFlowCampaignStates.Active, flow.CampaignState);
		Assert.Same(east2, flow.GetNextCampaignLevel(LevelDef.LevelTypes.East));
		// Once won, EAST_1 is no longer available, while EAST_2, whose precondition is EAST_1, is
		// next on the East side.
		Assert.False(flow.IsLevelAvailable(east1));
		Assert.Equal(1, GameStateManager.statsModel.GetTotal(StatsEventTypes.LevelsCompleted));
	}

	[Fact]
	public void TheCountdownRunningOutFailsTheLevelAndTheNextLoadStartsANewCampaign()
	{
		Play(east1);
		LevelGoalPlayerAction.ActionStarted(null, LevelGoalPlayerAction.Actions.Jump);
		EndLevel();
		Play(west1);
		bool failed = false;
		flow.LevelFailEvent += (sender, args) => failed = true;

		LevelTimer timer = LevelGoalManager.Instance.FindGoal<LevelGoalTimer>().Timer;
		// Two seconds on the clock: after 1.5 s there is no failure yet, and after 2.5 s in all
		// the time has run out.
		timer.SetTime(2f);
		timer.Activate();
		Engine.Run(1.5f);
		Assert.False(failed);
		Engine.Run(1f);

		Assert.True(failed);
		Assert.Equal(LevelCompleteType.Failure, flow.CurrentLevelCompleteType);
		// A failure completes the campaign, and east2 stops being available even though its
		// precondition east1 was won.
		Assert.Equal(LevelFlowCampaignStates.Complete, flow.CampaignState);
		Assert.False(flow.IsLevelAvailable(east2));

		EndLevel();
		Assert.Equal(LevelFlowModes.Frontend, flow.Mode);
		// With the campaign over, the East side starts again at east1.
		Assert.Same(east1, flow.GetNextCampaignLevel(LevelDef.LevelTypes.East));

		Play(east1);
		Assert.Equal(LevelFlowCampaignStates.Active, flow.CampaignState);
		// Playing east1 now starts a new campaign: LevelIndex is back at 0, west1 no longer counts
		// as started and no previous level is kept.
		Assert.Equal(0, flow.LevelIndex);
		Assert.False(flow.IsLevelStarted(west1));
		Assert.Null(flow.PreviousLevel);
	}

	[Fact]
	public void QuitAbortsTheLevelAndTheCampaignAndAbortCampaignResetsIt()
	{
		Play(east1);
		flow.QuitLevel();
		Engine.Run(1f);

		Assert.Equal("Frontend", Application.loadedLevelName);
		Assert.Equal(LevelCompleteType.Abort, flow.CurrentLevelCompleteType);
		Assert.Equal(LevelFlowCampaignStates.Complete, flow.CampaignState);
		Assert.True(flow.IsLevelStarted(east1));
		Assert.False(flow.IsLevelCompleted(east1));

		flow.AbortCampaign();
		Assert.Equal(LevelFlowCampaignStates.New, flow.CampaignState);
		Assert.False(flow.IsLevelStarted(east1));
		Assert.True(flow.IsLevelAvailable(east1));
	}

	[Fact]
	public void TheFinalLevelOpensOnTheFiveLaunchPlanDocumentsAtTheSideReadiestToLaunchAndWinningItCompletesTheCampaign()
	{
		// Full readiness alone opens no final.
		flow.GetOperationStatusForType(LevelDef.LevelTypes.East).Readiness = LevelOperation.MaxReadiness;
		Assert.Null(flow.GetAvailableFinalCampaignLevel());
		// Possesses one LaunchPlan piece per pass, LAUNCH_PLAN_DOCUMENTS times
		// LAUNCH_PLAN_PIECES_PER_DOCUMENT in all; the identifiers only need to differ.
		for (int piece = 0; piece < PlayerInventoryModel.LAUNCH_PLAN_DOCUMENTS * PlayerInventoryModel.LAUNCH_PLAN_PIECES_PER_DOCUMENT; piece++)
		{
			GameStateManager.playerInventoryModel.Possess(new CollectableFileDef { Identifier = "LAUNCH_PLAN_PART_" + piece, Type = PickupDef.Types.CollectableFile, FileType = CollectableFileTypes.LaunchPlan });
		}
		// With every piece held, FINAL_EAST opens because East is at full readiness, and
		// FINAL_WEST stays closed until West also reaches MaxReadiness.
		Assert.Same(finalEast, flow.GetAvailableFinalCampaignLevel());
		Assert.False(flow.IsLevelAvailable(finalWest));
		flow.GetOperationStatusForType(LevelDef.LevelTypes.West).Readiness = LevelOperation.MaxReadiness;
		Assert.True(flow.IsLevelAvailable(finalWest));
		// The Tutorial type has no operation status.
		Assert.Null(flow.GetOperationStatusForType(LevelDef.LevelTypes.Tutorial));

		Play(finalEast);
		// Winning a final completes the campaign, after which no final is offered.
		flow.SetLevelSuccess(LevelCompleteType.Success);

		Assert.True(flow.IsCampaignComplete);
		Assert.Null(flow.GetAvailableFinalCampaignLevel());
	}

	[Fact]
	public void TheLevelTimerCountsDownShowsOnTheHudExtendsAndExpires()
	{
		GameObject level = new GameObject("Level");
		LevelTimer timer = level.AddComponent<LevelTimer>();
		int expired = 0;
		timer.TimerExpiredEvent += (sender, args) => expired++;
		LevelTimerDisplay display = level.AddComponent<LevelTimerDisplay>();
		display.textMesh = level.AddComponent<TextMesh>();
		timer.SetTime(10.5f);
		timer.Activate();
		Engine.Run(2f);

		// 10.5 s minus 2 s leaves 8.5 s, compared to one decimal place; the display shows whole
		// seconds, so 8.5 reads as 00:08.
		Assert.Equal(8.5f, timer.TimeRemaining, 1);
		Assert.Equal("00:08", display.textMesh.text);

		// During the 1 s delay the countdown stops: halfway through, DelayProgress is 0.5, and
		// when the delay ends 8.5 s still remain.
		timer.Delay(1f, false);
		Engine.Run(0.5f);
		Assert.True(timer.IsDelayed);
		Assert.Equal(0.5f, timer.DelayProgress, 1);
		Engine.Run(0.5f);
		Assert.Equal(8.5f, timer.TimeRemaining, 1);

		GameObject player = new GameObject("Player");
		player.tag = "Player";
		CharacterController body = player.AddComponent<CharacterController>();
		LevelTimerExtender extender = new GameObject("Checkpoint").AddComponent<LevelTimerExtender>();
		// The tagged player's controller enters the checkpoint twice, yet the time grows by
		// ExtraTime only once.
		extender.SendMessage("OnTriggerEnter", body);
		extender.SendMessage("OnTriggerEnter", body);
		Assert.Equal(8.5f + extender.ExtraTime, timer.TimeRemaining, 1);

		// Thirty more seconds exceed the remaining time; the expiry event fires exactly once,
		// leaving the timer finished and inactive.
		Engine.Run(30f);
		Assert.Equal(1, expired);
		Assert.True(timer.IsFinished);
		Assert.False(timer.IsActive);
	}

	[Fact]
	public void ACutsceneRunsItsStepsAndTheirActionsInOrder()
	{
		GameObject door = new GameObject("Door");
		GameObject cutsceneObject = new GameObject("Cutscene");
		// Built inactive so nothing of the cutscene runs until both steps are its children.
		cutsceneObject.SetActive(false);
		LevelCutscene cutscene = cutsceneObject.AddComponent<LevelCutscene>();
		AddStep(cutsceneObject, 1f, door, false, 0.5f);
		AddStep(cutsceneObject, 1f, door, true, 0.5f);
		cutsceneObject.SetActive(true);

		Engine.Run(0.3f);
		Assert.Same(cutscene, LevelCutscene.ActiveCutscene);
		Assert.True(door.activeSelf);
		Engine.Run(0.5f);
		Assert.False(door.activeSelf);
		Engine.Run(0.9f);
		Assert.True(door.activeSelf);
		Engine.Run(0.5f);
		Assert.Null(LevelCutscene.ActiveCutscene);
	}

	/// <summary>
	/// Each step is a child object with a duration and one ActivateObjects action; normalizedTime
	/// is the fraction of that step's duration at which the target takes the given state.
	/// </summary>
	static void AddStep(GameObject cutscene, float duration, GameObject target, bool active, float at)
	{
		GameObject stepObject = new GameObject("Step");
		stepObject.transform.parent = cutscene.transform;
		stepObject.AddComponent<LevelCutsceneStep>().Duration = duration;
		LevelCutsceneAction_ActivateObjects action = stepObject.AddComponent<LevelCutsceneAction_ActivateObjects>();
		action.objectsToTrigger = new[]
		{
			new LevelCutsceneAction_ActivateObjects.ActivateGameObject { gameObject = target, activationState = active, normalizedTime = at }
		};
	}

	[Fact]
	public void StatsCountEveryEventAndCampaignAndLevelCountsOnlyInALevel()
	{
		StatsModel stats = GameStateManager.statsModel;
		List<StatsEventArgs> events = new List<StatsEventArgs>();
		stats.StatsEvent += (sender, args) => events.Add(args);

		stats.AddEvent(StatsEventTypes.ShotFired, 2);
		Play(east1);
		stats.AddEvent(StatsEventTypes.ShotFired, 1);
		stats.AddEvent(StatsEventTypes.ShotHit, 1);

		Assert.Equal(3, stats.GetTotal(StatsEventTypes.ShotFired));
		Assert.Equal(1, stats.GetCurrentCampaign(StatsEventTypes.ShotFired));
		Assert.Equal(1, stats.GetCurrentLevel(StatsEventTypes.ShotFired));
		Assert.Equal(33, stats.TotalAccuracy);
		Assert.Equal(new[] { 2, 3, 1 }, new[] { events[0].TotalEvents, events[1].TotalEvents, events[2].TotalEvents });
	}

	[Fact]
	public void ScoreAddsEachEventByItsDefinitionAndTheLevelIntoTheCampaign()
	{
		Play(east1);
		StatsModel stats = GameStateManager.statsModel;
		ScoreModel score = GameStateManager.scoreModel;
		stats.AddEvent(StatsEventTypes.Sabotage, 2);
		stats.AddEvent(StatsEventTypes.CameraDestroyed, 1);
		stats.AddEvent(StatsEventTypes.HeadShot, 1);
		stats.AddEvent(StatsEventTypes.ShotFired, 5);

		// Two sabotages at 100, a camera at 50 and a headshot at 30 give 280; the five shots score
		// nothing. Only the headshot counts toward the kill score, 30.
		Assert.Equal(280, score.CurrentLevelScore);
		Assert.Equal(30, score.CurrentLevelKillScore);
		Assert.Equal(100, score.GetScoreForEvent(StatsEventTypes.Sabotage));

		// The level is won so its score moves: after EndLevel the 280 is both the last level score
		// and the campaign's, and the level score restarts at 0.
		LevelGoalPlayerAction.ActionStarted(null, LevelGoalPlayerAction.Actions.Jump);
		EndLevel();

		Assert.Equal(280, score.LastLevelScore);
		Assert.Equal(280, score.CurrentCampaignScore);
		Assert.Equal(0, score.CurrentLevelScore);
	}

	[Fact]
	public void AHelpEventIsRecordedWhenShownAndNotShownTwice()
	{
		HelpEventsModel help = GameStateManager.helpEventsModel;
		Assert.False(HelpEventsModel.IsShown(HelpEvents.EnemyRadio));

		HelpEventsModel.Show(HelpEvents.EnemyRadio);
		Assert.True(HelpEventsModel.IsShown(HelpEvents.EnemyRadio));
		// A second Show adds nothing, so the persisted list holds the event's name once.
		HelpEventsModel.Show(HelpEvents.EnemyRadio);

		HelpEventsPersistence shown = (HelpEventsPersistence)help.PersistenceState;
		Assert.Equal(new[] { "EnemyRadio" }, shown.ShownEvents);
	}

	[Fact]
	public void SavingWritesEveryModelToPlayerPrefsAndLoadingRestoresThem()
	{
		Play(east1);
		GameStateManager.statsModel.AddEvent(StatsEventTypes.EnemyKilled, 4);
		LevelGoalPlayerAction.ActionStarted(null, LevelGoalPlayerAction.Actions.Jump);
		EndLevel();
		HelpEventsModel.Show(HelpEvents.EnemyRadio);
		GameStateManager.settingsStateModel.SoundVolume = 0.25f;
		states.Save();
		// Half a second lets the save finish before the state is changed.
		Engine.Run(0.5f);

		GameStateManager.statsModel.AddEvent(StatsEventTypes.EnemyKilled, 10);
		GameStateManager.helpEventsModel.ResetAllPerLevelEvents();
		((HelpEventsPersistence)GameStateManager.helpEventsModel.PersistenceState).ShownEvents.Clear();
		GameStateManager.settingsStateModel.SoundVolume = 1f;
		// Resets the campaign so the restored Active state, LevelIndex 1 and previous level can
		// only come from the save.
		flow.AbortCampaign();
		GameStateResult loaded = GameStateResult.Fail;
		states.LoadHandler += result => loaded = result;
		states.LoadSettingsFromDisk(true);
		Engine.Run(1f);

		Assert.Equal(GameStateResult.Success, loaded);
		Assert.Equal(4, GameStateManager.statsModel.GetTotal(StatsEventTypes.EnemyKilled));
		Assert.True(HelpEventsModel.IsShown(HelpEvents.EnemyRadio));
		Assert.Equal(0.25f, GameStateManager.settingsStateModel.SoundVolume);
		Assert.Equal(LevelFlowCampaignStates.Active, flow.CampaignState);
		Assert.Equal(1, flow.LevelIndex);
		Assert.True(flow.IsLevelCompleted(east1));
		Assert.Same(east1, flow.PreviousLevel);
	}

	[Fact]
	public void ADamagedSaveLoadsAsFailedAndLeavesTheStateReset()
	{
		Play(east1);
		LevelGoalPlayerAction.ActionStarted(null, LevelGoalPlayerAction.Actions.Jump);
		EndLevel();
		// A truncated JSON string under the SaveData1 key cannot be parsed; the load then reports
		// Fail and leaves the campaign New with east1 not completed, rather than the won state
		// from before.
		PlayerPrefs.SetString("SaveData1", "{\"Shared\": [1, 2");
		// Starts at Success so that only the load handler can turn it into Fail.
		GameStateResult loaded = GameStateResult.Success;
		states.LoadHandler += result => loaded = result;

		states.LoadGameStateFromDisk();
		Engine.Run(1f);

		Assert.Equal(GameStateResult.Fail, loaded);
		Assert.Equal(LevelFlowCampaignStates.New, flow.CampaignState);
		Assert.False(flow.IsLevelCompleted(east1));
	}

	[Fact]
	public void AchievementsReportTheirProgressToTheSocialService()
	{
		// Reading the instance and running a frame before play gets the manager running before the
		// stats events arrive.
		AchievementManager manager = AchievementManager.instance;
		Engine.Frame();
		Play(east1);
		GameStateManager.statsModel.AddEvent(StatsEventTypes.Total, 2);
		GameStateManager.statsModel.AddEvent(StatsEventTypes.Sabotage, 2);
		LevelGoalPlayerAction.ActionStarted(null, LevelGoalPlayerAction.Actions.Jump);
		EndLevel();
		// CompletedLevels gets LevelIndex, which is 1 after the win; against ACH_ON_TARGET's
		// EventCount of 3 that is the reported progress of 1/3, compared to three decimals.
		AchievementManager.CompletedLevels(flow.LevelIndex);

		SocialManager social = SocialManager.instance;
		Assert.True(social.IsAchievementComplete("ACH_SABOTEUR"));
		Assert.Equal(1f / 3f, social.GetAchievementProgress("ACH_ON_TARGET"), 3);
	}

	[Fact]
	public void CollectingTheFilesOfASetMarksThemFoundAndTheSetComplete()
	{
		CollectableFileModel files = GameStateManager.collectableFileModel;
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		// Blueprint set 0 has two pieces; the completed file is not counted.
		Assert.Equal(2, files.GetSetTotal(CollectableFileTypes.Blueprint, 0));

		// Holding piece B marks pickup 1 found and leaves pickup 0, piece A, unfound; the set
		// counts as complete only once both are held.
		inventory.Possess(CollectableFileDef.Get("BLUEPRINT_AK47_B"));
		Assert.False(files.IsPickupFound(CollectableFileTypes.Blueprint, 0, 0));
		Assert.True(files.IsPickupFound(CollectableFileTypes.Blueprint, 0, 1));
		Assert.False(files.IsSetComplete(CollectableFileTypes.Blueprint, 0));

		inventory.Possess(CollectableFileDef.Get("BLUEPRINT_AK47_A"));
		Assert.Equal(2, files.GetSetFound(CollectableFileTypes.Blueprint, 0));
		Assert.True(files.IsSetComplete(CollectableFileTypes.Blueprint, 0));
	}
}

// The game's persistence integration check (Persistence_Integration.RunTests) played through the
// level flow: the boot object as in FlowTests, the check's levels, items, blueprints and AI made
// here, and a game level scene holding the player.
public class PersistenceIntegrationFlowTests
{
	/// <summary>
	/// Every line the engine logs, in order; the check's results are read from here.
	/// </summary>
	readonly List<string> log = new List<string>();

	/// <summary>
	/// Same boot as FlowTests, plus a logger and a scene builder that puts a player into every
	/// scene except Frontend.
	/// </summary>
	public PersistenceIntegrationFlowTests()
	{
		Engine.Reset();
		Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "FlowTests", Path.GetRandomFileName());
		PlayerPrefs.DeleteAll();
		Engine.Log = line => log.Add(line);
		Engine.Scenes.AddRange(new[] { "Frontend", "IntegGame", "IntegGame2" });
		Engine.SceneBuilder = BuildScene;

		LevelDef frontend = new LevelDef { Identifier = "FRONTEND", SceneFile = "Frontend", InitialScene = true };
		LevelDef game = new LevelDef { Identifier = "INTEG_LEVELFLOW_GAME", LevelType = LevelDef.LevelTypes.East, SceneFile = "IntegGame", Hidden = true };
		// The first game level is hidden, and the second becomes available only after the first is
		// won.
		LevelDef game2 = new LevelDef { Identifier = "INTEG_LEVELFLOW_GAME_2", LevelType = LevelDef.LevelTypes.East, SceneFile = "IntegGame2", PreconditionLevel = "INTEG_LEVELFLOW_GAME" };
		LevelDefTable levels = ScriptableObject.CreateInstance<LevelDefTable>();
		levels.Definitions = new[] { frontend, game, game2 };
		EconomyDefTable economy = ScriptableObject.CreateInstance<EconomyDefTable>();
		// Money starts at 0, and a won mission adds 250.
		economy.Definitions = new[] { new EconomyDef { Identifier = "ECONOMY_PRODUCTION", InitialMoney = 0, MissionSuccessMoneyBonus = 250 } };
		ScoreDefTable score = ScriptableObject.CreateInstance<ScoreDefTable>();
		// Each enemy killed scores 20.
		score.Definitions = new[] { new ScoreDef { Identifier = "SCORE_KILL", ScoreCategory = ScoreCategories.StatsEvent, ScoreEvent = StatsEventTypes.EnemyKilled, Value = 20 } };
		GunDefTable guns = ScriptableObject.CreateInstance<GunDefTable>();
		// Pistols and AK47s; PLAYER_AK1 is the one locked gun and GUARD_AK1 the one gun that is
		// not persistent.
		guns.Definitions = new[]
		{
			Gun("PLAYER_PISTOL_02", AmmoTypes.Pistol, true, false),
			Gun("PLAYER_PISTOL_03", AmmoTypes.Pistol, true, false),
			Gun("GUARD_AK1", AmmoTypes.AK47, false, false),
			Gun("PLAYER_AK1", AmmoTypes.AK47, true, true),
			Gun("PLAYER_AK47", AmmoTypes.AK47, true, false),
		};
		// The pickup prefab stays inactive and survives scene loads, so it still exists when the
		// check's levels load.
		GameObject filePrefab = new GameObject("FilePickup");
		filePrefab.SetActive(false);
		filePrefab.AddComponent<CollectableFilePickup>();
		Object.DontDestroyOnLoad(filePrefab);
		CollectableFileDefTable files = ScriptableObject.CreateInstance<CollectableFileDefTable>();
		// Both blueprint pieces and their completed file unlock PLAYER_AK1, give the research
		// dossier and require research.
		files.Definitions = new[]
		{
			Blueprint("BLUEPRINT_AK47_TEST_A", PickupDef.Types.CompletedFile, filePrefab),
			Blueprint("BLUEPRINT_AK47_TEST_A_01", PickupDef.Types.CollectableFile, filePrefab),
			Blueprint("BLUEPRINT_AK47_TEST_A_02", PickupDef.Types.CollectableFile, filePrefab),
			new CollectableFileDef { Identifier = "RESEARCH_AK47_TEST_A", Type = PickupDef.Types.CompletedFile, FileType = CollectableFileTypes.Dossier, Category = "RESEARCH_AK47_TEST_A" },
		};

		GameObject boot = new GameObject("Boot");
		boot.SetActive(false);
		Configuration configuration = boot.AddComponent<Configuration>();
		configuration.InitialState = ScriptableObject.CreateInstance<ConfigurationState>();
		configuration.InitialState.LevelDefinitionTables = new[] { levels };
		configuration.InitialState.NewGameDefaults = ScriptableObject.CreateInstance<PersistenceDefaults>();
		// A new game starts with these ammo slots and possesses PLAYER_AK47.
		configuration.InitialState.NewGameDefaults.Ammo = new[] { new AmmoStore.Slot(AmmoTypes.Pistol, -1, -1), new AmmoStore.Slot(AmmoTypes.AK47, 0, 60) };
		configuration.InitialState.NewGameDefaults.Inventory = new[] { "PLAYER_AK47" };
		DefinitionManager definitions = boot.AddComponent<DefinitionManager>();
		definitions.DefinitionTables = new DefinitionTable[] { economy, score, guns, files };
		SaveDataManager saveData = boot.AddComponent<SaveDataManager>();
		GameStateManager states = boot.AddComponent<GameStateManager>();
		states.Testing = true;
		boot.SetActive(true);
		Object.DontDestroyOnLoad(boot);
		definitions.SetInstance();
		saveData.SetInstance();
		states.SetInstance();
		// Makes the current economy read the table registered just above.
		EconomyDef.ForceUpdateCurrentEconomy();

		Application.LoadLevel("Frontend");
		// The frontend asks for the sign-in, which starts the services the save load waits for.
		SocialManager.instance.WaitUntilSignedIn(signedIn => { });
		// The frontend's objects ask for the level flow as the scene starts.
		Assert.NotNull(LevelFlow.Instance);
		Engine.Run(1f);
	}

	static GunDef Gun(string id, AmmoTypes ammo, bool persistent, bool locked)
	{
		return new GunDef { Identifier = id, AmmoType = ammo, IsPersistent = persistent, IsLocked = locked, IsSelectable = true, Slot = InventorySlot.Weapon };
	}

	static CollectableFileDef Blueprint(string id, PickupDef.Types type, GameObject prefab)
	{
		return new CollectableFileDef
		{
			Identifier = id, Type = type, FileType = CollectableFileTypes.Blueprint, Category = "AK47_TEST_A",
			PrefabTemplate = prefab, ItemUnlocks = new[] { "PLAYER_AK1" }, ItemPossesseds = new[] { "RESEARCH_AK47_TEST_A" }, IsResearchRequired = true
		};
	}

	/// <summary>
	/// Frontend stays empty; each game scene gets a tagged player with an Inventory and a
	/// PlayerController.
	/// </summary>
	static void BuildScene(string name)
	{
		if (name != "Frontend")
		{
			GameObject player = new GameObject("Player");
			player.tag = "Player";
			player.AddComponent<Inventory>();
			player.AddComponent<PlayerController>();
		}
	}

	// The check runs to its end. What it reports wrong is only what the first-commit code it checks
	// cannot give (each line below, with the first-commit code that decides it):
	// - "Money in PlayerInventoryModel" (the ValidateLocalBank_* phases) reads the same
	//   PlayerInventoryModel.Money as ValidatePlayerMoney in the same phase, expecting 1000/1350 where
	//   ValidatePlayerMoney expects 0/100: one of the two fails in every phase (ValidateMoney,
	//   Persistence_Integration.cs:1077); no model keeps a bank of money in the level flow (AgencyBankModel has no caller).
	// - LastScore inside a level: ScoreModel sets LastLevelScore only in OnLevelEnd (ScoreModel.cs:496),
	//   and a level not won keeps none of its score (:480-484).
	// - AK47 ammo: 60 at a new campaign's level start, but 0 after ResetState, cannot come from the
	//   defaults' ammo (AmmoStore.Reset gives both the same count); it comes from the default gun filling
	//   the store to its maximum (PlayerInventoryModel.OnPossessed), and AmmoStore.AddAmmo clamps to that
	//   maximum, so 60 + 30 stays 60 (level 2's 75 and the end's 90 miss by the same 30).
	// - Player money after a win: PlayerInventoryModel.OnLevelEnd keeps the level's money and adds the
	//   economy's MissionSuccessMoneyBonus (:806, :831).
	// - After the loss: PlayerInventoryModel.OnLevelEnd reconciles every end but Abort (:806), so item 2,
	//   the equip, the money and the research file of level 2 stay, the bank takes the file
	//   (LocalBankModel.UpdateFromPlayer) and the set researched again unlocks the item.
	static readonly string[] firstCommitContradictions =
	{
		"Money in PlayerInventoryModel. Got 0 expected 1000.",
		"LastScore. Got 0 expected 40.",
		"AmmoCount for AK47. Got 60 expected 90.",
		"Money in PlayerInventoryModel. Got 100 expected 1000.",
		"LastScore. Got 0 expected 40.",
		"Money in PlayerInventoryModel. Got 0 expected 1000.",
		"LastScore. Got 0 expected 20.",
		"AmmoCount for AK47. Got 60 expected 90.",
		"Money in PlayerInventoryModel. Got 100 expected 1000.",
		"Player Money. Got 350 expected 0.",
		"AmmoCount for AK47. Got 60 expected 90.",
		"Money in PlayerInventoryModel. Got 350 expected 1350.",
		"LastScore. Got 20 expected 60.",
		"Player Money. Got 450 expected 100.",
		"AmmoCount for AK47. Got 45 expected 75.",
		"Money in PlayerInventoryModel. Got 450 expected 1350.",
		"LastScore. Got 0 expected 60.",
		"IsItemPossessed state for GunDef. Got True expected False.",
		"IsEquipped state for GunDef. Got True expected False.",
		"Player Money. Got 450 expected 0.",
		"IsUnlocked state for GunDef. Got True expected False.",
		"AmmoCount for AK47. Got 60 expected 90.",
		"IsCollected state in LocalBank. Got True expected False.",
		"Money in PlayerInventoryModel. Got 450 expected 1350.",
	};

	/// <summary>
	/// The check object stays inactive until its AIPrefab is set, and the prefab survives the
	/// check's scene loads; ten simulated seconds let the check run to its end.
	/// </summary>
	[Fact]
	public void ThePersistenceIntegrationCheckPlaysThroughTwoLevels()
	{
		GameObject testObject = new GameObject("PersistenceIntegration");
		testObject.SetActive(false);
		Persistence_Integration check = testObject.AddComponent<Persistence_Integration>();
		check.AIPrefab = new GameObject("Guard");
		Object.DontDestroyOnLoad(check.AIPrefab);
		testObject.SetActive(true);
		Engine.Run(10f);

		Assert.Contains("Persistence_Integration: All tests complete.", log);
		// Each failure is logged with a fixed prefix; stripping it leaves the message, and the
		// list must match the expected one in count and in order.
		List<string> failed = log.FindAll(line => line.StartsWith("Error: Persistence_Integration: Invalid "))
			.ConvertAll(line => line.Substring("Error: Persistence_Integration: Invalid ".Length));
		Assert.Equal(firstCommitContradictions, failed);
	}
}

// The results after a mission, as the game shows them: the host's boot scene (with the backend
// stand-in on 127.0.0.1) run to the main menu, the tutorial done, the west mission started from
// the mission select and the loadout, won, and its results shown in the frontend.
public class MissionResultsTests : System.IDisposable
{
	/// <summary>
	/// Collects the text of the panels the host shows; the asserts search it.
	/// </summary>
	readonly StringWriter shown = new StringWriter();
	readonly Server.GameServer server;
	readonly Session session;

	/// <summary>
	/// One instance per test, with Dispose stopping the server after it, so each test boots its own
	/// host; eight seconds bring the boot to the main menu.
	/// </summary>
	public MissionResultsTests()
	{
		Engine.Reset();
		server = BootTests.StartServer();
		session = BootTests.BootHost(server, shown);
		session.Run("wait 8");
	}

	public void Dispose()
	{
		BootTests.StopHost(server);
	}

	// From the main menu, with the tutorial won, to the west mission.
	void StartWestMission()
	{
		// Array.Find returns the first level of the Tutorial type, which is then completed
		// directly as won.
		LevelDef tutorial = System.Array.Find(DefinitionManager.GetDefinitions<LevelDef>(), level => level.LevelType == LevelDef.LevelTypes.Tutorial);
		LevelFlow.Instance.DebugCompleteLevel(tutorial, true);
		HelpEventsModel.Instance.SetAsShown(HelpEvents.MissionSelectMenuThreatLevel);
		session.Run("tap Play");
		// The mission select asks the backend for a rival first; its spinner shows until the reply (real time).
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (GameObject.Find("LoadingIndicator") != null && clock.Elapsed < System.TimeSpan.FromSeconds(15))
		{
			session.Run("frames 1");
			System.Threading.Thread.Sleep(1);
		}
		session.Run("wait 3");
		session.Run("tap West");
		// The first Start leaves the mission select for the loadout and the second starts the
		// mission; the six-second wait lets the level reach Active.
		session.Run("tap Start");
		session.Run("wait 2");
		session.Run("tap Start");
		session.Run("wait 6");
		Assert.Equal(LevelFlowStates.Active, LevelFlow.Instance.State);
	}

	// The mission is won; the level ends in the frontend's results.
	void WinMission()
	{
		// Wins straight through the flow; ten seconds carry it through the level end back to the
		// frontend.
		LevelFlow.Instance.SetLevelSuccess(LevelCompleteType.Success);
		session.Run("wait 10");
		Assert.Equal(LevelFlowModes.Frontend, LevelFlow.Instance.Mode);
	}

	[Fact]
	public void BeatingTheRivalsScoreShowsItsBannerWithTheResults()
	{
		// A friend a little above the player: the mission select makes them the rival.
		server.PostScore(server.AddPlayer("psn", "Near", "Near Friend"), ScoreModel.GetLeaderboardIdForDifficulty(CampaignDifficulty.Normal), 50);
		SocialServicePSN.instance.friends.Add("Near");
		StartWestMission();
		Assert.True(GameStateManager.scoreModel.HasRival);
		// One kill event, with a new Guard object as its source, is recorded during the mission.
		GameStateManager.statsModel.AddEvent(StatsEventTypes.EnemyKilled, 1, new GameObject("Guard"));
		WinMission();
		Assert.True(GameStateManager.passportsModel.HasRivalPassport());

		// Continue skips the count to its end, where the banner names the rival; it shows once, and
		// Continue then moves on.
		session.Run("tap Continue");
		Assert.Contains("panel RivalBeatBannerPanel: YOU BEAT YOUR RIVAL Near Friend", shown.ToString());
		session.Run("wait 3");
		Assert.Null(GameObject.Find("RivalBeatBannerPanel"));
		// The text length at this point marks where later output starts, so the check below sees
		// only panels shown afterwards.
		int banner = shown.ToString().Length;
		session.Run("wait 3");
		Assert.DoesNotContain("panel RivalBeatBannerPanel", shown.ToString().Substring(banner));
	}

	[Fact]
	public void PiecesThatCompleteALaunchPlanDocumentShowItsBannerWithTheResults()
	{
		// The first document's five pieces (a mission's loot), all found in this mission.
		CollectableFileDefTable plans = ScriptableObject.CreateInstance<CollectableFileDefTable>();
		plans.Definitions = System.Array.ConvertAll(new[] { "A", "B", "C", "D", "E" }, piece => new CollectableFileDef
		{
			Identifier = "LAUNCHPLAN_1_" + piece,
			Type = PickupDef.Types.CollectableFile,
			FileType = CollectableFileTypes.LaunchPlan,
		});
		// Added before the mission starts, so the definitions hold the five pieces by the time
		// they are possessed.
		DefinitionManager.Instance.AddTable(plans);
		StartWestMission();
		foreach (CollectableFileDef piece in plans.Definitions)
		{
			GameStateManager.playerInventoryModel.Possess(piece);
		}
		WinMission();

		// Continue skips the count, then shows the launch data: the pieces fill the document in
		// turn, and the banner names it.
		session.Run("tap Continue");
		session.Run("tap Continue");
		session.Run("wait 5");
		Assert.Contains("panel LaunchDataCompleteBannerPanel: LAUNCH PLAN DOCUMENT 1 COMPLETE", shown.ToString());
		session.Run("wait 3");
		Assert.Null(GameObject.Find("LaunchDataCompleteBannerPanel"));

		// Continue goes on to the briefing, which raises the document's narrative.
		session.Run("tap Continue");
		session.Run("wait 1");
		Assert.Contains("panel NarrativePanel: The first launch document is complete.", shown.ToString());
	}
}
