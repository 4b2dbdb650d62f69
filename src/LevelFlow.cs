using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the game between the frontend and its levels, and the campaign they make up. Loading a
/// level saves the game state, loads the level's scene, waits for its rooms to spawn and starts
/// the level (GameStateManager.StartLevel and the start event). The level's result (goals met,
/// the player's death, the countdown run out, quit) is set with SetLevelSuccess; EndLevel then
/// ends it (GameStateManager.EndLevel), moves the campaign on and goes back to the frontend.
/// LevelFlow is one of GameStateManager's saved models; its state is a LevelPersistence.
/// </summary>
public class LevelFlow : PersistentModel
{
	private static LevelFlow sInstance;
	private static bool sTightMonoHeap;

	/// <summary>
	/// The level flow, made by GameStateManager (as its model) the first time it is asked for.
	/// Null without a GameStateManager.
	/// </summary>
	public static LevelFlow Instance
	{
		get
		{
			if (sInstance == null && GameStateManager.IsInitialized)
			{
				sInstance = GameStateManager.levelFlow;
			}
			return sInstance;
		}
	}

	/// <summary>
	/// On a tight heap, the garbage left by one scene is collected before the next one loads.
	/// </summary>
	public static void SetTightMonoHeapStatus(bool tight)
	{
		sTightMonoHeap = tight;
	}

	private LevelPersistence mPersistence = new LevelPersistence();
	private Dictionary<string, string> mLevelNames = new Dictionary<string, string>();
	private List<LevelFlowEventHandler> mLevelStartHandlers = new List<LevelFlowEventHandler>();
	private string mLoadingScene;
	private bool mSaveAborted;

	public event LevelFlowEventHandler LevelStartEvent;
	public event LevelFlowEventHandler LevelEndEvent;
	public event LevelFlowEventHandler LevelSpawnedEvent;
	public event LevelFlowEventHandler LevelSuccessEvent;
	public event LevelFlowEventHandler LevelFailEvent;
	public event LevelFlowEventHandler FrontendEndEvent;

	public LevelFlowModes Mode { get; private set; }
	public LevelFlowStates State { get; private set; }

	/// <summary>
	/// Set once the first scene has started in its mode.
	/// </summary>
	public bool IsModeInitialized { get; private set; }

	public LevelFlowCampaignStates CampaignState { get { return mPersistence.CampaignState; } }
	public bool IsCampaignComplete { get { return mPersistence.CampaignState == LevelFlowCampaignStates.Complete; } }
	public int LevelIndex { get { return mPersistence.LevelIndex; } }

	/// <summary>
	/// The level being loaded or played.
	/// </summary>
	public LevelDef CurrentLevel { get { return mPersistence.CurrentLevel; } }

	/// <summary>
	/// The level played before the current one in this campaign; in the frontend, the level just
	/// played. Null at the start of a campaign.
	/// </summary>
	public LevelDef PreviousLevel { get { return mPersistence.PreviousLevel; } }

	/// <summary>
	/// The level being loaded, until it starts.
	/// </summary>
	public LevelDef NextLevel { get { return mPersistence.NextLevel; } }

	public LevelCompleteType CurrentLevelCompleteType { get { return mPersistence.CurrentLevelCompleteType; } }

	public bool IsCurrentLevelComplete
	{
		get { return Mode == LevelFlowModes.Level && mPersistence.CurrentLevelCompleteType != LevelCompleteType.None; }
	}

	/// <summary>
	/// The threat level the current level starts at: its side's threat when it was loaded.
	/// </summary>
	public float CurrentInitialThreatLevel { get { return mPersistence.CurrentInitialThreatLevel; } }

	public OperationDef CurrentOperationDef { get { return GetOperationDef(CurrentLevel); } }
	public ObjectRandomizationDef CurrentRandomizationDef { get { return mPersistence.CurrentRandomization; } }
	public RewardDef CurrentRewardDef { get { return mPersistence.CurrentReward; } }

	/// <summary>
	/// Computers placed in the current level: one for each piece of launch data its reward holds.
	/// </summary>
	public int CurrentNumComputers
	{
		get { return mPersistence.CurrentReward != null ? mPersistence.CurrentReward.NumLaunchData : 0; }
	}

	#region PersistentModel

