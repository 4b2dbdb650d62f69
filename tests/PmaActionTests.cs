using System.IO;
using HutongGames.PlayMaker;
using PmaActions;
using UnityEngine;
using Xunit;

// The game's PlayMaker actions, each in a state of an FSM run by the PlayMaker stand-in against the game's components.
public class PmaActionTests
{
	public PmaActionTests()
	{
		Engine.Reset();
	}

	static PlayMakerFSM Fsm(string name)
	{
		return new GameObject(name).AddComponent<PlayMakerFSM>();
	}

	// An action's target: the given object.
	static FsmOwnerDefault Target(GameObject target)
	{
		FsmOwnerDefault owner = new FsmOwnerDefault();
		owner.OwnerOption = OwnerDefaultOption.SpecifyGameObject;
		owner.GameObject = new FsmGameObject();
		owner.GameObject.Value = target;
		return owner;
	}

	[Fact]
	public void PlayerGetObjectFindsThePlayerThenFinishes()
	{
		GameObject player = new GameObject("Hero");
		player.tag = "Player";
		FsmGameObject found = new FsmGameObject();
		PlayerGetObject action = new PlayerGetObject();
		action.PlayerObject = found;

		PlayMakerFSM fsm = Fsm("Script");
		fsm.AddState("Find", action);
		fsm.AddState("Done");
		fsm.AddTransition("Find", "FINISHED", "Done");
		Engine.Frame();

		Assert.Same(player, found.Value);
		Assert.Equal("Done", fsm.ActiveStateName);

		// With no player the variable is cleared.
		Object.DestroyImmediate(player);
		fsm.AddTransition("Done", "AGAIN", "Find");
		fsm.SendEvent("AGAIN");
		Engine.Frame();
		Assert.Null(found.Value);
	}

	[Fact]
	public void DoorActionsOpenAndLockTheDoorAndItsEventsMoveTheFsm()
	{
		GameObject doorObject = new GameObject("Door");
		Door door = doorObject.AddComponent<Door>();

		DoorEvent watch = new DoorEvent();
		watch.DoorObject = Target(doorObject);
		watch.OpenedEvent = FsmEvent.GetFsmEvent("OPENED");
		watch.LockedEvent = FsmEvent.GetFsmEvent("LOCKED");
		FsmBool isOpen = new FsmBool();
		DoorGetProperty read = new DoorGetProperty();
		read.DoorObject = Target(doorObject);
		read.BoolProperty = DoorBoolProperties.IsOpen;
		read.BoolResult = isOpen;
		PlayMakerFSM guard = Fsm("Guard");
		guard.AddState("Closed", watch);
		guard.AddState("Opened", read);
		guard.AddState("Locked");
		guard.AddTransition("Closed", "OPENED", "Opened");
		guard.AddTransition("Opened", "LOCKED", "Locked");

		DoorAction open = new DoorAction();
		open.DoorObject = Target(doorObject);
		open.Action = DoorAction.Actions.Open;
		PlayMakerFSM script = Fsm("Script");
		script.AddState("Open", open);

		Engine.Frame();
		Engine.Frame();
		Assert.True(door.IsOpen);
		Assert.Equal("Opened", guard.ActiveStateName);
		Assert.True(isOpen.Value);

		// The Opened state holds no DoorEvent: the door's Locked event no longer reaches the FSM.
		door.Lock();
		Assert.Equal("Opened", guard.ActiveStateName);
	}

