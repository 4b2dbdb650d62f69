using System.Collections.Generic;
using UnityEngine;

// Builds the game's scenes (scenes are not written; the host makes their objects as the scenes
// would hold them, with the game's own components and their inspector fields): the boot scene
// the game starts in, the frontend it loads by name (SplashScreens.frontendSceneName, and
// LevelFlow on the way back from a mission), and a mission's scene (LevelDef.SceneFile).
// Object order is the order their Awake runs in (the script execution order of the project):
// Configuration first, then the service registry, the services, and the objects that use them.
public static class BootScene
{
	public const string Name = "Boot";
	public const string FrontendName = "Frontend";

	/// <summary>The configuration asset the boot scene's Configuration holds (the host's argument Mobile names the mobile build's).</summary>
	public static string ConfigurationPath = "Configuration/ConfigurationState";
	public const string MobileConfigurationPath = "Configuration/ConfigurationStateMobile";

	/// <summary>The mission scenes in the build settings: those of the levels in Definitions/LevelDefTable but the frontend.</summary>
	public static readonly string[] MissionNames = { "Tutorial", "West01", "East01", "West02", "West03", "East02", "East03", "WestFinal", "EastFinal" };

	/// <summary>The mobile build's mission scenes: those of the Mobile levels in Definitions/LevelDefTableMobile.</summary>
	public static readonly string[] MobileMissionNames = { "Mobile01", "Mobile02", "MobileFinal" };

	/// <summary>The backend's address (host:port) put in the configuration's ApiUrl at boot; null keeps the shipped one.</summary>
	public static string ApiHost;

	/// <summary>The analytics service's address (host:port) put in the configuration's AnalyticsConfig.ServiceHost at boot; null keeps the shipped one.</summary>
	public static string AnalyticsHost;

	public static void Build()
	{
		ConfigurationState state = Resources.Load<ConfigurationState>(ConfigurationPath);
		if (ApiHost != null)
			state.ApiUrl = ApiHost;
		if (AnalyticsHost != null)
			state.AnalyticsConfig.ServiceHost = AnalyticsHost;
		Add("Configuration").AddComponent<Configuration>().InitialState = state;

		Add("Services").AddComponent<Services>();
		// The definitions come before the game state: its collectables model reads them when it starts.
		Add("DefinitionManager").AddComponent<DefinitionManager>().DefinitionTables = LoadAll<DefinitionTable>(
			"Definitions/EconomyDefTable",
			"Definitions/OperationDefTable",
			"Definitions/GunDefTable",
			"Definitions/PickupDefTable",
			"Definitions/CatalogEntryDefTable",
			"Definitions/PlayerSkillDefTable",
			"Definitions/HelpDefTable",
			"Definitions/CollectableFileDefTable",
			"Definitions/LootPackDefTable",
			"Definitions/CharacterModelDefTable",
			"Definitions/PlayerDefTable",
			"Definitions/DifficultySpawnDefTable",
			"Definitions/ScoreDefTable",
			"Definitions/AchievementDefTable");
		Add("GameStateManager").AddComponent<GameStateManager>().Frontend = true;
		Add("SaveDataManager").AddComponent<SaveDataManager>();
		Add("StringTable").AddComponent<StringTable>();
		Add("AchievementManager").AddComponent<AchievementManager>();
		var input = Add("Input");
		input.AddComponent<DMInput>();
		input.AddComponent<InputMap>().Maps = LoadAll<InputMapBase>(
			"Input/InputMapKeyboard",
			"Input/InputMapMouse",
			"Input/InputMapPS3");

		Add("DMUIManager").AddComponent<DMUIManager>();
		Add("DMUIDebugManager").AddComponent<DMUIDebugManager>();
		Add("AudioSetManager").AddComponent<AudioSetManager>();
		Add("ApiManager").AddComponent<CounterSpyApiManager>();
		Add("GoogleAnalytics").AddComponent<GoogleAnalytics>();

		var splash = Add("SplashScreens").AddComponent<SplashScreens>();
		splash.splashScreens = new[]
		{
			new SplashScreens.SplashScreen { prefab = Resources.Load<GameObject>("UI/Elements/Splash/ProceduralContentSplashPanel") },
		};
		splash.loadingPrefab = Resources.Load<GameObject>("UI/Elements/Frontend/LoadingPanel");
		splash.frontendSceneName = FrontendName;
	}

	/// <summary>The frontend: its manager and layout, the menus' UI root and camera, and the backdrop behind them.</summary>
	public static void BuildFrontend()
	{
		var layout = Add("FrontendLayout");
		layout.AddComponent<FrontendLayout>();

		MenuRoot();

		var backdrop = Add("Background");
		var background = Add("Background Camera");
		background.transform.parent = backdrop.transform;
		var camera = background.AddComponent<Camera>();
		camera.clearFlags = CameraClearFlags.SolidColor;

		var manager = Add("FrontendManager").AddComponent<FrontendManager>();
		manager.backgroundObjects = new[] { backdrop };
		manager.preloadedMenuPrefabs = new GameObject[0];
		manager.backgroundColorCamera = camera;
		manager.audioSets = new FrontendManager.FrontendAudioSets();
	}