	public override Type PersistenceType { get { return typeof(LevelPersistence); } }

	public override Persistence PersistenceState
	{
		get { return mPersistence; }
		protected set { mPersistence = (LevelPersistence)value; }
	}

	/// <summary>
	/// The campaign is not played on a copy: what happens in a level (its start, its result, the
	/// campaign it ends) stands whatever the result.
	/// </summary>
	public override void OnLevelStart()
	{
	}

	public override void OnLevelEnd(LevelCompleteType completeType, bool reconcile)
	{
	}

	public override void OnCampaignStart(int campaignDifficulty, PersistenceDefaults defaults)
	{
		mPersistence.ResetCampaign(campaignDifficulty);
		mLevelNames.Clear();
	}

	#endregion
	#region MonoBehaviour

	public void Awake()
	{
		if (sInstance == null)
		{
			sInstance = this;
		}
	}

	public void Start()
	{
		if (sInstance == this && !IsModeInitialized)
		{
			// The scene the game was started in: a level's scene is played as that level, any
			// other is the frontend.
			LevelDef level = LevelDef.GetFromSceneName(Application.loadedLevelName);
			if (level != null && !level.InitialScene)
			{
				mPersistence.CurrentLevel = level;
				Mode = LevelFlowModes.Level;
				OnLevelSceneLoaded();
			}
			else
			{
				OnFrontendSceneLoaded();
			}
		}
	}

	public void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	public void OnLevelWasLoaded(int index)
	{
		// Rooms and character scenes are loaded additively by the level itself; only the scene
		// this flow asked for moves it on.
		if (mLoadingScene == null || Application.loadedLevelName != mLoadingScene)
		{
			return;
		}
		mLoadingScene = null;

		if (Mode == LevelFlowModes.Level)
		{
			OnLevelSceneLoaded();
		}
		else
		{
			OnFrontendSceneLoaded();
		}
	}

	#endregion
	#region Events

	/// <summary>
	/// Calls handler at each scene start (frontend or level) from now on, and at once if the scene
	/// has already started.
	/// </summary>
	public void RegisterStartEvent(LevelFlowEventHandler handler)
	{
		RegisterLevelStartEvent(handler, false);
	}

	/// <summary>
	/// As RegisterStartEvent; a handler that does not persist (that of an object of the level) is
	/// dropped when the level ends. Persistent handlers are those of objects kept across scenes.
	/// </summary>
	public void RegisterLevelStartEvent(LevelFlowEventHandler handler, bool persistent = false)
	{
		LevelStartEvent -= handler;
		LevelStartEvent += handler;
		if (!persistent)
		{
			mLevelStartHandlers.Add(handler);
		}

		if (IsModeInitialized && State != LevelFlowStates.Loading && State != LevelFlowStates.Saving)
		{
			handler(this, CreateEventArgs());
		}
	}

	public void DeRegisterStartEvent(LevelFlowEventHandler handler)
	{
		LevelStartEvent -= handler;
		mLevelStartHandlers.Remove(handler);
	}

	public void DeRegisterLevelStartEvent(LevelFlowEventHandler handler)
	{
		DeRegisterStartEvent(handler);
	}

	private LevelFlowEventArgs CreateEventArgs()
	{
		return new LevelFlowEventArgs(Mode, State, mPersistence.CurrentLevelCompleteType);
	}

	private void Raise(LevelFlowEventHandler handlers)
	{
		if (handlers != null)
		{
			handlers(this, CreateEventArgs());
		}
	}

	#endregion
	#region Level load, start and end