	[Fact]
	public void SpawnPointPropertiesAreSetAndReadThroughTheFsm()
	{
		GameObject template = new GameObject("Guard Template");
		GameObject pointObject = new GameObject("Spawn Point");
		SpawnPoint point = pointObject.AddComponent<SpawnPoint>();

		SpawnPointSetProperty set = new SpawnPointSetProperty();
		set.SpawnPointObject = Target(pointObject);
		set.BoolProperty = SpawnPointBoolProperties.IsActive;
		set.BoolValue = new FsmBool();
		set.BoolValue.Value = false;
		set.GameObjectProperty = SpawnPointGameObjectProperties.SpawnTemplate;
		set.GameObjectValue = new FsmGameObject();
		set.GameObjectValue.Value = template;
		FsmBool active = new FsmBool();
		active.Value = true;
		FsmGameObject read = new FsmGameObject();
		SpawnPointGetProperty get = new SpawnPointGetProperty();
		get.SpawnPointObject = Target(pointObject);
		get.BoolProperty = SpawnPointBoolProperties.IsActive;
		get.BoolResult = active;
		get.GameObjectProperty = SpawnPointGameObjectProperties.SpawnTemplate;
		get.GameObjectResult = read;

		PlayMakerFSM fsm = Fsm("Script");
		fsm.AddState("Set", set);
		fsm.AddState("Get", get);
		fsm.AddTransition("Set", "FINISHED", "Get");
		Engine.Frame();

		Assert.False(point.IsActive);
		Assert.Same(template, point.SpawnTemplate);
		Assert.False(active.Value);
		Assert.Same(template, read.Value);
	}

	[Fact]
	public void SensorEventsFollowThePlayerAndItsActionSwitchesIt()
	{
		GameObject sensorObject = new GameObject("Laser Sensor", typeof(BoxCollider));
		sensorObject.GetComponent<BoxCollider>().isTrigger = true;
		sensorObject.GetComponent<BoxCollider>().size = new Vector3(4, 4, 4);
		Sensor sensor = sensorObject.AddComponent<Sensor>();
		GameObject player = new GameObject("Player", typeof(BoxCollider));
		player.transform.position = new Vector3(20, 0, 0);
		player.AddComponent<PlayerController>().enabled = false;

		SensorEvent watch = new SensorEvent();
		watch.SensorObject = Target(sensorObject);
		watch.TriggerEnteredEvent = FsmEvent.GetFsmEvent("SEEN");
		watch.DeactivatedEvent = FsmEvent.GetFsmEvent("OFF");
		FsmGameObject seen = new FsmGameObject();
		SensorGetProperty read = new SensorGetProperty();
		read.SensorObject = Target(sensorObject);
		read.GameObjectProperty = SensorGameObjectProperties.SensedObject;
		read.GameObjectResult = seen;
		SensorAction switchOff = new SensorAction();
		switchOff.SensorObject = Target(sensorObject);
		switchOff.Action = SensorAction.Actions.Deactivate;

		PlayMakerFSM fsm = Fsm("Alarm");
		fsm.AddState("Watch", watch);
		fsm.AddState("Alarm", read, switchOff);
		fsm.AddTransition("Watch", "SEEN", "Alarm");
		Engine.Frame();
		Assert.Equal("Watch", fsm.ActiveStateName);

		player.transform.position = Vector3.zero;
		Engine.Frame();
		Assert.Equal("Alarm", fsm.ActiveStateName);
		Assert.Same(player, seen.Value);
		Assert.False(sensor.IsActive);
	}

	[Fact]
	public void CameraCutWithDramaTimeThenCameraReset()
	{
		WorldTests.CameraManagerWithRig();
		GameObject onFoot = WorldTests.MakeCamera("On Foot", new Vector3(0, 0, -10));
		GameObject closeUp = WorldTests.MakeCamera("Close Up", new Vector3(3, 1, -4));
		CameraManager.Push(onFoot, CameraManager.BlendLayers.Base, CameraManager.BlendModes.Cut, 0f);

		CameraCutAction cut = new CameraCutAction();
		cut.CameraObject = Target(closeUp);
		cut.CameraBlend = CameraManager.BlendModes.Cut;
		DramaTimeAction slow = new DramaTimeAction();
		slow.timeScale = 0.25f;
		slow.transitionDuration = 0f;
		slow.resetAfter = 1f;
		slow.resetTransitionDuration = 0f;
		CameraResetAction reset = new CameraResetAction();
		reset.CameraBlend = CameraManager.BlendModes.Cut;

		PlayMakerFSM fsm = Fsm("Cutscene");
		fsm.AddState("Close Up", cut, slow);
		fsm.AddState("Back", reset);
		fsm.AddTransition("Close Up", "DONE", "Back");
		Engine.Frame();
		Engine.Frame();
		Assert.True(CameraManager.LiveCameraRig.transform.position == closeUp.transform.position);
		Assert.Equal(0.25f, Time.timeScale);

		// Drama time comes back to real time after resetAfter seconds of real time.
		Engine.Frame(1.1f);
		Engine.Frame();
		Assert.Equal(1f, Time.timeScale);

		fsm.SendEvent("DONE");
		Engine.Frame();
		Assert.True(CameraManager.LiveCameraRig.transform.position == onFoot.transform.position);
	}

