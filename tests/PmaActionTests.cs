/*
 * Tests each game action by placing it in a state of a PlayMakerFSM, advancing the engine with
 * Engine.Frame or Engine.Run, and then asserting on the game components and on the Fsm variables
 * the action wrote. Each test builds its components first, then the FSM's states and transitions,
 * and only then steps frames. The tests expect the first state added to be the one entered on the
 * first frame. The static helpers are shared across tests: Fsm, Target, BootToFrontend, MakeGuard,
 * AIEvent and Elevator. Event actions and the transitions they trigger are linked only by matching
 * event-name strings.
 */
using System.IO;
using HutongGames.PlayMaker;
using PmaActions;
using UnityEngine;
using Xunit;

// The game's PlayMaker actions, each in a state of an FSM run by the PlayMaker stand-in against the game's components.
public class PmaActionTests
{
	/// <summary>
	/// xUnit builds a new instance of the class for every test, so Engine.Reset runs before each
	/// one and whatever Engine.Reset clears does not carry over from an earlier test.
	/// </summary>
	public PmaActionTests()
	{
		Engine.Reset();
	}

	/// <summary>
	/// Every FSM gets its own new GameObject. The name given only labels that object.
	/// </summary>
	static PlayMakerFSM Fsm(string name)
	{
		return new GameObject(name).AddComponent<PlayMakerFSM>();
	}

	// An action's target: the given object.
	static FsmOwnerDefault Target(GameObject target)
	{
		// Without SpecifyGameObject an FsmOwnerDefault points at the FSM's own GameObject, which
		// here is the bare object made by Fsm. Each action therefore needs this option to reach
		// the component under test.
		FsmOwnerDefault owner = new FsmOwnerDefault();
		owner.OwnerOption = OwnerDefaultOption.SpecifyGameObject;
		owner.GameObject = new FsmGameObject();
		owner.GameObject.Value = target;
		return owner;
	}

	/// <summary>
	/// The player is found through its "Player" tag. The FINISHED transition proves the action
	/// finishes after one run, since a single frame ends in Done.
	/// </summary>
	[Fact]
	public void PlayerGetObjectFindsThePlayerThenFinishes()
	{
		GameObject player = new GameObject("Hero");
		// The tag is the only link between this object and the action, which is given no target.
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
		// Transitions can be added after the FSM is already running. AGAIN sends it back into
		// Find, so the action runs a second time, now with the player gone.
		fsm.AddTransition("Done", "AGAIN", "Find");
		fsm.SendEvent("AGAIN");
		Engine.Frame();
		// DestroyImmediate removed the player at once, so this second run finds nothing and the
		// variable must come back null rather than keep the old player.
		Assert.Null(found.Value);
	}

	/// <summary>
	/// Two FSMs meet through one Door. The Script FSM opens the door, and the door's OPENED event
	/// moves the Guard FSM, whose new state reads the door's state back.
	/// </summary>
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

		// The asserts need three things done: the open, the OPENED event moving Guard, and the
		// read in Opened. Two frames are given for this.
		Engine.Frame();
		Engine.Frame();
		Assert.True(door.IsOpen);
		Assert.Equal("Opened", guard.ActiveStateName);
		Assert.True(isOpen.Value);