	/// <summary>
	/// Saves the game and loads the level. A campaign that is over is started again; a new one
	/// becomes active.
	/// </summary>
	public void LoadLevel(LevelDef level)
	{
		if (level == null || !level.IsValidSceneFile())
		{
			DMDebug.LogError("LevelFlow: Cannot load level {0}: no scene.", level);
			return;
		}
		if (State == LevelFlowStates.Saving || State == LevelFlowStates.Loading)
		{
			DMDebug.LogError("LevelFlow: Cannot load level {0} while loading {1}.", level, mPersistence.NextLevel);
			return;
		}

		if (mPersistence.CampaignState == LevelFlowCampaignStates.Complete)
		{
			GameStateManager.Instance.StartCampaign(mPersistence.CampaignDifficulty, null);
		}
		if (mPersistence.CampaignState == LevelFlowCampaignStates.New)
		{
			mPersistence.CampaignState = LevelFlowCampaignStates.Active;
		}

		if (Mode == LevelFlowModes.Frontend)
		{
			Raise(FrontendEndEvent);
		}

		// What the level is played with is fixed now and saved with the rest of the state, which
		// the level's scene loads back.
		LevelOperation operation = GetOperationStatusForType(level.LevelType);
		mPersistence.NextLevel = level;
		mPersistence.CurrentLevel = level;
		mPersistence.CurrentLevelCompleteType = LevelCompleteType.None;
		mPersistence.CurrentReward = operation != null ? operation.NextReward : null;
		mPersistence.CurrentInitialThreatLevel = operation != null ? operation.Threat : LevelOperation.MinThreat;
		mPersistence.CurrentRandomization = DefinitionManager.Instance != null ? ObjectRandomizationManager.SelectRandomDef(level.LevelType) : null;

		Mode = LevelFlowModes.Level;
		StartCoroutine(SaveAndLoadScene(level.SceneName));
	}

	/// <summary>
	/// Loads the next level of the campaign, on the side of the level last played if it has one.
	/// </summary>
	public void LoadNextLevel()
	{
		LevelDef next = null;
		if (PreviousLevel != null)
		{
			next = GetNextCampaignLevel(PreviousLevel.LevelType);
		}
		if (next == null)
		{
			next = GetNextCampaignLevel();
		}
		LoadLevel(next);
	}

	/// <summary>
	/// Stops waiting for the save before a scene load (the save is being reconciled with the
	/// server) and loads the scene now.
	/// </summary>
	public void AbortLevelLoad()
	{
		if (State == LevelFlowStates.Saving)
		{
			mSaveAborted = true;
		}
	}

	private IEnumerator SaveAndLoadScene(string sceneName)
	{
		State = LevelFlowStates.Saving;
		mSaveAborted = false;
		GameStateManager.Instance.Save();
		while (GameStateManager.Instance.IsPending && !mSaveAborted)
		{
			yield return null;
		}

		State = LevelFlowStates.Loading;
		if (sTightMonoHeap)
		{
			GC.Collect();
		}
		mLoadingScene = sceneName;
		Application.LoadLevel(sceneName);
	}

	private void OnLevelSceneLoaded()
	{
		State = LevelFlowStates.Loading;
		IsModeInitialized = true;
		GameStateManager.Instance.Frontend = false;
		GameStateManager.Instance.InitializeScene();
		StartCoroutine(StartLevelRoutine());
	}

	private IEnumerator StartLevelRoutine()
	{
		// A procedural level spawns its rooms over several frames; the scene's state is loaded
		// back first.
		while (GameStateManager.Instance.IsPending ||
			(SingletonMonoBehaviour<ProceduralLevelManager>.initialized && !SingletonMonoBehaviour<ProceduralLevelManager>.instance.IsLevelSpawned))
		{
			yield return null;
		}
		// A procedural level applies its goals once its rooms are in; any other level has them
		// applied here.
		if (!SingletonMonoBehaviour<ProceduralLevelManager>.initialized && mPersistence.CurrentLevel != null)
		{
			mPersistence.CurrentLevel.ApplyGoals();
		}
		// The level plays on its own copy of the loaded state: the characters are spawned, and the
		// player, once it has started, takes its loadout, skills and ammo from that copy.
		GameStateManager.Instance.StartLevel();
		Raise(LevelSpawnedEvent);
		yield return null;

		PlayerController player = FindObjectOfType(typeof(PlayerController)) as PlayerController;
		if (player != null)
		{
			player.ApplyGameState();
		}
		LevelDef level = mPersistence.CurrentLevel;
		if (level != null && !mPersistence.StartedLevels.Contains(level.Identifier))
		{
			mPersistence.StartedLevels.Add(level.Identifier);
		}
		mPersistence.NextLevel = null;
		State = LevelFlowStates.Active;
		Raise(LevelStartEvent);
	}

	private void OnFrontendSceneLoaded()
	{
		Mode = LevelFlowModes.Frontend;
		State = LevelFlowStates.Active;
		IsModeInitialized = true;
		GameStateManager.Instance.Frontend = true;
		GameStateManager.Instance.InitializeScene();
		Raise(LevelStartEvent);
	}