	[Fact]
	public void LevelSwitchPressSendsItsEventsAndItsStateIsRead()
	{
		GameObject switchObject = new GameObject("Switch", typeof(MeshRenderer));
		switchObject.SetActive(false);
		LevelSwitch levelSwitch = switchObject.AddComponent<LevelSwitch>();
		levelSwitch.StateMaterials = new Material[] { new Material(Shader.Find("Off")), new Material(Shader.Find("On")) };
		switchObject.SetActive(true);

		LevelSwitchEvent watch = new LevelSwitchEvent();
		watch.LevelSwitchObject = Target(switchObject);
		watch.State2Event = FsmEvent.GetFsmEvent("ON");
		FsmInt state = new FsmInt();
		LevelSwitchGetProperty read = new LevelSwitchGetProperty();
		read.LevelSwitchObject = Target(switchObject);
		read.IntProperty = LevelSwitchIntProperties.StateIndex;
		read.IntResult = state;
		LevelSwitchAction lockSwitch = new LevelSwitchAction();
		lockSwitch.LevelSwitchObject = Target(switchObject);
		lockSwitch.Action = LevelSwitchAction.Actions.Deactivate;

		PlayMakerFSM fsm = Fsm("Gate");
		fsm.AddState("Off", watch);
		fsm.AddState("On", read, lockSwitch);
		fsm.AddTransition("Off", "ON", "On");
		Engine.Frame();

		levelSwitch.Press();
		Engine.Frame();
		Assert.Equal("On", fsm.ActiveStateName);
		Assert.Equal(1, state.Value);
		Assert.Equal("On", switchObject.GetComponent<MeshRenderer>().sharedMaterial.shader.name);
		Assert.False(levelSwitch.IsActive);
	}

	[Fact]
	public void HealthActionsDamageAndHealThePlayer()
	{
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		Health health = player.AddComponent<Health>();

		HealthAction hurt = new HealthAction();
		hurt.Action = HealthAction.Actions.Damage;
		hurt.DamageType = DamageInfo.DamageTypes.Default;
		hurt.DamageAmount = 30f;
		HealthAction heal = new HealthAction();
		heal.Action = HealthAction.Actions.Heal;
		heal.HealAmount = 10f;
		HealthAction shield = new HealthAction();
		shield.Action = HealthAction.Actions.MakeInvulnerable;

		PlayMakerFSM fsm = Fsm("Trap");
		fsm.AddState("Hurt", hurt);
		fsm.AddState("Heal", heal, shield);
		fsm.AddTransition("Hurt", "FINISHED", "Heal");
		Engine.Frame();

		Assert.Equal(80f, health.CurrentHealth);
		Assert.True(health.IsInvulnerable);
	}

