using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The menus as the frontend scene holds them: the boot objects (Configuration with the shipped
// configuration and levels, DefinitionManager with the shipped tables, StringTable, SaveDataManager,
// GameStateManager, AchievementManager, DMInput and InputMap with the shipped keyboard map),
// DMUIManager loading the views from Resources, and the FrontendManager. Buttons are tapped through
// NGUI's UICamera, keys typed through the engine's input.
public class UiTests
{
	const string FrontendScene = "Frontend";
	const string TutorialScene = "Tutorial";

	readonly List<string> built = new List<string>();

	public UiTests()
	{
		Launch(null);

		// No save file yet: a valid, empty load that also asks the backend for a copy. No backend
		// answers here, and the game plays on offline once the refusal is in; until then it could
		// land in the middle of a test (its load completion refreshes the open panel).
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (GameStateManager.Instance.CurrentSharedStateMode != SharedStateMode.Offline && clock.Elapsed < System.TimeSpan.FromSeconds(15))
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(1);
		}
		Assert.Equal(SharedStateMode.Offline, GameStateManager.Instance.CurrentSharedStateMode);
		// The main menu shows that the backend is out of reach (once a run: FrontendManager keeps the
		// network state it has shown); OK closes it.
		if (DMUIManager.instance.currentPopupPanel is ConfirmDialog)
		{
			Tap(DMUIManager.instance.currentPopupPanel, "Confirm Button");
		}
	}

	// The application starts into the frontend with the shipped configuration, changed first by
	// configure when given (as another build's configuration would be).
	void Launch(System.Action<ConfigurationState> configure)
	{
		Engine.Reset();
		built.Clear();
		Engine.DataRoot = DataRoot();
		// A fresh start of the application: nothing launched from this frontend yet, no dialog up.
		typeof(FrontendManager).GetField("_launching", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
		typeof(ConfirmDialog).GetField("mbActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		string dataPath = Path.Combine(Path.GetTempPath(), "ui-tests-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Engine.PersistentDataPath = dataPath;

		ConfigurationState state = (ConfigurationState)Resources.Load("Configuration/ConfigurationState");
		InputMapBase keyboard = (InputMapBase)Resources.Load("Input/InputMapKeyboard");
		if (configure != null)
		{
			configure(state);
		}

		Engine.Scenes.Clear();
		Engine.Scenes.Add(FrontendScene);
		Engine.Scenes.Add(TutorialScene);
		Engine.SceneBuilder = name =>
		{
			built.Add(name);
			if (name != FrontendScene)
			{
				return;
			}
			if (built.Count == 1)
			{
				Boot(state, keyboard);
			}
			new GameObject("DMUIManager").AddComponent<DMUIManager>();
			// The menus' UI root, which the frontend scales to the screen size setting.
			Object.Instantiate(Resources.Load<GameObject>("UI/Roots/GUIRoot"));
			GameObject frontend = new GameObject("FrontendManager");
			frontend.SetActive(false);
			FrontendManager manager = frontend.AddComponent<FrontendManager>();
			manager.backgroundObjects = new GameObject[0];
			manager.audioSets = new FrontendManager.FrontendAudioSets();
			frontend.SetActive(true);
		};
		Application.LoadLevel(FrontendScene);
		Engine.Run(2f);
		// The current economy is cached in a static that outlives Engine.Reset: taken from these tables.
		EconomyDef.ForceUpdateCurrentEconomy();
	}

	// The boot scene's objects, kept for the whole run; the frontend scene adds its own.
	static void Boot(ConfigurationState state, InputMapBase keyboard)
	{
		GameObject config = new GameObject("Configuration");
		config.SetActive(false);
		config.AddComponent<Configuration>().InitialState = state;
		config.SetActive(true);
		new GameObject("Services").AddComponent<Services>();
		GameObject definitions = new GameObject("DefinitionManager");
		definitions.SetActive(false);
		definitions.AddComponent<DefinitionManager>().DefinitionTables = new DefinitionTable[]
		{
			(DefinitionTable)Resources.Load("Definitions/GunDefTable"),
			(DefinitionTable)Resources.Load("Definitions/PickupDefTable"),
			(DefinitionTable)Resources.Load("Definitions/CatalogEntryDefTable"),
			(DefinitionTable)Resources.Load("Definitions/EconomyDefTable"),
			(DefinitionTable)Resources.Load("Definitions/OperationDefTable"),
			(DefinitionTable)Resources.Load("Definitions/PlayerSkillDefTable"),
			(DefinitionTable)Resources.Load("Definitions/HelpDefTable"),
			(DefinitionTable)Resources.Load("Definitions/CollectableFileDefTable"),
			(DefinitionTable)Resources.Load("Definitions/ScoreDefTable"),
		};
		definitions.SetActive(true);
		new GameObject("StringTable").AddComponent<StringTable>();
		new GameObject("SaveDataManager").AddComponent<SaveDataManager>();
		new GameObject("GameStateManager").AddComponent<GameStateManager>();
		new GameObject("AchievementManager").AddComponent<AchievementManager>();
		GameObject input = new GameObject("Input");
		input.AddComponent<DMInput>();
		input.AddComponent<InputMap>().Maps = new InputMapBase[] { keyboard };
	}

	// The game's data folder beside the tests, wherever the test project was built.
	static string DataRoot([CallerFilePath] string testFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), ".."));
	}

	static DMUIPanel Top
	{
		get { return DMUIManager.instance.GetCurrentTopPanel(); }
	}

	static GameObject Child(Component panel, string name)
	{
		return DMGameObject.FindChildByName(panel, name);
	}

	static void Tap(Component panel, string name)
	{
		UICamera.Tap(Child(panel, name));
		Engine.Frame();
	}

	// Game time passes until done, or a minute at most (the save before a scene change waits for
	// the backend's answer).
	static void RunUntil(System.Func<bool> done)
	{
		for (float waited = 0f; waited < 60f && !done(); waited += 0.5f)
		{
			Engine.Run(0.5f);
		}
	}

	// Frames run, in real time, until the backend's replies are in (20 seconds at most).
	static void WaitFor(System.Func<bool> done)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && clock.Elapsed < System.TimeSpan.FromSeconds(20))
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(1);
		}
		Assert.True(done(), "timed out waiting for the backend");
	}

	static void Press(KeyCode key)
	{
		Engine.SetKey(key, true);
		Engine.Frame();
		Engine.SetKey(key, false);
		Engine.Frame();
	}

	[Fact]
	public void MainMenuEntriesOpenTheOtherMenus()
	{
		MainMenuPanel menu = Assert.IsType<MainMenuPanel>(Top);

		// Down moves the selection from Play to Options; Enter opens the options.
		UICamera.selectedObject = Child(menu, "Play");
		Press(KeyCode.DownArrow);
		Assert.Equal("Options", UICamera.selectedObject.name);

		Tap(menu, "Options");
		OptionsMenuPanel options = Assert.IsType<OptionsMenuPanel>(Top);
		Assert.True(options.showing);
		Assert.Equal(FrontendPanelTransition.Right, options.transition);
		// The campaign has not started, so there is nothing to abort.
		Assert.True(options.abortCampaignButton.disabled);

		// Back closes the options and brings the main menu back from the left.
		Press(KeyCode.Backspace);
		Assert.Same(menu, Top);
		Assert.Equal(FrontendPanelTransition.Left, menu.transition);
		Assert.False(options.showing);

		// The profile works on the save: it opens once the save is usable.
		FrontendManager.EnableMainMenuOptions(true);
		Tap(menu, "Profile");
		Assert.IsType<ProfileMenuPanel>(Top);
	}

	[Fact]
	public void PlayAfterTheTutorialWasQuitStartsItAgain()
	{
		// The game is quit in the tutorial and started again on its save: the campaign runs, with
		// the tutorial still next.
		Tap(Top, "Play");
		RunUntil(() => built.Contains(TutorialScene));
		string save = Engine.PersistentDataPath;
		Launch(state => Engine.PersistentDataPath = save);
		Assert.Equal(LevelFlowCampaignStates.Active, LevelFlow.Instance.CampaignState);

		Tap(Top, "Play");
		RunUntil(() => built.Contains(TutorialScene));
		Assert.Contains(TutorialScene, built);
	}

	[Fact]
	public void ABadSaveAtLaunchAsksWhatToDoTryAgainReadsItAsItWasAndRestartStartsANewGame()
	{
		Launch(state =>
		{
			PlayerPrefs.SetString("SaveData1", "{\"Shared\":\"[{");
			PlayerPrefs.Save();
		});
		ConfirmDialog dialog = Assert.IsType<ConfirmDialog>(DMUIManager.instance.currentPopupPanel);
		Assert.Equal(DMUIElement.GetUpperString("GAME_STATE_LOAD_ERROR"), dialog.titleLabel.text);

		// Its buttons take input after a moment. Try again reads the save again, still as it was.
		Engine.Run(3f);
		Tap(dialog, "Confirm Button");
		Engine.Run(1f);
		Assert.False(GameStateManager.Instance.IsGameStateLoadValid);
		dialog = Assert.IsType<ConfirmDialog>(DMUIManager.instance.currentPopupPanel);

		// Restart: a new game.
		Engine.Run(3f);
		Tap(dialog, "Button3");
		Assert.True(GameStateManager.Instance.IsValidSaveStateLoad);
		Assert.Null(DMUIManager.instance.currentPopupPanel);
	}

	[Fact]
	public void ControlsChangeTheSettingsAndLeavingThemSavesToDisk()
	{
		Tap(Top, "Options");
		Tap(Top, "Controls");
		ControlsMenuPanel controls = Assert.IsType<ControlsMenuPanel>(Top);
		SettingsStateModel settings = GameStateManager.settingsStateModel;
		float sound = settings.SoundVolume;
		bool invertY = settings.InvertYAxis;

		// Right on the selected volume item raises the sound one step; a tap flips Inverted Y.
		UICamera.selectedObject = Child(controls, "SFX");
		Press(KeyCode.RightArrow);
		Tap(controls, "Inverted Y");
		Assert.Equal(Mathf.Min(1f, sound + 0.1f), settings.SoundVolume, 3);
		Assert.Equal(!invertY, settings.InvertYAxis);

		// Leaving the panel writes the settings; defaults and a reload from disk bring them back.
		Press(KeyCode.Backspace);
		Engine.Run(0.5f);
		Assert.IsType<OptionsMenuPanel>(Top);
		GameStateManager.Instance.ResetSettings();
		Assert.Equal(invertY, settings.InvertYAxis);
		GameStateManager.Instance.LoadSettingsFromDisk(false);
		Engine.Run(0.5f);
		Assert.Equal(!invertY, GameStateManager.settingsStateModel.InvertYAxis);
		Assert.Equal(Mathf.Min(1f, sound + 0.1f), GameStateManager.settingsStateModel.SoundVolume, 3);
	}

	[Fact]
	public void ConfirmDialogRunsTheChosenCallbackAndCancelWithoutOneJustCloses()
	{
		FrontendManager frontend = SingletonMonoBehaviour<FrontendManager>.instance;
		int confirmed = 0;
		ConfirmDialog dialog = frontend.ShowDialog("TITLE", "MESSAGE", (d, button) => { confirmed++; frontend.HideDialog(); }, null);
		Engine.Frame();
		Assert.True(ConfirmDialog.IsActive());
		Assert.Equal("TITLE", dialog.titleLabel.text);
		Assert.Same(dialog, DMUIManager.instance.currentPopupPanel);

		// The panel below gets no input while the popup is up.
		Tap(dialog, "Confirm Button");
		Assert.Equal(1, confirmed);
		Assert.Null(DMUIManager.instance.currentPopupPanel);
		Assert.False(ConfirmDialog.IsActive());
		Assert.IsType<MainMenuPanel>(Top);

		// Disabled buttons ignore taps; cancel with no callback closes the dialog.
		dialog = frontend.ShowDialog("TITLE", "MESSAGE", (d, button) => confirmed++, null);
		dialog.DisableButtons();
		Tap(dialog, "Confirm Button");
		Assert.Equal(1, confirmed);
		dialog.EnableButtons();
		Tap(dialog, "Cancel Button");
		Assert.Equal(1, confirmed);
		Assert.Null(DMUIManager.instance.currentPopupPanel);
	}

	[Fact]
	public void TooLittleMoneyShowsTheMoreMoneyDialog()
	{
		SingletonMonoBehaviour<FrontendManager>.instance.ShowMoreMoneyDialog();
		Engine.Frame();
		ConfirmDialog dialog = Assert.IsType<ConfirmDialog>(DMUIManager.instance.currentPopupPanel);
		Assert.Equal(DMUIElement.GetUpperString("INSUFFICIENT_FUNDS"), dialog.titleLabel.text);
		Assert.False(Child(dialog, "Cancel Button").activeSelf);
		Tap(dialog, "Confirm Button");
		Assert.Null(DMUIManager.instance.currentPopupPanel);
	}

	[Fact]
	public void HelpDialogsOfAnEventShowInTurnPauseTheMissionAndContinueClosesEach()
	{
		Tap(Top, "Play");
		RunUntil(() => built.Contains(TutorialScene));
		Engine.Run(1f);

		// What a player carrying more than one weapon shows: two dialogs, one after the other.
		Assert.True(HelpEventsModel.Show(HelpEvents.PlayerMultipleWeapons));
		foreach (string id in new[] { "HELP_DIALOG_GAME_WEAPONS_01", "HELP_DIALOG_GAME_WEAPONS_02" })
		{
			Engine.Run(1f);
			HelpDialog dialog = SingletonMonoBehaviour<HelpManager>.instance.CurrentHelpDialog;
			Assert.Equal(id, dialog.helpDef.Identifier);
			Assert.True(DMUIManager.instance.IsShowing("Mission/HUD/HelpDialogTutorial"));
			Assert.Equal(StringTable.GetEntry(dialog.helpDef.Message), dialog.GetLabel().text);
			Assert.Equal(0f, Time.timeScale);
			// A pausing dialog takes the touches meant for the paused game under it.
			Assert.True(DMGameObject.FindComponentInChildren<BoxCollider>(dialog.gameObject).enabled);
			// Continue shows once the input delay has passed (in real time: the game time stands still).
			Assert.False(Child(dialog, "ContinueButton").activeSelf);
			Engine.Run(dialog.inputDelay);
			Tap(dialog, "ContinueButton");
			Assert.False(dialog.showing);
			Assert.Equal(1f, Time.timeScale);
		}
		Assert.True(HelpEventsModel.IsShown(HelpEvents.PlayerMultipleWeapons));

		// A help whose definition does not pause leaves the game running and touches reach it.
		HelpDialog running = HelpDialog.ShowDialog(new HelpDef { Identifier = "HELP_RUNNING", Message = "HELP_DIALOG_GAME_WEAPONS_01_MESSAGE" });
		Assert.Equal(1f, Time.timeScale);
		Assert.False(DMGameObject.FindComponentInChildren<BoxCollider>(running.gameObject).enabled);
	}

	[Fact]
	public void MenuKeysSkipHiddenItemsAndDisabledItemsIgnoreTaps()
	{
		MainMenuPanel menu = Assert.IsType<MainMenuPanel>(Top);
		GameObject options = Child(menu, "Options");

		// Down from Play names Options; while Options is hidden the selection stays on Play.
		options.SetActive(false);
		UICamera.selectedObject = Child(menu, "Play");
		Press(KeyCode.DownArrow);
		Assert.Equal("Play", UICamera.selectedObject.name);

		// A disabled entry opens nothing, and opens again once enabled.
		options.SetActive(true);
		FrontendMenuItem item = options.GetComponent<FrontendMenuItem>();
		item.SetDisabled(true);
		Tap(menu, "Options");
		Assert.Same(menu, Top);
		item.SetDisabled(false);
		Tap(menu, "Options");
		Assert.IsType<OptionsMenuPanel>(Top);
	}

	// The leaderboard's scrolling rests on this; its test fills the first rows only.
	[Fact]
	public void InfiniteScrollListStopsAtItsFirstAndLastRows()
	{
		const int rows = 20;
		GameObject go = new GameObject("List");
		InfiniteScrollList list = go.AddComponent<InfiniteScrollList>();
		list.cellHeight = 10f;
		list.cells = new GameObject[4];
		for (int i = 0; i < list.cells.Length; i++)
		{
			list.cells[i] = new GameObject("Cell " + i);
			list.cells[i].transform.parent = go.transform;
		}
		int[] shown = new int[4];
		list.CellDataRequest += index => index >= 0 && index < rows;
		list.CellDataUpdate += (index, cell) => shown[System.Array.IndexOf(list.cells, cell)] = index;

		Assert.False(list.Scroll(-5f));

		// The last rows fill the cells at most: 20 rows in 4 cells stop at row 16.
		Assert.True(list.Scroll(1000f));
		Assert.Equal(rows - list.cells.Length, list.VirtualIndex);
		Assert.Equal(new[] { 16, 17, 18, 19 }, shown);
		Assert.False(list.Scroll(10f));
	}

	// A kill in a mission scores what the shipped score table gives it, and the HUD's score lines name it
	// with its points, newest on top.
	[Fact]
	public void AKillInAMissionShowsItsPointsInTheHudsScoreLines()
	{
		Tap(Top, "Play");
		RunUntil(() => built.Contains(TutorialScene));
		Engine.Run(1f);
		HudTopPanel hud = Assert.IsType<HudTopPanel>(DMUIManager.instance.ShowPanel("Mission/HUD/HUDTopPanel"));
		Engine.Frame();

		GameObject guard = new GameObject("Guard");
		GameStateManager.statsModel.AddEvent(StatsEventTypes.EnemyKilled, 1, guard);
		Engine.Frame();

		// The first kill unseen starts the stealth combo: the line is starred and counts it.
		string line = Child(hud, "Line1").GetComponent<UILabel>().text;
		Assert.StartsWith("* Kill - Guard", line);
		Assert.EndsWith(" +100", line);
		Assert.Equal(100, GameStateManager.scoreModel.CurrentLevelScore);

		// A second kill goes on top; the HUD's score counts up to the total over a moment, and the
		// lines go after their time.
		GameStateManager.statsModel.AddEvent(StatsEventTypes.EnemyKilled, 1, new GameObject("Other"));
		Engine.Frame();
		Assert.Equal(line, Child(hud, "Line2").GetComponent<UILabel>().text);
		string total = NumberFormatter.FormatNumber(GameStateManager.scoreModel.CurrentLevelScore);
		Assert.NotEqual(total, hud.scoreLabel.GetComponent<UILabel>().text);
		Engine.Run(2.5f);
		Assert.Equal(total, hud.scoreLabel.GetComponent<UILabel>().text);
		Assert.Equal(string.Empty, Child(hud, "Line1").GetComponent<UILabel>().text);
	}

	[Fact]
	public void LanguageListSwitchesTheStringTableToTheChosenLanguage()
	{
		LanguageDialog dialog = Assert.IsType<LanguageDialog>(DMUIManager.instance.ShowPopup("Frontend/LanguageDialog"));
		Engine.Frame();
		SystemLanguage[] languages = StringTable.Instance.GetSupportedLanguages();
		Assert.Equal(languages.Length, dialog.gridCellCount);
		int french = System.Array.IndexOf(languages, SystemLanguage.French);
		DMUIGridCell cell = dialog.draggableGrid.GetGridCell(french);
		Assert.Equal(DMUIElement.GetUpperString("LANGUAGE_FRENCH"), cell.GetLabel("NameLabel").text);

		UICamera.Tap(cell.gameObject);
		Engine.Frame();
		Assert.Equal(french, dialog.selectedGridIndex);
		Tap(dialog, "Confirm Button");

		Assert.Equal(SystemLanguage.French, StringTable.Instance.Language);
		Assert.Equal(SystemLanguage.French, GameStateManager.settingsStateModel.Language);
		Assert.Null(DMUIManager.instance.currentPopupPanel);
	}

	[Fact]
	public void LoadoutBuysAndEquipsWithTheCampaignMoneyAndRefusesWhatItCannotPay()
	{
		// A campaign started as the difficulty choice starts it: the economy's money to spend.
		GameStateManager.Instance.StartCampaign(0, null);
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		EquipMenuPanel loadout = Assert.IsType<EquipMenuPanel>(FrontendPanel.PushFrontendPanel("Frontend/LoadoutMenuPanel", FrontendPanelTransition.Right));
		Engine.Frame();
		CatalogEntryDef[] catalog = DefinitionManager.GetDefinitions<CatalogEntryDef>();
		Assert.Equal(catalog.Count(entry => entry.GetPrimaryItem() is GunDef), loadout.gridCellCount);
		int money = inventory.Money;
		CatalogEntryDef rifle = catalog.Single(entry => entry.Identifier == "CATALOG_ASSAULT_RIFLE");
		CatalogEntryDef shotgun = catalog.Single(entry => entry.Identifier == "CATALOG_SHOTGUN");
		Assert.InRange(money, rifle.Price, shotgun.Price - 1);

		// Buy the rifle: the money goes, and the slot picker equips it in the slot chosen (Right).
		UICamera.Tap(Cell(loadout, rifle).gameObject);
		Engine.Frame();
		Tap(loadout, "Action Button");
		WeaponSelectorPanel slots = Assert.IsType<WeaponSelectorPanel>(DMUIManager.instance.currentPopupPanel);
		Press(KeyCode.RightArrow);
		Engine.Run(0.5f);
		Assert.Null(DMUIManager.instance.currentPopupPanel);
		Assert.Equal(money - rifle.Price, inventory.Money);
		Assert.Same(rifle.GetPrimaryItem(), inventory.GetEquippedInSlot(InventorySlot.Weapon, 1));

		// The shotgun costs more than is left: its price is dimmed, the action is off, and a tap on
		// it buys nothing.
		UICamera.Tap(Cell(loadout, shotgun).gameObject);
		Engine.Frame();
		Assert.True(loadout.actionButton.disabled);
		Assert.Equal(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base5), loadout.priceLabel.color);
		Tap(loadout, "Action Button");
		Assert.Null(DMUIManager.instance.currentPopupPanel);
		Assert.Equal(money - rifle.Price, inventory.Money);
		Assert.False(inventory.IsPossessed(shotgun.GetPrimaryItem()));

		// The pistol carried from the start restocks its rounds instead: a clip's worth for its price.
		CatalogEntryDef pistolAmmo = catalog.Single(entry => entry.Identifier == "CATALOG_AMMO_PISTOL");
		AmmoStore ammo = (AmmoStore)GameStateManager.ammoStoreModel.PersistenceState;
		int rounds = ammo.GetAmmoCount(AmmoTypes.Pistol);
		money = inventory.Money;
		UICamera.Tap(Cell(loadout, catalog.Single(entry => entry.Identifier == "CATALOG_PISTOL")).gameObject);
		Engine.Frame();
		Tap(loadout, "Action Button");
		Engine.Frame();
		Assert.Equal(money - pistolAmmo.Price, inventory.Money);
		Assert.Equal(rounds + 8, ammo.GetAmmoCount(AmmoTypes.Pistol));
	}

	// The loadout's cell of a catalog entry.
	static DMUIGridCell Cell(EquipMenuPanel loadout, CatalogEntryDef entry)
	{
		CatalogEntryDef[] weapons = DefinitionManager.GetDefinitions<CatalogEntryDef>()
			.Where(e => GameStateManager.playerInventoryModel.IsEquippableInSlot(e.GetPrimaryItem(), InventorySlot.Weapon)).ToArray();
		return loadout.draggableGrid.GetGridCell(System.Array.IndexOf(weapons, entry));
	}

	[Fact]
	public void DebugPanelListsTheCheatsAndWinEndsTheLevelAsWon()
	{
		Tap(Top, "Play");
		RunUntil(() => built.Contains(TutorialScene));
		Engine.Run(1f);

		DebugPanel debug = Assert.IsType<DebugPanel>(DMUIManager.instance.ShowPopup("Debug/DebugMenu"));
		Engine.Frame();
		Assert.Equal(0f, Time.timeScale);
		DMUIGridCell win = Enumerable.Range(0, debug.gridCellCount)
			.Select(index => debug.draggableGrid.GetGridCell(index))
			.Single(cell => cell.GetComponent<DebugButtonControl>() != null && cell.GetComponent<DebugButtonControl>().label.text == "Win");

		UICamera.Tap(win.gameObject);
		Engine.Frame();
		Assert.True(LevelFlow.Instance.IsCurrentLevelComplete);
		Assert.Equal(LevelCompleteType.Success, LevelFlow.Instance.CurrentLevelCompleteType);

		DMUIManager.instance.HidePopup();
		Assert.Equal(1f, Time.timeScale);
	}

	// With the DebugMenu feature on, Options opens the debug options; skipping the tutorial there
	// completes it, and the list then offers the east and west missions.
	[Fact]
	public void TheDebugOptionsFromOptionsSkipTheTutorial()
	{
		Configuration.SetEnabled(Configuration.Features.DebugMenu, true);
		Tap(Top, "Options");
		Tap(Top, "Debug");
		DebugOptionsDialog options = DMUIManager.instance.currentPopup.GetComponent<DebugOptionsDialog>();
		Engine.Frame();
		DMUIGridCell skip = options.draggableGrid.GetGridCell(0);
		Assert.Equal("SKIP TUTORIAL", skip.GetLabel().text);

		UICamera.Tap(skip.gameObject);
		Engine.Frame();
		Assert.False(MainMenuPanel.IsTutorialNext());
		Assert.StartsWith("WIN EAST MISSION", options.draggableGrid.GetGridCell(0).GetLabel().text);
	}

	// With the DebugMenu feature on, the mission select's debug win completes the selected mission.
	[Fact]
	public void TheMissionSelectsDebugWinCompletesTheSelectedMission()
	{
		Configuration.SetEnabled(Configuration.Features.DebugMenu, true);
		LevelDef tutorial = DefinitionManager.GetDefinitions<LevelDef>().Single(level => level.LevelType == LevelDef.LevelTypes.Tutorial);
		LevelFlow.Instance.DebugCompleteLevel(tutorial, true);
		HelpEventsModel.Instance.SetAsShown(HelpEvents.MissionSelectMenuThreatLevel);
		Tap(Top, "Play");
		MissionSelectMenuPanel missions = Assert.IsType<MissionSelectMenuPanel>(Top);
		Press(KeyCode.RightArrow);
		LevelDef east = SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission();

		Tap(missions, "Debug Win");
		Assert.True(LevelFlow.Instance.IsLevelCompleted(east));
		Assert.NotSame(east, LevelFlow.Instance.GetNextCampaignLevel(LevelDef.LevelTypes.East));
	}

	[Fact]
	public void ScreenSizeScalesTheMenusWithinItsLimits()
	{
		UIRoot root = Object.FindObjectOfType<UIRoot>();
		int height = root.manualHeight;
		Tap(Top, "Options");
		Tap(Top, "Controls");
		Tap(Top, "Screen Size");
		Assert.IsType<ScreenResizeMenuPanel>(Top);
		SettingsStateModel settings = GameStateManager.settingsStateModel;

		// Down grows the picture one step: the root then spans fewer virtual pixels.
		Press(KeyCode.DownArrow);
		Assert.Equal(1f + ScreenResizeMenuPanel.DELTA_SCREEN_SCALE, settings.ScreenScale, 3);
		Assert.Equal(Mathf.RoundToInt(height / settings.ScreenScale), root.manualHeight);

		// Far past the largest scale it stops there.
		for (int i = 0; i < 20; i++)
		{
			Press(KeyCode.DownArrow);
		}
		Assert.Equal(SettingsStateModel.MAX_SCREEN_SCALE, settings.ScreenScale, 3);
		Assert.Equal(Mathf.RoundToInt(height / SettingsStateModel.MAX_SCREEN_SCALE), root.manualHeight);
	}

	[Fact]
	public void PlayContinuesARunningCampaignAtTheMissionSelectAndStartGoesToTheLoadout()
	{
		// The tutorial is won: the campaign runs, and its next missions are on both sides.
		LevelDef tutorial = DefinitionManager.GetDefinitions<LevelDef>().Single(level => level.LevelType == LevelDef.LevelTypes.Tutorial);
		LevelFlow.Instance.DebugCompleteLevel(tutorial, true);
		Assert.False(MainMenuPanel.IsTutorialNext());
		// The mission select's help on the threat levels was seen before.
		HelpEventsModel.Instance.SetAsShown(HelpEvents.MissionSelectMenuThreatLevel);

		Tap(Top, "Play");
		MissionSelectMenuPanel missions = Assert.IsType<MissionSelectMenuPanel>(Top);
		Assert.Null(SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission());

		// Right picks the east side's mission; START opens the loadout for it.
		Press(KeyCode.RightArrow);
		LevelDef selected = SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission();
		Assert.Equal(LevelDef.LevelTypes.East, selected.LevelType);
		Assert.False(missions.startMenuItem.disabled);
		Tap(missions, "Start");
		Assert.IsType<EquipMenuPanel>(Top);
	}

	[Fact]
	public void OnMobilePlayOpensTheMobileMissionSelectOnTheNextMissionWithItsThreatAndTheMissionsHudPreloadsTheMobilePauseControls()
	{
		// A mobile build: its campaign is one side, the Mobile levels (the shipped first east mission here).
		Launch(state =>
		{
			state.GameplayPlatform = Configuration.GameplayPlatforms.Mobile;
			state.LevelDefinitionTables[0].Definitions.First(level => level.LevelType == LevelDef.LevelTypes.East && !level.IsFinal).LevelType = LevelDef.LevelTypes.Mobile;
		});
		// On mobile a new campaign goes straight into the tutorial; it is quit, back to the main menu.
		RunUntil(() => built.Contains(TutorialScene));
		Assert.Contains(TutorialScene, built);
		Engine.Run(1f);
		LevelFlow.Instance.QuitLevel();
		RunUntil(() => built.Count == 3);
		Engine.Run(2f);
		Assert.IsType<MainMenuPanel>(Top);

		LevelDef tutorial = DefinitionManager.GetDefinitions<LevelDef>().Single(level => level.LevelType == LevelDef.LevelTypes.Tutorial);
		LevelFlow.Instance.DebugCompleteLevel(tutorial, true);
		HelpEventsModel.Instance.SetAsShown(HelpEvents.MissionSelectMenuThreatLevel);
		LevelFlow.Instance.GetOperationStatusForType(LevelDef.LevelTypes.Mobile).Threat = 3;

		// Play picks the campaign's next mission as the mission select opens: named on the map, START on.
		Tap(Top, "Play");
		MobileMissionSelectMenuPanel missions = Assert.IsType<MobileMissionSelectMenuPanel>(Top);
		LevelDef selected = SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission();
		Assert.Equal(LevelDef.LevelTypes.Mobile, selected.LevelType);
		Assert.Equal(StringTable.GetEntry(selected.Identifier), Child(missions, "Base Name").GetComponent<UILabel>().text);
		Assert.False(missions.startMenuItem.disabled);

		// Its threat: threat 3 lights DEFCON 3 (the assumed maximum 6 less 3), the others are grey.
		GameObject defcon = Child(missions, "Defcon");
		for (int i = 1; i <= 5; i++)
		{
			GameObject level = DMGameObject.FindChildByName(defcon, "Level " + i);
			UIWidget circle = DMGameObject.FindChildComponentByName<UIWidget>(level, "Inner Circle");
			Assert.Equal(i == 3, DMGameObject.FindChildByName(level, "Inner Circle Glow").activeSelf);
			Assert.Equal(i == 3, circle.GetComponent<TweenColor>().enabled);
			if (i != 3)
			{
				Assert.Equal(missions.DefconColorsGray[i - 1], circle.color);
			}
		}

		Tap(missions, "Start");
		EquipMenuPanel loadout = Assert.IsType<EquipMenuPanel>(Top);

		// In the mission the HUD preloads the mobile pause controls, hidden until asked for.
		Engine.Scenes.Add(selected.SceneName);
		Tap(loadout, "Start");
		RunUntil(() => built.Contains(selected.SceneName));
		Engine.Run(1f);
		DMUIManager.instance.ShowPanel("Mission/HUD/HUDTopPanel");
		Engine.Frame();
		ControlsMenuPanel controls = Assert.IsType<ControlsMenuPanel>(DMUIManager.instance.GetPanel("Mission/HUD/PauseControlsDialogMobile"));
		Assert.Equal("PauseControlsDialogMobile", controls.name);
		Assert.False(controls.gameObject.activeSelf);
	}

	[Fact]
	public void StartOnTheLoadoutLoadsTheSelectedMissionBehindTheLoadingScreen()
	{
		LevelDef tutorial = DefinitionManager.GetDefinitions<LevelDef>().Single(level => level.LevelType == LevelDef.LevelTypes.Tutorial);
		LevelFlow.Instance.DebugCompleteLevel(tutorial, true);
		HelpEventsModel.Instance.SetAsShown(HelpEvents.MissionSelectMenuThreatLevel);
		Tap(Top, "Play");
		Press(KeyCode.RightArrow);
		LevelDef selected = SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission();
		Tap(Top, "Start");
		EquipMenuPanel loadout = Assert.IsType<EquipMenuPanel>(Top);
		// Its skills are bought there too, with the same money.
		Tap(loadout, "Skills");
		Tap(Assert.IsType<SkillsMenuPanel>(Top), "Back Button");
		Assert.Same(loadout, Top);

		// Start hides the menus, shows the loading screen and loads the mission's scene (in the build
		// list, as the host puts every level's scene).
		Engine.Scenes.Add(selected.SceneName);
		Tap(loadout, "Start");
		Assert.False(loadout.showing);
		MissionLoadingScreen loading = Assert.IsType<MissionLoadingScreen>(Top);
		Assert.True(loading.showing);
		Assert.Same(selected, LevelFlow.Instance.NextLevel);
		RunUntil(() => built.Contains(selected.SceneName));
		Assert.Contains(selected.SceneName, built);
	}

	[Fact]
	public void SkillsBuyIntoTheSlotsWithTheCampaignMoneyAndATapAgainRefunds()
	{
		GameStateManager.Instance.StartCampaign(0, null);
		PlayerSkillsModel skills = GameStateManager.playerSkillsModel;
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		PlayerSkillDef[] defs = DefinitionManager.GetDefinitions<PlayerSkillDef>();
		// All but the last are unlocked, as their formulas would unlock them.
		for (int i = 0; i < defs.Length - 1; i++)
		{
			skills.Unlock(defs[i]);
		}
		SkillsMenuPanel panel = Assert.IsType<SkillsMenuPanel>(FrontendPanel.PushFrontendPanel("Frontend/SkillsMenuPanel", FrontendPanelTransition.Right));
		Engine.Frame();
		Assert.Equal(defs.Length, panel.gridCellCount);
		int money = inventory.Money;

		// Buy the first: the money goes and the action turns to a refund; a second tap refunds it.
		UICamera.Tap(panel.draggableGrid.GetGridCell(0).gameObject);
		Engine.Frame();
		Assert.Equal(DMUIElement.GetUpperString(defs[0].Name), panel.nameLabel.text);
		Tap(panel, "Purchase Button");
		Assert.True(skills.IsPurchased(defs[0]));
		Assert.Equal(money - defs[0].Cost, inventory.Money);
		Assert.Equal(DMUIElement.GetUpperString("BUTTON_REFUND"), panel.purchaseButton.GetLabel().text);
		Tap(panel, "Purchase Button");
		Assert.False(skills.IsPurchased(defs[0]));
		Assert.Equal(money, inventory.Money);

		// The locked one shows its lock and cannot be bought.
		UICamera.Tap(panel.draggableGrid.GetGridCell(defs.Length - 1).gameObject);
		Engine.Frame();
		Assert.True(panel.lockedIcon.activeSelf);
		Assert.True(panel.purchaseButton.disabled);
		Tap(panel, "Purchase Button");
		Assert.Equal(0, skills.GetPurchasedSkillCount());

		// Too little money: the purchase shows nothing and is off, so a tap buys nothing.
		inventory.RemoveMoney(money - defs[0].Cost + 1);
		UICamera.Tap(panel.draggableGrid.GetGridCell(0).gameObject);
		Engine.Frame();
		Assert.True(panel.purchaseButton.disabled);
		Assert.Equal(string.Empty, panel.purchaseButton.GetLabel().text);
		Tap(panel, "Purchase Button");
		Assert.False(skills.IsPurchased(defs[0]));
	}

	[Fact]
	public void NarrativeStepsOnAndBackAndTheBriefingsEndStartsTheTutorial()
	{
		HelpDef first = DefinitionManager.Get<HelpDef>("HELP_DIALOG_TUTORIAL_START_01A");
		SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(LevelFlow.Instance.GetNextCampaignLevel());
		NarrativeDialog dialog = NarrativeDialog.ShowDialog(first);
		Engine.Frame();
		Assert.True(Child(dialog, "IconLeft").activeSelf);
		Assert.False(Child(dialog, "IconRight").activeSelf);
		Assert.Equal(StringTable.GetEntry(first.Message), DMGameObject.FindChildComponentByName<UILabel>(Child(dialog, "IconLeft"), "Narrative Label").text);
		// The first step of the tutorial's briefing may go back to the main menu.
		Assert.True(Child(dialog, "BackButton").activeSelf);

		// Continue shows the next step (B, on the right); back returns to A.
		Tap(dialog, "ContinueButton");
		dialog = Assert.IsType<NarrativeDialog>(Top);
		Assert.Equal("HELP_DIALOG_TUTORIAL_START_01B", dialog._helpDef.Identifier);
		Assert.True(Child(dialog, "IconRight").activeSelf);
		Tap(dialog, "BackButton");
		dialog = Assert.IsType<NarrativeDialog>(Top);
		Assert.Same(first, dialog._helpDef);

		// Skip runs to the end of the briefing, which starts the tutorial.
		Tap(dialog, "SkipButton");
		RunUntil(() => built.Contains(TutorialScene));
		Assert.Contains(TutorialScene, built);
	}

	[Fact]
	public void StatsListTheTotalsOfEveryCampaign()
	{
		StatsModel stats = GameStateManager.statsModel;
		stats.AddEvent(StatsEventTypes.EnemyKilled, 12);
		stats.AddEvent(StatsEventTypes.LevelPlayTime, 3600 + 2 * 60);
		FrontendManager.EnableMainMenuOptions(true);
		Tap(Top, "Profile");
		Tap(Top, "Stats");
		StatsMenuPanel panel = Assert.IsType<StatsMenuPanel>(Top);
		Engine.Frame();

		Assert.Equal(10, panel.gridCellCount);
		DMUIGridCell time = panel.draggableGrid.GetGridCell(0);
		Assert.Equal(DMUIElement.GetUpperString("STAT_TIME_IN_FIELD"), time.GetLabel("Stat Name").text);
		Assert.Equal("1 " + DMUIElement.GetUpperString("STAT_HOURS_SINGULAR") + ", 2 " + DMUIElement.GetUpperString("STAT_MINUTES_PLURAL"), time.GetLabel("Stat Value").text);
		Assert.Equal(NumberFormatter.FormatNumber(12), panel.draggableGrid.GetGridCell(1).GetLabel("Stat Value").text);
	}

	[Fact]
	public void FormulasAndDossiersCountTheirPiecesAndACompleteDossierOpens()
	{
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		CollectableFileDef formulaPart1 = DefinitionManager.Get<CollectableFileDef>("FORMULA_COMPUTER_WHIZ_PART_1");
		CollectableFileDef formulaPart2 = DefinitionManager.Get<CollectableFileDef>("FORMULA_COMPUTER_WHIZ_PART_2");
		// The help on a found formula or dossier was seen before.
		HelpEventsModel.Instance.SetAsShown(HelpEvents.PlayerFormula);
		HelpEventsModel.Instance.SetAsShown(HelpEvents.PlayerDossier);
		inventory.Possess(formulaPart1);
		FrontendManager.EnableMainMenuOptions(true);
		Tap(Top, "Collectables");
		Tap(Top, "Formulas");
		FormulasMenuPanel formulas = Assert.IsType<FormulasMenuPanel>(Top);
		Assert.Equal(4, formulas.gridCellCount);
		DMUIGridCell formula = formulas.draggableGrid.GetGridCell(0);
		Assert.Equal("1/2", formula.GetLabel().text);
		Assert.True(formula.GetWidget("Lock").gameObject.activeSelf);

		// The last piece completes the set: its skill is unlocked and the cell shows the formula.
		inventory.Possess(formulaPart2);
		GameStateManager.collectableFileModel.CheckComplete(formulaPart2);
		Assert.True(GameStateManager.playerSkillsModel.IsUnlocked(PlayerSkillDef.Get("SKILL_COMPUTER_WHIZ")));
		formulas.UpdateGridCells();
		Assert.Equal(DMUIElement.GetUpperString("FORMULA_COMPUTER_WHIZ_NAME"), formula.GetLabel().text);
		Assert.False(formula.GetWidget("Lock").gameObject.activeSelf);
		Press(KeyCode.Backspace);

		// Dossiers: the handler's is complete, the rival's has no piece found.
		inventory.Possess(DefinitionManager.Get<CollectableFileDef>("DOSSIER_HANDLER_PART_1"));
		inventory.Possess(DefinitionManager.Get<CollectableFileDef>("DOSSIER_HANDLER_PART_2"));
		Tap(Top, "Dossiers");
		DossiersMenuPanel dossiers = Assert.IsType<DossiersMenuPanel>(Top);
		Assert.Equal(2, dossiers.gridCellCount);
		DMUIGridCell handler = dossiers.draggableGrid.GetGridCell(0);
		DMUIGridCell rival = dossiers.draggableGrid.GetGridCell(1);
		Assert.Equal(DMUIElement.GetUpperString("DOSSIERS_COMPLETE"), handler.GetLabel("Dossier Parts").text);
		Assert.Equal(dossiers.GetUndiscoveredString(), rival.GetLabel("Dossier Name").text);

		// The rival's does not open; the handler's opens on its report.
		UICamera.Tap(rival.gameObject);
		Engine.Frame();
		Assert.Same(dossiers, Top);
		UICamera.Tap(handler.gameObject);
		Engine.Frame();
		ShowDossierMenuPanel report = Assert.IsType<ShowDossierMenuPanel>(Top);
		Assert.Equal(DMUIElement.GetUpperString("DOSSIER_HANDLER_NAME"), report.GetLabel("Report Name").text);
	}

	[Fact]
	public void AFormulaOpensOnItsImageCoveredWhereAPieceIsMissingAndNamedOnceComplete()
	{
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		CollectableFileDef formulaPart2 = DefinitionManager.Get<CollectableFileDef>("FORMULA_COMPUTER_WHIZ_PART_2");
		HelpEventsModel.Instance.SetAsShown(HelpEvents.PlayerFormula);
		inventory.Possess(DefinitionManager.Get<CollectableFileDef>("FORMULA_COMPUTER_WHIZ_PART_1"));
		FrontendManager.EnableMainMenuOptions(true);
		Tap(Top, "Collectables");
		Tap(Top, "Formulas");
		FormulasMenuPanel formulas = Assert.IsType<FormulasMenuPanel>(Top);

		// One of two pieces found: the image shows, with a cover piece over the second only.
		UICamera.Tap(formulas.draggableGrid.GetGridCell(0).gameObject);
		Engine.Frame();
		ShowCollectableProgressMenuPanel view = Assert.IsType<ShowCollectableProgressMenuPanel>(Top);
		Assert.Equal("FORMULA_COMPUTER_WHIZ", view.File.renderer.material.mainTexture.name);
		Assert.Equal(view.GetUndiscoveredString(), view.GetLabel("File Name").text);
		bool[] covered = view.Cover.transform.parent.Cast<Transform>().Where(t => t.name == "Cover(Clone)").Select(t => t.gameObject.activeSelf).ToArray();
		Assert.Equal(new[] { false, true }, covered);
		Press(KeyCode.Backspace);
		Assert.Same(formulas, Top);

		// Complete: named, with no cover left.
		inventory.Possess(formulaPart2);
		GameStateManager.collectableFileModel.CheckComplete(formulaPart2);
		UICamera.Tap(formulas.draggableGrid.GetGridCell(0).gameObject);
		Engine.Frame();
		view = Assert.IsType<ShowCollectableProgressMenuPanel>(Top);
		Assert.Equal(DMUIElement.GetUpperString("FORMULA_COMPUTER_WHIZ_NAME"), view.GetLabel("File Name").text);
		Assert.Equal("FORMULA_COMPUTER_WHIZ", view.File.renderer.material.mainTexture.name);
		Assert.DoesNotContain(view.Cover.transform.parent.Cast<Transform>(), t => t.name == "Cover(Clone)" && t.gameObject.activeInHierarchy);
	}

	[Fact]
	public void BlueprintsCountTheirPiecesAndAreNamedOnceCompleteAfterTheIntelHelp()
	{
		FrontendManager.EnableMainMenuOptions(true);
		Tap(Top, "Collectables");
		Tap(Top, "Blueprints");
		CollectablesMenuPanel blueprints = Assert.IsType<CollectablesMenuPanel>(Top);
		Engine.Run(1f);
		Assert.Equal("HELP_DIALOG_MENU_INTEL_01", SingletonMonoBehaviour<HelpManager>.instance.CurrentHelpDialog.helpDef.Identifier);

		// The shotgun's: one piece of two found, then both, and the set is named.
		CollectableFileDef part1 = DefinitionManager.Get<CollectableFileDef>("BLUEPRINT_SHOTGUN_PART_1");
		CollectableFileDef part2 = DefinitionManager.Get<CollectableFileDef>("BLUEPRINT_SHOTGUN_PART_2");
		GameStateManager.playerInventoryModel.Possess(part1);
		blueprints.UpdateGridCells();
		Assert.Equal(new[] { "0/2", "1/2" }, Enumerable.Range(0, 2).Select(i => blueprints.draggableGrid.GetGridCell(i).GetLabel().text));
		GameStateManager.playerInventoryModel.Possess(part2);
		GameStateManager.collectableFileModel.CheckComplete(part2);
		blueprints.UpdateGridCells();
		Assert.Equal(DMUIElement.GetUpperString("ITEM_SHOTGUN_NAME"), blueprints.draggableGrid.GetGridCell(1).GetLabel().text);
	}

	[Fact]
	public void InstructionsListTheRecordWithThePlayTimeAsADuration()
	{
		GameStateManager.statsModel.AddEvent(StatsEventTypes.LevelPlayTime, 3 * 60 + 59);
		Tap(Top, "Options");
		Tap(Top, "Instructions");
		InstructionsMenuPanel panel = Assert.IsType<InstructionsMenuPanel>(Top);
		Engine.Frame();
		Assert.Equal(10, panel.gridCellCount);
		DMUIGridCell time = panel.draggableGrid.GetGridCell(2);
		Assert.Equal(DMUIElement.GetUpperString("STAT_TIME_IN_FIELD"), time.GetLabel("Stat Name").text);
		Assert.Equal("3 MIN", time.GetLabel("Stat Value").text);
	}

	[Fact]
	public void CreditsScrollTheirBlocksAndCloseAfterTheLast()
	{
		Tap(Top, "Options");
		Tap(Top, "Credits");
		CreditsNewMenuPanel credits = Assert.IsType<CreditsNewMenuPanel>(Top);
		Engine.Frame();
		Transform header = credits.CreditsRoot.transform.GetChild(0);
		string primary = ((Color32)FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary1)).r.ToString("X2");
		Assert.StartsWith("[" + primary, header.Find("Text0").GetComponent<UILabel>().text);
		Assert.EndsWith("]CREDITS", header.Find("Text0").GetComponent<UILabel>().text);
		float y = header.position.y;
		Engine.Run(1f);
		Assert.True(header.position.y > y);

		// Every block has left the top of the screen: back to the options.
		RunUntil(() => !(Top is CreditsNewMenuPanel));
		Assert.IsType<OptionsMenuPanel>(Top);
	}

	[Fact]
	public void AccountShowsTheCallsignAndUnlinkAsksFirstAndReportsAFailure()
	{
		Tap(Top, "Options");
		Tap(Top, "Online Account");
		AccountMenuPanel account = Assert.IsType<AccountMenuPanel>(Top);
		Assert.Equal(CounterSpyApiManager.instance.displayName ?? string.Empty, account.GetLabel("Callsign Label").text ?? string.Empty);

		// Unlink asks first; cancel leaves things as they were.
		Tap(account, "Unlink");
		ConfirmDialog confirm = Assert.IsType<ConfirmDialog>(DMUIManager.instance.currentPopupPanel);
		Assert.Equal(DMUIElement.GetUpperString("MENU_ACCOUNT_UNLINK"), confirm.titleLabel.text);
		Tap(confirm, "Cancel Button");
		Assert.Null(DMUIManager.instance.currentPopupPanel);

		// Confirmed with no backend to answer: the failure is reported.
		Tap(account, "Unlink");
		Tap(DMUIManager.instance.currentPopupPanel, "Confirm Button");
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (DMUIManager.instance.currentPopupPanel == null && clock.Elapsed < System.TimeSpan.FromSeconds(15))
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(1);
		}
		ConfirmDialog failed = Assert.IsType<ConfirmDialog>(DMUIManager.instance.currentPopupPanel);
		Assert.Equal(DMUIElement.GetUpperString("ACCOUNT_UNLINK_FAILED_MESSAGE"), failed.messageLabel.text);
	}

	[Fact]
	public void LeaderboardsWithNoBackendCloseOnTheNetworkError()
	{
		FrontendManager.EnableMainMenuOptions(true);
		// The leaderboards' help was seen before.
		HelpEventsModel.Instance.SetAsShown(HelpEvents.LeaderboardsMenu);
		Tap(Top, "Leaderboards");

		// Signed in, the board asks the backend for its first window of scores; offline, the
		// refusal closes the board and the network error shows over the main menu.
		Assert.IsType<MainMenuPanel>(Top);
		ConfirmDialog error = Assert.IsType<ConfirmDialog>(DMUIManager.instance.currentPopupPanel);
		Assert.Equal(DMUIElement.GetUpperString("NETWORK_DISCONNECTED"), error.titleLabel.text);
	}

	[Fact]
	public void LeaderboardsListTheBackendsScoresInRankOrder()
	{
		// The backend comes up where the configuration points the client; it finds it again.
		ConfigurationState config = Configuration.Instance.InitialState;
		Server.GameServer server = new Server.GameServer(config.ApiKey, config.ApiSalt);
		server.Start(0);
		try
		{
			string board = ScoreModel.GetLeaderboardIdForDifficulty(0);
			server.PostScore(server.AddPlayer("psn", "1", "Alpha"), board, 900);
			server.PostScore(server.AddPlayer("psn", "2", "Bravo"), board, 700);
			CounterSpyApiManager api = CounterSpyApiManager.instance;
			api.host = server.Host;
			WaitFor(() => api.authenticated);

			// The board opens on the player's friends: with none, it finds no scores.
			FrontendManager.EnableMainMenuOptions(true);
			HelpEventsModel.Instance.SetAsShown(HelpEvents.LeaderboardsMenu);
			Tap(Top, "Leaderboards");
			LeaderboardsMenuPanel leaderboards = Assert.IsType<LeaderboardsMenuPanel>(Top);
			string noScores = DMUIElement.GetUpperString("NO_SCORES_FOUND");
			WaitFor(() => leaderboards.LoadingLabel.text == noScores);
			Assert.True(leaderboards.LoadingPanel.showing);

			// The global board lists every player's best, highest first.
			Tap(leaderboards, "Switch");
			UILabel firstName = DMGameObject.FindChildComponentByName<UILabel>(leaderboards.ScrollList.cells[0], "NameLabel");
			UILabel secondName = DMGameObject.FindChildComponentByName<UILabel>(leaderboards.ScrollList.cells[1], "NameLabel");
			WaitFor(() => !leaderboards.LoadingPanel.showing);
			Assert.Equal("Alpha", firstName.text);
			Assert.Equal("1.", DMGameObject.FindChildComponentByName<UILabel>(leaderboards.ScrollList.cells[0], "RankLabel").text);
			Assert.Equal("Bravo", secondName.text);
			Assert.Equal(string.Empty, DMGameObject.FindChildComponentByName<UILabel>(leaderboards.ScrollList.cells[3], "NameLabel").text);
		}
		finally
		{
			server.Stop();
		}
	}
}