	/// <summary>
	/// Sets how the level being played ends (once): success completes it and moves the campaign
	/// on, failure ends the campaign, as does quitting. The level keeps running until EndLevel.
	/// </summary>
	public void SetLevelSuccess(LevelCompleteType completeType)
	{
		if (Mode != LevelFlowModes.Level || State != LevelFlowStates.Active || completeType == LevelCompleteType.None)
		{
			return;
		}

		State = LevelFlowStates.Complete;
		CompleteLevel(mPersistence.CurrentLevel, completeType);

		switch (completeType)
		{
			case LevelCompleteType.Success:
				Raise(LevelSuccessEvent);
				break;
			case LevelCompleteType.Failure:
				Raise(LevelFailEvent);
				break;
		}
	}

	/// <summary>
	/// Quits the level being played: it ends as aborted, and so does the campaign.
	/// </summary>
	public void QuitLevel()
	{
		if (Mode != LevelFlowModes.Level)
		{
			return;
		}
		SetLevelSuccess(LevelCompleteType.Abort);
		EndLevel();
	}

	/// <summary>
	/// Ends the level (aborted if it has no result yet), ends a campaign that is over, saves and
	/// returns to the frontend, where the result is shown.
	/// </summary>
	public void EndLevel()
	{
		if (Mode != LevelFlowModes.Level || State == LevelFlowStates.Saving || State == LevelFlowStates.Loading)
		{
			return;
		}
		if (State == LevelFlowStates.Active)
		{
			SetLevelSuccess(LevelCompleteType.Abort);
		}

		GameStateManager.Instance.EndLevel(mPersistence.CurrentLevelCompleteType);
		Raise(LevelEndEvent);
		if (mPersistence.CampaignState == LevelFlowCampaignStates.Complete)
		{
			GameStateManager.Instance.EndCampaign();
		}

		mPersistence.PreviousLevel = mPersistence.CurrentLevel;
		mPersistence.CurrentLevel = null;

		// Handlers of the level's objects go with the level.
		foreach (LevelFlowEventHandler handler in mLevelStartHandlers)
		{
			LevelStartEvent -= handler;
		}
		mLevelStartHandlers.Clear();

		Mode = LevelFlowModes.Frontend;
		StartCoroutine(SaveAndLoadScene(GetFrontendSceneName()));
	}

	/// <summary>
	/// The frontend's scene: that of the initial-scene level, or the first scene of the build.
	/// </summary>
	private static string GetFrontendSceneName()
	{
		foreach (LevelDef level in DefinitionManager.GetDefinitions<LevelDef>())
		{
			if (level.InitialScene && level.IsValidSceneFile())
			{
				return level.SceneName;
			}
		}
		string[] scenes = Configuration.Instance.InitialState.GetSceneFiles();
		return scenes.Length > 0 ? System.IO.Path.GetFileNameWithoutExtension(scenes[0]) : null;
	}

	/// <summary>
	/// Records the level's result in the campaign. A success completes the level, counts a mission
	/// won and moves the operations on; winning the final level, failing or quitting ends the
	/// campaign.
	/// </summary>
	private void CompleteLevel(LevelDef level, LevelCompleteType completeType)
	{
		mPersistence.CurrentLevelCompleteType = completeType;
		if (completeType == LevelCompleteType.Success)
		{
			if (level != null && !mPersistence.CompletedLevels.Contains(level.Identifier))
			{
				mPersistence.CompletedLevels.Add(level.Identifier);
			}
			mPersistence.LevelIndex++;
			UpdateOperations(level);
			if (level != null && level.IsFinal)
			{
				mPersistence.CampaignState = LevelFlowCampaignStates.Complete;
			}
		}
		else
		{
			mPersistence.CampaignState = LevelFlowCampaignStates.Complete;
		}
	}

	#endregion
	#region Campaign

	/// <summary>
	/// Ends the campaign under way and starts a new one at the same difficulty.
	/// </summary>
	public void AbortCampaign()
	{
		GameStateManager.Instance.EndCampaign();
		GameStateManager.Instance.StartCampaign(mPersistence.CampaignDifficulty, null);
	}

