using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Server;
using UnityEngine;
using Xunit;

// The start: the host's boot scene, as the game's first scene holds it, run to the main menu with
// the backend stand-in on 127.0.0.1.
public class BootTests : IDisposable
{
	readonly StringWriter shown = new StringWriter();
	readonly GameServer server;
	readonly Session session;

	public BootTests()
	{
		Engine.Reset();
		server = StartServer();
		session = BootHost(server, shown);
	}

	public void Dispose()
	{
		StopHost(server);
	}

	// The backend stand-in with the shipped configuration's key and salt, on a free port.
	internal static GameServer StartServer()
	{
		Engine.DataRoot = DataRoot();
		ConfigurationState configuration = Resources.Load<ConfigurationState>(BootScene.ConfigurationPath);
		GameServer server = new GameServer(configuration.ApiKey, configuration.ApiSalt);
		server.Start(0);
		return server;
	}

	// The application started from the host's boot scene against the given backend, with a fresh save
	// folder; its first frame run. shown gets what the session prints.
	internal static Session BootHost(GameServer server, TextWriter shown)
	{
		Engine.DataRoot = DataRoot();
		Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid().ToString("N"));
		// A fresh start of the application: no mission launched from the frontend yet.
		typeof(FrontendManager).GetField("_launching", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
		BootScene.ApiHost = server.Host;
		Scenes.Register();
		Application.LoadLevel(BootScene.Name);
		Session session = new Session(shown);
		session.Step();
		// The economy a test before this one cached.
		EconomyDef.ForceUpdateCurrentEconomy();
		return session;
	}

	// The world, the backend and the save folder go.
	internal static void StopHost(GameServer server)
	{
		Engine.Reset();
		server.Stop();
		BootScene.ApiHost = null;
		Directory.Delete(Engine.PersistentDataPath, true);
	}

