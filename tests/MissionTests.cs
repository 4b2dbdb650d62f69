using System;
using System.IO;
using System.Linq;
using Server;
using UnityEngine;
using Xunit;

// A mission from the start (the host's boot scene to the main menu, then a mission): the player's
// death, the threat countdown, the rifle's burst, pausing by the Pause button, the reticule while
// aiming, a safe's loot, and the final mission.
public class MissionTests : IDisposable
{
	readonly StringWriter shown = new StringWriter();
	readonly GameServer server;
	readonly Session session;

	public MissionTests()
	{
		Engine.Reset();
		server = BootTests.StartServer();
		session = BootTests.BootHost(server, shown);
		session.Run("wait 6");
	}

	public void Dispose()
	{
		BootTests.StopHost(server);
	}

	// The tutorial won (a save where it is), so Play opens the mission select.
	static void TutorialWon()
	{
		LevelFlow.Instance.DebugCompleteLevel(DefinitionManager.Get<LevelDef>("LEVEL_TUTORIAL"), true);
	}

	// atLoadout runs while the loadout is open, before its Start.
	void PlayMission(string side, Action atLoadout = null)
	{
		session.Run("tap Play");
		session.Run("wait 2");
		if (side != null)
			session.Run("tap " + side);
		session.Run("tap Start");
		session.Run("wait 2");
		if (atLoadout != null)
			atLoadout();
		session.Run("tap Start");
		session.Run("wait 6");
	}