	public void UnlockCampaignDifficulty(int difficulty)
	{
		mPersistence.UnlockedDifficulty = Mathf.Max(mPersistence.UnlockedDifficulty, difficulty);
	}

	public bool IsLevelStarted(LevelDef level)
	{
		return level != null && mPersistence.StartedLevels.Contains(level.Identifier);
	}

	public bool IsLevelCompleted(LevelDef level)
	{
		return level != null && mPersistence.CompletedLevels.Contains(level.Identifier);
	}

	/// <summary>
	/// A level can be played when the campaign is not over, it is not hidden or completed, its
	/// precondition level is completed, and, for a final level, the player holds every launch plan
	/// document and no other side is readier to launch than its side.
	/// </summary>
	public bool IsLevelAvailable(LevelDef level)
	{
		return mPersistence.CampaignState != LevelFlowCampaignStates.Complete && IsLevelOpen(level);
	}

	private bool IsLevelOpen(LevelDef level)
	{
		if (level == null || level.Hidden || level.InitialScene || IsLevelCompleted(level))
		{
			return false;
		}
		if (DMString.IsSpecified(level.PreconditionLevel) && !mPersistence.CompletedLevels.Contains(level.PreconditionLevel))
		{
			return false;
		}
		if (level.IsFinal)
		{
			PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
			if (inventory == null || inventory.GetPossessedLaunchPlanDocumentCount() < PlayerInventoryModel.LAUNCH_PLAN_DOCUMENTS)
			{
				return false;
			}
			LevelOperation operation = GetOperationStatusForType(level.LevelType);
			foreach (LevelDef other in DefinitionManager.GetDefinitions<LevelDef>())
			{
				if (other.IsFinal && other.LevelType != level.LevelType && GetOperationStatusForType(other.LevelType).Readiness > operation.Readiness)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// The first level (in definition order) that can be played next, of any type.
	/// </summary>
	public LevelDef GetNextCampaignLevel()
	{
		return GetNextCampaignLevel(LevelDef.LevelTypes.Undefined);
	}

	/// <summary>
	/// The first level of the type that can be played next, final levels aside. When the campaign
	/// is over, the level a new campaign would start with.
	/// </summary>
	public LevelDef GetNextCampaignLevel(LevelDef.LevelTypes levelType)
	{
		bool newCampaign = mPersistence.CampaignState == LevelFlowCampaignStates.Complete;
		foreach (LevelDef level in DefinitionManager.GetDefinitions<LevelDef>())
		{
			if (level.IsFinal || (levelType != LevelDef.LevelTypes.Undefined && level.LevelType != levelType))
			{
				continue;
			}
			if (newCampaign ? (!level.Hidden && !level.InitialScene && DMString.IsUnspecified(level.PreconditionLevel)) : IsLevelOpen(level))
			{
				return level;
			}
		}
		return null;
	}

	/// <summary>
	/// The final level the launch plan documents have opened, if any.
	/// </summary>
	public LevelDef GetAvailableFinalCampaignLevel()
	{
		foreach (LevelDef level in DefinitionManager.GetDefinitions<LevelDef>())
		{
			if (level.IsFinal && IsLevelAvailable(level))
			{
				return level;
			}
		}
		return null;
	}

	/// <summary>
	/// The operation of a campaign side (East, West, Mobile), made when first asked for; null for
	/// other level types.
	/// </summary>
	public LevelOperation GetOperationStatusForType(LevelDef.LevelTypes levelType)
	{
		if (levelType != LevelDef.LevelTypes.East && levelType != LevelDef.LevelTypes.West && levelType != LevelDef.LevelTypes.Mobile)
		{
			return null;
		}
		foreach (LevelOperation operation in mPersistence.Operations)
		{
			if (operation.LevelType == levelType)
			{
				return operation;
			}
		}
		LevelOperation created = new LevelOperation(levelType);
		created.NextReward = SelectReward(created);
		mPersistence.Operations.Add(created);
		return created;
	}

	/// <summary>
	/// After a win: the side played loses launch readiness by the level's score and keeps the
	/// threat it ended at; every other side's readiness and threat rise by its operation's rates.
	/// Each side then draws the reward of its next mission.
	/// </summary>
	private void UpdateOperations(LevelDef level)
	{
		LevelOperation played = level != null ? GetOperationStatusForType(level.LevelType) : null;
		if (played != null)
		{
			ScoreModel score = GameStateManager.scoreModel;
			if (score != null && EconomyDef.currentEconomy != null)
			{
				played.Readiness += ScoreModel.ConvertLevelScoreToReadinessReduction(score.CurrentLevelScore);
			}
			ThreatMeter threatMeter = FindObjectOfType(typeof(ThreatMeter)) as ThreatMeter;
			if (threatMeter != null)
			{
				played.Threat = Mathf.FloorToInt(threatMeter.CurrentThreatValue);
			}
		}

		foreach (LevelOperation operation in mPersistence.Operations)
		{
			if (operation != played)
			{
				OperationDef operationDef = GetOperationDef(GetNextCampaignLevel(operation.LevelType));
				if (operationDef != null)
				{
					operation.Readiness += operationDef.BaseReadinessChange;
					operation.Threat += operationDef.ThreatChangeOnSkip;
				}
			}
			operation.Readiness = Mathf.Clamp(operation.Readiness, 0, LevelOperation.MaxReadiness);
			operation.Threat = Mathf.Clamp(operation.Threat, LevelOperation.MinThreat, LevelOperation.MaxThreat);
			operation.NextReward = SelectReward(operation);
		}
	}

	private static RewardDef SelectReward(LevelOperation operation)
	{
		if (Configuration.Instance == null || Configuration.Instance.InitialState == null)
		{
			return null;
		}
		return RewardDef.SelectRandomRewardWithinCategory(RewardCategory.RC_None, operation.Threat, operation.LevelType);
	}

	private static OperationDef GetOperationDef(LevelDef level)
	{
		if (level == null || DMString.IsUnspecified(level.OperationDefinition))
		{
			return null;
		}
		return DefinitionManager.Get<OperationDef>(level.OperationDefinition);
	}

	/// <summary>
	/// Fixes the name the level is shown with while it is selected and played.
	/// </summary>
	public void SetLevelName(LevelDef level)
	{
		if (level != null)
		{
			mLevelNames[level.Identifier] = StringTable.GetEntry(level.Identifier);
		}
	}

	public string GetLevelName(LevelDef level)
	{
		if (level == null)
		{
			return string.Empty;
		}
		string name;
		if (!mLevelNames.TryGetValue(level.Identifier, out name))
		{
			name = StringTable.GetEntry(level.Identifier);
		}
		return name;
	}

	public int GetPossessedLaunchPlanPieceCountForDocument(int document)
	{
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		return inventory != null ? inventory.GetPossessedLaunchPlanPieceCountForDocument(document) : 0;
	}

	#endregion
	#region Debug

	/// <summary>
	/// Plays the level to the given result without loading it (debug menus).
	/// </summary>
	public void DebugCompleteLevel(LevelDef level, bool success)
	{
		if (level == null)
		{
			return;
		}
		if (mPersistence.CampaignState == LevelFlowCampaignStates.Complete)
		{
			GameStateManager.Instance.StartCampaign(mPersistence.CampaignDifficulty, null);
		}
		mPersistence.CampaignState = LevelFlowCampaignStates.Active;
		if (!mPersistence.StartedLevels.Contains(level.Identifier))
		{
			mPersistence.StartedLevels.Add(level.Identifier);
		}
		CompleteLevel(level, success ? LevelCompleteType.Success : LevelCompleteType.Failure);
		mPersistence.PreviousLevel = level;
	}

	public void DebugCompleteNextLevel(bool success)
	{
		DebugCompleteNextLevel(DebugGetNextLevelType(), success);
	}

	/// <summary>
	/// Plays the next level of the type to the given result; false if there is none.
	/// </summary>
	public bool DebugCompleteNextLevel(LevelDef.LevelTypes levelType, bool success)
	{
		LevelDef level = GetNextCampaignLevel(levelType);
		if (level == null)
		{
			return false;
		}
		DebugCompleteLevel(level, success);
		return true;
	}

	public LevelDef.LevelTypes DebugGetNextLevelType()
	{
		LevelDef level = GetNextCampaignLevel();
		return level != null ? level.LevelType : LevelDef.LevelTypes.Undefined;
	}

	public void DebugStartCampaign(int difficulty)
	{
		GameStateManager.Instance.StartCampaign(difficulty, null);
	}

	#endregion
}
