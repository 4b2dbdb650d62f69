/*
 * Launches the game's persistence layer and moves save data between in-memory models, local save
 * slots and a remote game-state service. Each persistent model is found or created through the
 * object registry and serialized into a JSON list of a header plus one typed chunk per model.
 * Settings models go into one string; shared and platform-local models go into a dictionary keyed
 * by platform name, which is encoded as the game-state disk image. Loads run the settings slot and
 * then the game-state slot, then optionally contact the server; saves run settings, then game
 * state, then optionally an upload, each step started from the previous step's completion
 * callback. One task/subtask pair and a few queued-intent flags carry state across those
 * callbacks, and HandleTaskComplete ends the task and notifies models and handlers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

/// <summary>
/// GameStateManager is used to launch the application
/// and also to manage an application's save game state.
/// </summary>
public class GameStateManager : MonoBehaviour, IGameStateManager, IService
{
    /// <summary>
    /// Gates Log and the verbose diagnostic blocks; LogWarning and LogError print regardless of
    /// this flag.
    /// </summary>
    private static bool VERBOSE = false;
    
    /// <summary>
    /// Global Application State
    /// </summary>
    private enum GameStateScene
    {
        /// <summary>
        /// StartLevel moves any non-Level value to Level and EndLevel moves only Level to Global,
        /// so each level hook is broadcast once per transition even if the callers repeat.
        /// </summary>
        Invalid,        // The state hasn't been set yet.
        Global,         // Global state is valid for.
        Level,          // Level state is valid for.
    }

    /// <summary>
    /// The outer operation in progress. StartTask only replaces it while it is Idle, so the first
    /// task to start keeps ownership until EndTask, and HandleTaskComplete picks its Save or Load
    /// branch from it.
    /// </summary>
    private enum GameStateTask
    {
        Idle,
        Load,
        Save,
    }
    
    /// <summary>
    /// Unlike the task, the subtask is overwritten by every StartTask call, even when the task is
    /// busy; IsPending reads only this value.
    /// </summary>
    private enum GameStateSubTask
    {
        Idle,
        LoadingFromMemory,
        LoadingFromDisk,
        LoadingFromServer,
        SavingToMemory,
        SavingToDisk,
        SavingToServer,
    }

    /// <summary>
    /// Cast to int and used as the slot id for every SaveDataManager call, so Settings is slot 0
    /// and GameState is slot 1.
    /// </summary>
    private enum SaveDataSlot
    {
        Settings,
        GameState,
    }

    /// <summary>
    /// Key of the human-readable summary inside the game-state dictionary, next to the platform
    /// keys. Full serializations write it, and ParseDescription reads it back from downloaded JSON.
    /// </summary>
    public static string DESCRIPTION_KEY = "Description";

    /// <summary>
    /// Dictionary key whose value holds the serialized shared models; every other platform key
    /// holds only local models.
    /// </summary>
    public static string SHARED_PLATFORM_NAME = "Shared";
    
    /// <summary>
    /// Written into each header by SerializeModels.
    /// </summary>
    public const int SaveFormatVersion = 1;
    
    /// <summary>
    /// Every chunk after the header is a table holding both of these keys; DeserializeModels
    /// rejects the whole save if either is missing.
    /// </summary>
    public const string SaveChunkTypeKey = "ChunkType";
    public const string SaveChunkDataKey = "ChunkData";

    // Models Saved with Settings file.
    private static Type[] SettingsModels = { typeof( SettingsStateModel ) };

    // Models shared between platforms.
    private static Type[] SharedGameStateModels = { typeof( SharedStateModel ), typeof( LocalBankModel ), typeof( StatsModel ), typeof( PassportsModel ), typeof( HelpEventsModel ) };

    // Models local to the platform.
    private static Type[] LocalGameStateModels = { typeof( LevelFlow ), typeof( ScoreModel ), typeof( PlayerInventoryModel ), typeof( PlayerSkillsModel ), typeof( AmmoStoreModel), typeof( AssemblyUsageModel ) };

    /// <summary>
    /// Lazily built cache of shared types followed by local types. Model hooks walk it in that
    /// order, so shared models always hear an event before local ones.
    /// </summary>
    private static Type[] mAllGameStateModels = null;
    
    // Hooking up all state for one player only for now.
    private static int PLAYER_ID = DMObjectRegistry.HashIdentifier( "Player 1" );
    
    /// <summary>
    /// Always the first element of a serialized list, built fresh on each SerializeModels call.
    /// </summary>
    [Serializable]    
    class SaveHeader : Persistence
    {
        public int Version;
        public string Date;
        public int Sequence;
        /// <summary>
        /// Counts the header too: serializing the five shared model types stores 6.
        /// </summary>
        public int NumStates;
    }
    
    /// <summary>
    /// Null when the configuration or its initial state is missing, and that null is passed on to
    /// model reset, campaign and missing-data hooks.
    /// </summary>
    public PersistenceDefaults Defaults
    {
        get { return Configuration.Instance != null && Configuration.Instance.InitialState != null ? Configuration.Instance.InitialState.NewGameDefaults : null; }
    }
    
    public bool IsPersistent { get { return true; } }

    /// <summary>
    /// Assigned only by SetInstance and cleared by OnDestroy; Awake never sets it, so the static
    /// model accessors return null until SetInstance is called.
    /// </summary>
    static public GameStateManager Instance { get; protected set; }
    static public GameStateManager InstanceComponent { get { return Instance; } }
    static public bool IsInitialized { get { return InstanceComponent != null; } }

    #region ModelSingletons

    /// <summary>
    /// Each static accessor returns null before SetInstance. After that it goes through a cached
    /// instance property that finds or creates the model under the single player id.
    /// </summary>
    static public SettingsStateModel settingsStateModel { get { return IsInitialized ? InstanceComponent.settingsStateModelInternal : null; } }

    static public SharedStateModel sharedStateModel { get { return IsInitialized ? InstanceComponent.sharedStateModelInternal : null; } }
    static public LocalBankModel localBankStateModel { get { return IsInitialized ? InstanceComponent.localBankStateModelInternal : null; } }
    static public StatsModel statsModel { get { return IsInitialized ? InstanceComponent.statsModelInternal : null; } }
    static public PassportsModel passportsModel { get { return IsInitialized ? InstanceComponent.passportsModelInternal : null; } }
    static public HelpEventsModel helpEventsModel { get { return IsInitialized ? InstanceComponent.helpEventsModelInternal : null; } }
    
    static public LevelFlow levelFlow { get { return IsInitialized ? InstanceComponent.levelFlowInternal : null; } }
    static public ScoreModel scoreModel { get { return IsInitialized ? InstanceComponent.scoreModelInternal : null; } }
    static public PlayerInventoryModel playerInventoryModel { get {  return IsInitialized ? InstanceComponent.playerInventoryModelInternal : null; } }
    static public PlayerSkillsModel playerSkillsModel { get {  return IsInitialized ? InstanceComponent.playerSkillsModelInternal : null; } }
    static public AmmoStoreModel ammoStoreModel { get { return IsInitialized ? InstanceComponent.ammoStoreModelInternal : null; } }
    static public AssemblyUsageModel assemblyUsageStateModel { get {  return IsInitialized ? InstanceComponent.assemblyUsageStateModelInternal : null; } }

    /// <summary>
    /// Goes through its own lookup, which bypasses GetModelInstance and its player id.
    /// </summary>
    static public CollectableFileModel collectableFileModel { get { return IsInitialized ? InstanceComponent.collectableFileModelInternal : null; } }
 
    #endregion

    /// <summary>
    /// Returns the static array itself, not a copy.
    /// </summary>
    static public Type[] GetModelTypesForSettings() { return SettingsModels; }

    /// <summary>
    /// With five shared and six local types this yields eleven entries: shared at indices 0 to 4
    /// and local at 5 to 10.
    /// </summary>
    static public Type[] GetModelTypesForGameState()
    {
        if ( mAllGameStateModels == null )
        {
            mAllGameStateModels = new Type[ SharedGameStateModels.Length + LocalGameStateModels.Length ];
            Array.Copy( SharedGameStateModels, 0, mAllGameStateModels, 0, SharedGameStateModels.Length );
            Array.Copy( LocalGameStateModels, 0, mAllGameStateModels, SharedGameStateModels.Length, LocalGameStateModels.Length );
        }
        return mAllGameStateModels;
    }

    #region Public Methods

    /// <summary>
    /// Called with the settings result after each settings-slot load, before any queued game-state
    /// load begins.
    /// </summary>
    public GameStateHandler SettingsLoadHandler { get; set; }
    /// <summary>
    /// Called from HandleTaskComplete whenever a Save task ends, including failure and offline
    /// results.
    /// </summary>
    public GameStateHandler SaveHandler { get; set; }
    /// <summary>
    /// Called only when a Load task ends outside the settings phase; settings-only completions do
    /// not reach it.
    /// </summary>
    public GameStateHandler LoadHandler { get; set; }

    /// <summary>
    /// Chooses the launch path in InitializeScene. It also decides whether a successful disk save
    /// goes on to upload to the server, since OnSaveDataComplete never synchronizes when this is
    /// false.
    /// </summary>
    public bool Frontend;
    public bool IsFrontend { get { return Frontend; } }
    
    /// <summary>
    /// True from Awake until the first Load task that completes outside the settings phase.
    /// </summary>
    public bool IsLaunching { get; protected set; }             // Set to true if this is the load from our saved state.
    public bool IsLoaded { get { return !IsLaunching; } }       // Set to true after we're loaded.
    public bool IsSettingsLoaded { get; protected set; }        // Set to true after we've loaded settings..
    
    /// <summary>
    /// True while any subtask is set; LoadAfterSocialServices polls this to wait for the settings
    /// load.
    /// </summary>
    public bool IsPending { get { return CurrentSubTask != GameStateSubTask.Idle; } }
    
    private Configuration.GameplayPlatforms mLocalGameplayPlatform = Configuration.GameplayPlatforms.Undefined;
    /// <summary>
    /// Resolved once and cached. It falls back to Playstation with a warning in play mode when the
    /// configuration leaves it Undefined, and is not re-read if the configuration later changes.
    /// </summary>
    public Configuration.GameplayPlatforms LocalGameplayPlatform
    {
        get
        {
            if ( mLocalGameplayPlatform == Configuration.GameplayPlatforms.Undefined )
            {
                if ( Configuration.Instance != null && Configuration.Instance.InitialState != null )
                {
                    mLocalGameplayPlatform = Configuration.Instance.InitialState.GameplayPlatform;
                }
                
                if ( mLocalGameplayPlatform == Configuration.GameplayPlatforms.Undefined )
                {
                    mLocalGameplayPlatform = Configuration.GameplayPlatforms.Playstation;

                    if ( Application.isPlaying )
                    {
                        Debug.LogWarning( "No 'Gameplay Platform' set in current Configuration!  Defaulting to '" + mLocalGameplayPlatform + "'" );
                    }
                }                
            }
            
            return mLocalGameplayPlatform;
        }
    }

    /// <summary>
    /// Used as the dictionary key for this platform's local state, so changing the enum names
    /// changes which saved entry is read.
    /// </summary>
    public string LocalGameplayPlatformName
    {
        get
        {
            return LocalGameplayPlatform.ToString();
        }
    }

    private string mServerStateDescription = string.Empty;
    public string ServerStateDescription
    {
        get
        {
            return mServerStateDescription;
        }
        
        protected set
        {
            mServerStateDescription = value;
            
            // Null and empty values are stored as given; only non-empty text goes through the
            // escape replacement.
            if ( !string.IsNullOrEmpty( mServerStateDescription ) )
            {
                Regex regx = new Regex("&#x([0-9a-fA-F]{4});");
                  
                // Only four-digit escapes are converted: "&#x0041;" becomes "A", while "&#x41;" is
                // left as it is.
                mServerStateDescription = regx.Replace(mServerStateDescription, match => ((char)int.Parse(match.Value.Substring(3, 4), NumberStyles.HexNumber)).ToString());                
            }
        }
    }

    /// <summary>
    /// When set, OnSaveDataComplete may synchronize outside play mode and SaveMemoryToServer skips
    /// the network, reporting success at once.
    /// </summary>
    public bool Testing { get; set; }

    #endregion
    #region Private Members

    /// <summary>
    /// Set by LoadSettingsFromDisk and read when the settings slot finishes, to decide whether the
    /// game-state slot is loaded next.
    /// </summary>
    private bool mQueueGameStateLoad = false;
    /// <summary>
    /// Set by SaveSettings and consumed by OnSaveSettingsDataComplete, which clears it before
    /// starting the game-state write.
    /// </summary>
    private bool mQueueGameStateSave = false;

    /// <summary>
    /// JSON of the settings models; UpdateSaveDataManager pushes it to the settings slot.
    /// </summary>
    private string mSettingsData = string.Empty;
    /// <summary>
    /// Maps "Shared", platform names and the description key to JSON strings. BuildDiskImage
    /// encodes the whole map, so entries for other platforms are carried through every save.
    /// </summary>
    private Dictionary< string, string > mGameStateData = new Dictionary<string, string>();
    
    /// <summary>
    /// Guards RegisterSaveDataFiles so files and completion events are registered with the save
    /// manager only once.
    /// </summary>
    private bool mSaveDataFilesRegistered = false;
    
    /// <summary>
    /// True while a settings-slot load is being handled, so HandleTaskComplete sends that
    /// completion to the settings models and not to the game-state path.
    /// </summary>
    private bool mIsLoadingSettings = false;
    
    /// <summary>
    /// Set when a download reports the network disabled; the next API connection clears it and
    /// reloads from the server.
    /// </summary>
    private bool mNetworkDisabled = false;

    /// <summary>
    /// Once set, GetModelInstance stops creating new model objects, so lookups during quit can
    /// return null.
    /// </summary>
    private bool mExiting = false;
    
    /// <summary>
    /// Limits recovery from the server after a missing game-state file to one attempt per manager
    /// instance.
    /// </summary>
    private bool mAttemptedRecoveryFromServer = false;

    /// <summary>
    /// Static, so these validity flags are shared by every manager instance, not held per
    /// component.
    /// </summary>
    public static bool mbSettingsLoadValid = false;
    public static bool mbGameStateLoadValid = false;

    public bool IsSettingsLoadValid
    {
        get { return mbSettingsLoadValid; }
        set { mbSettingsLoadValid = value; }
    }

    public bool IsGameStateLoadValid
    {
        get { return mbGameStateLoadValid; }
        set { mbGameStateLoadValid = value; }
    }

    /// <summary>
    /// True only when both the settings load and the game-state load reported valid data.
    /// </summary>
    public bool IsValidSaveStateLoad
    {
        get { return mbGameStateLoadValid && mbSettingsLoadValid; }
    }
    
    private GameStateScene CurrentScene { get; set; }
    private GameStateTask CurrentTask { get; set; }
    private GameStateSubTask CurrentSubTask { get; set; }
    
    public string StatusMessage
    {
        get
        {
            return string.Format( "Task = {0}, SubTask = {1}", CurrentTask, CurrentSubTask );
        }
    }
	
	private SettingsStateModel mSettingsStateModel = null;
	/// <summary>
	/// Cached after the first lookup. Because Unity's equality reports a destroyed object as null,
	/// a destroyed model is looked up or created again on the next access.
	/// </summary>
	private SettingsStateModel settingsStateModelInternal
	{
		get
		{
			if ( mSettingsStateModel == null )
			{
				mSettingsStateModel = GetModelInstance<SettingsStateModel>();
			}
			
			return mSettingsStateModel;
		}
	}

    private SharedStateModel mSharedStateModel = null;
    /// <summary>
    /// Same lazy pattern as the settings accessor; the shared-state model holds the upload hash,
    /// upload flag and online mode that the sync logic reads.
    /// </summary>
    private SharedStateModel sharedStateModelInternal
    {
		get
		{
	        if ( mSharedStateModel == null )
	        {
	            mSharedStateModel = GetModelInstance<SharedStateModel>();
	        }
	
	        return mSharedStateModel;
		}
    }

    private LocalBankModel mLocalBankStateModel = null;
    /// <summary>
    /// Lazy lookup of the bank model; BuildDescription reads collected counts from it when no
    /// collection model overrides them.
    /// </summary>
    private LocalBankModel localBankStateModelInternal
    {
		get
		{
	        if ( mLocalBankStateModel == null )
	        {
	            mLocalBankStateModel = GetModelInstance<LocalBankModel>();
	        }
	
	        return mLocalBankStateModel;
		}
    }

    private StatsModel mStatsModel = null;
    private StatsModel statsModelInternal
    {
		get
		{
	        if ( mStatsModel == null )
	        {
	            mStatsModel = GetModelInstance<StatsModel>();
	        }
	
	        return mStatsModel;
		}
    }

    private PassportsModel mPassportsModel = null;
    private PassportsModel passportsModelInternal
    {
		get
		{
	        if ( mPassportsModel == null )
	        {
	            mPassportsModel = GetModelInstance<PassportsModel>();
	        }
	
	        return mPassportsModel;
		}
    }

    private HelpEventsModel mHelpEventsModel = null;
    private HelpEventsModel helpEventsModelInternal
    {
        get
        {
            if ( mHelpEventsModel == null )
            {
                mHelpEventsModel = GetModelInstance<HelpEventsModel>();
            }
    
            return mHelpEventsModel;
        }
    }

    private LevelFlow mLevelFlow = null;
    /// <summary>
    /// Lazily found or created like the other local models, then reset or loaded with the
    /// platform-local slice of state.
    /// </summary>
    private LevelFlow levelFlowInternal
    {
		get
		{
	        if ( mLevelFlow == null )
	        {
	            mLevelFlow = GetModelInstance<LevelFlow>();
	        }
	
	        return mLevelFlow;
		}
    }

    private ScoreModel mScoreModel = null;
    private ScoreModel scoreModelInternal
    {
		get
        {
	        if ( mScoreModel == null )
	        {
	            mScoreModel = GetModelInstance<ScoreModel>();
	        }
	
	        return mScoreModel;
		}
    }

    private PlayerInventoryModel mPlayerInventoryModel = null;
    private PlayerInventoryModel playerInventoryModelInternal
    {
		get
		{
	        if ( mPlayerInventoryModel == null )
	        {
	            mPlayerInventoryModel = GetModelInstance<PlayerInventoryModel>();
	        }
	
	        return mPlayerInventoryModel;
		}
    }

    private PlayerSkillsModel mPlayerSkillsModel = null;
    private PlayerSkillsModel playerSkillsModelInternal
    {
        get
        {
            if ( mPlayerSkillsModel == null )
            {
                mPlayerSkillsModel = GetModelInstance<PlayerSkillsModel>();
            }
    
            return mPlayerSkillsModel;
        }
    }

    private AmmoStoreModel mAmmoStoreModel = null;
    private AmmoStoreModel ammoStoreModelInternal
    {
        get
        {
            if ( mAmmoStoreModel == null )
            {
                mAmmoStoreModel = GetModelInstance<AmmoStoreModel>();
            }

            return mAmmoStoreModel;
        }
    }

    private AssemblyUsageModel mAssemblyUsageModel = null;
    private AssemblyUsageModel assemblyUsageStateModelInternal
    {
        get
        {
            if ( mAssemblyUsageModel == null )
            {
                mAssemblyUsageModel = GetModelInstance<AssemblyUsageModel>();
            }

            return mAssemblyUsageModel;
        }
    }

    private CollectableFileModel mCollectableFileModel = null;
    /// <summary>
    /// Looks the model up in the registry by type alone. When none exists it builds a child
    /// GameObject carrying the component, which is not passed to DMObjectRegistry.Register and
    /// ignores the quitting flag that GetModelInstance honours.
    /// </summary>
    private CollectableFileModel collectableFileModelInternal
    {
        get
        {
            if ( mCollectableFileModel == null )
            {
                mCollectableFileModel = DMObjectRegistry.Get<CollectableFileModel>();
                if ( mCollectableFileModel == null )
                {
                    GameObject go = new GameObject( typeof( CollectableFileModel ).ToString(), new Type[] { typeof( CollectableFileModel ) } );
                    go.transform.parent = this.transform;
                    mCollectableFileModel = go.GetComponent<CollectableFileModel>();
                }
            }

            return mCollectableFileModel;
        }
    }
    
    #endregion
    #region MonoBehaviour Lifecycle

    /// <summary>
    /// Must be called before the static model accessors or IsInitialized report anything.
    /// </summary>
    public void SetInstance()
    {
        Instance = this;
    }
    
    /// <summary>
    /// Resets launch state only for the first or already-registered manager. Any other copy keeps
    /// the default false IsLaunching, so it reports IsLoaded from the start.
    /// </summary>
    public void Awake()
    {        
        if ( Instance == null || InstanceComponent == this )
        {
            IsLaunching = true;
            CurrentScene = GameStateScene.Invalid;
            CurrentTask = GameStateTask.Idle;
            CurrentSubTask = GameStateSubTask.Idle;
        }
    }
    
    /// <summary>
    /// Subscribes to API connection events only in play mode, so edit-mode instances never react to
    /// connections.
    /// </summary>
    public void Start()
    {
        if ( Application.isPlaying )
        {
            CounterSpyApiManager.instance.connectedHandler += OnApiConnected;            
        }
    }
    
    /// <summary>
    /// Clears the static instance only if it points at this component. It unsubscribes only when
    /// the API manager is initialized, so teardown does not go through
    /// CounterSpyApiManager.instance otherwise.
    /// </summary>
    public void OnDestroy()
    {
        if ( InstanceComponent == this )
        {
            Instance = null;
        }

        if ( Application.isPlaying && CounterSpyApiManager.initialized )
        {
            CounterSpyApiManager.instance.connectedHandler -= OnApiConnected;
        }
    }
    
    /// <summary>
    /// Unity calls this before objects are destroyed on quit; the flag then stops new models being
    /// spawned during teardown.
    /// </summary>
    public void OnApplicationQuit()
    {
        mExiting = true;
    }
    
    #endregion
    #region New Methods

    /// <summary>
    /// True only while the dictionary holds that key: parsing drops empty values, but
    /// BuildDiskImage and the reset methods insert empty strings.
    /// </summary>
    public bool HasPlatform( Configuration.GameplayPlatforms platform )
    {
        return mGameStateData.ContainsKey( platform.ToString() );
    }

    /// <summary>
    /// On launch, the frontend waits for social services before a forced-sync game-state load,
    /// while other scenes load settings and game state from disk at once. After launch, both are
    /// re-applied from the in-memory copies, and game state is loaded only if settings succeeded.
    /// </summary>
    public void InitializeScene()
    {
        if ( VERBOSE )
        {
            DMDebug.Log( "InitializeScene called" );
        }

        if ( IsLaunching )
        {            
            if ( IsFrontend )
            {
                StartCoroutine( LoadAfterSocialServices() );
            }
            else
            {
                LoadSettingsFromDisk( true );
            }
        }
        else
        {
            bool loadedSettings = LoadSettingsFromMemory();
            loadedSettings = loadedSettings && LoadGameStateFromMemory();
        }
    }

    /// <summary>
    /// Loads settings without chaining, polls every quarter second until that task ends and social
    /// services are up, then loads the game-state slot with a forced sync.
    /// </summary>
    private IEnumerator LoadAfterSocialServices()
    {
        if ( VERBOSE )
        {
            DMDebug.Log( "LoadAfterSocialServices called" );
        }
        
        LoadSettingsFromDisk( false );

        while ( IsPending )
        {
            yield return new WaitForSeconds( 0.25f );
        }

        while ( !SocialManager.instance.servicesInitialized )
        {
            yield return new WaitForSeconds( 0.25f );
        }

        // Force makes the game-state load completion contact the server afterwards, either
        // uploading a dirty local state or downloading.
        mQueueSynchronize = ServerSynchronization.Force;
        LoadGameStateFromDisk();
    }

    #endregion
    #region SaveDataState
    
    /// <summary>
    /// Always false here.
    /// </summary>
    public bool IsNewUser { get { return false; } }
    /// <summary>
    /// Set when an upload or download ends in a conflict; cleared by LoadFromServer and by both
    /// reconcile methods.
    /// </summary>
    public bool IsConflicted { get; protected set; }
    
    /// <summary>
    /// Reads as Online when there is no shared model, and writes are dropped in that case.
    /// </summary>
    public SharedStateMode CurrentSharedStateMode
    {
        get
        {
            return sharedStateModel != null ? sharedStateModel.Mode : SharedStateMode.Online;
        }
      
        set
        {
            if ( sharedStateModel != null )
            {
                sharedStateModel.Mode = value;
            }
        }
    }

    #endregion
    #region LifecycleHooks

    /// <summary>
    /// The guard covers both Invalid and Global, so the first level after launch also broadcasts
    /// level start.
    /// </summary>
    public void StartLevel()
    {
        Log( "StartLevel" );

        if ( CurrentScene != GameStateScene.Level )
        {
            foreach ( Type modelType in GetModelTypesForGameState() )
            {
                var model = GetModelInstance( modelType );
                if ( model != null )
                {
                    model.OnLevelStart();
                }
            }

            CurrentScene = GameStateScene.Level;
        }
    }
    
    /// <summary>
    /// Only acts inside a level. Models receive the completion type plus a flag that is true only
    /// for Success.
    /// </summary>
    public void EndLevel( LevelCompleteType completeType )
    {
        Log( "EndLevel" );

        if ( CurrentScene == GameStateScene.Level )
        {
            foreach ( Type modelType in GetModelTypesForGameState() )
            {
                var model = GetModelInstance( modelType );
            
                if ( model != null )
                {
                    model.OnLevelEnd( completeType, completeType == LevelCompleteType.Success );
                }
            }

            CurrentScene = GameStateScene.Global;
        }
    }
    
    /// <summary>
    /// Settings models first, then every game-state model, whichever slots the caller is about to
    /// serialize.
    /// </summary>
    private void OnPreSaveGame()
    {
        Log( "OnPreSaveGame" );
    
        foreach ( Type modelType in SettingsModels )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnPreSaveGame();
            }
        }        
        
        foreach ( Type modelType in GetModelTypesForGameState() )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnPreSaveGame();
            }
        }
    }

    /// <summary>
    /// Runs only for completions that HandleTaskComplete sees while mIsLoadingSettings is true.
    /// </summary>
    private void OnPostLoadGameSettings( GameStateResult result )
    {
        if ( VERBOSE )
        {
            Log( "OnPostLoadGameSettings: " + result );            
        }

        foreach ( Type modelType in SettingsModels )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnPostLoadGame( result );
            }
        }
    }

    /// <summary>
    /// Broadcast after every game-state Load task, including failures, so models must handle
    /// non-success results.
    /// </summary>
    private void OnPostLoadGameState( GameStateResult result )
    {
        if ( VERBOSE )
        {
            Log( "OnPostLoadGameState: " + result );
            Log( "OnPostLoadGameState: GameStateUploaded: " + sharedStateModel.GameStateUploaded );
        }

        foreach ( Type modelType in GetModelTypesForGameState() )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnPostLoadGame( result );
            }
        }        
        
        if ( VERBOSE )
        {
            Log( "OnPostLoadGameState (at end): GameStateUploaded: " + sharedStateModel.GameStateUploaded );
        }
    }
    

    /// <summary>
    /// Marks a Load task with the disk subtask before the broadcast and does not end it. Defaults
    /// from the override are used only when one is given; otherwise the configuration defaults,
    /// which may be null.
    /// </summary>
    public void StartCampaign( int campaignDifficulty, PersistenceDefaults defaultsOverride )
    {
        if ( VERBOSE )
        {
            Log( "StartCampaign at Difficulty " + campaignDifficulty );
        }
        
        StartTask( GameStateTask.Load, GameStateSubTask.LoadingFromDisk );

        var defaults = defaultsOverride != null ? defaultsOverride : Defaults;

        foreach ( Type modelType in GetModelTypesForGameState() )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnCampaignStart( campaignDifficulty, defaults );
            }
        }
    }
    
    /// <summary>
    /// Always passes the configuration defaults and has no override parameter.
    /// </summary>
    public void EndCampaign()
    {
        if ( VERBOSE )
        {
            Log( "EndCampaign" );
        }

        StartTask( GameStateTask.Load, GameStateSubTask.LoadingFromDisk );
        
        foreach ( Type modelType in GetModelTypesForGameState() )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnCampaignEnd( Defaults );
            }
        }
    }

    #endregion
    #region Client Server Communication

    /// <summary>
    /// If the network was disabled, reconnection re-enables it and downloads state, but only after
    /// launch. Otherwise, if the shared model says offline, the pending local state is pushed.
    /// </summary>
    private void OnApiConnected()
    {
        Log( "OnApiConnected" );

        if ( mNetworkDisabled )
        {
            mNetworkDisabled = false;

            if ( !IsLaunching )
            {
                LoadFromServer();
            }
        }
        else if ( CurrentSharedStateMode == SharedStateMode.Offline )
        {
            SaveToServer();
        }
    }

    #endregion
    #region Game State Parser
    
    private void SetGameStateData( string platform, string data )
    {
        mGameStateData[ platform ] = data;
    }
    
    /// <summary>
    /// Missing platforms read as an empty string, which the deserializer treats as absent state.
    /// </summary>
    private string GetGameStateData( string platform )
    {
        if ( mGameStateData.ContainsKey( platform ) )
        {
            return mGameStateData[ platform ];
        }
        return string.Empty;
    }
    
    /// <summary>
    /// Clears the map first, so a failed parse leaves it empty. Only non-empty string values are
    /// kept, and an empty JSON object still returns true. For example,
    /// {"Shared":"[...]","Playstation":""} keeps just the Shared entry.
    /// </summary>
    private bool ParseGameStateData( string json )
    {
        mGameStateData.Clear();

        if ( DMString.IsSpecified( json ) )
        {
            var parsed = MiniJSON.jsonDecode( json );
            if ( parsed is IDictionary )
            {
                var dict = parsed as IDictionary;

                foreach ( var key in dict.Keys )
                {
                    var platform = key as string;
                    var data = dict[ key ] as string;

                    if ( !string.IsNullOrEmpty( platform ) && !string.IsNullOrEmpty( data ) )
                    {
                        mGameStateData[ platform ] = data;
                    }
                }

                return true;
            }
        }

        Debug.LogError( "Invalid Game State JSON detected!" );
        return false;
    }

    /// <summary>
    /// With sharedOnly set, the local and description entries keep whatever they held before, so a
    /// shared-only save never refreshes them.
    /// </summary>
    private void SerializeGameState( bool sharedOnly )
    {
        // Save the new shared state.
        SetGameStateData( SHARED_PLATFORM_NAME, SerializeModels( SharedGameStateModels ) );
        
        if ( !sharedOnly )
        {
            // Save the new local state.
            SetGameStateData( LocalGameplayPlatformName, SerializeModels( LocalGameStateModels ) );
            
            // Save a descriptive header.
            SetGameStateData( DESCRIPTION_KEY, BuildDescription() );
        }
    }
    
    /// <summary>
    /// When a collection model exists, its found counts replace the bank's counts. The result has
    /// three lines: the date, then blueprint and formula counts as found/total plus their labels,
    /// then dossier counts, e.g. "3/10 &lt;label&gt; 1/5 &lt;label&gt;". Outside play mode it
    /// returns a fixed text.
    /// </summary>
    public string BuildDescription()
    {
        if ( Application.isPlaying )
        {
            int blueprintsFound = 0; 
            int dossiersFound = 0;
            int formulasFound = 0;
            
            // First to the local saved state.
            var fileModel = localBankStateModel;
            if ( fileModel != null )
            {
                blueprintsFound = fileModel.GetCollectedCount( CollectableFileTypes.Blueprint );
                dossiersFound = fileModel.GetCollectedCount( CollectableFileTypes.Dossier );
                formulasFound = fileModel.GetCollectedCount( CollectableFileTypes.Formula );
            }
            
            // Then to the current collection state.
            int blueprintsTotal = 0;
            int dossiersTotal = 0;
            int formulasTotal = 0;
            
            var collectionModel = collectableFileModel;
            if ( collectionModel != null )
            {
                blueprintsTotal = collectionModel.GetSetTotal( CollectableFileTypes.Blueprint );
                dossiersTotal = collectionModel.GetSetTotal( CollectableFileTypes.Dossier );
                formulasTotal = collectionModel.GetSetTotal( CollectableFileTypes.Formula );
                
                blueprintsFound = collectionModel.GetSetFound( CollectableFileTypes.Blueprint );
                dossiersFound = collectionModel.GetSetFound( CollectableFileTypes.Dossier );
                formulasFound = collectionModel.GetSetFound( CollectableFileTypes.Formula );
            }

            // Populate save label
            string blueprints = StringTable.GetEntry( "MENU_BLUEPRINTS" );            
            string formulas = StringTable.GetEntry( "MENU_FORMULAS" );
            string dossiers = StringTable.GetEntry( "MENU_DOSSIERS" );

            string description = string.Format( "{0}\n{1}/{2} {3} {4}/{5} {6}\n{7}/{8} {9}",
                                                DMTime.DateTimeString,
                                                blueprintsFound,
                                                blueprintsTotal,
                                                blueprints,
                                                formulasFound,
                                                formulasTotal,
                                                formulas,
                                                dossiersFound,
                                                dossiersTotal,
                                                dossiers);
                                                
            return description;
        }
        else
        {
            return "Saved from Editor";
        }
    }
    
    /// <summary>
    /// Returns the description entry of an outer game-state map, or an empty string for empty
    /// input, non-object JSON, a missing key or a non-string value.
    /// </summary>
    private string ParseDescription( string json )
    {
        string description = string.Empty;
        
        if ( DMString.IsSpecified( json ) )
        {
            var parsed = MiniJSON.jsonDecode( json );
            if ( parsed is IDictionary )
            {
                var dict = parsed as IDictionary;

                if ( dict.Contains( DESCRIPTION_KEY ) )
                {
                    description = dict[ DESCRIPTION_KEY ] as string;
                    
                    if ( description == null )
                    {
                        description = string.Empty;
                    }
                }
            }
        }
        
        return description;
    }
    
    /// <summary>
    /// Ensures the shared and local keys exist, even if empty, before encoding, so every image has
    /// both; this also changes the map that HasPlatform reads.
    /// </summary>
    private string BuildDiskImage()
    {
        if ( DMString.IsUnspecified( GetGameStateData( SHARED_PLATFORM_NAME ) ) )
        {
            SetGameStateData( SHARED_PLATFORM_NAME, string.Empty );
        }

        if ( DMString.IsUnspecified( GetGameStateData( LocalGameplayPlatformName ) ) )
        {
            SetGameStateData( LocalGameplayPlatformName, string.Empty );
        }

        var image = DMMiniJSON.jsonEncode( mGameStateData, false );
        return image;
    }
    
    private void SerializeSettings()
    {
        mSettingsData = SerializeModels( SettingsModels );
    }
    
    #endregion
    #region Save Data State Flow

    /// <summary>
    /// Always sets the subtask, but claims the task only when idle. For example, SaveToDisk claims
    /// Save, so the nested SaveToMemory gets false and leaves ending the task to the disk-save
    /// callbacks.
    /// </summary>
    private bool StartTask( GameStateTask task, GameStateSubTask subTask )
    {
        CurrentSubTask = subTask;

        if ( CurrentTask == GameStateTask.Idle )
        {
            CurrentTask = task;
            return true;
        }
        
        return false;        
    }
    
    /// <summary>
    /// Returns both fields to Idle; HandleTaskComplete reads the task before calling this.
    /// </summary>
    private void EndTask()
    {
        CurrentTask = GameStateTask.Idle;
        CurrentSubTask = GameStateSubTask.Idle;
    }
    
    /// <summary>
    /// Equivalent to a full serialize-to-disk-and-server save.
    /// </summary>
    public void Save()
    {
        Log( "Save" );

        SaveToDisk();
    }

    public void SaveToServer()
    {
        SaveToServer( false );
    }

    /// <summary>
    /// skipDisk serializes everything into memory and uploads directly. Otherwise a forced sync is
    /// queued and a full disk save runs; when the game-state write succeeds, its callback uploads,
    /// but only on the frontend.
    /// </summary>
    public void SaveToServer( bool skipDisk )
    {
        if ( VERBOSE )
        {
            Log( "SaveToServer" + ( skipDisk ? " (skip disk)" : string.Empty ) );
        }

        if ( skipDisk )
        {
            SaveToMemory();
            SaveMemoryToServer();
        }
        else
        {
            mQueueSynchronize = ServerSynchronization.Force;
            Save();
        }
    }

    /// <summary>
    /// Unlike SaveToMemory it does not call OnPreSaveGame, so shared models are serialized without
    /// a pre-save notice.
    /// </summary>
    public void SaveSharedToMemory()
    {
        Log( "SaveSharedToMemory" );

        bool taskStarted = StartTask( GameStateTask.Save, GameStateSubTask.SavingToMemory );
        
        SerializeGameState( true );
        UpdateSaveDataManager();
        
        if ( taskStarted )
        {
            EndTask();
        }
    }    
    
    /// <summary>
    /// Ends the task only if this call started it, so nested use inside a running save leaves the
    /// outer task open.
    /// </summary>
    public void SaveToMemory()
    {
        Log( "SaveToMemory" );

        bool taskStarted = StartTask( GameStateTask.Save, GameStateSubTask.SavingToMemory );
        
        SaveToMemory( true, true );

        if ( taskStarted )
        {
            EndTask();
        }
    }
    
    /// <summary>
    /// Pre-save hooks run even when only settings are serialized. UpdateSaveDataManager then pushes
    /// both slots, so the game-state slot gets the current, possibly stale, in-memory image.
    /// </summary>
    private void SaveToMemory( bool settings, bool gameState )
    {
        OnPreSaveGame();

        if ( gameState )
        {
            SerializeGameState( false );
        }
        
        if ( settings )
        {
            SerializeSettings();
        }

        UpdateSaveDataManager();
    }
    
    /// <summary>
    /// Default save: serialize everything, write settings then game state, and let the game-state
    /// completion decide on the upload.
    /// </summary>
    public void SaveToDisk()
    {
        SaveToDisk( GameStateSaveMode.SerializeToDiskAndServer );
    }
    
    /// <summary>
    /// Marks a disk-save task and writes only the settings slot; its completion ends the task
    /// without a game-state write.
    /// </summary>
    public void SaveSettingsToDisk()
    {
        StartTask( GameStateTask.Save, GameStateSubTask.SavingToDisk );
        SaveSettings();
    }
    
    /// <summary>
    /// Modes other than SerializeToDiskAndServer and MemoryToDiskAndServer set Disallow, which
    /// blocks the post-write upload. The shared-only save after an upload therefore cannot upload
    /// again. The Memory modes serialize nothing and write whatever was last pushed to the save
    /// manager.
    /// </summary>
    public void SaveToDisk( GameStateSaveMode mode )
    {
        if ( VERBOSE )
        {
            Log( "SaveToDisk: " + mode  );
        }

        StartTask( GameStateTask.Save, GameStateSubTask.SavingToDisk );
        
        if ( mode == GameStateSaveMode.SerializeToDiskAndServer || mode == GameStateSaveMode.MemoryToDiskAndServer )
        {
            // Don't render use of the server until we're acutally uploaded.
        }
        else
        {
            mQueueSynchronize = ServerSynchronization.Disallow;
        }

        // Marks the local state as not uploaded only when an upload may follow; disallowed saves
        // keep the previous upload flag.
        if ( sharedStateModel != null && mQueueSynchronize != ServerSynchronization.Disallow )
        {
            sharedStateModel.GameStateUploaded = false;
            if ( VERBOSE )
            {
                Log( "SaveToDisk: GameStateUploaded = false" );
            }
        }

        switch ( mode )
        {
            // Serialize everything.
            case GameStateSaveMode.SerializeToDiskAndServer:
            {
                SaveToMemory();
                break;
            }
            
            // Serialize just the shared model.
            case GameStateSaveMode.SerializeSharedToDisk:
            {
                SaveSharedToMemory();
                break;
            }
        }
        
        // Restores the disk subtask that the nested memory save overwrote with SavingToMemory.
        StartTask( GameStateTask.Save, GameStateSubTask.SavingToDisk );

        // Save settings and game state.
        if ( !SaveSettings( true ) )
        {
            SaveGameStateToDisk();
        }        
    }

    /// <summary>
    /// Serializes only settings, but pushes both slots, then writes the settings slot with no
    /// queued game-state write.
    /// </summary>
    public bool SaveSettings()
    {
        SaveToMemory( true, false );
        return SaveSettings( false );
    }
    
    /// <summary>
    /// Registration runs first so the completion events are bound before the first Save call can
    /// report back.
    /// </summary>
    private bool SaveSettings( bool queueGameStateSave )
    {
        mQueueGameStateSave = queueGameStateSave;

        RegisterSaveDataFiles();
        SaveDataManager_Instance.Instance.Save( (int)SaveDataSlot.Settings );

        return true;
    }
    
    /// <summary>
    /// On success, a queued game-state write keeps the current task open for OnSaveDataComplete.
    /// Without a queued write the task completes as Success. Any failure maps the SDK result and
    /// completes at once without writing game state.
    /// </summary>
    private void OnSaveSettingsDataComplete( object sender, SaveDataEventArgs e )
    {
        if ( VERBOSE )
        {
            Log( "OnSaveSettingsDataComplete: success = " + ( e.Result == SaveDataResult.Success ) );
        }

        if ( e.Result == SaveDataResult.Success )
        {
            bool queueSave = mQueueGameStateSave;
            mQueueGameStateSave = false;
                        
            if ( queueSave )
            {
                SaveGameStateToDisk();
            }
            else
            {
                HandleTaskComplete( GameStateResult.Success );
            }
        }
        else
        {
            // Parse the sdk save result to our result enum.
            var result = GetGameStateResult( e.Result );
            
            HandleTaskComplete( result );
        }
    }
    
    /// <summary>
    /// Writes whatever UpdateSaveDataManager last pushed to the game-state slot.
    /// </summary>
    private void SaveGameStateToDisk()
    {
        RegisterSaveDataFiles();
        SaveDataManager_Instance.Instance.Save( (int)SaveDataSlot.GameState );        
    }

    /// <summary>
    /// Pushes both slots every time; building the disk image here also inserts empty shared and
    /// local keys into the map.
    /// </summary>
    private void UpdateSaveDataManager()
    {
        RegisterSaveDataFiles();
        // Update the SDK manager.
        SaveDataManager_Instance.Instance.SetData( (int)SaveDataSlot.Settings, mSettingsData );
        
        var gameData = BuildDiskImage();
        SaveDataManager_Instance.Instance.SetData( (int)SaveDataSlot.GameState, gameData );
    }

    
    /// <summary>
    /// Reads the queued sync intent and resets it to Allow, so each request applies to one write
    /// only. An upload follows only when the write succeeded, play mode or Testing is on, the
    /// intent was not Disallow, and this is the frontend. Otherwise the task completes with the
    /// mapped SDK result.
    /// </summary>
    private void OnSaveDataComplete( object sender, SaveDataEventArgs e )
    {        
        bool synchronize = false;
        
        var queue = mQueueSynchronize;        
        mQueueSynchronize = ServerSynchronization.Allow;
        
        if ( e.Result == SaveDataResult.Success )
        {
            if ( Application.isPlaying || Testing )
            {
                if ( queue == ServerSynchronization.Force )
                {
                    synchronize = true;
                }
                else if ( queue == ServerSynchronization.Allow )
                {
                    synchronize = true;
                }
            }
        }
        
        if ( !IsFrontend )
        {
            synchronize = false;
        }
        
        if ( VERBOSE )
        {
            Log( "OnSaveDataComplete: success = " + ( e.Result == SaveDataResult.Success ) + ", " + ( synchronize ? "sync..." : "no sync" ) );
            Log( "OnSaveDataComplete: GameStateUploaded = " + sharedStateModel.GameStateUploaded );
        }
        
        if ( synchronize )
        {
            SaveMemoryToServer();
        }
        else
        {
            // Parse the sdk save result to our result enum.
            var result = GetGameStateResult( e.Result );
            HandleTaskComplete( result );
        }
        
        if ( VERBOSE )
        {
            Log( "OnSaveDataComplete (at end): GameStateUploaded = " + sharedStateModel.GameStateUploaded );
        }
    }
    
    #endregion
    #region Saving

    /// <summary>
    /// Disallow blocks the post-write upload, Allow permits it, and Force also makes a game-state
    /// load contact the server afterwards.
    /// </summary>
    private enum ServerSynchronization
    {
        Disallow,
        Allow,
        Force,
    }
    
    /// <summary>
    /// Reset to Allow by both game-state completion callbacks after they read it.
    /// </summary>
    private ServerSynchronization mQueueSynchronize = ServerSynchronization.Allow;

    /// <summary>
    /// Uploads the current map as stored, without re-serializing the models. Under Testing the
    /// success response is delivered synchronously, before this method returns.
    /// </summary>
    private void SaveMemoryToServer()
    {
        StartTask( GameStateTask.Save, GameStateSubTask.SavingToServer );

        var content = BuildDiskImage();

        if ( Testing )
        {
            HttpResponse response = new HttpResponse();
            response.success = true;
            response.complete = true;
            OnGameStatePosted( response );
        }
        else
        {
            CounterSpyApiManager.instance.PostGameState( content, OnGameStatePosted );
        }
    }

    /// <summary>
    /// On success it goes online, stores the server hash, marks the state uploaded and writes only
    /// shared state to disk. On failure, a "conflict" status from an online API records the server
    /// description and keeps Online mode. Any other online failure is Offline but stays Online;
    /// with the API offline the mode switches to Offline.
    /// </summary>
    private void OnGameStatePosted( HttpResponse response )
    {
        if ( VERBOSE )
        {
            Log( "OnGameStatePosted: success = " + response.success );
            Log( "OnGameStatePosted: hash = " + CounterSpyApiManager.instance.downloadedGameStateHash );
        }
        
        GameStateResult result = GameStateResult.Offline;

        if ( response.success )
        {
            CurrentSharedStateMode = SharedStateMode.Online;
            result = GameStateResult.Success;

            if ( sharedStateModel != null )
            {
                sharedStateModel.GameStateHash = CounterSpyApiManager.instance.downloadedGameStateHash;
                sharedStateModel.GameStateUploaded = true;
                if ( VERBOSE )
                {
                    Log( "OnGameStatePosted: GameStateUploaded = true" );
                }
            }
            
            SaveToDisk( GameStateSaveMode.SerializeSharedToDisk );
        }
        else if ( CounterSpyApiManager.instance.online )
        {
            if ( response.status == "conflict" )
            {
                IsConflicted = true;
                result = GameStateResult.Conflict;
                ServerStateDescription = response.data.properties.GetString( "description" );
            }
            else
            {
                result = GameStateResult.Offline;
            }
            
            // Stay online in the face of a conflict for now...
            CurrentSharedStateMode = SharedStateMode.Online;
        }
        else
        {
            Log( "Offline mode" );
            CurrentSharedStateMode = SharedStateMode.Offline;
            result = GameStateResult.Offline;
        }
        
        // Turn off the reconciliation panel.
        GameStateReconciliationDialogPanel.IsActive = false;
        
        HandleTaskComplete( result );
    }

    #endregion
    
    /// <summary>
    /// Only the first call registers; later calls return at once, so the callbacks are bound once
    /// per manager.
    /// </summary>
    private void RegisterSaveDataFiles()
    {
        if (mSaveDataFilesRegistered == false)
        {
            mSaveDataFilesRegistered = true;
            SaveDataManager_Instance.Instance.RegisterFile( (int)SaveDataSlot.Settings );
            SaveDataManager_Instance.Instance.RegisterSaveCompleteEvent( (int)SaveDataSlot.Settings, OnSaveSettingsDataComplete );
            SaveDataManager_Instance.Instance.RegisterLoadCompleteEvent( (int)SaveDataSlot.Settings, OnLoadSettingsDataComplete );
            
            SaveDataManager_Instance.Instance.RegisterFile((int) SaveDataSlot.GameState);
            SaveDataManager_Instance.Instance.RegisterSaveCompleteEvent((int)SaveDataSlot.GameState, OnSaveDataComplete);
            SaveDataManager_Instance.Instance.RegisterLoadCompleteEvent((int)SaveDataSlot.GameState, OnLoadGameStateDataComplete);
        }
    }

    #region Loading

    // Loads everything.
    public void LoadAll()
    {
        // Force makes the game-state load that follows the settings load contact the server as
        // well.
        Log( "LoadAll" );

        mQueueSynchronize = ServerSynchronization.Force;
        LoadSettingsFromDisk( true );
    }

    /// <summary>
    /// Clears settings validity before the load. mQueueGameStateLoad decides whether the settings
    /// completion goes on to load the game-state slot or ends the task.
    /// </summary>
    public void LoadSettingsFromDisk( bool bFollowedByGameState )
    {
        Log( "LoadSettingsFromDisk" );
        mbSettingsLoadValid = false;
        
        mIsLoadingSettings = true;

        StartTask( GameStateTask.Load, GameStateSubTask.LoadingFromDisk );

        mQueueGameStateLoad = bFollowedByGameState;

        RegisterSaveDataFiles();
        SaveDataManager_Instance.Instance.Load( (int)SaveDataSlot.Settings );
    }

    /// <summary>
    /// Any SDK result other than the three listed becomes Fail.
    /// </summary>
    private static GameStateResult GetGameStateResult( SaveDataResult saveResult )
    {
        // Parse the sdk save result to our result enum.
        switch ( saveResult )
        {
            case SaveDataResult.Success:
                return GameStateResult.Success;
                
            case SaveDataResult.FileDoesntExist:
                return GameStateResult.FileDoesntExist;

            case SaveDataResult.OutOfFileSpace:
                return GameStateResult.OutOfFileSpace;

            default:
                return GameStateResult.Fail;
        }
    }

    /// <summary>
    /// A missing settings file resets settings but still counts as valid, as on a fresh install. A
    /// queued game-state load is skipped only on a plain Fail, so a missing settings file still
    /// goes on to load game state. Without that chained load the settings result completes the
    /// task.
    /// </summary>
    private void OnLoadSettingsDataComplete( object sender, SaveDataEventArgs e )
    {
        if ( VERBOSE )
        {
            Log( "OnLoadSettingsDataComplete: success = " + ( e.Result == SaveDataResult.Success ) );
        }

        GameStateResult result = GetGameStateResult( e.Result );

        if ( e.Result == SaveDataResult.Success )
        {
            mSettingsData = SaveDataManager_Instance.Instance.GetData( (int)SaveDataSlot.Settings );
            bool success = LoadSettingsFromMemory();
            
            if ( !success )
            {
                result = GameStateResult.Fail;
            }
        }
        else
        {
            ResetSettings();
        }

        if ( e.Result == SaveDataResult.FileDoesntExist )
        {
            mbSettingsLoadValid = true;
        }

        IsSettingsLoaded = true;
        
        if ( SettingsLoadHandler != null )
        {
            if ( VERBOSE )
            {
                Log( "LoadSettingsCompleted: " + result );
            }
            
            SettingsLoadHandler( result );
        }

        if ( mQueueGameStateLoad )
        {
            // Since we queued the load of the game state bail out if we failed to load our settings.
            if ( e.Result != SaveDataResult.Fail )
            {
                LoadGameStateFromDisk();
            }
            else
            {
                mIsLoadingSettings = false;
                HandleTaskComplete( result );
            }
        }
        else
        {
            HandleTaskComplete( result );
        }

        // Cleared only at the end, so the settings-only HandleTaskComplete call above takes the settings path.
        mIsLoadingSettings = false;
    }

    // Loads the settings from memory.
    private bool LoadSettingsFromMemory()
    {
        Log( "LoadSettingsFromMemory" );

        mbSettingsLoadValid = true;

        // New/blank game.
        if ( !DMString.IsSpecified( mSettingsData ) )
        {
            ResetSettings();
            return true;
        }

        if ( !DeserializeModels( SettingsModels, mSettingsData ) )
        {
            ResetSettings();
            mbSettingsLoadValid = false;
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Clears validity first; only OnLoadGameStateDataComplete sets it back for this path.
    /// </summary>
    public void LoadGameStateFromDisk()
    {
        Log( "LoadGameStateFromDisk" );
        mbGameStateLoadValid = false;

        StartTask( GameStateTask.Load, GameStateSubTask.LoadingFromDisk );

        RegisterSaveDataFiles();
        SaveDataManager_Instance.Instance.Load( (int)SaveDataSlot.GameState );
    }

    /// <summary>
    /// Non-success resets all state. A missing file counts as valid and, once per instance in play
    /// mode with a forced sync, starts a server recovery. Parse or load failures reset and fail. On
    /// success with a forced sync, a non-online shared state is uploaded; otherwise the server copy
    /// is downloaded.
    /// </summary>
    private void OnLoadGameStateDataComplete( object sender, SaveDataEventArgs e )
    {
        if ( VERBOSE )
        {
            Log( string.Format( "OnLoadGameStateDataComplete: slot = {0}, result={1}", e.Slot, e.Result ) );
            Log( string.Format( "OnLoadGameStateDataComplete: GameStateUploaded: {0}", sharedStateModel.GameStateUploaded ) );
        }

        var qSynch = mQueueSynchronize;
        mQueueSynchronize = ServerSynchronization.Allow;

        if ( e.Result != SaveDataResult.Success )
        {
            if ( VERBOSE )
            {
                Log( string.Format( "OnLoadGameStateDataComplete: ResetState: e.Result != SaveDataResult.Success" ) );
            }
            
            ResetState(false);

            if ( e.Result == SaveDataResult.FileDoesntExist )
            {
                if ( VERBOSE )
                {
                    DMDebug.Log( "Resetting the gamestate since gamestate save file did not exist!" );
                }
                if ( !mAttemptedRecoveryFromServer && Application.isPlaying && qSynch == ServerSynchronization.Force )
                {
                    mAttemptedRecoveryFromServer = true;
                    LoadFromServer();
                }

                IsGameStateLoadValid = true;
            }

            HandleTaskComplete( GetGameStateResult(e.Result) );
            return;
        }

        var diskImage = SaveDataManager_Instance.Instance.GetData( (int)SaveDataSlot.GameState );
        var success = ParseGameStateData( diskImage );

        if ( !success )
        {
            if ( VERBOSE )
            {
                Log( string.Format( "OnLoadGameStateDataComplete: ResetState: Failed to parse" ) );
            }
            
            ResetState(false);

            HandleTaskComplete( GameStateResult.Fail );
            return;
        }

        // Passing true stops LoadGameStateFromMemory from ending the task, so the sync step below
        // can keep it open.
        success = LoadGameStateFromMemory( true );

        if ( !success )
        {
            if ( VERBOSE )
            {
                Log( string.Format( "OnLoadGameStateDataComplete: ResetState: LoadFromMemory failed" ) );
            }
            
            ResetState(false);

            HandleTaskComplete( GameStateResult.Fail );
            return;
        }
        else
        {
            mbGameStateLoadValid = true;
        }

        if ( Application.isPlaying && qSynch == ServerSynchronization.Force )
        {
            bool dirty = false;

            if ( sharedStateModel != null )
            {
                dirty = sharedStateModel.Mode != SharedStateMode.Online;
            }
    
            if ( VERBOSE )
            {
                Log( string.Format( "OnLoadGameStateDataComplete: dirty " + dirty )  );
            }
            
            if ( dirty )
            {
                SaveMemoryToServer();
            }
            else
            {
                LoadFromServer();
            }
        }
        else
        {
            HandleTaskComplete( GameStateResult.Success );
        }

        if ( VERBOSE )
        {
            Log( string.Format( "OnLoadGameStateDataComplete (after load state): GameStateUploaded: {0}", sharedStateModel.GameStateUploaded ) );
        }
    }
    
    /// <summary>
    /// Sends the last known hash when one exists; an empty or null hash requests state without one.
    /// </summary>
    public void LoadFromServer()
    {
        Log( "LoadFromServer" );

        IsConflicted = false;
        StartTask( GameStateTask.Load, GameStateSubTask.LoadingFromServer );

        var lastDownloadedHash = sharedStateModel != null ? sharedStateModel.GameStateHash : null;
        if (string.IsNullOrEmpty(lastDownloadedHash))
        {
            CounterSpyApiManager.instance.LoadGameState(OnGameStateDownloaded);
        }
        else
        {
            CounterSpyApiManager.instance.LoadGameState(lastDownloadedHash, OnGameStateDownloaded);
        }
    }
    
    /// <summary>
    /// A conflict needs differing hashes, non-empty server data, and either unsent local changes or
    /// a server-reported last upload that differs from a non-null local hash. E.g. local "a",
    /// server "b", not uploaded: conflict. If "a" is marked uploaded and the server reports "a" as
    /// last uploaded, the server data is taken. A missing shared model makes the local hash equal
    /// the server's.
    /// </summary>
    private void OnGameStateDownloaded( HttpResponse response )
    {
        if ( VERBOSE )
        {
            Log( "OnGameStateDownloaded: success = " + response.success );
        }

        GameStateResult result = GameStateResult.Fail;
        bool handleError = false;

        if ( response.success )
        {
            CurrentSharedStateMode = SharedStateMode.Online;

            string serverHash = CounterSpyApiManager.instance.downloadedGameStateHash;
            string downloadedData = CounterSpyApiManager.instance.downloadedGameStateJson;

            // local game state hash
            string localHash = sharedStateModel != null ? sharedStateModel.GameStateHash : serverHash;

            // true if local save needs to be synched
            bool localSaveChanged = sharedStateModel != null ? !sharedStateModel.GameStateUploaded : false;

            // last uploaded hash descriped on the server
            string lastResportedHash = string.Empty;
            if ( response.data.properties.ContainsKey( "last_uploaded_hash" ) )
            {
                lastResportedHash = response.data.properties.GetString( "last_uploaded_hash" );
            }

            if ( VERBOSE )
            {
                Log( string.Format( "OnGameStateDownloaded: localHash: {0} serverHash: {1} localSaveChanged {2} hasData {3}", localHash, serverHash, localSaveChanged,  DMString.IsSpecified( downloadedData ) ));
            }

            // A null local hash can only reach a conflict through unsent changes, because the
            // last-reported comparison is skipped.
            if ( serverHash != localHash && ( localSaveChanged || ( localHash != null && lastResportedHash != localHash ) ) && DMString.IsSpecified( downloadedData ) )
            {
                if ( VERBOSE )
                {
                    Log( "OnGameStateDownloaded: conflict" );
                }
                // server is different now, but has local changes
                ServerStateDescription = response.data.properties.GetString( "description" );
                
                // Try to parse the description out if none was specified.
                if ( string.IsNullOrEmpty( ServerStateDescription ) )
                {
                    ServerStateDescription = ParseDescription( downloadedData );
                }
        
                result = GameStateResult.Conflict;
                IsConflicted = true;
            }
            else 
            {
                // at this point, this client has no changes, so we'll just
                // need to download the data and save it out locally
                 
                if ( serverHash == localHash )
                {
                    if ( VERBOSE )
                    {
                        Log( "OnGameStateDownloaded: success: UseLocalSave" );
                    }
                   
                    if ( localSaveChanged )
                    {
                        SaveToServer();
                    }
                
                    result = GameStateResult.Success;
                }
                else if ( DMString.IsSpecified( downloadedData ) )
                {
                    // Downloaded data replaces the map and the models. A parse failure leaves the
                    // map empty, and a load failure resets every model.
                    bool success = ParseGameStateData( downloadedData );
                    if ( !success )
                    {
                        result = GameStateResult.Fail;
                        handleError = true;
                    }
                    else
                    {
                        success = LoadGameStateFromMemory( true );
                        if ( !success )
                        {
                            result = GameStateResult.Fail;
                            handleError = true;
                        }
                        else
                        {
                            if ( VERBOSE )
                            {
                                Log( "OnGameStateDownloaded: success: SaveToDisk" );
                            }
            
                                // The new hash is stored before the shared-only disk write, so the
                                // disk copy records the accepted server state.
                                if ( sharedStateModel != null )
                                {
                                    sharedStateModel.GameStateHash = serverHash;
                                    sharedStateModel.GameStateUploaded = true;
                                    if ( VERBOSE )
                                    {
                                        Log( "OnGameStateDownloaded: GameStateUploaded = true" );
                                    }
                                }
                                
                                SaveToDisk( GameStateSaveMode.SerializeSharedToDisk );
                                // The accepted hash is reported only when it differs from the hash
                                // held before the download.
                                if ( sharedStateModel != null && localHash != sharedStateModel.GameStateHash )
                                {
                                    // inform server that server GameState has been accepted                        
                                    CounterSpyApiManager.instance.PostAcceptedHash( sharedStateModel.GameStateHash, LogServerResponse );
                                }
                            
                                result = GameStateResult.Success;
                        }
                    }
                }
                else
                {
                    if ( VERBOSE )
                    {
                        Log( "OnGameStateDownloaded: success: No Data" );
                    }
                
                    result = GameStateResult.Success;
                }
            }
        }
        else
        {
            // Any failed download switches to Offline and returns Fail; only a disabled response
            // also sets the flag that OnApiConnected clears.
            if ( response.disabled )
            {
                mNetworkDisabled = true;
            }

            // Keep playing offline for now until there is a true conflict
            CurrentSharedStateMode = SharedStateMode.Offline;
            
            if ( CounterSpyApiManager.instance.online )
            {
                DMDebug.LogWarning( "Shouldn't be here!  Error: {0}", response.error );
            }
        }

        // close out the settings dialog, if it's open
        GameStateReconciliationDialogPanel.IsActive = false;

        if ( handleError && VERBOSE )
        {
            Log( "OnGameStateDownloaded: HandleError" );        
        }
                
        HandleTaskComplete( result );
    }
    
    /// <summary>
    /// Only logs, and only when verbose.
    /// </summary>
    private void LogServerResponse( HttpResponse response )
    {
        if ( VERBOSE )
        {
            // an error here shouldn't be serious, but just in case, here's some feedback
            string message = string.Format( "Response recieved: url[{0}] replied with success[{1}] status[{2}]", response.request.url, response.success, response.status );  
            Log( message );
        }
    }

    public bool LoadGameStateFromMemory()
    {
        return LoadGameStateFromMemory( false );
    }

    /// <summary>
    /// Shared state loads first. A missing shared entry is a fresh install: it succeeds but still
    /// resets all state. If shared loads but local is absent, only local models reset and the
    /// result is success. Corrupt local data resets everything and fails. With skipTaskComplete the
    /// caller must complete the task.
    /// </summary>
    private bool LoadGameStateFromMemory( bool skipTaskComplete )
    {
        if ( VERBOSE )
        {
            Log( "LoadGameStateFromMemory" );
        }

        GameStateResult result = GameStateResult.Fail;

        StartTask( GameStateTask.Load, GameStateSubTask.LoadingFromMemory );

        var sharedData = GetGameStateData( SHARED_PLATFORM_NAME );        
        if ( DeserializeModels( SharedGameStateModels, sharedData ) )
        {
            var localData = GetGameStateData( LocalGameplayPlatformName );
            if ( DeserializeModels( LocalGameStateModels, localData ) )
            {
                result = GameStateResult.Success;
            }
            else
            {
                // This is normal on a fresh install.
                bool state_missing = !DMString.IsSpecified( localData );
                if ( state_missing )
                {
                    result = GameStateResult.Success;
                    ResetLocalState();
                }
                else
                {
                    ResetState( false );
                }
            }
        }
        else
        {
            // This is normal on a fresh install.
            bool state_missing = !DMString.IsSpecified( sharedData );
            if ( state_missing )
            {
                result = GameStateResult.Success;
            }
            
            ResetState( false );
        }

        mbGameStateLoadValid = result == GameStateResult.Success;

        if ( !skipTaskComplete )
        {
            HandleTaskComplete( result );
        }
        
        return mbGameStateLoadValid;
    }
    
    #endregion
    #region Resetting
    
    /// <summary>
    /// Settings models are reset with null defaults, unlike the game-state resets.
    /// </summary>
    public void ResetSettings()
    {
        LogWarning( "ResetSettings" );

        foreach ( Type modelType in SettingsModels )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnReset( null );
            }
        }

        mSettingsData = string.Empty;
    }
    
    // Call ResetState when user deletes the profile. Preserve lifetime state.
    public void ResetSharedState()
    {
        // Leaves the shared key holding an empty string instead of removing it.
        LogWarning( "ResetSharedState" );

        foreach ( Type modelType in SharedGameStateModels )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnReset( Defaults );
            }
        }

        SetGameStateData( SHARED_PLATFORM_NAME, string.Empty );
    }

    // Call ResetState when user deletes the profile. Preserve lifetime state.
    public void ResetLocalState()
    {
        // Leaves this platform's key holding an empty string; other platforms' entries stay.
        LogWarning( "ResetLocalState" );

        foreach ( Type modelType in LocalGameStateModels )
        {
            var model = GetModelInstance( modelType );
            if ( model != null )
            {
                model.OnReset( Defaults );
            }
        }
                
        SetGameStateData( LocalGameplayPlatformName, string.Empty );
    }
    
    /// <summary>
    /// With skipBroadcast the models keep their in-memory values, but the map is still emptied and
    /// the emptied image is pushed to both slots. BuildDiskImage re-adds empty shared and local
    /// keys.
    /// </summary>
    public void ResetState( bool skipBroadcast )
    {
        // sets all PersistentModels to initial/empty state
        if ( !skipBroadcast )
        {
            ResetSharedState();
            ResetLocalState();
        }

        mGameStateData.Clear();
        UpdateSaveDataManager();
    }

    /// <summary>
    /// Resets models and map and writes the empty image to disk without upload. Reloading from the
    /// empty map hits the missing-shared case, so every model is reset again. The server copy is
    /// then deleted.
    /// </summary>
    public void ResetGame()
    {
        // set current memory representation to blank
        ResetState( false );
        
        // save blank data
        SaveToDisk( GameStateSaveMode.MemoryToDisk );
        LoadGameStateFromMemory();
        
        // Delete server state as well
        CounterSpyApiManager.instance.DeleteGameState( OnGameStateDeletedAfterReset );
    }

    private void OnGameStateDeletedAfterReset( HttpResponse response )
    {
        if ( VERBOSE )
        {
            LogWarning( "OnGameStateDeletedAfterReset: success = " + response.success );
        }

        if ( response.success )
        {
            // everything went well, continue on
        }
        else
        {
            // not the best interface if this happens.
            LogError( "Failed to delete server game state: " + response.error );
        }
    }

    /// <summary>
    /// Only one callback is kept; a second LinkClient call before the first response replaces it.
    /// </summary>
    private HttpResponseDelegate _linkCallback;

    public void LinkClient( string username, string code, HttpResponseDelegate callback )
    {
        _linkCallback = callback;
        
        CounterSpyApiManager.instance.Link( username, code, OnClientLinked );
    }

    /// <summary>
    /// On success the map is cleared without resetting models. The hash is emptied so the download
    /// is requested without one, and the state is marked uploaded so it does not count as a local
    /// change. The caller's callback runs either way, after the download has been started.
    /// </summary>
    private void OnClientLinked( HttpResponse response )
    {
        if ( VERBOSE )
        {
            LogWarning( "OnClientLinked: success = " + response.success );
        }
    
        if ( response.success )
        {
            // load state from server into current memory representation, then save to disk
            ResetState( true );
            
            sharedStateModel.GameStateHash = string.Empty;
            sharedStateModel.GameStateUploaded = true;
            if ( VERBOSE )
            {
                Log( "OnClientLinked: GameStateUploaded = true" );
            }
    
            LoadFromServer();
        }
        else
        {
            // not the best interface if this happens.
            LogError( "Failed to link client: " + response.error );
        }
    
        if ( _linkCallback != null )
        {
            _linkCallback( response );
        }
    }

    private HttpResponseDelegate _unlinkCallback;
    
    /// <summary>
    /// Same single-callback rule as linking.
    /// </summary>
    public void UnlinkClient( HttpResponseDelegate callback )
    {
        _unlinkCallback = callback;
        CounterSpyApiManager.instance.Unlink( OnClientUnlinked );
    }
    
    /// <summary>
    /// Clears the map and writes the empty image to disk. Reloading from that empty map then resets
    /// every model, because the shared entry is missing.
    /// </summary>
    private void OnClientUnlinked( HttpResponse response )
    {
        if ( VERBOSE )
        {
            LogWarning( "OnClientUnlinked: success = " + response.success );
        }

        if ( response.success )
        {
            // load state from server into current memory representation, then save to disk
            ResetState( true );
            SaveToDisk( GameStateSaveMode.MemoryToDisk );
            LoadGameStateFromMemory();
        }
        else
        {
            // not the best interface if this happens.
            LogError( "Failed to unlink client: " + response.error );
        }
        
        if ( _unlinkCallback != null )
        {
            _unlinkCallback( response );
        }
    }

    /// <summary>
    /// A null hash and the uploaded flag make the download skip the conflict test: there are no
    /// local changes, and the last-reported comparison needs a non-null local hash. Any server data
    /// with a different hash is loaded and replaces local state.
    /// </summary>
    public void ReconcileServer()
    {
        IsConflicted = false;

        // make the local game state think it's not on the server, so it'll overwrite
        sharedStateModel.GameStateHash = null;
        sharedStateModel.GameStateUploaded = true;
        if ( VERBOSE )
        {
            Log( "ReconcileServer: GameStateUploaded = true" );
        }

        LoadFromServer();
    }

    /// <summary>
    /// Clears the conflict even when the API is not initialized, in which case nothing is deleted
    /// or uploaded.
    /// </summary>
    public void ReconcileClient()
    {
        IsConflicted = false;

        if ( CounterSpyApiManager.initialized )
        {
            CounterSpyApiManager.instance.DeleteGameState( OnGameStateDeletedAfterReconcile );
        }
    }
    
    /// <summary>
    /// After the server copy is deleted, the unchanged local state is uploaded under a Load task.
    /// Its completion therefore runs the game-state load broadcast and LoadHandler, not
    /// SaveHandler.
    /// </summary>
    private void OnGameStateDeletedAfterReconcile( HttpResponse response )
    {
        if ( VERBOSE )
        {
            LogWarning( "OnGameStateDeletedAfterReconcile: success = " + response.success );
        }

        if ( response.success )
        {
            // the client state is still as it was before, but we need to push
            // that to the server now that the serverside state is empty
            
            StartTask( GameStateTask.Load, GameStateSubTask.SavingToServer );
            SaveToServer( true );            
        }
        else
        {
            LogError( "Failed to delete server game state during reconciliation!" );
            GameStateReconciliationDialogPanel.IsActive = false;
        }
    }

    #endregion

    #region Abstraction
    
    /// <summary>
    /// One backup slot per type; a null value marks the slot as free.
    /// </summary>
    private Dictionary< System.Type, Persistence > mBackups = new Dictionary< Type, Persistence >( 10 );
    
    /// <summary>
    /// Stores only into an empty or freed slot; a second backup before a restore is refused with an
    /// error.
    /// </summary>
    public void BackupState( System.Type type, Persistence state )
    {
        if ( VERBOSE )
        {
            Log( "BackupState: " + type );
        }
        
        if ( !mBackups.ContainsKey( type ) || mBackups[type] == null )
        {
            mBackups[ type ] = state;     
        }
        else
        {
            LogError( "Attempt to backup " + type + " multiple times." );
        }
    }
    
    /// <summary>
    /// Returns null and logs when nothing was stored. The slot is set to null either way, which
    /// frees it for the next backup.
    /// </summary>
    public Persistence RestoreState( System.Type type )
    {
        if ( VERBOSE )
        {
            Log( "RestoreState: " + type );
        }
        
        Persistence state = null;
        
        if ( !mBackups.TryGetValue( type, out state ) )
        {
            LogError( "Failed to restore " + type  );
        }
        
        mBackups[ type ] = null;
        
        return state;
    }

    #endregion
    
    /// <summary>
    /// Produces [header, {ChunkType, ChunkData}, ...] in array order. The chunk type is the type's
    /// ToString() name, so renaming a model class makes older saves treat its chunk as unsupported.
    /// A null model, possible only while quitting, stores null data.
    /// </summary>
    private string SerializeModels( Type[] modelTypes )
    {
        if ( VERBOSE )
        {
            Log( "SerializeModels: " + modelTypes.Length + " models" );
        }

        var header = new SaveHeader();
        header.Version = SaveFormatVersion;
        header.Date = DateTime.Now.ToString();
        header.Sequence++;
        header.NumStates = modelTypes.Length + 1;
        
        ArrayList saveList = new ArrayList();
        saveList.Add( header.Serialize() );

        foreach ( Type modelType in modelTypes )
        {
            var persistenceModel = GetModelInstance( modelType );

            var saveFormat = new Hashtable();
            saveFormat[SaveChunkTypeKey] = modelType.ToString();
            saveFormat[SaveChunkDataKey] = persistenceModel != null ? persistenceModel.OnSaveGame() : null;

            saveList.Add( saveFormat );
        }
        
        var saveData = DMMiniJSON.jsonEncode( saveList, false );
        
        return saveData;
    }

    // Convert serialized json of state persistence chunks to their appropriate Type
    private bool DeserializeModels( Type[] modelTypes, string json )
    {
        if ( VERBOSE )
        {
            Log( "DeserializeModels: " + modelTypes.Length );
        }

        // Empty input returns false, which the loaders read as missing state, not corruption.
        if ( !DMString.IsSpecified( json ) )
        {
            LogWarning( "Empty JSON detected for deserialization." );
            return false;
        }
        
        // Anything that is not a non-empty JSON array is rejected before the header is read.
        ArrayList readList = DMMiniJSON.jsonDecode( json ) as ArrayList;
        if ( readList == null || readList.Count == 0 )
        {
            LogError( "Invalid save game: Failed to decode json" );
            return false;
        }

        // Parse the header.
        SaveHeader header = new SaveHeader();
        if ( !header.Deserialize( readList[0] as Hashtable ) )
        {
            LogError( "Invalid save game: Failed to deserialize header." );
            return false;
        }

        // Parallel to modelTypes; a model whose flag stays false receives OnMissingStateData after
        // the chunk loop.
        bool[] stateIsPresent = new bool[modelTypes.Length];

        // Parse each persitence chunk.
        for ( int i = 1; i < readList.Count; i++ )
        {
            Hashtable chunk = readList[i] as Hashtable;
            // A malformed chunk aborts the load, but models loaded from earlier chunks keep their
            // new state.
            if ( chunk == null || !chunk.ContainsKey(SaveChunkTypeKey) || !chunk.ContainsKey(SaveChunkDataKey) )
            {
                LogError( "Invalid save game: Failed to deserialize save chunk." );
                return false;
            }

            string chunkType = chunk[SaveChunkTypeKey] as string;

            Type stateType = null;
            PersistentModel persistenceModel = null;
            int modelId = -1;

            // Validate chunk type.
            for ( int j = 0; j < modelTypes.Length; j++ )
            {
                var modelType = modelTypes[j];
            
                if ( modelType.ToString() == chunkType )
                {
                    persistenceModel = GetModelInstance( modelType );

                    stateType = modelType;
                    modelId = j;
                    break;
                }
            }

            // We explicitly allow unsupported model types so they may need to be supported in future production versions.
            if ( stateType == null )
            {
                // Chunks for types not in this list are skipped, so shared and local lists can
                // share one save without errors.
                LogWarning( "Invalid save game data: Unsupported chunk type found: " + chunkType );
                continue;
            }
            else if ( persistenceModel == null )
            {
                LogError( "Failed to find persistence model of type: " + chunkType );
                continue;
            }

            // Validate chunk data.
            Hashtable stateData = chunk[SaveChunkDataKey] as Hashtable;
            if ( stateData == null )
            {
                LogError( "Invalid save game: Missing chunk data for type: " + chunkType );
                continue;
            }
            
            // Parse chunk data.
            if ( persistenceModel.OnLoadGame( stateData ) )
            {
                stateIsPresent[modelId] = true;
            }
            else
            {
                LogError( "Invalid save game: Failed to deserialize state chunk of type: " + chunkType );
                // A rejected chunk aborts the load with earlier models already updated; callers
                // reset state on false.
                return false;
            }
        }

        // Check for missing chunks, initialize those models to default.
        for ( int i = 0; i < modelTypes.Length; i++ )
        {
            // A chunk that appears twice is loaded twice and counted once; absent chunks get
            // defaults, which may be null.
            if ( !stateIsPresent[i] )
            {
                var persistenceModel = GetModelInstance( modelTypes[i] );
                if ( persistenceModel == null )
                {
                    LogError( "Failed to find persistence model of type: " + modelTypes[i] );
                }
                else
                {
                    LogWarning( "No chunk found for model type found: " + modelTypes[i] + ".  Initializing model appropriately." );

                    persistenceModel.OnMissingStateData( Defaults );
                }
            }
        }

        // Parsing successful.
        return true;
    }

    /// <summary>
    /// All parameterless lookups use the single player identifier.
    /// </summary>
    public T GetModelInstance< T >() where T:PersistentModel
    {
        return GetModelInstance( typeof( T ), PLAYER_ID ) as T;
    }
    
    public T GetModelInstance< T >( int identifier ) where T:PersistentModel
    {
        return GetModelInstance( typeof( T ), identifier ) as T;
    }
    
    public PersistentModel GetModelInstance( Type type )
    {
        return GetModelInstance( type, PLAYER_ID );
    }
    
    /// <summary>
    /// Looks up the registry by type and identifier. If absent and not quitting, it creates a child
    /// GameObject named after the type with a random 100 to 999 suffix, adds the component and
    /// registers it. During quit a missing model returns null.
    /// </summary>
    public PersistentModel GetModelInstance( Type type, int identifier )
    {
        var model = DMObjectRegistry.Get( type, identifier ) as PersistentModel;

        if ( model == null && !mExiting )
        {
            var go = new GameObject( type.ToString() + " " + UnityEngine.Random.Range( 100, 1000 ), new Type[] { type } );
            go.transform.parent = this.transform;
            
            model = go.GetComponent( type ) as PersistentModel;
            DMObjectRegistry.Register( model, identifier );
        }

        return model;
    }

    /// <summary>
    /// The task is read and ended before callbacks run, so handlers see an idle manager and can
    /// start new tasks. Load completions outside the settings phase clear IsLaunching and reach
    /// LoadHandler. Settings completions notify only the settings models, and an Idle task does
    /// nothing.
    /// </summary>
    private void HandleTaskComplete( GameStateResult result )
    {
        GameStateTask task = CurrentTask;
        EndTask();

        switch ( task )
        {
            case GameStateTask.Save:
            {
                if ( SaveHandler != null )
                {
                    if ( VERBOSE )
                    {
                        Log( "SaveCompleted: " + result );
                    }
                    
                    SaveHandler( result );
                }
                
                break;
            }          

            case GameStateTask.Load:
            {
                if ( !mIsLoadingSettings )
                {
                    IsLaunching = false;
                }
        
                if ( mIsLoadingSettings )
                {
                    OnPostLoadGameSettings( result );
                }
                else
                {
                    OnPostLoadGameState( result );
                }

                if ( LoadHandler != null && !mIsLoadingSettings )
                {
                    if ( VERBOSE )
                    {
                        Log( "LoadCompleted: " + result );
                    }
                    
                    LoadHandler( result );
                }

                break;
            }
        }
    }

    #region Logs

    /// <summary>
    /// Verbose-only; warnings and errors below always print.
    /// </summary>
    private static void Log( string message )
    {
        if ( VERBOSE )
        {
            DMDebug.Log( "[ GameStateManager ] {0}", message );
        }
    }
    
    private static void LogWarning( string message )
    {
        DMDebug.LogWarning( "[ GameStateManager ] {0}", message );
    }
    
    private static void LogError( string message )
    {
        DMDebug.LogError( "[ GameStateManager ] {0}", message );
    }

    #endregion
}
