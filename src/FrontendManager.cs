using UnityEngine;
using System;
using System.Collections;

public class FrontendManager : SingletonMonoBehaviour<FrontendManager>
{
    private const float MIN_BANNER_DURATION = 3.0F;
    /// <summary>
    /// Compared against Time.realtimeSinceStartup differences, which are in seconds.
    /// </summary>
    private const float REFRESH_MINIMUM_SUSPEND_DURATION = 10.0f * 60.0f;   // 10 minutes

    // =================================================
    // Serialized fields

    public GameObject introMoviePrefab;
    public GameObject[] backgroundObjects;  // Array of background objects to hide during the intro movie
    public Shader alphaClipShader;          // Need to know this for preloading the intro video manually


    /// <summary>
    /// Audio sets assigned in the inspector and played through DMUIManager by menu events.
    /// </summary>
    [Serializable]
    public class FrontendAudioSets
    {
        public AudioSet defaultButtonSound;
        public AudioSet defaultSelectionSound;
        public AudioSet defaultMenuEntrySound;
        public AudioSet defaultBackSound;
        public AudioSet defaultDisabledSound;
        public AudioSet moneyPayoutSound;
        public AudioSet purchaseWeaponSound;
        public AudioSet purchaseSkillSound;
        public AudioSet equipSound;
        public AudioSet unequipSound;
        public AudioSet loadingEntrySound;
        public AudioSet mainMenuEntrySound;
        public AudioSet missionSelectMenuEntrySound;
        public AudioSet loadoutMenuEntrySound;
        public AudioSet blueprintsMenuEntrySound;
        public AudioSet dossiersMenuEntrySound;
        public AudioSet formulasMenuEntrySound;
        public AudioSet selectEastMissionSound;
        public AudioSet selectWestMissionSound;
        public AudioSet selectFinalMissionSound;
        public AudioSet eastMissionMenuMusic;
        public AudioSet westMissionMenuMusic;
        public AudioSet missionSuccessMusic;
        public AudioSet missionFailMusic;
        public AudioSet campaignSuccessMusic;
        public AudioSet campaignFailMusic;
        public AudioSet narrativeDialogEntrySound;
        public AudioSet difficultySelectEntrySound;
        public AudioSet launchDataEntrySound;
        public AudioSet bannerSwipeIn;
        public AudioSet bannerSwipeOut;
        public AudioSet rivalAssignedSound;
        public AudioSet rivalBeaten;
        public AudioSet rivalNextLevel;
    }
    // All audio that comes from menu events will be play from the DMUIManager, since that is the object
    // that creates all of the panels and needs the ability to play SFX. So, on startup, the DMUIManager 
    // will be retrieved and a reference to the audio sets saved off for use in MenuAudioEvent.
    public FrontendAudioSets audioSets;

    public GameObject[] preloadedMenuPrefabs;   // Objects containing FrontendPanel prefabs to pull off of and cache with the DMUIManager
    
    // The Background color will be controlled by this camera
    public Camera backgroundColorCamera = null;

    // =================================================

    public bool continuing { get; protected set; }

    /// <summary>
    /// Static so it survives the scene change back from a mission. It decides whether the intro
    /// movie plays and whether the initial menu goes straight to the main menu.
    /// </summary>
    private static bool _launching = true;     // Only true during app startup, and is set to false as soon as a mission is launched

    private enum FrontendMovieState
    {
        NotStarted,
        Playing,
        Finished,
    }
    private FrontendMovieState _movieState = FrontendMovieState.NotStarted;

    private enum FrontendLoadingState
    {
        Starting,
        Loading,
        SignedIn,
        Loaded,
    }
    private FrontendLoadingState _loadingState = FrontendLoadingState.Starting;

    private bool isEditingPanels
    {
        get
        {
            return _editingPanels != null && _editingPanels.Length > 0;
        }
    }

    public bool isLoaded
    {
        get
        {
            return _loadingState == FrontendLoadingState.Loaded;
        }
    }

    private bool _loadingScreenShowing = false;
    public bool isShowingLoadingScreen
    {
        get
        {
            return _loadingScreenShowing;
        }
    }

    /// <summary>
    /// Flag is cleared again only by ShowInitialMenu.
    /// </summary>
    public void ShowLoadingScreen()
    {
        _loadingScreenShowing = true;

        DMUIManager.instance.ShowPanel("Frontend/LoadingPanel");

        SingletonMonoBehaviour<DMUIManager>.instance.Play(audioSets.loadingEntrySound);
    }