	// The game's data folder beside the tests, wherever the test project was built.
	static string DataRoot([CallerFilePath] string testFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), ".."));
	}

	// The save waits while a first banner is up, for the sign-in the frontend asks for after the banners.
	[Fact]
	public void TheMainMenuFollowsSplashBannersAndTheSaveLoadsAfterTheSignIn()
	{
		Assert.Contains("panel ProceduralContentSplashPanel: Every mission is built anew", shown.ToString());
		var splash = (SplashScreens)UnityEngine.Object.FindObjectOfType(typeof(SplashScreens));
		splash.splashScreens = new[] { splash.splashScreens[0], splash.splashScreens[0] };
		splash.CurrentBanner.duration = 4;
		session.Run("wait 4");
		Assert.False(GameStateManager.Instance.IsLoaded);
		Assert.DoesNotContain("panel MainMenuPanel", shown.ToString());

		session.Run("wait 6");
		Assert.Contains("panel MainMenuPanel: PLAY | OPTIONS", shown.ToString());
		Assert.Null(GameObject.Find("ProceduralContentSplashPanel"));
		Assert.True(GameStateManager.Instance.IsLoaded);
		Assert.Equal(LevelFlowModes.Frontend, LevelFlow.Instance.Mode);
	}

	[Fact]
	public void PlayStartsTheTutorialWithItsHudAndPlayerPauseStopsTimeAndAbortingReturnsToTheMainMenu()
	{
		session.Run("wait 6");
		session.Run("tap Play");
		session.Run("wait 5");
		Assert.Equal(LevelFlowModes.Level, LevelFlow.Instance.Mode);
		Assert.Equal(LevelFlowStates.Active, LevelFlow.Instance.State);
		Assert.Equal("LEVEL_TUTORIAL", LevelFlow.Instance.CurrentLevel.Identifier);
		Assert.Equal(LevelFlowCampaignStates.Active, LevelFlow.Instance.CampaignState);
		Assert.Contains("panel MissionStartPanel: CAMPAIGN START", shown.ToString());
		Assert.Contains("panel HUDTopPanel: 0 | PAUSE", shown.ToString());
		Assert.Null(GameObject.Find("LoadingPanel"));
		Assert.NotNull(HudTopPanel.FindInstance());

		// The player, spawned at the level's player spawn point, runs along the level while D is held
		// (the distance run comes from the clips' root motion, which the engine's animation does not play).
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		Assert.Same(CharacterSpawnPoint.PlayerSpawnPoint.LastSpawn, player);
		Assert.Same(PlayerDef.Get("PLAYER"), player.GetComponent<Character>().CharacterDef);
		Assert.True(player.GetComponent<Health>().CurrentHealth > 0);
		Character character = player.GetComponent<Character>();
		Assert.IsType<CSIdle>(character.CurrentState);
		session.Run("hold D");
		session.Run("wait 0.5");
		CSMovement move = character.State<CSMovement>();
		Assert.True(move.IsActive());
		Assert.Equal(CSMovement.MoveTypes.Run, move.MoveType);
		Assert.Equal(Vector3.right, move.Direction);
		Assert.Contains("animation: PlayerModel plays run", shown.ToString());
		session.Run("release D");
		session.Run("wait 0.5");
		Assert.IsType<CSIdle>(character.CurrentState);

		session.Run("tap Pause");
		Assert.Contains("panel PauseDialog: PAUSED", shown.ToString());
		Assert.Equal(0f, Time.timeScale);
		session.Run("tap Resume");
		Assert.False(DMUIManager.instance.IsShowing("Mission/HUD/PauseDialog"));
		Assert.Equal(1f, Time.timeScale);
		session.Run("tap Pause");
		session.Run("tap Abort");
		Assert.Contains("panel ConfirmDialog2Choice: ABORT | ABORT THIS MISSION?", shown.ToString());

		int aborted = shown.ToString().Length;
		session.Run("tap Confirm Button");
		session.Run("wait 5");
		Assert.Contains("panel MainMenuPanel: PLAY", shown.ToString().Substring(aborted));
		Assert.Equal(LevelFlowModes.Frontend, LevelFlow.Instance.Mode);
		Assert.Null(GameObject.Find("HUDTopPanel"));
		Assert.Equal("LEVEL_TUTORIAL", LevelFlow.Instance.PreviousLevel.Identifier);
		Assert.Equal(LevelCompleteType.Abort, LevelFlow.Instance.CurrentLevelCompleteType);
		Assert.Equal(1f, Time.timeScale);
	}

	// The tutorial's HUD shows the player's health bars and the pistol the campaign starts with, its
	// rounds in the clip and in reserve, and follows shots and damage: the health bar drops at once,
	// the hit bar after its delay.
	[Fact]
	public void TheHudShowsThePlayersHealthWeaponAndAmmoAndFollowsShotsAndDamage()
	{
		session.Run("wait 6");
		session.Run("tap Play");
		session.Run("wait 5");
		Transform hud = GameObject.Find("HUDTopPanel").transform;
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		UISlider current = hud.Find("Health/Current").GetComponent<UISlider>();
		UISlider hit = hud.Find("Health/Hit").GetComponent<UISlider>();
		Assert.Equal(1f, current.sliderValue);
		Assert.Equal(1f, hit.sliderValue);

		// The player is armed with the campaign's pistol, loaded from the new campaign's rounds kept
		// in the level's copy of the state.
		Gun gun = player.GetComponent<Inventory>().GetItemSet<WeaponSet>().SelectedGun;
		Assert.Equal("WEAPON_PISTOL", gun.name);
		Assert.Equal(8, gun.CurrentAmmo);
		Assert.Same(GameStateManager.ammoStoreModel.PersistenceState, player.GetComponent<Character>().AmmoStore);
		session.Run("wait 0.1");
		Assert.Equal("Weapon_weapon_pistol", hud.Find("Weapon/Sprite").GetComponent<UISprite>().spriteName);
		Assert.Equal("32", hud.Find("Weapon/Ammo").GetComponent<UILabel>().text);
		Assert.Equal(8, hud.Find("Weapon/Bullets").GetComponentsInChildren<UISprite>().Length);
		Assert.Contains("panel HUDTopPanel: 0 | 32 |", shown.ToString());

		// Aiming (the right mouse button) and firing (the left) spends a round of the clip.
		session.Run("hold Mouse1");
		session.Run("wait 1");
		session.Run("key Mouse0");
		session.Run("wait 0.1");
		Assert.Equal(7, gun.CurrentAmmo);
		Assert.Equal("31", hud.Find("Weapon/Ammo").GetComponent<UILabel>().text);
		session.Run("release Mouse1");
		// The HUD's reload button reloads the clip; its weapon button opens the weapon selector.
		session.Run("wait 1");
		session.Run("tap Reload");
		session.Run("wait 3");
		Assert.Equal(8, gun.CurrentAmmo);
		session.Run("tap Weapons");
		Assert.True(DMUIManager.instance.IsShowing("Mission/HUD/WeaponSelectorPanel"));

		// The hit also shakes the live camera for a moment.
		Transform live = CameraManager.LiveCameraRig.GetComponentInChildren<Camera>().transform;
		Vector3 rest = live.localPosition;
		player.GetComponent<Health>().ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 30), null);
		session.Run("wait 0.1");
		Assert.Equal(0.7f, current.sliderValue, 3);
		Assert.Equal(1f, hit.sliderValue);
		Assert.False(rest == live.localPosition);
		session.Run("wait 2");
		Assert.Equal(0.7f, hit.sliderValue, 3);
		Assert.True(rest == live.localPosition);
	}

	// The tutorial is won by its goals, running and then jumping (each told as it is met): the won
	// banner shows, and the level ends in the frontend with the tutorial completed and its results.
	// The briefing's narrative then goes on to the mission select, and through the loadout to the
	// next mission.
	[Fact]
	public void WinningTheTutorialShowsItsResultsAndPlayGoesThroughMissionSelectAndLoadoutToTheNextMission()
	{
		session.Run("wait 6");
		session.Run("tap Play");
		session.Run("wait 5");
		session.Run("hold D");
		session.Run("wait 1");
		session.Run("release D");
		Assert.Equal(LevelFlowStates.Active, LevelFlow.Instance.State);
		Assert.Contains("panel PickupPopup: RUNNING: DONE", shown.ToString());

		session.Run("key Space");
		session.Run("wait 2");
		Assert.Contains("panel MissionCompletePanel: MISSION COMPLETE", shown.ToString());
		Assert.Equal(LevelCompleteType.Success, LevelFlow.Instance.CurrentLevelCompleteType);
		session.Run("wait 10");
		Assert.Equal(LevelFlowModes.Frontend, LevelFlow.Instance.Mode);
		Assert.Equal("LEVEL_TUTORIAL", LevelFlow.Instance.PreviousLevel.Identifier);
		Assert.True(LevelFlow.Instance.IsLevelCompleted(LevelFlow.Instance.PreviousLevel));
		Assert.Contains("panel MissionCompleteNewMenuPanel: MISSION SUCCESSFUL | LocalPlayer", shown.ToString());
		// The tutorial's trophy is won and one mission of ten counts; the first mission's trophy waits
		// for a mission after the tutorial. No countdown ran out to its last seconds, and the tutorial
		// has no guards to stay unseen by.
		SocialManager social = SingletonMonoBehaviour<SocialManager>.instance;
		Assert.True(social.IsAchievementComplete("ACH_TUTORIAL"));
		Assert.Equal(0.1f, social.GetAchievementProgress("ACH_ON_TARGET"), 3);
		Assert.False(social.IsAchievementComplete("ACH_FIRST_STRIKE"));
		Assert.False(social.IsAchievementComplete("ACH_IMPECCABLE_TIMING"));
		Assert.False(social.IsAchievementComplete("ACH_SUPER_SPY"));

		// Continue skips the count to the mission's reward, then steps on to the briefing.
		session.Run("tap Continue");
		session.Run("wait 2");
		Assert.Contains("panel MissionCompleteNewMenuPanel: MISSION SUCCESSFUL | LocalPlayer | 0 | $1,000", shown.ToString());
		session.Run("tap Continue");
		session.Run("wait 3");
		session.Run("tap Continue");
		session.Run("wait 3");
		// The briefing raises the tutorial's closing narrative; its end goes on to the mission select.
		Assert.Contains("panel NarrativePanel: Training is over", shown.ToString());
		session.Run("tap ContinueButton");
		session.Run("wait 2");
		Assert.Contains("panel MissionSelectMenuPanel: CHOOSE YOUR NEXT MISSION", shown.ToString());
		Assert.Null(GameObject.Find("MissionBriefingMenuPanel"));
		session.Run("tap West");
		session.Run("wait 1");
		session.Run("tap Start");
		session.Run("wait 2");
		Assert.Contains("panel LoadoutMenuPanel: SILENCED PISTOL", shown.ToString());
		session.Run("tap Start");
		session.Run("wait 6");
		Assert.Equal(LevelFlowStates.Active, LevelFlow.Instance.State);
		Assert.Equal("LEVEL_WEST_01", LevelFlow.Instance.CurrentLevel.Identifier);
		Assert.NotNull(HudTopPanel.FindInstance());
	}

	// A searchable the player stands at (as a level places one): the player outlines it and the HUD
	// prompts for the search.
	[Fact]
	public void StandingAtASearchableTheHudPromptsForTheSearch()
	{
		session.Run("wait 6");
		session.Run("tap Play");
		session.Run("wait 5");
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		GameObject desk = CharacterTests.InteractionZone("Desk", player.transform.position + new Vector3(0f, 1f, 0.5f));
		desk.AddComponent<Inventory>();
		desk.AddComponent<Searchable>().SearchAlignPosition = desk;
		desk.AddComponent<InteractionVolume>();
		session.Run("wait 1");
		Assert.Contains("panel InteractPrompt: SEARCH", shown.ToString());
	}

	// A scored event shows its points where it happened, rising for a second, and more points for the
	// same object meanwhile add to them.
	[Fact]
	public void AKillShowsItsPointsOverTheGuardAndAHeadshotAddsToThem()
	{
		session.Run("wait 6");
		session.Run("tap Play");
		session.Run("wait 5");
		GameObject guard = new GameObject("Guard");
		GameStateManager.statsModel.AddEvent(StatsEventTypes.EnemyKilled, 1, guard);
		session.Run("wait 0.5");
		Assert.Contains("panel ScoreIndicator(Clone): +100", shown.ToString());
		GameStateManager.statsModel.AddEvent(StatsEventTypes.HeadShot, 1, guard);
		session.Run("wait 0.1");
		Assert.Contains("panel ScoreIndicator(Clone): +150", shown.ToString());
	}

	// The debug menu (the HUD's debug button, with the DebugMenu feature on) lists the overlays the
	// level's managers registered; the camera's names the camera the camera manager shows.
	[Fact]
	public void TheDebugMenusCameraOverlayNamesTheActiveCamera()
	{
		Configuration.SetEnabled(Configuration.Features.DebugMenu, true);
		session.Run("wait 6");
		session.Run("tap Play");
		session.Run("wait 5");
		session.Run("tap Debug");
		DebugPanel debug = DMUIManager.instance.currentPopup.GetComponent<DebugPanel>();
		session.Run("frames 1");
		DebugToggleControl camera = Enumerable.Range(0, debug.gridCellCount)
			.Select(index => debug.draggableGrid.GetGridCell(index).GetComponent<DebugToggleControl>())
			.Single(toggle => toggle != null && toggle.debugElementLabel == "Camera");
		UICamera.Tap(camera.gameObject);
		session.Run("frames 2");
		Assert.Contains("[Main Camera][Active]", GameObject.Find("CameraDebug").GetComponentInChildren<UILabel>().text);
	}

	// The mobile build, started as the host's argument Mobile starts it: a new campaign goes straight
	// into the tutorial, won by swipes (a run, then a jump); its mission select then offers the first
	// Mobile level and starts it, and that level's pause dialog opens the mobile pause controls.
	[Fact]
	public void TheMobileBuildPlaysTheTutorialBySwipesThenStartsAMobileLevelWhosePauseOpensTheMobileControls()
	{
		Engine.Reset();
		Directory.Delete(Engine.PersistentDataPath, true);
		BootScene.ConfigurationPath = BootScene.MobileConfigurationPath;
		try
		{
			Session mobile = BootHost(server, shown);
			mobile.Run("wait 12");
			Assert.Equal("LEVEL_TUTORIAL", LevelFlow.Instance.CurrentLevel.Identifier);
			mobile.Run("swipe Right");
			mobile.Run("wait 1");
			Assert.Contains("panel PickupPopup: RUNNING: DONE", shown.ToString());
			mobile.Run("swipe UpRight");
			mobile.Run("wait 12");
			foreach (string line in new[] { "tap Continue", "tap Continue", "wait 8", "tap ContinueButton", "tap Continue", "wait 2", "tap ContinueButton", "wait 3", "tap ContinueButton" })
				mobile.Run(line);
			Assert.Contains("panel MobileMissionSelectMenuPanel: MISSION | 1 | 2 | 3 | 4 | 5 | Radar Station | START", shown.ToString());

			foreach (string line in new[] { "tap Start", "tap Start", "wait 8", "tap Pause", "tap Controls" })
				mobile.Run(line);
			Assert.Equal("LEVEL_MOBILE_01", LevelFlow.Instance.CurrentLevel.Identifier);
			Assert.True(DMUIManager.instance.IsShowing("Mission/HUD/PauseControlsDialogMobile"));
		}
		finally
		{
			BootScene.ConfigurationPath = "Configuration/ConfigurationState";
		}
	}
}