	// The boot objects a level needs (as the flow tests make them), left in the frontend; the
	// levels given can then be played.
	internal static void BootToFrontend(params LevelDef[] missions)
	{
		Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "PmaActionTests", Path.GetRandomFileName());
		PlayerPrefs.DeleteAll();
		Engine.Scenes.Add("Frontend");
		Engine.SceneBuilder = name => { };
		System.Collections.Generic.List<LevelDef> all = new System.Collections.Generic.List<LevelDef>();
		all.Add(new LevelDef { Identifier = "FRONTEND", SceneFile = "Frontend", InitialScene = true });
		foreach (LevelDef mission in missions)
		{
			Engine.Scenes.Add(mission.SceneFile);
			all.Add(mission);
		}
		LevelDefTable levels = ScriptableObject.CreateInstance<LevelDefTable>();
		levels.Definitions = all.ToArray();
		GameObject boot = new GameObject("Boot");
		boot.SetActive(false);
		Configuration configuration = boot.AddComponent<Configuration>();
		configuration.InitialState = ScriptableObject.CreateInstance<ConfigurationState>();
		configuration.InitialState.LevelDefinitionTables = new LevelDefTable[] { levels };
		configuration.InitialState.NewGameDefaults = ScriptableObject.CreateInstance<PersistenceDefaults>();
		DefinitionManager definitions = boot.AddComponent<DefinitionManager>();
		SaveDataManager saveData = boot.AddComponent<SaveDataManager>();
		GameStateManager gameState = boot.AddComponent<GameStateManager>();
		gameState.Testing = true;
		boot.SetActive(true);
		Object.DontDestroyOnLoad(boot);
		definitions.SetInstance();
		saveData.SetInstance();
		gameState.SetInstance();
		Application.LoadLevel("Frontend");
		// The level flow is made when first asked for, and starts in the frontend.
		Assert.NotNull(LevelFlow.Instance);
		Engine.Run(1f);
	}

	[Fact]
	public void SpawnPointActionSpawnsItsTemplateAndItsEventsFollow()
	{
		BootToFrontend();
		GameObject template = new GameObject("Guard Post");
		GameObject pointObject = new GameObject("Spawn Point");
		pointObject.SetActive(false);
		SpawnPoint point = pointObject.AddComponent<SpawnPoint>();
		point.SpawnTemplate = template;
		pointObject.SetActive(true);
		Assert.False(template.activeSelf);

		SpawnPointEvent watch = new SpawnPointEvent();
		watch.SpawnPointObject = Target(pointObject);
		watch.SpawnedEvent = FsmEvent.GetFsmEvent("SPAWNED");
		SpawnPointAction spawn = new SpawnPointAction();
		spawn.SpawnPointObject = Target(pointObject);
		spawn.Action = SpawnPointAction.Actions.Spawn;
		FsmGameObject last = new FsmGameObject();
		FsmInt count = new FsmInt();
		SpawnPointGetProperty read = new SpawnPointGetProperty();
		read.SpawnPointObject = Target(pointObject);
		read.GameObjectProperty = SpawnPointGameObjectProperties.LastSpawn;
		read.GameObjectResult = last;
		read.IntProperty = SpawnPointIntProperties.SpawnCount;
		read.IntResult = count;

		PlayMakerFSM fsm = Fsm("Director");
		fsm.AddState("Spawn", watch, spawn);
		fsm.AddState("Spawned", read);
		fsm.AddTransition("Spawn", "SPAWNED", "Spawned");
		Engine.Frame();

		Assert.Equal("Spawned", fsm.ActiveStateName);
		Assert.Equal(1, count.Value);
		Assert.NotSame(template, last.Value);
		Assert.True(last.Value.activeSelf);
		Assert.Equal("Guard Post(Clone)", last.Value.name);

		// An inactive point spawns nothing.
		point.IsActive = false;
		point.Spawn();
		Assert.Equal(1, point.SpawnCount);
	}

	[Fact]
	public void LevelTimerActionSetsAndStartsTheMissionTimer()
	{
		LevelDef.GoalData timerGoal = new LevelDef.GoalData { GoalType = "LevelGoalTimer" };
		LevelDef mission = new LevelDef { Identifier = "MISSION_1", LevelType = LevelDef.LevelTypes.East, SceneFile = "Mission", Goals = new LevelDef.GoalData[] { timerGoal } };
		BootToFrontend(mission);
		LevelFlow.Instance.LoadLevel(mission);
		Engine.Run(1f);
		LevelTimer timer = LevelGoalManager.Instance.FindGoal<LevelGoalTimer>().Timer;
		Assert.False(timer.IsActive);

		LevelTimerAction action = new LevelTimerAction();
		action.Duration = 45f;
		PlayMakerFSM fsm = Fsm("Alarm");
		fsm.AddState("Countdown", action);
		Engine.Frame();
		Assert.True(timer.IsActive);
		Assert.InRange(timer.TimeRemaining, 44f, 45f);
		Engine.Run(2f);
		Assert.InRange(timer.TimeRemaining, 42f, 43.1f);
	}
}