    public ConfirmDialog ShowDialog(string title, string message, ConfirmDialogDelegate okButtonCallback = null)
    {
        ConfirmDialog dialog = SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup("Frontend/ConfirmDialog") as ConfirmDialog;
        dialog.Show(title, message, okButtonCallback);
        return dialog;
    }

    /// <summary>
    /// Two-choice layout. The cancel callback is bound to the second button.
    /// </summary>
    public ConfirmDialog ShowDialog(string title, string message, ConfirmDialogDelegate okButtonCallback, ConfirmDialogDelegate cancelButtonCallback)
    {
        ConfirmDialog dialog = SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup("Frontend/ConfirmDialog2Choice") as ConfirmDialog;
        dialog.Show(title, message, okButtonCallback, cancelButtonCallback);
        return dialog;
    }

    public DMUIElement ShowDialog(string title, string message, string okButtonText, ConfirmDialogDelegate okButtonCallback, string cancelButtonText, ConfirmDialogDelegate cancelButtonCallback)
    {
        ConfirmDialog dialog = SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup("Frontend/ConfirmDialog2Choice") as ConfirmDialog;
        dialog.Show(title, null, message, okButtonText, okButtonCallback, cancelButtonText, cancelButtonCallback);
        return dialog;
    }

    /// <summary>
    /// Three-choice layout. bDelayInputHandling is passed straight through to the dialog.
    /// </summary>
    public DMUIElement ShowDialog(
	    string title, 
	    string message, 
	    string okButtonText, 
	    ConfirmDialogDelegate okButtonCallback, 
	    string cancelButtonText, 
	    ConfirmDialogDelegate cancelButtonCallback, 
	    string button3ButtonText, 
	    ConfirmDialogDelegate button3ButtonCallback,
	    bool bDelayInputHandling)
    {
        ConfirmDialog dialog = SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup("Frontend/ConfirmDialog3Choice") as ConfirmDialog;
        dialog.Show(title, null, message, okButtonText, okButtonCallback, cancelButtonText, cancelButtonCallback, button3ButtonText, button3ButtonCallback, bDelayInputHandling);
        return dialog;
    }

    public void HideDialog()
    {
        SingletonMonoBehaviour<DMUIManager>.instance.HidePopup();
    }

    public static bool IsLaunching
    {
        get
        {
            return _launching;
        }
    }

    public bool ShowingNetworkError
    {
        get
        {
            return _showingNetworkError;
        }
    }

    // =================================================
    