	/// <summary>
	/// A mission: its camera and the camera manager that shows it, the floor, the player's spawn
	/// point with the character spawn manager that spawns the player there once the level is
	/// spawned, the UI root, the HUD with its panels and the loading panel the level shows until
	/// its start, the menu that ends the level once it is won or lost, the scores shown where
	/// they were earned, and the popups of what the player picks up or achieves.
	/// </summary>
	public static void BuildMission()
	{
		var camera = Add("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 2, -12);
		var cameras = Add("CameraManager").AddComponent<CameraManager>();
		cameras.CameraPrefab = cameras.MobileCameraPrefab = Resources.Load<GameObject>("Cameras/LiveCamera");
		cameras.PostEffectCameraPrefab = cameras.MobilePostEffectCameraPrefab = Resources.Load<GameObject>("Cameras/PostEffectCamera");

		Add("TouchInput").AddComponent<TouchInput>();
		// The menu a trap's wires are cut in (a scene object; traps find it through InteractableMenu.MenuDict).
		Object.Instantiate(Resources.Load<GameObject>("UI/Elements/Mission/TrapMenu")).name = "TrapMenu";

		var floor = Add("Floor");
		floor.transform.position = new Vector3(0, -0.5f, 0);
		floor.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);

		// The player's point faces along the level, so the player moves in its plane.
		// (Made inactive so that its fields are in before its Awake, as a scene's are.)
		var point = Add("PlayerSpawnPoint");
		point.SetActive(false);
		point.transform.rotation = Quaternion.Euler(0, 90, 0);
		var spawn = point.AddComponent<CharacterSpawnPoint>();
		spawn.CharacterType = CharacterSpawnPoint.CharTypes.Player;
		spawn.SpawnDefinitions = new[] { new CharacterSpawnPoint.SpawnData { SpawnDefinitionId = "PLAYER" } };
		point.SetActive(true);
		// No enemies in this scene yet: the spawn definition's one enemy type (pistol guards) names
		// no character and has no room in the pools.
		var spawner = Add("CharacterSpawnManager").AddComponent<CharacterSpawnManager>();
		spawner.EnemySpawnTypes = new[]
		{
			new CharacterSpawnManager.EnemySpawnType { Name = "Pistol", EnemyType = DifficultySpawnDef.EnemyType.Pistol_01, SpawnDefID = "" },
		};
		spawner.SpawnCaps = new int[1];
		// The guards' manager, which an unsilenced shot tells of the noise.
		Add("AIManager").AddComponent<AIManager>();

		var root = MenuRoot();
		var hud = Add("HudController").AddComponent<HudController>();
		hud.root = root.GetComponent<UIRoot>();
		hud.HudPanelPrefabs = LoadAll<GameObject>("UI/Elements/Mission/HUD/HUDTopPanel");
		hud.LoadingPanelPrefab = Resources.Load<GameObject>("UI/Elements/Frontend/LoadingPanel");
		hud.PreloadPrefabs = new GameObject[0];
		hud.AudioSets = new HudController.HudAudioSets();

		Add("LoadingPanelSpawner").AddComponent<LoadingPanelSpawner>().SimpleLoadingPanelPrefab = hud.LoadingPanelPrefab;
		Add("LevelCompleteMenu").AddComponent<LevelCompleteMenu>();
		Add("ScoreIndicatorManager").AddComponent<ScoreIndicatorManager>();
		Add("EventsMenuController").AddComponent<EventsMenuController>().DefaultIcon = "HUD_CounterEyeIcon";
		// The level's countdown, which full threat starts, and the goal that fails the level when it runs out.
		var countdown = Add("LevelTimer");
		countdown.AddComponent<LevelTimer>();
		countdown.AddComponent<LevelGoalTimer>().StringIdProgressFail = "LEVEL_GOAL_TIMER_FAIL";
	}

	static GameObject Add(string name)
	{
		return new GameObject(name);
	}

	// The menus' layer: the UI root and its camera (a prefab the scenes hold).
	static GameObject MenuRoot()
	{
		var root = (GameObject)Object.Instantiate(Resources.Load<GameObject>("UI/Roots/GUIRoot"));
		root.name = "GUIRoot";
		return root;
	}

	// The assets among paths that ship with the game (a scene may name a prefab another area has not made yet).
	static T[] LoadAll<T>(params string[] paths) where T : Object
	{
		var assets = new List<T>();
		foreach (string path in paths)
		{
			T asset = Resources.Load<T>(path);
			if (asset != null)
				assets.Add(asset);
			else
				Debug.LogWarning("Boot: no resource " + path);
		}
		return assets.ToArray();
	}
}