		// The Opened state holds no DoorEvent: the door's Locked event no longer reaches the FSM.
		door.Lock();
		// Lock is called on the component directly and checked without a frame, since no FSM in
		// Opened is listening any more.
		Assert.Equal("Opened", guard.ActiveStateName);
	}

	[Fact]
	public void SpawnPointPropertiesAreSetAndReadThroughTheFsm()
	{
		GameObject template = new GameObject("Guard Template");
		GameObject pointObject = new GameObject("Spawn Point");
		SpawnPoint point = pointObject.AddComponent<SpawnPoint>();

		// One SetProperty action writes both a bool and a GameObject property in a single run.
		SpawnPointSetProperty set = new SpawnPointSetProperty();
		set.SpawnPointObject = Target(pointObject);
		set.BoolProperty = SpawnPointBoolProperties.IsActive;
		set.BoolValue = new FsmBool();
		set.BoolValue.Value = false;
		set.GameObjectProperty = SpawnPointGameObjectProperties.SpawnTemplate;
		set.GameObjectValue = new FsmGameObject();
		set.GameObjectValue.Value = template;
		FsmBool active = new FsmBool();
		// The result starts true, so a false after the Get can only come from the action writing
		// it.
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
		// One frame is enough: Set finishes, FINISHED moves to Get, and Get runs, all within this
		// frame.
		Engine.Frame();

		Assert.False(point.IsActive);
		Assert.Same(template, point.SpawnTemplate);
		Assert.False(active.Value);
		Assert.Same(template, read.Value);
	}

	[Fact]
	public void SensorEventsFollowThePlayerAndItsActionSwitchesIt()
	{
		// The trigger box is 4 units on a side and centred on the origin, so it spans −2 to 2 on
		// each axis.
		GameObject sensorObject = new GameObject("Laser Sensor", typeof(BoxCollider));
		sensorObject.GetComponent<BoxCollider>().isTrigger = true;
		sensorObject.GetComponent<BoxCollider>().size = new Vector3(4, 4, 4);
		Sensor sensor = sensorObject.AddComponent<Sensor>();
		// The player needs a collider of its own for the trigger overlap. At x = 20 it starts well
		// outside the ±2 box.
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
		// Both actions run on entering Alarm: one stores what the sensor saw, the other switches
		// the sensor off.
		fsm.AddState("Alarm", read, switchOff);
		fsm.AddTransition("Watch", "SEEN", "Alarm");
		Engine.Frame();
		// With the player 18 units past the box edge, no SEEN is raised and the FSM stays in
		// Watch.
		Assert.Equal("Watch", fsm.ActiveStateName);

		// The origin is inside the box, so the next frame raises SEEN and the Alarm state records
		// the player and deactivates the sensor.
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
		// On Foot is pushed on the base layer with a zero-length cut. It is therefore the live
		// camera before the cutscene starts, and the camera the reset returns to.
		CameraManager.Push(onFoot, CameraManager.BlendLayers.Base, CameraManager.BlendModes.Cut, 0f);

		CameraCutAction cut = new CameraCutAction();
		cut.CameraObject = Target(closeUp);
		cut.CameraBlend = CameraManager.BlendModes.Cut;
		DramaTimeAction slow = new DramaTimeAction();
		// The scale is 0.25 with instant transitions, and real time goes back after 1 s.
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
		// Unity's Vector3 == compares within a small tolerance, unlike the exact Equals that
		// Assert.Equal would use.
		Assert.True(CameraManager.LiveCameraRig.transform.position == closeUp.transform.position);
		Assert.Equal(0.25f, Time.timeScale);

		// Drama time comes back to real time after resetAfter seconds of real time.
		Engine.Frame(1.1f);
		// The previous frame lasted 1.1 s, past resetAfter = 1 s. At a scale of 0.25 that is only
		// 0.275 s of game time, so the timer must count real time. One more ordinary frame passes
		// before the check.
		Engine.Frame();
		Assert.Equal(1f, Time.timeScale);

		// DONE moves the FSM to Back, whose CameraResetAction cuts back to the On Foot camera
		// pushed before the cutscene.
		fsm.SendEvent("DONE");
		Engine.Frame();
		Assert.True(CameraManager.LiveCameraRig.transform.position == onFoot.transform.position);
	}

	[Fact]
	public void LevelSwitchPressSendsItsEventsAndItsStateIsRead()
	{
		GameObject switchObject = new GameObject("Switch", typeof(MeshRenderer));
		// AddComponent on an inactive object holds back the component's Awake until activation.
		// This lets StateMaterials be set before the switch first uses them.
		switchObject.SetActive(false);
		LevelSwitch levelSwitch = switchObject.AddComponent<LevelSwitch>();
		// Index 0 holds the "Off" material and index 1 the "On" material. The assert on the shader
		// name tells which index the switch shows.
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
		// The first frame enters Off, so the LevelSwitchEvent is listening before Press is called.
		Engine.Frame();

		// Press is called on the component directly. Going from index 0 to index 1 raises
		// State2Event, which is ON.
		levelSwitch.Press();
		Engine.Frame();
		Assert.Equal("On", fsm.ActiveStateName);
		// StateIndex 1 is the second state. The renderer now carries the material at that index.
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

		// The three HealthAction objects are given no target object. The tagged player holding the
		// Health is the only candidate.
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

		// 80 is reached as 100 − 30 + 10, with the Hurt state running first and then Heal. A
		// starting health of 100 follows from the expected value.
		Assert.Equal(80f, health.CurrentHealth);
		Assert.True(health.IsInvulnerable);
	}

	// The boot objects a level needs (as the flow tests make them), left in the frontend; the
	// levels given can then be played.
	internal static void BootToFrontend(params LevelDef[] missions)
	{
		// A fresh random folder under the temp path gives each call its own persistent data, so
		// saves written by another test are not loaded.
		Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "PmaActionTests", Path.GetRandomFileName());
		PlayerPrefs.DeleteAll();
		// Every scene LoadLevel may be asked for must be registered with Engine.Scenes. This
		// covers the frontend and each mission's scene file.
		Engine.Scenes.Add("Frontend");
		// Loading a scene builds nothing. A loaded level holds only the objects a test makes
		// itself.
		Engine.SceneBuilder = name => { };
		System.Collections.Generic.List<LevelDef> all = new System.Collections.Generic.List<LevelDef>();
		// The frontend entry is marked as the initial scene. It is always added, even when no
		// missions are passed.
		all.Add(new LevelDef { Identifier = "FRONTEND", SceneFile = "Frontend", InitialScene = true });
		foreach (LevelDef mission in missions)
		{
			Engine.Scenes.Add(mission.SceneFile);
			all.Add(mission);
		}
		LevelDefTable levels = ScriptableObject.CreateInstance<LevelDefTable>();
		levels.Definitions = all.ToArray();
		GameObject boot = new GameObject("Boot");
		// The boot object stays inactive while its components are configured, so their Awake runs
		// with InitialState and its tables already set.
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
		// DontDestroyOnLoad keeps the boot managers alive across the LoadLevel below and the
		// mission loads that follow.
		Object.DontDestroyOnLoad(boot);
		// The three managers are registered as instances explicitly, before the frontend is
		// loaded.
		definitions.SetInstance();
		saveData.SetInstance();
		gameState.SetInstance();
		Application.LoadLevel("Frontend");
		// The frontend asks for the sign-in, which starts the services the save load waits for.
		SocialManager.instance.WaitUntilSignedIn(signedIn => { });
		// The level flow is made when first asked for, and starts in the frontend.
		Assert.NotNull(LevelFlow.Instance);
		// The engine runs one second so that the frontend load and sign-in can settle before the
		// test continues.
		Engine.Run(1f);
	}

	[Fact]
	public void SpawnPointActionSpawnsItsTemplateAndItsEventsFollow()
	{
		BootToFrontend();
		GameObject template = new GameObject("Guard Post");
		GameObject pointObject = new GameObject("Spawn Point");
		// The point is inactive while its template is set, so the template is already in place
		// when the point wakes.
		pointObject.SetActive(false);
		SpawnPoint point = pointObject.AddComponent<SpawnPoint>();
		point.SpawnTemplate = template;
		pointObject.SetActive(true);
		// Waking the point switched the template off. Later spawns are copies of it.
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
		// The watch shares the state with the spawn, so the SPAWNED event raised by this very
		// spawn reaches the FSM.
		fsm.AddState("Spawn", watch, spawn);
		fsm.AddState("Spawned", read);
		fsm.AddTransition("Spawn", "SPAWNED", "Spawned");
		Engine.Frame();

		Assert.Equal("Spawned", fsm.ActiveStateName);
		Assert.Equal(1, count.Value);
		// The spawned object is a new instance rather than the template. It is active although the
		// template is not, and it bears Instantiate's "(Clone)" suffix.
		Assert.NotSame(template, last.Value);
		Assert.True(last.Value.activeSelf);
		Assert.Equal("Guard Post(Clone)", last.Value.name);

		// An inactive point spawns nothing.
		point.IsActive = false;
		// The count stays at 1.
		point.Spawn();
		Assert.Equal(1, point.SpawnCount);
	}

	[Fact]
	public void LevelTimerActionSetsAndStartsTheMissionTimer()
	{
		LevelDef.GoalData timerGoal = new LevelDef.GoalData { GoalType = "LevelGoalTimer" };
		// The mission's only goal is named by the type string "LevelGoalTimer", which is what
		// FindGoal<LevelGoalTimer> looks up below.
		LevelDef mission = new LevelDef { Identifier = "MISSION_1", LevelType = LevelDef.LevelTypes.East, SceneFile = "Mission", Goals = new LevelDef.GoalData[] { timerGoal } };
		BootToFrontend(mission);
		LevelFlow.Instance.LoadLevel(mission);
		Engine.Run(1f);
		// The timer is idle until the action runs.
		LevelTimer timer = LevelGoalManager.Instance.FindGoal<LevelGoalTimer>().Timer;
		Assert.False(timer.IsActive);

		LevelTimerAction action = new LevelTimerAction();
		action.Duration = 45f;
		PlayMakerFSM fsm = Fsm("Alarm");
		fsm.AddState("Countdown", action);
		Engine.Frame();
		Assert.True(timer.IsActive);
		// One frame after a 45 s start leaves between 44 and 45 s.
		Assert.InRange(timer.TimeRemaining, 44f, 45f);
		Engine.Run(2f);
		// Two more seconds bring it to about 43 s, minus the first frame. The range 42–43.1 allows
		// for frame-length rounding.
		Assert.InRange(timer.TimeRemaining, 42f, 43.1f);
	}

	[Fact]
	public void InventoryActionsGiveAndTakeThePlayersItemAndItsEventsFollow()
	{
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		Inventory inventory = player.AddComponent<Inventory>();
		GameObject keycard = new GameObject("Keycard");
		keycard.AddComponent<InventoryItem>();

		InventoryEvent watch = new InventoryEvent();
		// These InventoryEvent objects set no target object. The inventory they follow is the one
		// on the tagged player.
		watch.AddItemEvent = FsmEvent.GetFsmEvent("GOT");
		watch.RemoveItemEvent = FsmEvent.GetFsmEvent("LOST");
		InventoryAction give = new InventoryAction();
		give.Action = InventoryAction.Actions.AddItem;
		give.InvItem = new FsmGameObject();
		give.InvItem.Value = keycard;
		InventoryEvent watchAgain = new InventoryEvent();
		watchAgain.RemoveItemEvent = FsmEvent.GetFsmEvent("LOST");
		InventoryAction take = new InventoryAction();
		take.Action = InventoryAction.Actions.RemoveItem;
		// Take shares Give's FsmGameObject, so it names the same keycard.
		take.InvItem = give.InvItem;

		PlayMakerFSM fsm = Fsm("Quartermaster");
		fsm.AddState("Give", watch, give);
		fsm.AddState("Take", watchAgain, take);
		fsm.AddState("Done");
		fsm.AddTransition("Give", "GOT", "Take");
		fsm.AddTransition("Take", "LOST", "Done");
		// Two frames are given: one for Give to raise GOT, one for Take to raise LOST.
		Engine.Frame();
		Engine.Frame();

		// A copy of the prefab was given, then taken back and destroyed; the prefab stays.
		Assert.Equal("Done", fsm.ActiveStateName);
		// Items are looked up by the object's name, "Keycard".
		Assert.Null(inventory.GetItem("Keycard"));
		// Unity's == reports a destroyed object as null. A false here means the prefab itself
		// survived.
		Assert.False(keycard == null);
		// The given copy is gone from under the player.
		Assert.Equal(0, player.transform.childCount);
	}

	[Fact]
	public void SearchFinishedEventSwitchesTheSearchableOff()
	{
		GameObject deskObject = new GameObject("Desk");
		Searchable desk = deskObject.AddComponent<Searchable>();
		GameObject thief = new GameObject("Thief");
		// A frame passes so the desk's component is running before the FSM is built.
		Engine.Frame();

		SearchableEvent watch = new SearchableEvent();
		watch.SearchableObject = Target(deskObject);
		watch.SearchFinishedEvent = FsmEvent.GetFsmEvent("SEARCHED");
		SearchableAction switchOff = new SearchableAction();
		switchOff.SearchableObject = Target(deskObject);
		switchOff.Action = SearchableAction.Actions.Deactivate;
		FsmBool active = new FsmBool();
		// The result starts true, so a false can only come from the read.
		active.Value = true;
		SearchableGetProperty read = new SearchableGetProperty();
		read.SearchableObject = Target(deskObject);
		read.BoolProperty = SearchableBoolProperties.IsActive;
		read.BoolResult = active;

		PlayMakerFSM fsm = Fsm("Desk Script");
		fsm.AddState("Wait", watch);
		// The read is listed after the switch-off, and the final assert expects it to see the
		// switched-off value.
		fsm.AddState("Searched", switchOff, read);
		fsm.AddTransition("Wait", "SEARCHED", "Searched");
		Engine.Frame();
		Assert.True(desk.IsActive);

		// SearchSuccess is called directly with the thief as the searcher. It raises SEARCHED on
		// the next frame.
		desk.SearchSuccess(thief);
		Engine.Frame();
		Assert.Equal("Searched", fsm.ActiveStateName);
		Assert.False(desk.IsActive);
		Assert.False(active.Value);
	}

	[Fact]
	public void SelfDestructActionStartsTheCountdown()
	{
		GameObject computer = new GameObject("Computer");
		SelfDestruct selfDestruct = computer.AddComponent<SelfDestruct>();
		selfDestruct.Countdown = 3;
		GameObject saboteur = new GameObject("Saboteur");

		SelfDestructAction action = new SelfDestructAction();
		// This action takes the component itself as Target rather than an FsmOwnerDefault.
		action.Target = selfDestruct;
		action.Instigator = saboteur;
		PlayMakerFSM fsm = Fsm("Sabotage");
		fsm.AddState("Blow", action);
		Engine.Frame();
		// The countdown starts at the configured 3.
		Assert.Equal(3, selfDestruct.Count);
		Engine.Run(1.5f);
		// After 1.5 s it has stepped down once, from 3 to 2.
		Assert.Equal(2, selfDestruct.Count);

		// Without a target the action does nothing.
		SelfDestructAction empty = new SelfDestructAction();
		// A second FSM with an empty action runs in the next frame. The count must still read 2
		// after it.
		PlayMakerFSM other = Fsm("Empty");
		other.AddState("Blow", empty);
		Engine.Frame();
		Assert.Equal(2, selfDestruct.Count);
	}

	[Fact]
	public void ThumbActionsPlayAGestureOnOneSideThenStopIt()
	{
		GameObject overlay = new GameObject("Thumbs");
		// The overlay is inactive while its thumbs are assigned, so its Awake sees them. The
		// assert at the end of setup shows it hid the left thumb on waking.
		overlay.SetActive(false);
		ThumbOverlay thumbs = overlay.AddComponent<ThumbOverlay>();
		thumbs.leftThumb = new GameObject("Left Thumb");
		thumbs.rightThumb = new GameObject("Right Thumb");
		Animation animation = thumbs.leftThumb.AddComponent<Animation>();
		// The clip is named to match the Tap gesture. Looping keeps it playing for as long as the
		// test checks.
		animation.AddClip(new AnimationClip { name = "Tap", length = 1f, wrapMode = WrapMode.Loop }, "Tap");
		overlay.SetActive(true);
		Assert.False(thumbs.leftThumb.activeSelf);

		ThumbPlayAnimation play = new ThumbPlayAnimation();
		play.ThumbSide = ThumbOverlay.Side.Left;
		play.Gesture = ThumbOverlay.Gesture.Tap;
		ThumbStopAnimation stop = new ThumbStopAnimation();
		stop.ThumbSide = ThumbOverlay.Side.Left;
		PlayMakerFSM fsm = Fsm("Tutorial");
		fsm.AddState("Show", play);
		fsm.AddState("Hide", stop);
		fsm.AddTransition("Show", "TAPPED", "Hide");
		Engine.Frame();
		Assert.True(thumbs.leftThumb.activeSelf);
		Assert.True(animation.IsPlaying("Tap"));
		// Only the chosen side is shown.
		Assert.False(thumbs.rightThumb.activeSelf);

		// TAPPED moves the FSM to Hide, where the stop action hides the left thumb and stops its
		// clip.
		fsm.SendEvent("TAPPED");
		Engine.Frame();
		Assert.False(thumbs.leftThumb.activeSelf);
		Assert.False(animation.IsPlaying("Tap"));
	}

	[Fact]
	public void CameraFadeActionFadesTheWidgetOnRealTimeAndSwitchesItOff()
	{
		GameObject fader = new GameObject("Fade");
		// The fader is inactive while its widget is set. The widget itself starts off and is
		// switched on by the action.
		fader.SetActive(false);
		CameraFadeNGUI fade = fader.AddComponent<CameraFadeNGUI>();
		fade.fadeWidget = new GameObject("Fade Widget").AddComponent<UIWidget>();
		fade.fadeWidget.gameObject.SetActive(false);
		fader.SetActive(true);

		CameraFadeNGUIAction action = new CameraFadeNGUIAction();
		// The fade runs from opaque black to fully transparent over 1 s, then switches the widget
		// off.
		action.StartColor = Color.black;
		action.EndColor = new Color(0f, 0f, 0f, 0f);
		action.Duration = 1f;
		action.DisableOnEnd = true;
		PlayMakerFSM fsm = Fsm("Intro");
		fsm.AddState("Fade In", action);
		Engine.Frame();
		Assert.True(fade.fadeWidget.gameObject.activeSelf);

		// A paused game does not hold the fade.
		Time.timeScale = 0f;
		// With the time scale at 0, only real time can move the fade. Half a second in, alpha is
		// expected between 0.3 and 0.7.
		Engine.Run(0.5f);
		Assert.InRange(fade.fadeWidget.color.a, 0.3f, 0.7f);
		// 0.5 + 0.6 = 1.1 s passes the 1 s duration, so the fade has ended at alpha 0 and
		// DisableOnEnd has switched the widget off.
		Engine.Run(0.6f);
		Assert.False(fade.fadeWidget.gameObject.activeSelf);
		Assert.Equal(0f, fade.fadeWidget.color.a);
	}

	// A guard as the level holds one: the level's AI services and CharacterTests' guard.
	static AIController MakeGuard(Vector3 position)
	{
		new GameObject("Configuration").AddComponent<Configuration>();
		VOSettingsDefTable vo = ScriptableObject.CreateInstance<VOSettingsDefTable>();
		// The VO settings table sets both sense distances to 5 units.
		vo.Definitions = new VOSettingsDef[] { new VOSettingsDef { Identifier = "VO_SETTINGS", SenseNearMaxDistance = 5f, SenseMinorMaxRadius = 5f } };
		FightScalingDefTable fights = ScriptableObject.CreateInstance<FightScalingDefTable>();
		fights.Definitions = new FightScalingDef[] { new FightScalingDef { Identifier = "FIGHT_1", AttackPhaseMinAttackers = 1, AttackPhaseMaxAttackers = 2, PausePhaseLengthMin = 1f, PausePhaseLengthMax = 2f } };
		GameObject defs = new GameObject("Definitions");
		// The definitions object stays inactive until its tables are set, so the manager wakes
		// with them.
		defs.SetActive(false);
		defs.AddComponent<DefinitionManager>().DefinitionTables = new DefinitionTable[] { vo, fights };
		defs.SetActive(true);
		new GameObject("Services").AddComponent<Services>();
		new GameObject("AIManager").AddComponent<AIManager>();

		// CharacterTests.MakeGuard builds the guard itself once these level services exist.
		return CharacterTests.MakeGuard("Guard", position);
	}

	/// <summary>
	/// Builds any AIEventBase subtype aimed at the guard. The event name given must match the
	/// transition it is meant to drive.
	/// </summary>
	static T AIEvent<T>(AIController ai, string name) where T : AIEventBase, new()
	{
		T watch = new T();
		watch.AIObject = Target(ai.gameObject);
		watch.TheEvent = FsmEvent.GetFsmEvent(name);
		return watch;
	}

	[Fact]
	public void SetAlertStateRaisesTheGuardAndItsEnterAlertAndEnterAttackEventsFollow()
	{
		AIController ai = MakeGuard(Vector3.zero);
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		player.AddComponent<Team>();
		// At z = 30 the player is six times the 5-unit sense distances set in MakeGuard.
		player.transform.position = new Vector3(0f, 0f, 30f);
		// A frame passes so the guard and player are running before either FSM exists.
		Engine.Frame();

		PlayMakerFSM watch = Fsm("Guard Script");
		watch.AddState("Patrol", AIEvent<AIEventEnterAlert>(ai, "ALERTED"));
		watch.AddState("Alerted", AIEvent<AIEventEnterAttack>(ai, "ATTACKING"));
		watch.AddState("Attacking");
		watch.AddTransition("Patrol", "ALERTED", "Alerted");
		watch.AddTransition("Alerted", "ATTACKING", "Attacking");

		AISetAlertState alert = new AISetAlertState();
		alert.AIObject = Target(ai.gameObject);
		alert.NewAlertState = AIController.AlertStates.Alert;
		AISetSensesEnabled deaf = new AISetSensesEnabled();
		deaf.AIObject = Target(ai.gameObject);
		deaf.Enable = false;
		AISetAlertState attack = new AISetAlertState();
		attack.AIObject = Target(ai.gameObject);
		attack.NewAlertState = AIController.AlertStates.Attacking;
		PlayMakerFSM director = Fsm("Director");
		// Both actions run on entering Alert. The guard is raised to alert and its senses are
		// switched off together.
		director.AddState("Alert", alert, deaf);
		director.AddState("Attack", attack);
		director.AddTransition("Alert", "GO", "Attack");
		Engine.Frame();

		// Alert gives the guard the player as its target (it then reacts on its own); the senses are off.
		Assert.Equal(AIController.AlertStates.Alert, ai.HighestPreviousAlertState);
		// The guard's senses hold the player as target.
		Assert.Same(player, ai.GetComponent<Senses>().Target);
		Assert.False(ai.GetComponent<Senses>().enabled);
		Assert.Equal("Alerted", watch.ActiveStateName);

		// GO moves the director to Attack. The guard's EnterAttack event then moves the watching
		// FSM on.
		director.SendEvent("GO");
		Engine.Frame();
		Assert.Equal("Attacking", watch.ActiveStateName);
		Assert.True(AIManager.Instance.IsAttacking(ai));
	}

	[Fact]
	public void ForceRadioAndSetPatrolPathActionsDriveTheAlertedGuard()
	{
		AIController ai = MakeGuard(Vector3.zero);
		AIMovementPath path = new GameObject("Patrol").AddComponent<AIMovementPath>();
		Engine.Frame();
		// The radio state does not want to activate before the orders.
		Assert.False(ai.State<AIRadio>().ShouldActivate());

		// The AI puts its default path back every frame unless alerted (with no alert path of its
		// own), so the new path is given to an alerted guard.
		AISetAlertState alert = new AISetAlertState();
		alert.AIObject = Target(ai.gameObject);
		alert.NewAlertState = AIController.AlertStates.Alert;
		AIForceRadio radio = new AIForceRadio();
		radio.AIObject = Target(ai.gameObject);
		AISetPatrolPath patrol = new AISetPatrolPath();
		patrol.AIObject = Target(ai.gameObject);
		patrol.NewPatrolPath = path;
		patrol.ForcePathFollow = true;
		PlayMakerFSM fsm = Fsm("Director");
		// The three actions run in the listed order on entering Orders. The guard is alerted
		// first, so the path set last is not replaced by its default.
		fsm.AddState("Orders", alert, radio, patrol);
		// Two frames are given for the orders to take effect before the checks.
		Engine.Frame();
		Engine.Frame();

		Assert.Same(path, ai.State<AIPathFollow>().CurrentPath);
		Assert.True(ai.ForcePathFollow);
		Assert.True(ai.State<AIRadio>().ShouldActivate());
	}

	[Fact]
	public void AIDamageThenDeathEventsMoveTheFsmAndTheGuardsMarkerShowsItDead()
	{
		// The data root points at CharacterTests' data, and it is set before the boot loads
		// anything.
		Engine.DataRoot = CharacterTests.DataRoot();
		BootToFrontend();
		AIController ai = MakeGuard(Vector3.zero);
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		player.AddComponent<Team>();
		player.transform.position = new Vector3(0f, 0f, 30f);
		PlayMakerFSM watch = Fsm("Guard Script");
		watch.AddState("Guarding", AIEvent<AIEventDamage>(ai, "HURT"));
		watch.AddState("Hurt", AIEvent<AIEventDeath>(ai, "DIED"));
		watch.AddState("Dead");
		watch.AddTransition("Guarding", "HURT", "Hurt");
		watch.AddTransition("Hurt", "DIED", "Dead");
		Engine.Frame();

		Health health = ai.GetComponent<Health>();
		// 10 damage hurts the guard, which moves the FSM from Guarding to Hurt.
		health.ReceiveDamage(new DamageInfo { DamAmount = 10f }, player);
		Engine.Frame();
		Assert.Equal("Hurt", watch.ActiveStateName);

		// 1000 damage is expected to be fatal. DIED then moves the FSM to Dead, and the guard's
		// indicator turns to Dead.
		health.ReceiveDamage(new DamageInfo { DamAmount = 1000f }, player);
		Engine.Frame();
		Assert.Equal("Dead", watch.ActiveStateName);
		Assert.Equal(CharacterIndicatorState.Dead, ai.Indicator.State);
	}

	[Fact]
	public void CharacterSpawnPointActionSpawnsItsGuardAndTheEventAndPropertyFollow()
	{
		BootToFrontend();
		new GameObject("Services").AddComponent<Services>();
		new GameObject("AIManager").AddComponent<AIManager>();
		new GameObject("Difficulty").AddComponent<DifficultyManager>();
		// The character spawn manager is given an empty array of spawn caps.
		new GameObject("Character Spawn Manager").AddComponent<CharacterSpawnManager>().SpawnCaps = new int[0];
		// The pool's count of spawned characters is static; a level's spawn manager clears it first.
		CharacterSpawnPool.Reset();

		// The guard's definition and its pool template, as its CharacterModelDef names it.
		AIDef guard = WorldTests.GuardDefinition();
		// The pool is filled by a coroutine, so it needs a host component to run on. Half a second
		// of running lets it finish before any spawn.
		AnimationInfo host = new GameObject("Pool Host").AddComponent<AnimationInfo>();
		host.StartCoroutine(CharacterSpawnPool.InitPool(host, guard, 1, 1));
		Engine.Run(0.5f);

		GameObject floor = new GameObject("Floor");
		// The floor's box is centred at y = −0.5 and is 1 unit tall, so its top lies at y = 0.
		// That is the height the assert expects the guard at.
		floor.transform.position = new Vector3(0f, -0.5f, 0f);
		floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
		GameObject pointObject = new GameObject("Spawner");
		// The point is inactive while its spawn list is set, so it wakes with the override already
		// in place.
		pointObject.SetActive(false);
		pointObject.transform.position = new Vector3(3f, 0f, 0f);
		CharacterSpawnPoint point = pointObject.AddComponent<CharacterSpawnPoint>();
		point.OverrideDefaultSpawnSelection = true;
		// The override leaves a single entry with ratio 1, so every spawn picks this ID. The
		// assert on CharacterDef ties it to the guard definition built above.
		point.SpawnDefinitions = new[] { new CharacterSpawnPoint.SpawnData { SpawnDefinitionId = "SOV_Guard_01", Ratio = 1 } };
		pointObject.SetActive(true);
		Engine.Frame();

		CharacterSpawnPointEvent watch = new CharacterSpawnPointEvent();
		watch.SpawnPointObject = Target(pointObject);
		watch.SpawnedEvent = FsmEvent.GetFsmEvent("SPAWNED");
		CharacterSpawnPointAction spawn = new CharacterSpawnPointAction();
		spawn.SpawnPointObject = Target(pointObject);
		spawn.Action = CharacterSpawnPointAction.Actions.Spawn;
		FsmGameObject spawned = new FsmGameObject();
		CharacterSpawnPointGetProperty read = new CharacterSpawnPointGetProperty();
		read.SpawnPointObject = Target(pointObject);
		read.GameObjectProperty = CharacterSpawnPointGameObjectProperties.LastSpawnAI;
		read.GameObjectResult = spawned;
		PlayMakerFSM fsm = Fsm("Ambush");
		fsm.AddState("Spawn", watch, spawn);
		fsm.AddState("Spawned", read);
		fsm.AddTransition("Spawn", "SPAWNED", "Spawned");
		// Half a second is run for the spawn, the SPAWNED event and the read to all complete.
		Engine.Run(0.5f);

		Assert.Equal("Spawned", fsm.ActiveStateName);
		Assert.NotNull(spawned.Value);
		Assert.Same(point.LastSpawn, spawned.Value);
		Assert.Same(guard, spawned.Value.GetComponent<Character>().CharacterDef);
		Assert.True(spawned.Value.transform.position == new Vector3(3f, 0f, 0f));

		// The guard goes back to the pool, so the next test starts with none out.
		CharacterSpawnPool.Despawn(spawned.Value);
		// The pool's static count of spawned characters is back to zero.
		Assert.Equal(0, CharacterSpawnPool.NumCurrentlySpawnedCharacters);
	}

	/// <summary>
	/// Builds one ElevatorAction with the chosen operation, aimed at the given elevator.
	/// </summary>
	static ElevatorAction Elevator(GameObject elevatorObject, ElevatorAction.Actions what)
	{
		ElevatorAction action = new ElevatorAction();
		action.ElevatorObject = Target(elevatorObject);
		action.Action = what;
		return action;
	}

	[Fact]
	public void ElevatorActionsKeepALockedElevatorShutUntilUnlocked()
	{
		BootToFrontend();
		GameObject elevatorObject = new GameObject("Elevator");
		Elevator elevator = elevatorObject.AddComponent<Elevator>();
		FsmBool locked = new FsmBool();
		ElevatorGetProperty read = new ElevatorGetProperty();
		read.ElevatorObject = Target(elevatorObject);
		read.BoolProperty = ElevatorBoolProperties.IsLocked;
		read.BoolResult = locked;

		ElevatorEvent watch = new ElevatorEvent();
		watch.ElevatorObject = Target(elevatorObject);
		watch.OpenedEvent = FsmEvent.GetFsmEvent("OPENED");

		PlayMakerFSM fsm = Fsm("Lift");
		// Locked runs lock, then open, then read, in that order. The open is tried after the lock,
		// and the elevator must stay shut.
		fsm.AddState("Locked", Elevator(elevatorObject, ElevatorAction.Actions.Lock), Elevator(elevatorObject, ElevatorAction.Actions.Open), read);
		// Open unlocks before opening. Its watch then catches OPENED and moves the FSM to Ready.
		fsm.AddState("Open", Elevator(elevatorObject, ElevatorAction.Actions.Unlock), Elevator(elevatorObject, ElevatorAction.Actions.Open), watch);
		fsm.AddState("Ready");
		fsm.AddTransition("Locked", "KEY", "Open");
		fsm.AddTransition("Open", "OPENED", "Ready");
		// Two frames are given for the Locked state's actions before the checks.
		Engine.Frame();
		Engine.Frame();
		Assert.True(locked.Value);
		Assert.False(elevator.IsOpen);

		// KEY moves the FSM to Open. Two frames are given for the unlock, the open and the OPENED
		// event.
		fsm.SendEvent("KEY");
		Engine.Frame();
		Engine.Frame();
		Assert.False(elevator.IsLocked);
		Assert.True(elevator.IsOpen);
		Assert.Equal("Ready", fsm.ActiveStateName);
	}

	[Fact]
	public void VentOpenedEventMovesTheFsmOnceTheGrateIsOff()
	{
		GameObject ventObject = new GameObject("Vent");
		GameObject grate = new GameObject("Grate");
		// The grate is a child of the vent and is set as the vent's moveable part.
		grate.transform.parent = ventObject.transform;
		// The vent is configured while inactive, so it wakes with its grate already set.
		ventObject.SetActive(false);
		Vent vent = ventObject.AddComponent<Vent>();
		vent.Moveable = grate;
		ventObject.SetActive(true);

		VentEvent watch = new VentEvent();
		watch.VentObject = Target(ventObject);
		watch.OpenedEvent = FsmEvent.GetFsmEvent("OPENED");
		PlayMakerFSM fsm = Fsm("Vent Script");
		fsm.AddState("Shut", watch);
		fsm.AddState("Opened");
		fsm.AddTransition("Shut", "OPENED", "Opened");
		Engine.Frame();
		Assert.Equal("Shut", fsm.ActiveStateName);

		// Open is called on the component directly. The FSM only moves once the grate is off,
		// which is why 0.2 s is run rather than a single frame.
		vent.Open();
		Engine.Run(0.2f);
		Assert.Equal("Opened", fsm.ActiveStateName);
		// Unity's == reports the destroyed grate as null.
		Assert.True(grate == null);
	}

	[Fact]
	public void TrapEventsFollowTheDefuseMenuFromStartToCancel()
	{
		// A TouchInput and a TrapMenu exist before the trap, and a frame passes so they are
		// running.
		new GameObject("Touch").AddComponent<TouchInput>();
		TrapMenu menu = new GameObject("Trap Menu").AddComponent<TrapMenu>();
		GameObject safe = new GameObject("Safe");
		Trap trap = safe.AddComponent<Trap>();
		trap.IsTrapActive = true;
		GameObject thief = new GameObject("Thief");
		Engine.Frame();

		TrapEvent watch = new TrapEvent();
		watch.TrapObject = Target(safe);
		watch.TrapStartedEvent = FsmEvent.GetFsmEvent("STARTED");
		watch.TrapCanceledEvent = FsmEvent.GetFsmEvent("CANCELED");
		TrapEvent watchAgain = new TrapEvent();
		watchAgain.TrapObject = Target(safe);
		watchAgain.TrapCanceledEvent = FsmEvent.GetFsmEvent("CANCELED");
		PlayMakerFSM fsm = Fsm("Safe Script");
		fsm.AddState("Armed", watch);
		fsm.AddState("Defusing", watchAgain);
		fsm.AddState("Left");
		fsm.AddTransition("Armed", "STARTED", "Defusing");
		fsm.AddTransition("Defusing", "CANCELED", "Left");
		Engine.Frame();

		// Interacting starts the defuse. This shows the menu and raises STARTED, which moves the
		// FSM to Defusing.
		trap.Interact(thief);
		Engine.Frame();
		Assert.Equal("Defusing", fsm.ActiveStateName);
		Assert.True(menu.IsDisplayed);

		// Backing out of the menu leaves the trap armed.
		menu.OnCancelButton();
		// Two frames are given for CANCELED to move the FSM to Left after the cancel button.
		Engine.Frame();
		Engine.Frame();
		Assert.Equal("Left", fsm.ActiveStateName);
		Assert.False(trap.IsInteracting);
		Assert.True(trap.IsTrapActive);
	}
}