    protected override void Awake()
    {
        base.Awake();

        // Frontend runs capped at 30 fps. Time scale is reset so menus animate at normal speed
        // whatever the previous scene left it at.
        Application.targetFrameRate = 30;
        Time.timeScale = 1;

        // Set background camera from FrontendLayout
        if( backgroundColorCamera != null )
        {
            // Base3 is the startup colour. It switches to Base1 after the intro and back to Base3
            // while a mission loads.
            backgroundColorCamera.backgroundColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base3);
        }
    }

    private void Start()
    {
        // Receive API events
        CounterSpyApiManager.instance.connectedHandler += OnApiConnected;
        CounterSpyApiManager.instance.disconnectedHandler += OnApiDisconnected;

        // If the game state finished loading before this scene started, the sign-in and load waits
        // are skipped.
        _loadingState = GameStateManager.Instance.IsLoaded ? FrontendLoadingState.Loaded : FrontendLoadingState.Loading;

        // Hide all of the background objects to start, as they will show up when the movie finishes
        foreach (GameObject go in backgroundObjects)
        {
            go.SetActive(false);
        }

        // Find the splash screens, if it exists
        SplashScreens splashScreens = DMGameObject.FindComponent<SplashScreens>();
        // With splash screens present, ShowFrontend runs only when they call back. Without them,
        // it runs immediately.
        if (splashScreens)
        {
            // Splash screen will now run and at the end it will call ShowFrontend to start up
            _editingPanels = null;
            splashScreens.RegisterListener(ShowFrontend);
        }
        else
        {
            ShowFrontend();
        }
    }
    
    private void OnEnable()
    {
        // Handle GameState events
        GameStateManager.Instance.SaveHandler += OnGameStateSaved;
        GameStateManager.Instance.LoadHandler += OnGameStateLoaded;
        GameStateManager.Instance.SettingsLoadHandler += OnSettingsLoaded;
    }

    /// <summary>
    /// Checked so that teardown doesn't reach GameStateManager.Instance when the manager isn't
    /// initialized.
    /// </summary>
    private void OnDisable()
    {
        if (GameStateManager.IsInitialized)
        {
            GameStateManager.Instance.SaveHandler -= OnGameStateSaved;
            GameStateManager.Instance.LoadHandler -= OnGameStateLoaded;
            GameStateManager.Instance.SettingsLoadHandler -= OnSettingsLoaded;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Same guard for the API manager during teardown.
        if (CounterSpyApiManager.initialized)
        {
            CounterSpyApiManager.instance.connectedHandler -= OnApiConnected;
            CounterSpyApiManager.instance.disconnectedHandler -= OnApiDisconnected;
        }
    }

    private void OnApiConnected()
    {
        RefreshCurrentPanel();
    }

    /// <summary>
    /// From leaderboards or account, the panel is popped first. The dialog then shows there even
    /// without the ShouldShowNetworkErrorDialogs check. Before loading finishes, no dialog is
    /// shown.
    /// </summary>
    private void OnApiDisconnected()
    {
        // Handle case if in leaderboards or account, so dialog isn't layered
        DMUIPanel panel = SingletonMonoBehaviour<DMUIManager>.instance.GetCurrentTopPanel();
        if (panel is LeaderboardsMenuPanel || panel is AccountMenuPanel)
        {
            SingletonMonoBehaviour<DMUIManager>.instance.PopPanel();

            if (isLoaded)
            {
                ShowNetworkErrorDialogs();
            }
        }
        // If not, then check if needs to be shown
        else if (isLoaded && ShouldShowNetworkErrorDialogs())
        {
            ShowNetworkErrorDialogs();
        }
    }

    /// <summary>
    /// Pausing records the time, and resuming decides whether the server save needs a refetch.
    /// </summary>
    protected override void OnApplicationPause( bool paused )
    {
	    base.OnApplicationPause( paused );

	    if( paused )
		    SetSuspendTime();
	    else
		    CheckForServerChanges();
    }

    private void SetSuspendTime()
    {
        _suspendedAt = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// _suspendedAt holds the time of the last pause. A resume only refetches after a long suspend.
    /// For example, paused at 100 s and resumed at 750 s gives 650 s, which is at least 600 s, so
    /// the main menu is reshown and the save is reloaded from the server.
    /// </summary>
    private void CheckForServerChanges()
    {
        float suspendedDuration = Time.realtimeSinceStartup - _suspendedAt;

        if (suspendedDuration < REFRESH_MINIMUM_SUSPEND_DURATION)
        {
            return;
        }

        if (SocialManagerSignedIn() && ApiOnline() && GameStateManager.IsInitialized)
        {
            ShowMainMenu();

            GameStateManager.Instance.LoadFromServer();
        }
    }

    /// <summary>
    /// _showingNetworkError is cleared only when the dialog is closed, so repeated disconnect
    /// events can't stack dialogs. An unavailable service takes precedence over a plain disconnect
    /// message.
    /// </summary>
    public void ShowNetworkErrorDialogs()
    {
        if (_showingNetworkError)
        {
            return;
        }
        _showingNetworkError = true;

        // Display the popup
        if (CounterSpyApiManager.initialized && !CounterSpyApiManager.instance.serviceAvailable)
        {
            ShowDialog(DMUIElement.GetUpperString("SERVER_UNAVAILABLE"), DMUIElement.GetUpperString("SERVER_UNAVAILABLE_MESSAGE"), OnNetworkErrorClosed);
        }
        else
        {
            ShowDialog(DMUIElement.GetUpperString("NETWORK_DISCONNECTED"), DMUIElement.GetUpperString("NETWORK_DISCONNECTED_MESSAGE"), OnNetworkErrorClosed);
        }
    }

    private void OnNetworkErrorClosed(ConfirmDialog dialog, GameObject button)
    {
        HideDialog();
        _showingNetworkError = false;

        ShownNetworkErrors();
    }

    private bool _showingNetworkError = false;
    private float _suspendedAt;

    /// <summary>
    /// An open popup takes precedence over the top panel. OnPanelShown(true) re-runs that panel's
    /// setup against the current state.
    /// </summary>
    public static void RefreshCurrentPanel()
    {
        DMUIPanel panel = SingletonMonoBehaviour<DMUIManager>.instance.currentPopupPanel;
        if (panel == null)
        {
            panel = SingletonMonoBehaviour<DMUIManager>.instance.GetCurrentTopPanel();
        }

        if (panel)
        {
            panel.OnPanelShown(true);
        }
    }

    private void ShowFrontend()
    {
        // Set the initial language at the very start of code execution in FrontendManager, so everything (including banners)
        // will use the local language name and not the fallback
        StringTable.Instance.Language = Application.systemLanguage;

        // Once Social Manager is logged into Steam, then checking the GameState will be valid and media downloads can be enabled
        SocialManager.instance.WaitUntilSignedIn(OnSignedIn);
    }

    /// <summary>
    /// Loading only advances to SignedIn from Loading, so a state that was already Loaded in Start
    /// stays Loaded. If sign-in succeeded but the game state hasn't loaded yet, the intro check
    /// waits for OnGameStateLoaded. A failed sign-in goes straight on without waiting.
    /// </summary>
    private void OnSignedIn(bool signedIn)
    {
        if (_loadingState == FrontendLoadingState.Loading)
        {
            _loadingState = FrontendLoadingState.SignedIn;
        }

        // Now check the error handling for game state. This can occur before the loading or intro videos play, since they
        // can take longer to run than loading on a fresh game state with no settings.
        // The error will not display until the dialogs are ready (made valid in OnGameStateAlreadyLoaded/OnGameStateLoaded)
        // and the video intro has finished.
        if (_loadingState == FrontendLoadingState.Loaded || !signedIn) 
        {
            CheckIntroMovie();
        }
    }

    /// <summary>
    /// True when there are no splash screens at all. When a banner is up, it is true only once
    /// settings have loaded and the banner has shown for more than MIN_BANNER_DURATION seconds. It
    /// is false when splash screens exist but have no current banner.
    /// </summary>
    private bool CheckSplashPanel()
    {
        SplashScreens splashScreens = DMGameObject.FindComponent<SplashScreens>();
        if (splashScreens != null && splashScreens.CurrentBanner != null)
        {
            if (GameStateManager.Instance.IsSettingsLoaded && splashScreens.CurrentBanner.ShowTime > MIN_BANNER_DURATION)
            {
                return true;
            }
        }
        else if (splashScreens == null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Polls every 0.25 s, so the intro can start up to a quarter second after the banner becomes
    /// eligible.
    /// </summary>
    private IEnumerator WaitForSplashPanel()
    {
        do
        {
            yield return new WaitForSeconds(0.25f);
        }
        while (!CheckSplashPanel());

        CheckIntroMovie();
    }

    private void CheckIntroMovie()
    {
        // Only do the intro movie on the initial launch, but still want 
        // to prepare for anything else (such as Steam sign in) before the banner is over.
        if (_launching)
        {
            // When the Steam sign in completes there may be background media, such as banners, 
            // to download. We need to not finish the intro until all the banners are completed
            if (!CheckSplashPanel())
            {
                StartCoroutine(WaitForSplashPanel());
            }
            else
            {
                // Play the video first before showing the main menu (background, menus, etc.)
                // When the video finishes, the OnIntroFinished function gets called by the video player.
                ShowIntroMovie();
            }
        }
        else
        {
            OnIntroFinished();
        }
    }

    /// <summary>
    /// CheckIntroMovie can be reached from sign-in, from game state load and from the splash poll.
    /// The state checks make sure only one movie instance is created.
    /// </summary>
    private void ShowIntroMovie()
    {
        // If the movie was already finished, just skip it and move on
        if (_movieState == FrontendMovieState.Finished)
        {
            OnIntroFinished();
            return;
        }

        if (_movieState == FrontendMovieState.Playing)
        {
            // Already playing, do nothing
            return;
        }

        _movieState = FrontendMovieState.Playing;

        // Force the splash screen to close, if it exists and is visible
        SplashScreens splashScreens = DMGameObject.FindComponent<SplashScreens>();
        if (splashScreens != null && splashScreens.CurrentBanner != null)
        {
            splashScreens.CurrentBanner.Hide();
        }

        // Then play the movie
        if (introMoviePrefab)
        {
            GameObject obj = Instantiate(introMoviePrefab) as GameObject;
            VideoPlayerCamera player = obj.GetComponent<VideoPlayerCamera>();
            if (player)
            {
                player.OnStopped += OnIntroFinished;

                player.Play();
            }
        }
        else
        {
            OnIntroFinished();
        }
    }

    /// <summary>
    /// Finished is set before FinishLoading, so OnFinishedLoading and any later ShowIntroMovie call
    /// see the movie as done.
    /// </summary>
    private void OnIntroFinished()
    {
        _movieState = FrontendMovieState.Finished;

        // Intro movie was finished, so test if the game state was loaded, and if so, then do OnFinishedLoading else wait for OnGameStateAlreadyLoaded
        bool loaded = _loadingState == FrontendLoadingState.Loaded;
        FinishLoading();

        if (loaded)
        {
            ShowInitialMenu();
        }
        else if (_loadingState != FrontendLoadingState.Loaded)
        {
            ShowLoadingScreen();
        }

        // Switch over to the darker color once the intro has finished
        if (backgroundColorCamera != null)
        {
            backgroundColorCamera.backgroundColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base1);
        }
    }
    
    private bool mbCanShowStateLoadingErrorDialogs = false;

    /// <summary>
    /// Dialog priority is network, then settings, then game state, then save conflict. At most one
    /// is shown per call. Until this first runs, OnSettingsLoaded and OnGameStateLoaded show no
    /// error dialogs.
    /// </summary>
    public bool CheckForErrors()
    {
        // A confirm dialog is already up, so no second one is stacked. Only the validity result is
        // reported.
        if (ConfirmDialog.IsActive())
        {
            // If the dialog is active then just return is SaveState is valid, which will continue loading into main menu if valid
            return GameStateManager.Instance.IsValidSaveStateLoad;
        }

        mbCanShowStateLoadingErrorDialogs = true;

        if (ShouldShowNetworkErrorDialogs())
        {
            ShowNetworkErrorDialogs();
        }
        else if (!GameStateManager.Instance.IsSettingsLoadValid)
        {
            ConfirmDialog dialog = SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup("Frontend/ConfirmDialog") as ConfirmDialog;
            dialog.Show(
                DMUIElement.GetUpperString("GAME_STATE_LOAD_ERROR"),
                null,
                DMUIElement.GetUpperString("SETTINGS_LOAD_ERROR_MESSAGE"),
                DMUIElement.GetUpperString("BUTTON_TRY_AGAIN"),
                OnRetryLoadSettings,
                DMUIElement.GetUpperString("BUTTON_CONTINUE"),
                OnContinueWithDefaultSettings,
                true,
                true);
        }
        else if (!GameStateManager.Instance.IsGameStateLoadValid)
        {
            ShowDialog(
                DMUIElement.GetUpperString("GAME_STATE_LOAD_ERROR"),
                DMUIElement.GetUpperString("GAME_STATE_LOAD_ERROR_MESSAGE2"),
                DMUIElement.GetUpperString("BUTTON_TRY_AGAIN"),
                OnRetryLoadGameState,
                DMUIElement.GetUpperString("BUTTON_SELECT_SERVER_SAVE"),
                OnLoadServerGameState,
                DMUIElement.GetUpperString("BUTTON_RESTART"),
                OnResetFreshGameState,
                true);
        }
        else if (GameStateManager.Instance.IsConflicted)
        {
            ShowGameStateReconciliationDialog();
        }

        return GameStateManager.Instance.IsValidSaveStateLoad;
    }

    private void OnSettingsLoaded(GameStateResult result)
    {
        if (!mbCanShowStateLoadingErrorDialogs)
        {
            return;
        }

        bool isLoadValid = GameStateManager.Instance.IsSettingsLoadValid;

        if (!isLoadValid && !GameStateManager.Instance.IsSettingsLoadValid)
        {
            ShowDialog(
                DMUIElement.GetUpperString("GAME_STATE_LOAD_ERROR"),
                DMUIElement.GetUpperString("SETTINGS_LOAD_ERROR_MESSAGE"),
                DMUIElement.GetUpperString("BUTTON_TRY_AGAIN"),
                OnRetryLoadSettings,
                DMUIElement.GetUpperString("BUTTON_CONTINUE"),
                OnContinueWithDefaultSettings
                );
        }
    }

    // This enables or disables main menu options dependent upon the state of game saves
    public static void EnableMainMenuOptions( bool bEnable )
    {
        DMUIPanel uimanPanel = SingletonMonoBehaviour<DMUIManager>.instance.FindPanel("Frontend/MainMenuPanel");
        if( uimanPanel == null )
        {
            return;
        }

        MainMenuPanel mainMenuPanel = uimanPanel as MainMenuPanel;

        if( mainMenuPanel == null )
        {
            return;
        }

        mainMenuPanel.EnableMenuItems( bEnable );

        RefreshCurrentPanel();
    }

    private void OnGameStateLoaded( GameStateResult result )
    {
        if (mbCanShowStateLoadingErrorDialogs)
        {
            if (result == GameStateResult.Conflict)
            {
                ShowGameStateReconciliationDialog();
            }
            else if (!GameStateManager.Instance.IsGameStateLoadValid)
            {
                ShowDialog(
                    DMUIElement.GetUpperString("GAME_STATE_LOAD_ERROR"),
                    DMUIElement.GetUpperString("GAME_STATE_LOAD_ERROR_MESSAGE2"),
                    DMUIElement.GetUpperString("BUTTON_TRY_AGAIN"),
                    OnRetryLoadGameState,
                    DMUIElement.GetUpperString("BUTTON_SELECT_SERVER_SAVE"),
                    OnLoadServerGameState,
                    DMUIElement.GetUpperString("BUTTON_RESTART"),
                    OnResetFreshGameState,
                    true);
            }

            if( GameStateManager.Instance.IsValidSaveStateLoad )
            {
                EnableMainMenuOptions( true );
            }
        }

        // SignedIn here means both sign-in and the game state load are done, so the intro and menu
        // path can start. In any other state FinishLoading only refreshes the current panel.
        if (_loadingState == FrontendLoadingState.SignedIn)
        {
            // Once Steam has signed in and this finishes, both have now completed
            CheckIntroMovie();
        }
        else
        {
            FinishLoading();
        }
        
        Analytics.Instance.StartUp();
    }

    private void OnRetryLoadSettings(ConfirmDialog dialog, GameObject button)
    {
        HideDialog();

        GameStateManager.Instance.LoadAll();
    }

    /// <summary>
    /// Marking settings valid comes before loading the game state, so the continue path carries on
    /// as if settings had loaded.
    /// </summary>
    private void OnContinueWithDefaultSettings(ConfirmDialog dialog, GameObject button)
    {
        HideDialog();

        GameStateManager.Instance.IsSettingsLoadValid = true;           // WARNING: Kind of overloaded behavior, but in this case it also inherently reloads the default settings from disk

        GameStateManager.Instance.LoadGameStateFromDisk();
    }

    private void OnRetryLoadGameState(ConfirmDialog dialog, GameObject button)
    {
        HideDialog();

        // Do the try again case here, since for Revert we can just let this drop to the default else case.
        GameStateManager.Instance.LoadGameStateFromDisk();
    }

    /// <summary>
    /// The state is marked valid before saving, so the save writes the fresh state. Menu options
    /// are then enabled, and loading continues from wherever it stood.
    /// </summary>
    private void OnResetFreshGameState(ConfirmDialog dialog, GameObject button)
    {
        HideDialog();

        // Revert to fresh state.
        GameStateManager.Instance.IsGameStateLoadValid = true;
        GameStateManager.Instance.Save();

        EnableMainMenuOptions( true );

        FinishLoading();
    }

    /// <summary>
    /// GameStateManager.LoadFromServer is only called once sign-in has been waited on again.
    /// </summary>
    private void OnLoadServerGameState(ConfirmDialog dialog, GameObject button)
    {
        HideDialog();

        // Load server state if valid. This doesn't notify the client when done, so kind of a hack
        SocialManager.instance.WaitUntilSignedIn(OnLoadServerGameStateSignedIn, true);
    }

    private void OnLoadServerGameStateSignedIn(bool signedIn)
    {
        GameStateManager.Instance.LoadFromServer();

        EnableMainMenuOptions( true );
    }

    /// <summary>
    /// The only move to Loaded is from SignedIn. It also latches whether this is a returning
    /// player, before the menu is shown.
    /// </summary>
    private void FinishLoading()
    {
        if (_loadingState == FrontendLoadingState.SignedIn)
        {
            _loadingState = FrontendLoadingState.Loaded;

            continuing = !GameStateManager.Instance.IsNewUser;

            OnFinishedLoading();
        }
        else
        {
            RefreshCurrentPanel();
        }
    }

    /// <summary>
    /// Only Conflict, Fail and OutOfFileSpace are handled. Other results are ignored.
    /// </summary>
    private void OnGameStateSaved(GameStateResult result)
    {
        switch (result)
        {
            case GameStateResult.Conflict:
                ShowGameStateReconciliationDialog();
                break;
            case GameStateResult.Fail:
            case GameStateResult.OutOfFileSpace:
                string substring = result == GameStateResult.OutOfFileSpace ? "GAME_STATE_SAVE_ERROR_OUT_OF_SPACE" : "GAME_STATE_SAVE_ERROR_MESSAGE";
                ShowDialog(
                    DMUIElement.GetUpperString("GAME_STATE_SAVE_ERROR"),
                    DMUIElement.GetUpperString(substring),
                    DMUIElement.GetUpperString("BUTTON_TRY_AGAIN"),
                    OnRetrySaveGameState,
                    DMUIElement.GetUpperString("BUTTON_CONTINUE"),
                    OnResetSaveGameState);
                break;
        }
    }

    private void OnRetrySaveGameState(ConfirmDialog dialog, GameObject button)
    {
        HideDialog();
        GameStateManager.Instance.Save();
    }

    /// <summary>
    /// Continue only dismisses the dialog. No further save is attempted.
    /// </summary>
    private void OnResetSaveGameState(ConfirmDialog dialog, GameObject button)
    {
        HideDialog();
    }

    private void OnFinishedLoading()
    {
        // Can only show the initial menu if the intro movie is finished
        if (_movieState == FrontendMovieState.Finished)
        {
            ShowInitialMenu();
        }
    }
    
    /// <summary>
    /// Returning from a tutorial that didn't succeed, or from an aborted mission, goes to the main
    /// menu. Any other return shows the mission complete panel.
    /// </summary>
    private void ShowInitialMenu()
    {
        // NOTE: Can't show panel on this frontend manager since DMUIManager instance is invalid on mission load, so need the frontend shortcuts.
        FrontendLayout.instance.SetRoot(FindObjectOfType<UIRoot>());
        FrontendLayout.instance.ForceUpdateAll();

        // Show background objects on the first frame, as well, since the movie will be finished
        foreach (GameObject go in backgroundObjects)
        {
            go.SetActive(true);
        }

        // If coming back from a gameplay level, go to the Main Menu
        if (_launching)
        {
            ShowMainMenu();
        }
        else if (LevelFlow.Instance.CurrentLevelCompleteType != LevelCompleteType.Success && LevelFlow.Instance.PreviousLevel != null && LevelFlow.Instance.PreviousLevel.LevelType == LevelDef.LevelTypes.Tutorial)
        {
            ShowMainMenu();
        }
        else if (LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Abort)
        {
            ShowMainMenu();
        }
        else
        {
            SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel("Frontend/MissionCompleteNewMenuPanel");
        }

        _loadingScreenShowing = false;
    }

    private static bool mLastSignInState = true;
    private static bool mLastNetworkState = true;
    private static bool mLastServiceState = true;

    private static bool mShowNetworkError = false;
    /// <summary>
    /// Latches the error. The last-seen states are stored only while no error is due, so once a
    /// change raises the flag, every later call still sees a difference and keeps returning true
    /// until ShownNetworkErrors records the current states. For example, the API drops while signed
    /// in: the flag goes true and stays true through reconnect attempts until the dialog is closed.
    /// Once that offline state is recorded, it won't raise the dialog again; only a further change
    /// will. All three last states start true, so being offline at startup counts as a change.
    /// </summary>
    public static bool ShouldShowNetworkErrorDialogs()
    {
        bool signin = SocialManagerSignedIn();
        bool apiOnline = ApiOnline();
        bool serviceAvailable = CounterSpyApiManager.instance.serviceAvailable;
        bool hasChanged = signin != mLastSignInState || apiOnline != mLastNetworkState || serviceAvailable != mLastServiceState;

        if (hasChanged)
        {
            // A manager that isn't initialized never raises the error. Its false state is still
            // stored below, so it won't count as a change later.
            mShowNetworkError = (!signin && SocialManager.initialized)
                || (!apiOnline && CounterSpyApiManager.initialized)
                || (!serviceAvailable && CounterSpyApiManager.initialized);

            if (!mShowNetworkError)
            {
                // Don't store until cleared
                mLastSignInState = signin;
                mLastNetworkState = apiOnline;
                mLastServiceState = serviceAvailable;
            }
        }

        return mShowNetworkError;
    }

    /// <summary>
    /// Marks the current states as acknowledged, so the same signed-out or offline condition
    /// doesn't reopen the dialog after the player closes it.
    /// </summary>
    private static void ShownNetworkErrors()
    {
        mLastSignInState = SocialManager.initialized && SocialManager.instance.SignedIn();
        mLastNetworkState = CounterSpyApiManager.initialized && CounterSpyApiManager.instance.enableNetworking && CounterSpyApiManager.instance.online;
        mLastServiceState = CounterSpyApiManager.instance.serviceAvailable;
        mShowNetworkError = false;
    }

    private static bool SocialManagerSignedIn()
    {
        return SocialManager.initialized && SocialManager.instance.SignedIn();
    }

    private static bool ApiOnline()
    {
        return CounterSpyApiManager.initialized && CounterSpyApiManager.instance.enableNetworking && CounterSpyApiManager.instance.online;
    }

    /// <summary>
    /// On mobile, the next campaign level is preselected each time the main menu is shown.
    /// </summary>
    public MainMenuPanel ShowMainMenu()
    {
        bool showing_mission_select = false;

        LevelDef level = LevelFlow.Instance.GetNextCampaignLevel();

        // Only the mobile version shows the mission select in the main menu
        if (Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile)
        {
            SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(level);
            showing_mission_select = true;
        }

        MainMenuPanel mainMenuPanel = FrontendPanel.ShowFrontendPanel("Frontend/MainMenuPanel", FrontendPanelTransition.Left) as MainMenuPanel;

        // Continue where the player left off in the campaign
        if (!_launching)
        {
            if (LevelFlow.Instance.CampaignState == LevelFlowCampaignStates.Active)
            {
                // If just returning from a briefing object interaction in the 3D menu, then remove panel that has a transition
                DMUIManager.instance.Hide(mainMenuPanel, false);

                mainMenuPanel.ContinueCampaign();
            }
            else
            {
                LevelDef previousLevel = GameStateManager.levelFlow.PreviousLevel;
                bool missionSuccess = (GameStateManager.levelFlow.CurrentLevelCompleteType == LevelCompleteType.Success);
                if ((previousLevel != null) && (previousLevel.LevelType == LevelDef.LevelTypes.Tutorial) && missionSuccess )
                {
                    mainMenuPanel.MissionStart();
                }
            }
        }
        else if (showing_mission_select)
        {
            // Special case when restarting into the tutorial
            if (MainMenuPanel.IsTutorialNext())
            {
                if (HelpEventsModel.Instance != null)
                {
                    HelpEventsModel.Instance.ResetAllPerLevelEvents();	// We need to show the help screens again if the player restarts the tutorial
                }
                DMUIManager.instance.Hide(mainMenuPanel, false);
                mainMenuPanel.MissionStart();
            }
        }

        return mainMenuPanel;
    }

    /// <summary>
    /// IsActive is set before the popup is shown.
    /// </summary>
    public void ShowGameStateReconciliationDialog()
    {
        GameStateReconciliationDialogPanel.IsActive = true;
        SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup("Frontend/GameStateReconciliationDialog");
    }

    public void ShowMoreMoneyDialog()
    {
		ShowMoreMoneyDialog( null );
    }

	public void ShowMoreMoneyDialog( ConfirmDialogDelegate callback )
	{
        ShowDialog( DMUIElement.GetUpperString("INSUFFICIENT_FUNDS"), DMUIElement.GetUpperString("INSUFFICIENT_FUNDS_MESSAGE"), callback );
	}

    /// <summary>
    /// Also sets the level name in LevelFlow, so the selection and the level flow agree.
    /// </summary>
    public void SetSelectedMission(LevelDef level)
    {
        _selectedMission = level;

        LevelFlow.Instance.SetLevelName(level);
    }

    public LevelDef GetSelectedMission()
    {
        return _selectedMission;
    }

    /// <summary>
    /// _launching is cleared even when no mission is selected. Background and panels are hidden
    /// before the loading screen, so only loading info is visible during the level load.
    /// </summary>
    public void LoadSelectedMission()
    {
        // Launch the selected mission
        _launching = false;
	    if( _selectedMission != null )
	    {
            // Hide the background and all panels while loading, since loading info will be showing
		    foreach( GameObject go in backgroundObjects )
			    go.SetActive( false );

		    SingletonMonoBehaviour<DMUIManager>.instance.HideAllPanels();

            // Switch back to the starting background color while loading
            if (backgroundColorCamera != null)
            {
                backgroundColorCamera.backgroundColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base3);
            }

		    ShowLoadingScreen();

		    LevelFlow.Instance.LoadLevel( _selectedMission );
	    }
    }

    private LevelDef _selectedMission = null;
    private DMUIPanel[] _editingPanels;
}