	[Fact]
	public void ThePlayersDeathFailsTheMissionAndTheResultsSayGameOver()
	{
		TutorialWon();
		PlayMission("West");
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		player.GetComponent<Health>().ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 500), null);
		session.Run("wait 1");
		Assert.Contains("animation: PlayerModel plays death_bullet", shown.ToString());
		Assert.Equal(LevelCompleteType.Failure, LevelFlow.Instance.CurrentLevelCompleteType);
		session.Run("wait 8");
		Assert.Contains("panel MissionCompleteNewMenuPanel: GAME OVER", shown.ToString());
	}

	[Fact]
	public void FullThreatStartsTheCountdownOnTheHudAndItsEndFailsTheMission()
	{
		session.Run("tap Play");
		session.Run("wait 5");
		ThreatMeter threat = GameObject.FindGameObjectWithTag("Player").GetComponent<ThreatMeter>();
		threat.FullThreatTimerDuration = 3;
		threat.CurrentThreatValue = threat.MaxThreatValue;
		session.Run("wait 1");
		Assert.True(LevelTimer.Instance.IsActive);
		Assert.True(GameObject.Find("HUDTopPanel").transform.Find("Threat/Timer").gameObject.activeInHierarchy);
		Assert.Equal(LevelFlowStates.Active, LevelFlow.Instance.State);
		session.Run("wait 3");
		Assert.Equal(LevelCompleteType.Failure, LevelFlow.Instance.CurrentLevelCompleteType);
		Assert.Contains("panel PickupPopup: THE COUNTDOWN RAN OUT", shown.ToString());
	}

	// An unsilenced gun tells the guards' manager of its shot: a burst of the assault rifle, equipped
	// in its second slot at the loadout, fires without a fault.
	[Fact]
	public void TheAssaultRiflesBurstFiresWithoutAFault()
	{
		TutorialWon();
		Configuration.SetEnabled(Configuration.Features.DisableHelpDialogs, true);
		PlayMission("West", () =>
		{
			InventoryItemDef rifle = InventoryItemDef.Get("WEAPON_ASSAULT_RIFLE");
			GameStateManager.playerInventoryModel.Possess(rifle);
			GameStateManager.playerInventoryModel.Equip(rifle, 1);
		});
		session.Run("key Alpha2");
		session.Run("wait 3");
		Gun gun = GameObject.FindGameObjectWithTag("Player").GetComponent<Inventory>().GetItemSet<WeaponSet>().SelectedGun;
		Assert.Equal("WEAPON_ASSAULT_RIFLE", gun.name);
		var logged = new System.Collections.Generic.List<string>();
		Engine.Log = logged.Add;
		session.Run("hold Mouse1");
		session.Run("wait 1");
		session.Run("hold Mouse0");
		session.Run("wait 0.5");
		session.Run("release Mouse0");
		Engine.Log = Console.WriteLine;
		Assert.True(gun.CurrentAmmo < 28);
		Assert.DoesNotContain(logged, line => line.StartsWith("Error"));
	}

	[Fact]
	public void ThePauseKeyOpensAndClosesThePauseDialog()
	{
		session.Run("tap Play");
		session.Run("wait 5");
		session.Run("key Escape");
		Assert.Contains("panel PauseDialog: PAUSED", shown.ToString());
		Assert.Equal(0f, Time.timeScale);
		session.Run("key Escape");
		session.Run("wait 1");
		Assert.Null(GameObject.Find("PauseDialog"));
		Assert.Equal(1f, Time.timeScale);
	}

	// The gun's reticule follows the aim; its sight shows while the player aims.
	[Fact]
	public void AimingShowsTheGunsReticuleSight()
	{
		session.Run("tap Play");
		session.Run("wait 5");
		// Its view stays hidden out of cover (the side view aims by the gun's laser).
		TargetReticule reticule = UnityEngine.Object.FindObjectsOfType(typeof(UIRoot)).Cast<UIRoot>()
			.SelectMany(root => root.GetComponentsInChildren<TargetReticule>(true)).Single();
		Assert.Equal("Reticule Target", reticule.target.name);
		Assert.False(reticule.sightRoot.activeSelf);
		session.Run("hold Mouse1");
		session.Run("wait 1");
		Assert.True(reticule.sightRoot.activeSelf);
		session.Run("release Mouse1");
		session.Run("wait 1");
		Assert.False(reticule.sightRoot.activeSelf);
	}

	// A money safe in a West mission: the spawner gives it the side's loot pack, and the search hands its cash to the player.
	[Fact]
	public void AMoneySafeSearchedInAMissionGivesThePlayerItsCash()
	{
		TutorialWon();
		PlayMission("West");
		GameObject spawner = new GameObject("Reward Spawn");
		spawner.SetActive(false);
		RewardRandomizationSpawn rewards = spawner.AddComponent<RewardRandomizationSpawn>();
		rewards.MoneySafesRoot = new GameObject("Money Safes");
		GameObject safe = new GameObject("Safe");
		safe.transform.parent = rewards.MoneySafesRoot.transform;
		safe.AddComponent<Inventory>();
		Searchable searchable = safe.AddComponent<Searchable>();
		rewards.SelectObject((int)RewardRandomizationSpawn.RewardRandomizationType.Money);
		int money = GameStateManager.playerInventoryModel.Money;

		searchable.SearchSuccess(GameObject.FindGameObjectWithTag("Player"));
		session.Run("wait 1");
		Assert.Equal(new[] { "LOOT_SAFE_SOV_MONEY" }, safe.GetComponent<Inventory>().LootPacks);
		Assert.Equal(money + 500, GameStateManager.playerInventoryModel.Money);
		Assert.Contains("panel PickupPopup: CASH | +$500", shown.ToString());
	}

	// A side at full readiness says it is ready to launch and opens no final; the five launch plan documents open the
	// final of the side readiest to launch: the mission select picks it, and Start plays it.
	[Fact]
	public void TheFiveLaunchPlanDocumentsOpenTheFinalMissionOfTheSideReadiestToLaunch()
	{
		TutorialWon();
		LevelFlow.Instance.GetOperationStatusForType(LevelDef.LevelTypes.East).Readiness = LevelOperation.MaxReadiness;
		// The mission select's threat help was seen before.
		HelpEventsModel.Instance.SetAsShown(HelpEvents.MissionSelectMenuThreatLevel);
		session.Run("tap Play");
		session.Run("wait 3");
		Assert.Contains("panel HelpDialog: The East is ready to launch.", shown.ToString());
		Assert.DoesNotContain("FINAL LOCATION", shown.ToString());
		session.Run("tap ContinueButton");
		session.Run("tap Back Button");
		for (int piece = 0; piece < PlayerInventoryModel.LAUNCH_PLAN_DOCUMENTS * PlayerInventoryModel.LAUNCH_PLAN_PIECES_PER_DOCUMENT; piece++)
		{
			GameStateManager.collectableFileModel.AddNextLaunchPlanPiece();
		}
		PlayMission(null);
		Assert.Contains("panel MissionSelectMenuPanel: FINAL LOCATION: THE LAUNCH SITE", shown.ToString());
		Assert.Contains("panel LoadingPanel: East: Launch Site", shown.ToString());
		Assert.Equal("LEVEL_EAST_FINAL", LevelFlow.Instance.CurrentLevel.Identifier);
		Assert.Equal(LevelFlowStates.Active, LevelFlow.Instance.State);
	}
}
