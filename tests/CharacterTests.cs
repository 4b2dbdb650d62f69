/*
 * Builds characters and the world objects they use the way a level's prefabs and spawn path build
 * them, then runs frames and asserts on the states, animations, health and AI that result.
 * MakeCharacter is the base for all of them: an inactive root with a Model child, one animation
 * set and the movement, animation and health components, then Character, its hit and dying
 * settings, activation and CharacterFixup.DoFixup. MakeGuard, MakeArmedGuard and MakePlayer add
 * teams, senses, AI, weapons or input on top, and MakeLevelServices supplies the definitions and
 * managers the AI reads. Objects are usually configured while inactive and activated last, so
 * components wake with their fields already set. Time moves only through Engine.Frame, Engine.Run
 * and Tap.
 */
using UnityEngine;
using Xunit;

// Characters, their body states and the world objects they use, built as the spawn path builds them:
// a character object with its model child, readied by CharacterFixup.DoFixup, and frames run.
public class CharacterTests
{
	/// <summary>
	/// xUnit builds a new instance of the class for every Fact, so each test begins from a reset
	/// engine instead of from the objects and scenes an earlier test left.
	/// </summary>
	public CharacterTests()
	{
		Engine.Reset();
	}

	/// <summary>
	/// Only the name and length are set, so the wrap mode stays at its default. The looping idle
	/// clip is built separately for that reason.
	/// </summary>
	static AnimationClip Clip(string name, float length)
	{
		return new AnimationClip { name = name, length = length };
	}

	// A character with its model (Animation and CharacterModelData) under it, given one animation set
	// with the clips it plays.
	internal static Character MakeCharacter(string name, Vector3 position, params string[] clips)
	{
		// Same as the overload below with no extra parts.
		return MakeCharacter(name, position, null, clips);
	}

	// The same, with parts added before the Character wakes (fit is given the root).
	internal static Character MakeCharacter(string name, Vector3 position, System.Action<GameObject> fit, params string[] clips)
	{
		// The root stays inactive while its parts are added, so no component wakes before the
		// Character and its settings are in place.
		GameObject root = new GameObject(name);
		root.SetActive(false);
		root.transform.position = position;

		// The model sits at the root's origin. The head bone 1.7 above it is the transform the
		// first test expects as the character's look target.
		GameObject model = new GameObject("Model");
		model.transform.parent = root.transform;
		model.transform.localPosition = Vector3.zero;
		model.AddComponent<Animation>();
		model.AddComponent<CharacterModelData>();
		GameObject head = new GameObject("head");
		head.transform.parent = model.transform;
		head.transform.localPosition = new Vector3(0f, 1.7f, 0f);

		// Clip order matters below: 0 idle (looping, 1 s), 1 hit_bullet_front, 2 hit_bullet_back,
		// 3 hit_heavy_front, 4 hit_heavy_back. The caller's clips follow from index 5, each 0.5 s
		// long.
		CharacterAnimSet set = ScriptableObject.CreateInstance<CharacterAnimSet>();
		set.Name = "unarmed";
		var all = new System.Collections.Generic.List<AnimationClip>
		{
			new AnimationClip { name = "idle", length = 1f, wrapMode = WrapMode.Loop }, Clip("hit_bullet_front", 0.3f), Clip("hit_bullet_back", 0.3f),
			Clip("hit_heavy_front", 0.6f), Clip("hit_heavy_back", 0.6f),
		};
		foreach (string clip in clips)
		{
			all.Add(Clip(clip, 0.5f));
		}
		set.Clips = all.ToArray();

		// Animation info points at the model as the root transform, and at a driver child of the
		// model.
		AnimationInfo info = root.AddComponent<AnimationInfo>();
		info.RootTransform = model.transform;
		GameObject driver = new GameObject("driver");
		driver.transform.parent = model.transform;
		info.DriverTransform = driver.transform;
		root.AddComponent<RootMotion>();
		// A centre of 1 with a height of 2 puts the capsule's bottom at the root's y, so a root at
		// y 0 stands on the floor MakeFloor builds.
		CharacterController controller = root.AddComponent<CharacterController>();
		controller.center = new Vector3(0f, 1f, 0f);
		controller.height = 2f;
		controller.radius = 0.4f;
		CharacterAnim anim = root.AddComponent<CharacterAnim>();
		anim.AnimationSets = new CharacterAnimSet[] { set };
		root.AddComponent<Health>();
		// fit runs after the base parts but before Character is added, while the root is still
		// inactive. Parts it adds, such as a PlayerController or Inventory, therefore exist when
		// the Character wakes.
		if (fit != null)
		{
			fit(root);
		}
		Character character = root.AddComponent<Character>();

		// Hit reactions take clips by index from the set above: the front list gets
		// hit_heavy_front, the back list gets hit_bullet_back and hit_heavy_back. Both thresholds
		// are 30, so in the first test the 10-damage hit is below them and the 40-damage hit is
		// above.
		CSHitReaction.Config hit = character.HitReactionConfig;
		hit.FrontAnimations = new AnimationClip[] { set.Clips[3] };
		hit.BackAnimations = new AnimationClip[] { set.Clips[2], set.Clips[4] };
		hit.TriggerOnTotalDamage = 30f;
		hit.HeavyDamage = 30f;
		// The prefab's dying state (no ragdoll, no death animations) is set before the character wakes.
		character.DyingConfig.UseRagdoll = false;
		character.DyingConfig.Animations = new CSFullBodyHitReactionBase.Variation[0];

		// Activation wakes every component together. DoFixup then readies the character, as it
		// does for a spawned one.
		root.SetActive(true);
		CharacterFixup.DoFixup(root);
		return character;
	}

	// The ground the characters stand on.
	static void MakeFloor()
	{
		// A 1-unit-thick box centred half a unit down, so its top face lies at y 0 across 100 by
		// 100 units.
		GameObject floor = new GameObject("Floor");
		floor.transform.position = new Vector3(0f, -0.5f, 0f);
		floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
	}


	static Animation ModelAnimation(Character character)
	{
		// Reads the Animation through CharacterAnim, which gives the component the character
		// actually drives.
		return character.GetComponent<CharacterAnim>().AnimationComponent;
	}

	[Fact]
	public void CharacterIdlesAndAHeavyHitPlaysAHitReactionThatBlocksUntilItEnds()
	{
		// The guard faces +z, so the shooter at z 5 is in front of it. Moving the shooter to z -5
		// later puts it behind.
		Character guard = MakeCharacter("Guard", Vector3.zero);
		Health health = guard.GetComponent<Health>();
		GameObject shooter = new GameObject("Shooter");
		shooter.transform.position = new Vector3(0f, 0f, 5f);

		// One frame lets the character enter its idle state and start the idle clip.
		Engine.Frame();
		Assert.IsType<CSIdle>(guard.CurrentState);
		Assert.True(ModelAnimation(guard).IsPlaying("idle"));
		Assert.Same(guard.transform.Find("Model/head"), guard.LookTargetTransform);

		// A light hit from the front only plays the additive overlay; the guard stays in idle.
		health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 10f), shooter);
		// A light hit still sets the hit-reaction flag, while the top state stays idle.
		Assert.True(guard.IsHitReaction);
		Assert.IsType<CSIdle>(guard.TopState);

		// A heavy hit from behind pushes the full-body reaction with the heavy back clip.
		shooter.transform.position = new Vector3(0f, 0f, -5f);
		health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 40f), shooter);
		// The full-body reaction is pushed on top. The current state underneath stays idle, and
		// the reaction cannot be interrupted while it plays.
		Assert.IsType<CSHitReaction>(guard.TopState);
		Assert.IsType<CSIdle>(guard.CurrentState);
		Assert.False(guard.State<CSHitReaction>().IsInterruptible());
		Assert.True(ModelAnimation(guard).IsPlaying("hit_heavy_back"));

		// One second outlasts the 0.6 s heavy clip, so the reaction ends and idle plays again.
		Engine.Run(1f);
		Assert.IsType<CSIdle>(guard.TopState);
		Assert.True(guard.State<CSHitReaction>().IsInterruptible());
		Assert.True(ModelAnimation(guard).IsPlaying("idle"));
		// 100 health minus the 10-damage and 40-damage hits leaves 50.
		Assert.Equal(50f, health.CurrentHealth);
	}

	[Fact]
	public void LockedDoorStaysShutUntilTheCharacterBringsItsKey()
	{
		// door_unlock and door_push are appended after the base clips. The guard's inventory
		// starts empty, so the door's key is missing at first.
		Character guard = MakeCharacter("Guard", Vector3.zero, "door_unlock", "door_push");
		Inventory inventory = guard.gameObject.AddComponent<Inventory>();
		// The HUD's event list (an internal class), which the door tells about locks and keys.
		new GameObject("Events").AddComponent(typeof(Door).Assembly.GetType("EventsMenuController"));
		// The door is one unit ahead of the guard and is locked before the first frame runs.
		GameObject doorObject = new GameObject("Door");
		doorObject.transform.position = new Vector3(0f, 0f, 1f);
		Door door = doorObject.AddComponent<Door>();
		door.KeyName = "Key";
		door.Lock();
		Engine.Frame();

		// As PlayerController.InteractWith: the door names the state that interacts with it.
		CSInteract interact = door.GetInteractState(guard);
		Assert.IsType<CSDoor>(interact);
		interact.Activate(door);
		Assert.True(ModelAnimation(guard).IsPlaying("door_unlock"));
		// Without the key the unlock attempt plays out and ends: the door stays locked and closed,
		// and the guard returns to idle.
		Engine.Run(1f);
		Assert.True(door.IsLocked);
		Assert.Equal(Door.States.Closed, door.State);
		Assert.False(door.IsInteracting);
		Assert.IsType<CSIdle>(guard.CurrentState);

		// The item is found by the name of its GameObject, so naming it "Key" matches the door's
		// KeyName.
		InventoryItem key = new GameObject("Key").AddComponent<InventoryItem>();
		inventory.Add(key);
		door.GetInteractState(guard).Activate(door);
		// With the key, 0.6 s is enough to unlock: the key leaves the inventory and the push clip
		// starts. 0.3 s more opens the door.
		Engine.Run(0.6f);
		Assert.False(door.IsLocked);
		Assert.Null(inventory.GetItem("Key"));
		// Unlocked, the character goes on to push the door open.
		Assert.True(ModelAnimation(guard).IsPlaying("door_push"));
		Engine.Run(0.3f);
		Assert.True(door.IsOpen);
	}

	[Fact]
	public void PlainInteractionPressesASwitchAndEndsWhenTheSwitchLetsGo()
	{
		// A switch needs no clips, because the plain interact state plays none of its own.
		Character guard = MakeCharacter("Guard", Vector3.zero);
		GameObject switchObject = new GameObject("Switch");
		LevelSwitch levelSwitch = switchObject.AddComponent<LevelSwitch>();
		Engine.Frame();

		// A plain interactable hands back the character's own CSInteract state instead of a
		// specialised one.
		CSInteract interact = levelSwitch.GetInteractState(guard);
		Assert.Same(guard.State<CSInteract>(), interact);
		interact.Activate(levelSwitch);
		Assert.True(levelSwitch.IsInteracting);
		// Two frames: one in which the switch acts and moves to state index 1, and one in which
		// the interaction is released and the guard returns to idle.
		Engine.Frame();
		Engine.Frame();
		Assert.Equal(1, levelSwitch.StateIndex);
		Assert.False(interact.IsActive());
		Assert.False(levelSwitch.IsInteracting);
		Assert.IsType<CSIdle>(guard.CurrentState);
	}

	[Fact]
	public void JumpRisesFromTheLaunchPointAndGrabsALedgeInReach()
	{
		// The ledge is 3 up and half a unit ahead, within reach of a jump from the origin.
		Character guard = MakeCharacter("Guard", Vector3.zero, "jump_up", "jump_forward", "jump_up_land", "jump_forward_land", "ledge_grab", "ledge_hang");
		GameObject ledgeObject = new GameObject("Ledge");
		ledgeObject.transform.position = new Vector3(0f, 3f, 0.5f);
		ledgeObject.AddComponent<Ledge>();
		Engine.Frame();

		// In place, with the ledge above within the jump's height: an Up jump targeting it.
		Vector3 start = guard.transform.position;
		// A Vertical request comes back as an Up jump aimed at the ledge, and starts in the launch
		// phase at the guard's position.
		guard.State<CSJump>().Activate(CSJump.JumpTypes.Vertical, Vector3.forward);
		CSJump jump = guard.State<CSJump>();
		Assert.True(jump.HasTargetLedge);
		Assert.Equal(CSJump.JumpTypes.Up, jump.JumpType);
		Assert.Equal(CSJump.Phase.Launch, jump.CurrentPhase);
		Assert.Equal(start, jump.LaunchPosition);

		// After 0.2 s the guard has left the launch phase and is rising.
		Engine.Run(0.2f);
		Assert.Equal(CSJump.Phase.InAir, jump.CurrentPhase);
		Assert.True(guard.transform.position.y > start.y);

		// One second more brings it to the ledge, where the ledge grab takes over with this ledge
		// as its target.
		Engine.Run(1f);
		Assert.IsType<CSLedgeGrab>(guard.CurrentState);
		Assert.Same(ledgeObject.GetComponent<Ledge>(), guard.State<CSLedgeGrab>().CurrentLedge);
	}

	// What a level scene holds for its AI: the build configuration, the definitions the AI reads
	// (voice-over settings, fight sizes, how far an explosion is heard), the service registry and the AI manager.
	static void MakeLevelServices(params StealthDef[] events)
	{
		// Some AI parts read the build configuration, so an object holding it comes first.
		new GameObject("Configuration").AddComponent<Configuration>();
		// The voice-over settings hold the AI's sense distances. Here both are 5 units.
		VOSettingsDefTable vo = ScriptableObject.CreateInstance<VOSettingsDefTable>();
		vo.Definitions = new VOSettingsDef[] { new VOSettingsDef { Identifier = "VO_SETTINGS", SenseNearMaxDistance = 5f, SenseMinorMaxRadius = 5f } };
		// The definitions object stays inactive until its tables are set, so the manager wakes
		// with all three.
		GameObject defs = new GameObject("Definitions");
		defs.SetActive(false);
		FightScalingDefTable fights = ScriptableObject.CreateInstance<FightScalingDefTable>();
		// One fight size: one or two attackers at a time, with pauses of one to two seconds
		// between attack phases. The grenade test waits for such a pause.
		fights.Definitions = new FightScalingDef[] { new FightScalingDef { Identifier = "FIGHT_1", AttackPhaseMinAttackers = 1, AttackPhaseMaxAttackers = 2, PausePhaseLengthMin = 1f, PausePhaseLengthMax = 2f } };
		StealthDefTable stealth = ScriptableObject.CreateInstance<StealthDefTable>();
		// A searchable explosion is heard 15 units away and raises an alert. The computer test
		// checks guards 10 and 40 units from a blast against this radius.
		stealth.Definitions = new StealthDef[]
		{
			new StealthDef
			{
				Identifier = "SEARCHABLE_EXPLOSION", EventType = StealthDef.StealthEventType.SearchableExplosion,
				ReactionType = StealthDef.StealthReactionType.Alert, SenseType = Senses.SenseEventType.Sound, Radius = 15f,
			},
		};
		// The caller's definitions go after the explosion one. With none given, the table keeps
		// just that one.
		stealth.Definitions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(stealth.Definitions, events));
		defs.AddComponent<DefinitionManager>().DefinitionTables = new DefinitionTable[] { vo, fights, stealth };
		defs.SetActive(true);
		// The service registry and the AI manager come last, after the definitions they may read.
		new GameObject("Services").AddComponent<Services>();
		new GameObject("AIManager").AddComponent<AIManager>();
	}

	// A guard's Senses listening for sense events, added as the prefab has it (its Config set before
	// it wakes), on team 1 (the player's team is 0).
	static Senses AddSenses(Character character)
	{
		// Team 1 sets the guard against the player. The object is switched off so the new Senses
		// config is set before Senses wakes, then switched back on.
		character.gameObject.AddComponent<Team>().TeamNumber = 1;
		character.gameObject.SetActive(false);
		Senses senses = character.gameObject.AddComponent<Senses>();
		senses.SenseConfig = new Senses.Config { ListenForSenseEvents = true };
		character.gameObject.SetActive(true);
		return senses;
	}

	[Fact]
	public void SensesHearAShotInRangeAndFeelATouch_AndAJammerCoversItsBox()
	{
		// Player at z 8, Near at z 0 (8 away) and Far at z 30 (22 away). The jammer's 4-unit box
		// around Far covers z 28 to 32.
		MakeLevelServices();
		Character player = MakeCharacter("Player", new Vector3(0f, 0f, 8f));
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Team>();
		Senses near = AddSenses(MakeCharacter("Near", Vector3.zero));
		Senses far = AddSenses(MakeCharacter("Far", new Vector3(0f, 0f, 30f)));
		GameObject jammer = new GameObject("Jammer");
		jammer.transform.position = new Vector3(0f, 0f, 30f);
		BoxCollider zone = jammer.AddComponent<BoxCollider>();
		zone.size = new Vector3(4f, 4f, 4f);
		zone.isTrigger = true;
		jammer.AddComponent<AIRadioJammer>();
		Engine.Frame();

		StealthDef shot = new StealthDef
		{
			EventType = StealthDef.StealthEventType.GunShot,
			ReactionType = StealthDef.StealthReactionType.Attack,
			SenseType = Senses.SenseEventType.Sound,
			Radius = 10f,
		};
		// The shot is heard within 10 units of the player: Near, 8 away, gets the player as its
		// target, and Far, 22 away, does not.
		Senses.SendStealthEvent(player.gameObject, player.transform.position, shot, null);
		Assert.Same(player.gameObject, near.Target);
		Assert.Null(far.Target);

		// A touch reaches only the senses within its radius.
		Senses.SendTouchEvent(player.gameObject, new Vector3(0f, 0f, 27f), 2f, StealthDef.StealthReactionType.Attack);
		Assert.Null(far.Target);
		Senses.SendTouchEvent(player.gameObject, new Vector3(0f, 0f, 29f), 2f, StealthDef.StealthReactionType.Attack);
		Assert.Same(player.gameObject, far.Target);

		// Far at z 30 is inside the jammer's box and Near at z 0 is not. Deactivating the jammer's
		// object removes its coverage.
		Assert.True(AIRadioJammer.IsPositionJammed(far.transform.position));
		Assert.False(AIRadioJammer.IsPositionJammed(near.transform.position));
		jammer.SetActive(false);
		Assert.False(AIRadioJammer.IsPositionJammed(far.transform.position));
	}

	// A guard as its prefab has it: Senses listening for sense events and AIController, on team 1.
	internal static AIController MakeGuard(string name, Vector3 position)
	{
		// Same as the overload below with no extra parts.
		return MakeGuard(name, position, null);
	}

	static AIController MakeGuard(string name, Vector3 position, System.Action<GameObject> fit)
	{
		// The clips the AI's states play come after the base set: moving, alert, aiming and
		// throwing.
		Character guard = MakeCharacter(name, position, fit, "walk", "run", "alert_walk", "alert_run", "alert_sight", "stand_aim", "throw_grenade");
		// The object is switched off so Senses listens for sense events, and AIController finds it
		// configured, by the time both wake.
		guard.gameObject.AddComponent<Team>().TeamNumber = 1;
		guard.gameObject.SetActive(false);
		guard.gameObject.AddComponent<Senses>().SenseConfig.ListenForSenseEvents = true;
		AIController ai = guard.gameObject.AddComponent<AIController>();
		guard.gameObject.SetActive(true);
		return ai;
	}

	[Fact]
	public void GuardIdlesUntilThePlayerTouchesItThenAttacksWithTheManagersLeave()
	{
		// Player 6 ahead of Guard. Other stands 20 to the side, out of the touch's reach.
		MakeLevelServices();
		Character player = MakeCharacter("Player", new Vector3(0f, 0f, 6f));
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Team>();
		AIController ai = MakeGuard("Guard", Vector3.zero);
		AIController other = MakeGuard("Other", new Vector3(20f, 0f, 0f));
		// 0.2 s lets both guards settle into idle with no one attacking.
		Engine.Run(0.2f);
		Assert.IsType<AIIdle>(ai.CurrentState);
		Assert.Equal(AIController.AlertStates.Normal, ai.AlertState);
		Assert.Equal(0, AIManager.Instance.TotalAttackingAICount);

		// Touched by the player, the guard is surprised first (CSAlert plays its reaction), then attacks.
		Senses.SendTouchEvent(player.gameObject, new Vector3(0f, 0f, 1f), 2f, StealthDef.StealthReactionType.Attack);
		Engine.Frame();
		Assert.Same(player.gameObject, ai.Target);
		Assert.IsType<AISurprised>(ai.CurrentState);
		Assert.Equal(AIController.AlertStates.Surprised, ai.AlertState);
		Assert.IsType<CSAlert>(ai.GetComponent<Character>().TopState);
		// Two seconds take the guard through its surprise into attacking. The manager lists it as
		// an attacker, and Other is left idle.
		Engine.Run(2f);
		Assert.Equal(AIController.AlertStates.Attacking, ai.AlertState);
		Assert.IsType<AIShoot>(ai.CurrentState);
		Assert.True(AIManager.Instance.IsAttacking(ai));
		Assert.False(AIManager.Instance.IsAttacking(other));
		Assert.IsType<AIIdle>(other.CurrentState);

		// One guard at a time may investigate.
		Assert.True(AIManager.Instance.RequestPermissionToInvestigate());
		AIManager.Instance.ReportInvestigating(ai);
		Assert.False(AIManager.Instance.RequestPermissionToInvestigate());
		AIManager.Instance.ReportStopInvestigating(ai);
		Assert.True(AIManager.Instance.RequestPermissionToInvestigate());
	}

	// An armed guard as its prefab has it: its aim, a navigation agent, an inventory holding a
	// three-round pistol it attaches to its hand and the given grenade, and its firing pattern.
	static AIController MakeArmedGuard(Vector3 position, GameObject grenade)
	{
		// The weapon parts go in through fit, so they exist before Character and AIController
		// wake. The three-round clip empties fast, which leads the guard into the fight's pauses.
		AIController ai = MakeGuard("Guard", position, root =>
		{
			root.AddComponent<CharacterAim>();
			root.AddComponent<NavMeshAgent>();
			root.AddComponent<Attachments>();
			Inventory inventory = root.AddComponent<Inventory>();
			Gun gun = new GameObject("Pistol").AddComponent<Gun>();
			gun.gameObject.AddComponent<InventoryItem>();
			gun.gameObject.AddComponent<Attachable>();
			gun.IsInstantHit = true;
			gun.RateOfFire = 0;
			gun.ClipSize = 3;
			gun.AmmoType = AmmoTypes.Pistol;
			gun.Damage = new DamageInfo[] { new DamageInfo(DamageInfo.DamageTypes.Bullet, 1f) };
			inventory.Add(gun.GetComponent<InventoryItem>(), Inventory.AddModes.Initial);
			inventory.Add(grenade.GetComponent<InventoryItem>(), Inventory.AddModes.Initial);
		});
		// The firing pattern is added after the guard wakes.
		ai.gameObject.AddComponent<AIFiringPattern>();
		WeaponSet weapons = ai.GetComponent<Inventory>().GetItemSet<WeaponSet>();
		// The pistol is selected, then loaded from the 30 pistol rounds put in the guard's ammo
		// store.
		weapons.Next();
		Character guard = ai.GetComponent<Character>();
		guard.AmmoStore.AddAmmo(AmmoTypes.Pistol, 30);
		weapons.SelectedGun.LoadInitialAmmo(guard.AmmoStore);
		return ai;
	}

	[Fact]
	public void GuardThrowsItsGrenadeInTheFightsPauseAtAPlayerLongInCover()
	{
		// The data root lets resources load from the game's data folder beside the tests.
		Engine.DataRoot = DataRoot();
		MakeLevelServices();
		MakeFloor();
		// The player is 12 ahead and has cover half a unit in front of it. Both sync points are at
		// the cover itself.
		Character player = MakeCharacter("Player", new Vector3(0f, 0f, 12f), root => { root.AddComponent<CharacterAim>(); root.AddComponent<Inventory>(); },
			"high_cover_left_enter", "high_cover_left_idle", "high_cover_left", "high_cover_right_enter", "high_cover_right_idle", "high_cover_right");
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Team>();
		GameObject coverObject = new GameObject("Cover");
		coverObject.transform.position = new Vector3(0f, 0f, 11.5f);
		coverObject.SetActive(false);
		Vestibule cover = coverObject.AddComponent<Vestibule>();
		cover.FaceLeftSync = cover.FaceRightSync = coverObject.transform;
		coverObject.AddComponent<InteractionVolume>();
		coverObject.SetActive(true);
		// The player is put straight into cover so it has been there from the start of the fight.
		player.State<CSVestibule>().Activate(cover);

		// Grenade prefab: an inventory item that can be thrown, with physics and explosion damage.
		// It stays inactive until thrown.
		GameObject grenade = new GameObject("Grenade");
		grenade.AddComponent<InventoryItem>();
		grenade.AddComponent<Throwable>();
		grenade.AddComponent<Rigidbody>();
		grenade.AddComponent<SphereCollider>();
		grenade.AddComponent<Bullet>().Damage = new DamageInfo[] { new DamageInfo(DamageInfo.DamageTypes.Explosion, 50, 0, 5) };
		grenade.SetActive(false);
		AIController ai = MakeArmedGuard(Vector3.zero, grenade);
		// With surrender and advancing off, the guard stays in place and only shoots and throws.
		ai.CanSurrender = false;
		ai.CanAdvance = false;
		Character guard = ai.GetComponent<Character>();
		guard.AmmoStore.AddAmmo(AmmoTypes.Grenade, 1);
		// Each throw phase lasts 0.3 s, so the throw ends within the 2 s allowed below.
		guard.ThrowConfig.PrepareTime = guard.ThrowConfig.ThrowTime = guard.ThrowConfig.FinishTime = 0.3f;
		Engine.Frame();

		// Touched, the guard attacks: it shoots its clip empty, and between bursts (the fight's pause)
		// it throws once the player has sat in cover long enough (its rolled delay can miss a pause;
		// a later one comes).
		Senses.SendTouchEvent(player.gameObject, new Vector3(0f, 0f, 1f), 2f, StealthDef.StealthReactionType.Attack);
		// Frames run until the throw starts or 60 seconds of game time pass, so a throw that never
		// comes ends the loop instead of hanging the run.
		while (!guard.State<CSThrow>().IsActive() && Time.time < 60f)
		{
			Engine.Frame();
		}
		Assert.True(ai.State<AIThrowProjectile>().IsActive());
		// More than 10 seconds passed first: the throw came only after the player had sat in cover
		// a while, not at the start.
		Assert.True(Time.time > 10f);
		// The throw spent the single grenade round, and the grenade item left the guard's
		// inventory.
		Assert.Equal(0, guard.AmmoStore.GetAmmoCount(AmmoTypes.Grenade));
		Assert.DoesNotContain(grenade.GetComponent<InventoryItem>(), guard.GetComponent<Inventory>());

		// It leaves the hand and lands at the player's cover.
		Engine.Run(2f);
		Assert.False(ai.State<AIThrowProjectile>().IsActive());
		Assert.Null(grenade.transform.parent);
		// Landing between z 9 and 12 puts it around the cover at z 11.5 and the player at z 12.
		Assert.InRange(grenade.transform.position.z, 9f, 12f);
	}

	[Fact]
	public void HandToHandPicksAStealthKillBehindAnUnawareGuardAndNoneFacingIt()
	{
		// The reach sphere has radius 1 and sits 1 ahead of the player at z 1.
		MakeLevelServices();
		Character player = MakeCharacter("Player", Vector3.zero);
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Team>();
		GameObject reach = new GameObject("MeleeReach");
		reach.transform.parent = player.transform;
		reach.transform.localPosition = new Vector3(0f, 0f, 1f);
		DMBoundsSphere sphere = reach.AddComponent<DMBoundsSphere>();
		sphere.BoundsRadius = 1f;
		player.gameObject.AddComponent<CharacterProximity>();
		HandToHand melee = player.gameObject.AddComponent<HandToHand>();
		melee.HandToHandBounds.Bounds = sphere;

		// The guard stands 1.2 ahead of the player, facing away from it.
		AIController guard = MakeGuard("Guard", new Vector3(0f, 0f, 1.2f));
		Engine.Frame();

		HandToHand.Move move = melee.SelectMove();
		Assert.Equal(HandToHandMoves.StealthKill, move.Type);
		Assert.Same(guard.GetComponent<Character>(), move.Victim);
		Assert.False(move.VictimIsAware);
		Assert.Same(player.State<CSStealthKill>(), move.State);

		// Facing the player, the unaware guard can only be taken with the default aware kill; out of
		// reach, with nothing at all.
		guard.transform.rotation = Quaternion.LookRotation(Vector3.back);
		Assert.Equal(HandToHandMoves.AwareKill, melee.SelectMove().Type);
		// At z 3 the guard is 2 from the sphere's centre, outside its radius of 1, so no move is
		// found.
		guard.transform.position = new Vector3(0f, 0f, 3f);
		Assert.Null(melee.SelectMove());
	}

	[Fact]
	public void SearchingADeskHandsItsLootToTheSearcher()
	{
		// The search clips go after the base set. The thief's own inventory receives the loot.
		MakeFloor();
		Character thief = MakeCharacter("Thief", Vector3.zero, "run_relaxed", "walk", "run",
			"search_furniture_in", "search_furniture", "search_furniture_out");
		Inventory pockets = thief.gameObject.AddComponent<Inventory>();
		GameObject deskObject = new GameObject("Desk");
		deskObject.transform.position = new Vector3(0f, 0f, 1f);
		deskObject.AddComponent<InteractionVolume>();
		Inventory drawer = deskObject.AddComponent<Inventory>();
		Searchable desk = deskObject.AddComponent<Searchable>();
		// The align point lies just in front of the thief's start, so the align phase is short.
		desk.SearchAlignPosition = new GameObject("SearchHere");
		desk.SearchAlignPosition.transform.position = new Vector3(0f, 0f, 0.05f);
		desk.SearchType = SearchableTypes.Desk;
		// A search time of 0 means no timed wait: the search ends once its animations have played.
		desk.SearchTime = 0f;
		drawer.Add(new GameObject("Money").AddComponent<InventoryItem>(), Inventory.AddModes.Initial);
		Engine.Frame();

		CSInteract interact = desk.GetInteractState(thief);
		Assert.IsType<CSSearch>(interact);
		// The search starts by aligning the thief to the desk's search point.
		interact.Activate(desk);
		Assert.Equal(CSSearch.Phase.Align, thief.State<CSSearch>().CurrentPhase);
		// After 2 s the desk counts as searched, its money has moved to the thief, and the thief
		// has stepped out of the search to idle.
		Engine.Run(2f);
		Assert.True(desk.IsSearched());
		Assert.False(desk.IsInteracting);
		Assert.NotNull(pockets.GetItem("Money"));
		Assert.Null(drawer.GetItem("Money"));
		// The loot handed over, the searcher steps back and leaves the search.
		Assert.False(thief.State<CSSearch>().IsActive());
		Assert.IsType<CSIdle>(thief.CurrentState);
	}

	[Fact]
	public void TimedSearchShowsTheSearchingIndicatorDrainingOverTheDeskUntilItEnds()
	{
		// The data root lets the searching indicator's UI element load from the game's data.
		Engine.DataRoot = DataRoot();
		MakeFloor();
		Character thief = MakeCharacter("Thief", Vector3.zero, "run_relaxed", "walk", "run",
			"search_furniture_in", "search_furniture", "search_furniture_out");
		GameObject deskObject = new GameObject("Desk");
		deskObject.transform.position = new Vector3(0f, 0f, 1f);
		deskObject.AddComponent<InteractionVolume>();
		Searchable desk = deskObject.AddComponent<Searchable>();
		desk.SearchAlignPosition = new GameObject("SearchHere");
		desk.SearchAlignPosition.transform.position = new Vector3(0f, 0f, 0.05f);
		desk.SearchType = SearchableTypes.Desk;
		// A 2-second search keeps the indicator up long enough to catch it part way through.
		desk.SearchTime = 2f;
		Engine.Frame();
		// The indicator is looked up from the UI manager's elements and is hidden before the
		// search.
		SearchingIndicator indicator = DMUIManager.instance.GetElementObject("Mission/Indicators/SearchingIndicator").GetComponent<SearchingIndicator>();
		Assert.False(indicator.showing);

		desk.GetInteractState(thief).Activate(desk);
		// After 1 s the search is running, the indicator is shown over the desk, and its fill is
		// part way between empty and full.
		Engine.Run(1f);
		Assert.True(desk.IsInteracting);
		Assert.True(indicator.showing);
		Assert.Same(deskObject.transform, indicator.target);
		Assert.InRange(indicator.filledSprite.fillAmount, 0.01f, 0.99f);

		// Three more seconds end the search, and the indicator is hidden.
		Engine.Run(3f);
		Assert.True(desk.IsSearched());
		Assert.False(indicator.showing);
	}

	// A searchable with loot in it where the player stands, its parts (a safe's ChargeLock, a computer's
	// SelfDestruct) on it before it wakes, as a level's prefab has them.
	static Searchable SearchableZone(string name, System.Action<GameObject> fit)
	{
		// The 3-unit zone centred at (0, 1, 0.5) covers a player standing at the origin.
		GameObject zone = InteractionZone(name, new Vector3(0f, 1f, 0.5f));
		// Everything is added while the zone is inactive. The loot is given as the inventory's
		// initial contents, not added directly.
		zone.SetActive(false);
		GameObject loot = new GameObject("Money");
		loot.AddComponent<InventoryItem>();
		zone.AddComponent<Inventory>().InitialInventory = new GameObject[] { loot };
		zone.AddComponent<InteractionVolume>();
		Searchable searchable = zone.AddComponent<Searchable>();
		// fit runs after Searchable is added and before the zone wakes, so parts such as
		// ChargeLock or SelfDestruct are present when it does.
		fit(zone);
		// The align point is parented to the zone first, then placed at a world position just in
		// front of the player.
		searchable.SearchAlignPosition = new GameObject("SearchHere");
		searchable.SearchAlignPosition.transform.parent = zone.transform;
		searchable.SearchAlignPosition.transform.position = new Vector3(0f, 0f, 0.05f);
		zone.SetActive(true);
		return searchable;
	}

	// The safe's lock already blown, the interact key searches it.
	[Fact]
	public void PlayerSearchingABlownSafeShowsTheSafeSearchIndicatorOverItUntilTheSearchEnds()
	{
		// The searchable zone is built after MakePlayer loads the level, so it is added to the
		// loaded level.
		MakePlayer(Vector3.zero, "run_relaxed", "walk", "run", "search_furniture_in", "search_furniture", "search_furniture_out");
		// A charge lock needing no charges stands for a safe whose lock is already blown.
		Searchable safe = SearchableZone("Safe", zone => zone.AddComponent<ChargeLock>().ChargesRequired = 0);
		// 0.2 s lets the player register the interaction volume it stands in.
		Engine.Run(0.2f);
		SearchingIndicator indicator = DMUIManager.instance.GetElementObject("Mission/Indicators/SearchingSafeIndicator").GetComponent<SearchingIndicator>();
		Assert.False(indicator.showing);

		// E is the interact key in the shipped keyboard map.
		Tap(KeyCode.E);
		Engine.Run(1f);
		Assert.True(safe.IsInteracting);
		Assert.True(indicator.showing);
		Assert.Same(safe.transform, indicator.target);
		Engine.Run(3f);
		Assert.True(safe.IsSearched());
		Assert.False(indicator.showing);
	}

	// A computer that self-destructs is sabotaged by searching it: the search done, its countdown starts.
	[Fact]
	public void PlayerSabotagingAComputerShowsTheSabotageIndicatorOverItUntilTheCountdownStarts()
	{
		MakePlayer(Vector3.zero, "run_relaxed", "walk", "run", "search_computer_in", "search_computer", "search_computer_out");
		SelfDestruct selfDestruct = null;
		// fit runs inside SearchableZone before it returns, so the captured variable already holds
		// the SelfDestruct when the next lines use it.
		Searchable computer = SearchableZone("Computer", zone => selfDestruct = zone.AddComponent<SelfDestruct>());
		computer.SearchType = SearchableTypes.Computer;
		selfDestruct.Countdown = 10;
		Engine.Run(0.2f);
		SearchingIndicator indicator = DMUIManager.instance.GetElementObject("Mission/Indicators/SabotagingIndicator").GetComponent<SearchingIndicator>();

		Tap(KeyCode.E);
		Engine.Run(1f);
		Assert.True(computer.IsInteracting);
		Assert.True(indicator.showing);
		Assert.Same(computer.transform, indicator.target);
		// The countdown has not started during the search: its count is still 0.
		Assert.Equal(0, selfDestruct.Count);
		Engine.Run(3f);
		Assert.True(computer.IsSearched());
		Assert.False(indicator.showing);
		// Once the search ends the countdown has started and is between 1 and 10, its starting
		// value.
		Assert.InRange(selfDestruct.Count, 1, 10);
	}

	// A procedural mission: the start room, whose design has two doors, then the end room. The mission
	// scene holds the HUD's level progress bar and the level's timer; the player starts in the first room.
	[Fact]
	public void WhileTheLevelTimerRunsTheExitDoorIndicatorMarksTheRightmostDoorOfThePlayersRoom()
	{
		// The data root is needed for booting to the frontend and loading the mission scene.
		Engine.DataRoot = DataRoot();
		LevelDef mission = new LevelDef { Identifier = "PROC_EXIT", SceneFile = "Procedural" };
		PmaActionTests.BootToFrontend(mission);
		// Places two doors in the start room's design at local x 3 and x 6. The loop values turn
		// into the names "Door 3" and "Door 6".
		System.Action<GameObject> doors = design =>
		{
			foreach (float x in new[] { 3f, 6f })
			{
				GameObject door = new GameObject("Door " + x);
				door.transform.parent = design.transform;
				door.transform.localPosition = new Vector3(x, 0f, 0f);
				door.AddComponent<Door>();
			}
		};
		// Two baked rooms: a start room and an end room, with doors placed for joining them.
		BakedAssemblyDefTable baked = ScriptableObject.CreateInstance<BakedAssemblyDefTable>();
		baked.Definitions = new[]
		{
			WorldTests.Room("ROOM_START", "AA", 10f, AssemblyTag.Start, WorldTests.Door(10f, -1f)),
			WorldTests.Room("ROOM_END", "AB", 10f, AssemblyTag.End, WorldTests.Door(0f, 1f)),
		};
		// The recipe asks for a start-tagged room, then an end-tagged one. It is added to the
		// running definition manager, which the frontend boot created.
		RecipeDefTable recipes = ScriptableObject.CreateInstance<RecipeDefTable>();
		recipes.Definitions = new[]
		{
			new RecipeDef { Identifier = "RECIPE_EXIT", Rules = new[] { new RecipeDef.Rule { RequiredTags = new[] { AssemblyTag.Start } }, new RecipeDef.Rule { RequiredTags = new[] { AssemblyTag.End } } } },
		};
		DefinitionManager.Instance.AddTable(recipes);
		// Room names are registered as scenes so the level manager can load them by name.
		Engine.Scenes.Add("ROOM_START");
		Engine.Scenes.Add("ROOM_END");
		// Filled in by the scene builder when the mission scene is built, and read after loading.
		CharacterLevelProgress progress = null;
		LevelTimer timer = null;
		// The mission scene is built here under the name "Procedural". Every other name is a room,
		// built from its baked definition, and only the start room gets the two doors.
		Engine.SceneBuilder = name =>
		{
			if (name == "Procedural")
			{
				new GameObject("A*").AddComponent<AstarPath>();
				new GameObject("Audio Set Manager").AddComponent<AudioSetManager>();
				new GameObject("Activation").AddComponent<ActivationVolumeManager>();
				new GameObject("Camera Manager").AddComponent<CameraManager>();
				GameObject director = new GameObject("Procedural Level Manager");
				director.SetActive(false);
				ProceduralLevelManager manager = director.AddComponent<ProceduralLevelManager>();
				manager.AssemblyDefinitions = baked;
				manager.RecipeIdentifier = "RECIPE_EXIT";
				// The director is inactive while configured, so it wakes with its rooms, its
				// recipe and seen-assembly use turned off.
				manager.UseSeenAssemblies = false;
				director.SetActive(true);
				MakeFloor();
				GameObject bar = new GameObject("LevelProgress");
				bar.layer = 10;
				progress = bar.AddComponent<CharacterLevelProgress>();
				// The progress bar is given a marker prefab carrying a UI element.
				progress.markerPrefab = new GameObject("Marker");
				progress.markerPrefab.AddComponent<DMUIElement>();
				timer = new GameObject("Level Timer").AddComponent<LevelTimer>();
			}
			else
			{
				WorldTests.BuildBakedLevel(baked.LookupDefinition(name), name == "ROOM_START" ? doors : null);
			}
		};
		// The player comes in as the level starts, its rooms spawned.
		LevelFlow.Instance.LevelStartEvent += (sender, args) =>
			MakeCharacter("Player", new Vector3(2f, 0f, 0f), root => root.AddComponent<PlayerController>().enabled = false).gameObject.tag = "Player";
		// Five seconds cover loading the scene and spawning its rooms.
		LevelFlow.Instance.LoadLevel(mission);
		Engine.Run(5f);
		Assert.True(ProceduralLevelManager.instance.IsLevelSpawned);
		ExitDoorIndicator indicator = progress.exitDoorIndicator;
		Assert.False(indicator.showing);

		// A 1-second timer. Half a second after it starts, the indicator marks the door at x 6,
		// the larger x of the two, at world (6, 0, 0).
		timer.SetTime(1f);
		timer.Activate();
		Engine.Run(0.5f);
		Assert.True(indicator.showing);
		Assert.Equal("Door 6", indicator.target.name);
		Assert.Equal(new Vector3(6f, 0f, 0f), indicator.target.position);
		// At 1.5 s the timer has run out, and the indicator is hidden again.
		Engine.Run(1f);
		Assert.True(timer.IsFinished);
		Assert.False(indicator.showing);
	}

	[Fact]
	public void SabotagedComputerCountsDownThenBlowsUpAndAlertsTheGuardsInEarshot()
	{
		MakeLevelServices();
		MakeFloor();
		Character saboteur = MakeCharacter("Player", Vector3.zero);
		saboteur.gameObject.tag = "Player";
		// The computer is at (0, 0, 1): Near is about 10 units from it, Far about 40. The
		// explosion definition is heard within 15.
		AIController nearGuard = MakeGuard("Near", new Vector3(10f, 0f, 0f));
		AIController farGuard = MakeGuard("Far", new Vector3(40f, 0f, 0f));
		GameObject computer = new GameObject("Computer");
		computer.transform.position = new Vector3(0f, 0f, 1f);
		Health health = computer.AddComponent<Health>();
		computer.AddComponent<Breakable>();
		SelfDestruct selfDestruct = computer.AddComponent<SelfDestruct>();
		// Counting down from 3: after 1.5 s the count is 2 and the computer is intact. After 3.5 s
		// the count is 0 and its health is 0.
		selfDestruct.Countdown = 3;
		Engine.Frame();

		selfDestruct.StartCountdown(saboteur.gameObject);
		Engine.Run(1.5f);
		Assert.Equal(2, selfDestruct.Count);
		Assert.True(health.CurrentHealth > 0f);
		// No guard reacts before the blast.
		Assert.Equal(AIController.AlertStates.Normal, nearGuard.AlertState);

		Engine.Run(2f);
		Assert.Equal(0, selfDestruct.Count);
		Assert.Equal(0f, health.CurrentHealth);
		// The blast was heard (and reacted to) only within its 15 units.
		Assert.True(nearGuard.HighestPreviousAlertState >= AIController.AlertStates.Surprised);
		Assert.Equal(AIController.AlertStates.Normal, farGuard.HighestPreviousAlertState);
	}

	[Fact]
	public void OpeningAVentRemovesItsGrateAndLeavesTheCharacterCrouched()
	{
		// Crouch and grate clips go after the base set. The vent is one unit ahead of the guard.
		MakeFloor();
		Character guard = MakeCharacter("Guard", Vector3.zero, "crouch_down", "grate_remove", "crouch_idle", "crouch_up");
		GameObject ventObject = new GameObject("Vent");
		ventObject.transform.position = new Vector3(0f, 0f, 1f);
		GameObject grate = new GameObject("Grate");
		grate.transform.parent = ventObject.transform;
		// The vent is inactive until its moveable grate is set, so it wakes knowing the grate.
		ventObject.SetActive(false);
		Vent vent = ventObject.AddComponent<Vent>();
		vent.Moveable = grate;
		ventObject.SetActive(true);
		Engine.Frame();
		Assert.False(vent.IsOpen);

		// Using the vent switches the guard to the vent state at once.
		vent.GetInteractState(guard).Activate(vent);
		Assert.IsType<CSVent>(guard.CurrentState);
		Engine.Run(1f);
		Assert.Equal(Vent.States.Open, vent.State);
		// Compared with == so UnityEngine.Object equality decides whether the grate is gone. After
		// one second the vent is open and the guard is left crouched.
		Assert.True(grate == null);
		Assert.IsType<CSCrouch>(guard.CurrentState);
		Assert.False(vent.IsInteracting);
	}

	[Fact]
	public void ForwardJumpWithoutALedgeCarriesTheCharacterAlongAndLands()
	{
		MakeFloor();
		Character guard = MakeCharacter("Guard", Vector3.zero, "jump_up", "jump_forward", "jump_up_land", "jump_forward_land");
		// 0.2 s lets the guard settle on the floor before its start position is read.
		Engine.Run(0.2f);
		Vector3 start = guard.transform.position;

		// Along the character's movement plane (it faces +z, the plane's way), turned half round.
		guard.State<CSJump>().Activate(CSJump.JumpTypes.Forward, Vector3.back);
		CSJump jump = guard.State<CSJump>();
		Assert.False(jump.HasTargetLedge);
		Assert.True(Vector3.Angle(Vector3.back, guard.transform.forward) < 0.1f);
		Assert.True(ModelAnimation(guard).IsPlaying("jump_forward"));

		// Mid-air after 0.3 s: higher than the start and already moving toward -z.
		Engine.Run(0.3f);
		Assert.Equal(CSJump.Phase.InAir, jump.CurrentPhase);
		Assert.True(guard.transform.position.y > start.y);
		Assert.True(guard.transform.position.z < start.z);

		// By 1.8 s in all it has landed from a forward jump, back at its start height to one
		// decimal and more than a unit back along z.
		Engine.Run(1.5f);
		Assert.False(jump.IsActive());
		Assert.Equal(CSJump.JumpTypes.Forward, guard.State<CSLand>().JumpType);
		Assert.Equal(start.y, guard.transform.position.y, 1);
		Assert.True(guard.transform.position.z < start.z - 1f);
	}

	[Fact]
	public void CharacterSpawnedFromItsDefinitionWearsTheHatItsSpawnPointAsksFor()
	{
		// The floor is made, and an animation set holds just idle and the two light hit clips.
		MakeFloor();
		CharacterAnimSet set = ScriptableObject.CreateInstance<CharacterAnimSet>();
		set.Name = "unarmed";
		set.Clips = new AnimationClip[] { new AnimationClip { name = "idle", length = 1f, wrapMode = WrapMode.Loop }, Clip("hit_bullet_front", 0.3f), Clip("hit_bullet_back", 0.3f) };

		// The prefabs a CharacterModelDef names: the model, the two hats and the character template.
		GameObject model = new GameObject("GuardModel");
		model.SetActive(false);
		model.AddComponent<Animation>();
		model.AddComponent<CharacterModelData>().AnimationSets = new CharacterAnimSet[] { set };
		new GameObject("head").transform.parent = model.transform;
		GameObject cap = new GameObject("Cap");
		cap.SetActive(false);
		cap.AddComponent<CharacterHat>();
		GameObject helmetHat = new GameObject("HelmetHat");
		helmetHat.SetActive(false);
		helmetHat.AddComponent<CharacterHat>();
		GameObject template = new GameObject("GuardTemplate");
		template.SetActive(false);
		template.AddComponent<AnimationInfo>();
		template.AddComponent<RootMotion>();
		template.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
		template.AddComponent<CharacterAnim>().AnimationSets = new CharacterAnimSet[] { set };
		template.AddComponent<Health>();
		template.AddComponent<Inventory>();
		template.AddComponent<Helmet>();
		// The template is marked as a character that exists only through the spawner.
		template.AddComponent<Character>().IsSpawnerOnlyCharacter = true;

		CharacterModelDefTable models = ScriptableObject.CreateInstance<CharacterModelDefTable>();
		models.Definitions = new CharacterModelDef[]
		{
			new CharacterModelDef { Identifier = "GUARD_MODEL", CharacterTemplate = template, CharacterModel = model, HatModel = cap, AltHatModel = helmetHat },
		};
		PlayerDefTable players = ScriptableObject.CreateInstance<PlayerDefTable>();
		// The player definition uses the model definition above, which ties template, model and
		// both hats together.
		players.Definitions = new PlayerDef[] { new PlayerDef { Identifier = "HERO", Name = "Hero", CharacterModelId = "GUARD_MODEL" } };
		GameObject defs = new GameObject("Definitions");
		defs.SetActive(false);
		defs.AddComponent<DefinitionManager>().DefinitionTables = new DefinitionTable[] { models, players };
		defs.SetActive(true);
		// The definitions are set while inactive, and the service registry follows.
		new GameObject("Services").AddComponent<Services>();

		PlayerDef def = PlayerDef.Get("HERO");
		// Any component can host the pool's coroutine, and an AnimationInfo on its own object
		// serves. Half a second lets the coroutine fill the pool: one character is then available.
		AnimationInfo host = new GameObject("Spawner").AddComponent<AnimationInfo>();
		host.StartCoroutine(CharacterSpawnPool.InitPool(host, def, 1, 2));
		Engine.Run(0.5f);
		Assert.Equal(1, CharacterSpawnPool.GetNumAvailable(def));

		// An alt-hat chance of 1 gives the helmet hat and enables the Helmet component. The hat is
		// attached to the head bone found in the spawned hierarchy.
		GameObject spawned = def.CreateInstance(new Vector3(3f, 0f, 0f), Quaternion.identity, null, new PlayerDefOverrides { AltHatChance = 1f });
		Character hero = spawned.GetComponent<Character>();
		Assert.Same(def, hero.CharacterDef);
		Assert.True(spawned.GetComponent<Helmet>().enabled);
		Assert.Contains("HelmetHat", hero.Hat.name);
		Assert.Same(CharacterFixup.FindBone(spawned.transform, "head"), hero.Hat.transform.parent);
		// One frame after spawning, the character idles with its idle clip playing.
		Engine.Frame();
		Assert.IsType<CSIdle>(hero.CurrentState);
		Assert.True(ModelAnimation(hero).IsPlaying("idle"));

		// Back in the pool, the character gives its hat back; spawned again without a helmet chance
		// it wears the cap.
		CharacterSpawnPool.Despawn(spawned);
		Assert.Null(hero.Hat);
		GameObject again = def.CreateInstance(Vector3.zero, Quaternion.identity, null, new PlayerDefOverrides { AltHatChance = 0f });
		Assert.Same(spawned, again);
		Assert.False(again.GetComponent<Helmet>().enabled);
		Assert.Contains("Cap", hero.Hat.name);
	}

	// The boot scene's objects player input goes through (the service registry, DMInput and
	// InputMap with the shipped maps, the game state's models), then a level holding TouchInput and
	// the player: a character with its inventory, aim and PlayerController, loaded after the boot
	// scene as the game loads a mission.
	internal static PlayerController MakePlayer(Vector3 position, params string[] clips)
	{
		// Set inside the scene builder when the Level scene is built. It stays null if that branch
		// never runs.
		PlayerController controller = null;
		Engine.DataRoot = DataRoot();
		// Only Boot and Level are registered, and the builder below builds whichever of the two is
		// loaded.
		Engine.Scenes.Clear();
		Engine.Scenes.Add("Boot");
		Engine.Scenes.Add("Level");
		Engine.SceneBuilder = name =>
		{
			if (name == "Boot")
			{
				GameObject config = new GameObject("Configuration");
				config.SetActive(false);
				// The configuration object is filled from the shipped configuration state before
				// it wakes.
				config.AddComponent<Configuration>().InitialState = (ConfigurationState)Resources.Load("Configuration/ConfigurationState");
				config.SetActive(true);
				new GameObject("Services").AddComponent<Services>();
				GameObject defs = new GameObject("DefinitionManager");
				defs.SetActive(false);
				// The definition manager gets the shipped operation table, and input gets the
				// shipped keyboard, mouse and PS3 maps.
				defs.AddComponent<DefinitionManager>().DefinitionTables = new DefinitionTable[] { (DefinitionTable)Resources.Load("Definitions/OperationDefTable") };
				defs.SetActive(true);
				GameObject input = new GameObject("Input");
				input.AddComponent<DMInput>();
				input.AddComponent<InputMap>().Maps = new InputMapBase[]
				{
					(InputMapBase)Resources.Load("Input/InputMapKeyboard"), (InputMapBase)Resources.Load("Input/InputMapMouse"), (InputMapBase)Resources.Load("Input/InputMapPS3"),
				};
				// The models only: its Start would connect to the game's server.
				new GameObject("GameStateManager").AddComponent<GameStateManager>().enabled = false;
				return;
			}
			// The Level scene holds touch input, the floor and the player.
			new GameObject("Touch").AddComponent<TouchInput>();
			MakeFloor();
			// Tagged and with its controller as the prefab is, before the character makes its states.
			Character player = MakeCharacter("Player", position, root => { root.tag = "Player"; root.AddComponent<Inventory>(); root.AddComponent<CharacterAim>(); controller = root.AddComponent<PlayerController>(); }, clips);
			player.gameObject.AddComponent<Team>();
			player.gameObject.AddComponent<CharacterProximity>();
			// Melee reach: a sphere of radius 1, one unit ahead of the player, set as the
			// hand-to-hand bounds.
			GameObject reach = new GameObject("MeleeReach");
			reach.transform.parent = player.transform;
			reach.transform.localPosition = new Vector3(0f, 0f, 1f);
			DMBoundsSphere sphere = reach.AddComponent<DMBoundsSphere>();
			sphere.BoundsRadius = 1f;
			player.gameObject.AddComponent<HandToHand>().HandToHandBounds.Bounds = sphere;
		};
		// Boot loads first and gets a frame, then Level loads and gets a frame, in the order the
		// game loads a mission after booting.
		Application.LoadLevel("Boot");
		Engine.Frame();
		Application.LoadLevel("Level");
		Engine.Frame();
		return controller;
	}

	/// <summary>
	/// The key is down for exactly one frame and is released once that frame has run.
	/// </summary>
	internal static void Tap(KeyCode key)
	{
		Engine.SetKey(key, true);
		Engine.Frame();
		Engine.SetKey(key, false);
	}

	// The game's data folder beside the tests, wherever the test project was built.
	internal static string DataRoot([System.Runtime.CompilerServices.CallerFilePath] string testFile = "")
	{
		return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(testFile), ".."));
	}

	[Fact]
	public void HeldKeysMoveThePlayerAlongItsPlaneAndSpaceJumps()
	{
		PlayerController controller = MakePlayer(Vector3.zero, "walk", "run", "sneak", "run_180_turn", "walk_180_turn", "crouch_down", "crouch_idle", "crouch_up", "jump_up", "jump_forward", "jump_up_land", "jump_forward_land");
		Character player = controller.GetComponent<Character>();
		Engine.Run(0.2f);
		// Without input the controller sits in its default state.
		Assert.IsType<PCDefault>(controller.GetFSM().CurrentState);

		// Holding D for 0.5 s runs the player along its movement plane's right direction. Letting
		// go and waiting returns it to idle.
		Engine.SetKey(KeyCode.D, true);
		Engine.Run(0.5f);
		CSMovement move = player.State<CSMovement>();
		Assert.True(move.IsActive());
		Assert.Equal(CSMovement.MoveTypes.Run, move.MoveType);
		Assert.Equal(player.GetComponent<CharacterAnim>().MovementPlaneRight, move.Direction);
		Engine.SetKey(KeyCode.D, false);
		Engine.Run(0.5f);
		Assert.IsType<CSIdle>(player.CurrentState);

		// Without auto-crouch, S crouches; W stands back up.
		Configuration.SetEnabled(Configuration.Features.AutoCrouch, false);
		Tap(KeyCode.S);
		Engine.Run(0.5f);
		Assert.IsType<PCCrouch>(controller.GetFSM().CurrentState);
		Assert.IsType<CSCrouch>(player.CurrentState);
		Tap(KeyCode.W);
		Engine.Run(0.5f);
		Assert.IsType<PCDefault>(controller.GetFSM().CurrentState);
		Assert.IsType<CSIdle>(player.CurrentState);

		// Space jumps straight up and lands back where it left.
		Tap(KeyCode.Space);
		Assert.IsType<CSJump>(player.CurrentState);
		Engine.Run(0.3f);
		Assert.IsType<PCJump>(controller.GetFSM().CurrentState);
		Assert.True(player.transform.position.y > 0.5f);
		Engine.Run(1.5f);
		Assert.IsType<PCDefault>(controller.GetFSM().CurrentState);
		Assert.Equal(0f, player.transform.position.y, 1);
	}

	// An object the player uses where it stands: its trigger volume around the spot.
	internal static GameObject InteractionZone(string name, Vector3 position)
	{
		// A trigger box 3 units on each side around the given position.
		GameObject zoneObject = new GameObject(name);
		zoneObject.transform.position = position;
		BoxCollider zone = zoneObject.AddComponent<BoxCollider>();
		zone.size = new Vector3(3f, 3f, 3f);
		zone.isTrigger = true;
		return zoneObject;
	}

	[Fact]
	public void InteractKeyUsesTheSwitchWhoseVolumeThePlayerStandsInAndRightMouseAims()
	{
		PlayerController controller = MakePlayer(Vector3.zero, "stand_aim_enter", "stand_aim", "stand_aim_exit");
		Character player = controller.GetComponent<Character>();
		// The zone at (0, 1, 0.5) covers the player at the origin, which sees the switch as its
		// active interactable after 0.2 s.
		GameObject switchObject = InteractionZone("Switch", new Vector3(0f, 1f, 0.5f));
		LevelSwitch levelSwitch = switchObject.AddComponent<LevelSwitch>();
		switchObject.AddComponent<InteractionVolume>();
		Engine.Run(0.2f);
		Assert.Same(levelSwitch, player.InteractionVolumes.GetActiveComponent<Interactable>());

		// E interacts: the switch is pressed to state 1 within 0.2 s, and the player returns to
		// idle.
		Tap(KeyCode.E);
		Assert.IsType<CSInteract>(player.CurrentState);
		Engine.Run(0.2f);
		Assert.Equal(1, levelSwitch.StateIndex);
		Assert.IsType<CSIdle>(player.CurrentState);

		// Held, the right mouse button aims standing.
		Engine.SetMouseButton(1, true);
		Engine.Run(0.3f);
		Assert.IsType<PCStandAim>(controller.GetFSM().CurrentState);
		Assert.IsType<CSStandAim>(player.CurrentState);
		Assert.True(player.GetComponent<CharacterAim>().AimRequested);

		// Let go, it leaves the aim at once.
		Engine.SetMouseButton(1, false);
		Engine.Run(0.1f);
		Assert.IsType<PCDefault>(controller.GetFSM().CurrentState);
		Assert.IsType<CSIdle>(player.CurrentState);
	}

	[Fact]
	public void SpaceUnderALedgeJumpsUpToItAndGrabsIt_AndLettingGoDropsBackToDefaultControl()
	{
		// The ledge clips include the drop and fall clips that letting go plays.
		PlayerController controller = MakePlayer(Vector3.zero, "jump_up", "jump_forward", "jump_up_land", "jump_forward_land", "ledge_grab", "ledge_hang", "ledge_climb", "ledge_drop", "jump_fall");
		Character player = controller.GetComponent<Character>();
		GameObject ledgeObject = new GameObject("Ledge");
		ledgeObject.transform.position = new Vector3(0f, 3f, 0.5f);
		ledgeObject.AddComponent<Ledge>();
		// The jump config gets a pelvis bone added under the model.
		GameObject pelvis = new GameObject("pelvis");
		pelvis.transform.parent = player.transform.Find("Model");
		player.JumpConfig.PelvisTransform = pelvis.transform;
		Engine.Run(0.2f);

		// Space under the ledge jumps up to it. Within 1.2 s the controller is in its ledge grab
		// state, hanging from this ledge.
		Tap(KeyCode.Space);
		Engine.Run(1.2f);
		Assert.Equal("PCLedgeGrab", controller.GetFSM().CurrentState.GetType().Name);
		Assert.Same(ledgeObject.GetComponent<Ledge>(), player.State<CSLedgeGrab>().CurrentLedge);
		// Hanging with the hands at the ledge.
		Assert.Equal(1f, player.transform.position.y, 1);
		// S lets go: the player drops, lands and is back under the default control.
		Tap(KeyCode.S);
		Engine.Run(1.5f);
		Assert.IsType<CSIdle>(player.CurrentState);
		Assert.IsType<PCDefault>(controller.GetFSM().CurrentState);
		Assert.Equal(0f, player.transform.position.y, 1);
	}

	[Fact]
	public void UpKeyAtTheFootOfALadderClimbsIt()
	{
		PlayerController controller = MakePlayer(Vector3.zero, "ladder_idle", "ladder_on_bottom", "ladder_on_top", "ladder_off_bottom", "ladder_off_top", "ladder_climb_up", "ladder_climb_down");
		Character player = controller.GetComponent<Character>();
		// The ladder is half a unit ahead. Its Bottom marker is at the ladder's origin and its Top
		// marker 4 above.
		GameObject ladderObject = new GameObject("Ladder");
		ladderObject.transform.position = new Vector3(0f, 0f, 0.5f);
		new GameObject("Bottom").transform.parent = ladderObject.transform;
		GameObject top = new GameObject("Top");
		top.transform.parent = ladderObject.transform;
		top.transform.localPosition = new Vector3(0f, 4f, 0f);
		// The trigger spans height -0.25 to 4.25 around the ladder and covers the player at its
		// foot.
		BoxCollider zone = ladderObject.AddComponent<BoxCollider>();
		zone.center = new Vector3(0f, 2f, 0f);
		zone.size = new Vector3(2f, 4.5f, 2f);
		zone.isTrigger = true;
		Ladder ladder = ladderObject.AddComponent<Ladder>();
		ladder.Center = new Vector3(0f, 2f, 0f);
		ladder.Extents = new Vector3(0.5f, 2f, 0f);
		ladderObject.AddComponent<InteractionVolume>();
		Engine.Run(0.2f);

		// Holding W for 0.3 s mounts the ladder: both the controller and the character are in
		// their ladder states on this ladder.
		Engine.SetKey(KeyCode.W, true);
		Engine.Run(0.3f);
		Assert.IsType<PCLadder>(controller.GetFSM().CurrentState);
		Assert.IsType<CSLadder>(player.CurrentState);
		Assert.Same(ladder, player.State<CSLadder>().LadderObject);
	}

	[Fact]
	public void CoverKeyAtAVestibuleTakesCover()
	{
		PlayerController controller = MakePlayer(Vector3.zero, "high_cover_left_enter", "high_cover_left_idle", "high_cover_left", "high_cover_right_enter", "high_cover_right_idle", "high_cover_right",
			"low_cover_left_enter", "low_cover_left_idle", "low_cover_left", "low_cover_right_enter", "low_cover_right_idle", "low_cover_right");
		Character player = controller.GetComponent<Character>();
		GameObject coverObject = new GameObject("Cover");
		coverObject.transform.position = new Vector3(0f, 0f, 1f);
		// The right-facing sync point is at world z 0.5, between the player and the cover.
		GameObject sync = new GameObject("FaceRightSync");
		sync.transform.parent = coverObject.transform;
		sync.transform.localPosition = new Vector3(0f, 0f, -0.5f);
		// A box centred a unit in front of the cover covers world z -0.5 to 2.5 around the player
		// at the origin.
		BoxCollider zone = coverObject.AddComponent<BoxCollider>();
		zone.center = new Vector3(0f, 1f, -1f);
		zone.size = new Vector3(3f, 2f, 3f);
		zone.isTrigger = true;
		// The cover is inactive until its sync point is set.
		coverObject.SetActive(false);
		Vestibule cover = coverObject.AddComponent<Vestibule>();
		cover.FaceRightSync = sync.transform;
		coverObject.AddComponent<InteractionVolume>();
		coverObject.SetActive(true);
		Engine.Run(0.2f);
		Assert.Same(cover, player.InteractionVolumes.GetActiveComponent<Vestibule>());

		// C, the cover key, is held for 0.3 s and then released. One second later the player is in
		// cover and owns it.
		Engine.SetKey(KeyCode.C, true);
		Engine.Run(0.3f);
		Engine.SetKey(KeyCode.C, false);
		Engine.Run(1f);
		Assert.IsType<PCVestibule>(controller.GetFSM().CurrentState);
		Assert.IsType<CSVestibule>(player.CurrentState);
		Assert.Same(player, cover.Owner);
	}

	// A cover with a sync point on each side (left at -x, right at +x) and an aim camera for each.
	static Vestibule MakeCover(Vector3 position)
	{
		// The cover is inactive while its sync points and cameras are set, so it wakes with both
		// sides switchable.
		GameObject coverObject = new GameObject("Cover");
		coverObject.transform.position = position;
		coverObject.SetActive(false);
		Vestibule cover = coverObject.AddComponent<Vestibule>();
		cover.CoverType = Vestibule.Type.High;
		cover.IsSwitchAllowed = true;
		cover.FaceLeftSync = new GameObject("FaceLeftSync").transform;
		// The sync points are half a unit to each side and half a unit in front of the cover. The
		// aim cameras are a unit to each side, 1.5 up and 2 back.
		cover.FaceLeftSync.position = position + new Vector3(-0.5f, 0f, -0.5f);
		cover.FaceRightSync = new GameObject("FaceRightSync").transform;
		cover.FaceRightSync.position = position + new Vector3(0.5f, 0f, -0.5f);
		cover.AimLeftCameraObject = WorldTests.MakeCamera("AimLeft", position + new Vector3(-1f, 1.5f, -2f));
		cover.AimRightCameraObject = WorldTests.MakeCamera("AimRight", position + new Vector3(1f, 1.5f, -2f));
		coverObject.AddComponent<InteractionVolume>();
		coverObject.SetActive(true);
		return cover;
	}

	/// <summary>
	/// High-cover clips for both sides: enter, idle, switch, in-place turn, and aiming in and out.
	/// </summary>
	static readonly string[] CoverClips =
	{
		"high_cover_left_enter", "high_cover_left_idle", "high_cover_left_switch_to_right", "high_cover_left_to_right_in_place", "high_cover_left_to_aim", "high_cover_left_aim", "high_cover_left_to_idle",
		"high_cover_right_enter", "high_cover_right_idle", "high_cover_right_switch_to_left", "high_cover_right_to_left_in_place", "high_cover_right_to_aim", "high_cover_right_aim", "high_cover_right_to_idle",
	};

	// A switch to the cover's other side that the player reverses after CoverSwitchCancel plays back to
	// the side it left; the vestibule's aim camera, turned toward the reticule while the player aims,
	// is pushed again the next time as it was made.
	[Fact]
	public void InCoverAReversedSwitchPlaysBackAndTheAimCameraIsPushedAsItWasMade()
	{
		PlayerController controller = MakePlayer(Vector3.zero, CoverClips);
		Character player = controller.GetComponent<Character>();
		// A camera manager with its rig, and a base camera cut to, so the aim camera has a view to
		// be pushed over.
		WorldTests.CameraManagerWithRig();
		CameraManager.Push(WorldTests.MakeCamera("On Foot", new Vector3(0f, 2f, -6f)), CameraManager.BlendLayers.Base, CameraManager.BlendModes.Cut, 0f);
		// CoverDefinedDynamic makes the player aim through the cover's own aim camera.
		player.VestibuleConfig.CurrentCameraConfig = new CSVestibuleBase.CoverCameraConfig { AimCamera = CSVestibuleBase.CoverCameraType.CoverDefinedDynamic };
		Vestibule cover = MakeCover(new Vector3(0f, 0f, 1f));
		CSVestibule inCover = player.State<CSVestibule>();
		inCover.Activate(cover);
		Engine.Run(1f);
		Vestibule.Side facing = inCover.CurrentFacing;

		// Switches toward whichever side the current facing allows.
		inCover.RequestedAction = inCover.CanSwitchLeft ? CSVestibuleBase.Action.SwitchLeft : CSVestibuleBase.Action.SwitchRight;
		Engine.Run(0.2f);
		Assert.Equal(CSVestibuleBase.Phase.Inside_Switching, inCover.CurrentPhase);
		// Reversed while switching: after 1 s the player is back inside cover facing the side it
		// started on.
		inCover.RequestedAction = CSVestibuleBase.Action.CancelSwitch;
		Engine.Run(1f);
		Assert.Equal(CSVestibuleBase.Phase.Inside, inCover.CurrentPhase);
		Assert.Equal(facing, inCover.CurrentFacing);

		// The aim camera for the side the player faces.
		GameObject aimCamera = facing == Vestibule.Side.Left ? cover.AimLeftCameraObject : cover.AimRightCameraObject;
		Quaternion made = aimCamera.transform.rotation;
		// Holding the right mouse button aims: the aim camera is the active one and turns away
		// from its rotation as built.
		Engine.SetKey(KeyCode.Mouse1, true);
		Engine.Run(1f);
		Assert.Same(aimCamera, CameraManager.ActiveCameraObject);
		Assert.False(aimCamera.transform.rotation == made);
		// After letting go and aiming again, the camera is back at its original rotation.
		Engine.SetKey(KeyCode.Mouse1, false);
		Engine.Run(1f);
		Assert.True(aimCamera.transform.rotation == made);
	}

	// A guard aims from cover without the vestibule's aim camera: that is the player's.
	[Fact]
	public void AGuardAimsFromCoverWithoutTheAimCamera()
	{
		Engine.DataRoot = DataRoot();
		MakeLevelServices();
		MakeFloor();
		WorldTests.CameraManagerWithRig();
		Character guard = MakeCharacter("Guard", Vector3.zero, root => { root.AddComponent<Inventory>(); root.AddComponent<CharacterAim>(); }, CoverClips);
		// CoverDefinedStatic is set for the guard as well. The test expects no active camera once
		// it aims.
		guard.VestibuleConfig.CurrentCameraConfig = new CSVestibuleBase.CoverCameraConfig { AimCamera = CSVestibuleBase.CoverCameraType.CoverDefinedStatic };
		guard.State<CSVestibule>().Activate(MakeCover(new Vector3(0f, 0f, 1f)));
		Engine.Run(1f);
		guard.GetComponent<CharacterAim>().AimRequested = true;
		Engine.Run(1f);
		Assert.True(guard.State<CSVestibule_Aim>().IsActive());
		Assert.Null(CameraManager.ActiveCameraObject);
	}

	[Fact]
	public void StealthKillFromBehindHoldsTheGuardThenPutsItDown()
	{
		MakeLevelServices();
		// Stealth-kill clips go on the player after the base set. The reach sphere sits 1 ahead,
		// with the guard 1.2 ahead.
		Character player = MakeCharacter("Player", Vector3.zero, "stealth_kill_grab", "stealth_kill_hold", "stealth_kill_death", "stealth_kill_escape");
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Team>();
		GameObject reach = new GameObject("MeleeReach");
		reach.transform.parent = player.transform;
		reach.transform.localPosition = new Vector3(0f, 0f, 1f);
		DMBoundsSphere sphere = reach.AddComponent<DMBoundsSphere>();
		sphere.BoundsRadius = 1f;
		player.gameObject.AddComponent<CharacterProximity>();
		HandToHand melee = player.gameObject.AddComponent<HandToHand>();
		melee.HandToHandBounds.Bounds = sphere;
		// The move is indexed by the enum's value. Its success damage of 500 exceeds the guard's
		// 100 health.
		HandToHand.Move stealthKill = melee.Moves[(int)HandToHandMoves.StealthKill];
		stealthKill.SuccessDamage = new DamageInfo(DamageInfo.DamageTypes.Melee, 500f);
		Character guard = MakeGuard("Guard", new Vector3(0f, 0f, 1.2f)).GetComponent<Character>();
		// The guard's side of the kill plays its _extra1 clips, added straight to its Animation
		// after it was built.
		foreach (string clip in new[] { "stealth_kill_grab_extra1", "stealth_kill_hold_extra1", "stealth_kill_death_extra1", "stealth_kill_escape_extra1" })
		{
			ModelAnimation(guard).AddClip(Clip(clip, 0.5f), clip);
		}
		Engine.Frame();

		// As HandToHand starts the selected move: its state takes the victim.
		HandToHand.Move move = melee.SelectMove();
		CSStealthKill kill = (CSStealthKill)move.State;
		kill.Push(move.Victim, move);
		Assert.Same(guard, kill.Target);
		Assert.True(guard.State<CSStealthKill_Target>().IsActive());
		Assert.True(ModelAnimation(player).IsPlaying("stealth_kill_grab"));
		Assert.True(ModelAnimation(guard).IsPlaying("stealth_kill_grab_extra1"));
		// After 0.7 s the kill is holding, and the guard still has its full 100 health.
		Engine.Run(0.7f);
		Assert.Equal(CSStealthKill.Phase.Hold, kill.CurrentPhase);
		Assert.Equal(100f, guard.GetComponent<Health>().CurrentHealth);

		// The move succeeds (HandToHand calls this on a press in its window): the guard is marked
		// the victim of a stealth kill, takes the move's damage and goes down; the player is free.
		kill.Success();
		Engine.Run(1.5f);
		Assert.True(guard.GetComponent<AIController>().IsVictimOfStealthKill);
		Assert.Equal(0f, guard.GetComponent<Health>().CurrentHealth);
		Assert.IsType<CSDying>(guard.TopState);
		Assert.False(kill.IsActive());
		Assert.IsType<CSIdle>(player.TopState);
	}

	[Fact]
	public void TurretWakesOnThePlayerTracksAndShootsItUntilDestroyed()
	{
		// The player here is a bare object, with no Character, that the turret can hit.
		MakeLevelServices();
		// The player, whose body the turret's instant-hit raycast can hit.
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		// Layer, collider and damage target bounds, all 1 by 2 by 1, give the turret's instant-hit
		// shots something to strike.
		player.layer = LayerMask.NameToLayer("Character");
		player.transform.position = new Vector3(0f, 0f, 10f);
		player.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
		player.AddComponent<Team>();
		Health playerHealth = player.AddComponent<Health>();
		GameObject body = new GameObject("Body");
		body.transform.parent = player.transform;
		body.transform.localPosition = Vector3.zero;
		DMBoundsCube cube = body.AddComponent<DMBoundsCube>();
		cube.BoundsSize = new Vector3(1f, 2f, 1f);
		DamageTargets.TargetData data = new DamageTargets.TargetData();
		data.TargetName = "Body";
		data.TargetBounds = cube;
		player.AddComponent<DamageTargets>().Targets = new DamageTargets.TargetData[] { data };

		// The turret: its senses, an aim joint holding its gun, its health.
		GameObject turretObject = new GameObject("Turret");
		// The turret is inactive while it is built: team 1, its health, senses that listen, and an
		// aim joint 0.5 above it holding the gun.
		turretObject.SetActive(false);
		turretObject.AddComponent<Team>().TeamNumber = 1;
		Health turretHealth = turretObject.AddComponent<Health>();
		turretObject.AddComponent<Senses>().SenseConfig.ListenForSenseEvents = true;
		GameObject joint = new GameObject("AimJoint");
		joint.transform.parent = turretObject.transform;
		joint.transform.localPosition = new Vector3(0f, 0.5f, 0f);
		Gun gun = new GameObject("Gun").AddComponent<Gun>();
		gun.transform.parent = joint.transform;
		gun.transform.localPosition = Vector3.zero;
		// Instant hit, no rate limit, full accuracy and 10 damage per shot, with a clip of 10 and
		// a 0.1 s reload.
		gun.IsInstantHit = true;
		gun.IsSilenced = true;
		gun.RateOfFire = 0;
		gun.ClipSize = 10;
		gun.ReloadTime = 0.1f;
		gun.AmmoType = AmmoTypes.Pistol;
		gun.Accuracy.Accuracy = 1;
		gun.Damage = new DamageInfo[] { new DamageInfo(DamageInfo.DamageTypes.Bullet, 10f) };
		Turret turret = turretObject.AddComponent<Turret>();
		turret.AimJoint = joint.transform;
		// Half a second to activate, one second before a lost target counts as lost, half a second
		// to deactivate, and 100 pistol rounds.
		turret.ActivationTime = 0.5f;
		turret.LostTargetTime = 1f;
		turret.DeactivationTime = 0.5f;
		turret.AmmoStore = new AmmoStore();
		turret.AmmoStore.AddAmmo(AmmoTypes.Pistol, 100);
		turretObject.SetActive(true);
		Engine.Run(0.2f);
		Assert.False(turret.Active);

		// It feels the player: it wakes, and shoots only once it has finished activating.
		Senses.SendTouchEvent(player, Vector3.zero, 2f, StealthDef.StealthReactionType.Attack);
		// After 0.3 s, still inside its 0.5 s activation, it is active and has a target but has
		// not fired: the player still has 100 health.
		Engine.Run(0.3f);
		Assert.True(turret.Active);
		Assert.True(turret.HasTarget);
		Assert.Equal(100f, playerHealth.CurrentHealth);
		// One second later it has hit the player and points its joint at it to within 1 degree.
		Engine.Run(1f);
		Assert.True(playerHealth.CurrentHealth < 100f);
		Assert.True(Vector3.Angle(player.transform.position - joint.transform.position, joint.transform.forward) < 1f);

		// Destroyed, it holds fire for good.
		turretHealth.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Explosion, 500f), player);
		float left = playerHealth.CurrentHealth;
		Engine.Run(1f);
		Assert.Equal(left, playerHealth.CurrentHealth);
	}

	[Fact]
	public void ChargeLockNeedsACharge_ThenBlowsAndAlertsTheGuardsInEarshot()
	{
		MakeLevelServices();
		MakeFloor();
		// The player has the charge-placing clip and walking clips, and a guard stands 10 units
		// away.
		Character saboteur = MakeCharacter("Player", Vector3.zero, "place_charge_safe", "run_relaxed", "walk", "run");
		saboteur.gameObject.tag = "Player";
		Inventory pockets = saboteur.gameObject.AddComponent<Inventory>();
		AIController guard = MakeGuard("Guard", new Vector3(10f, 0f, 0f));
		new GameObject("Events").AddComponent(typeof(Door).Assembly.GetType("EventsMenuController"));
		GameObject lockObject = new GameObject("Safe");
		lockObject.transform.position = new Vector3(0f, 0f, 1f);
		GameObject align = new GameObject("SearchAlign");
		align.transform.parent = lockObject.transform;
		// The search align point is just in front of the lock, near where the saboteur stands.
		align.transform.localPosition = new Vector3(0f, 0f, -0.95f);
		// The explosion effect prefab is inactive. The lock is configured while inactive and then
		// woken.
		GameObject blast = new GameObject("Blast");
		blast.SetActive(false);
		lockObject.SetActive(false);
		ChargeLock chargeLock = lockObject.AddComponent<ChargeLock>();
		chargeLock.SearchAlign = align.transform;
		chargeLock.ExplosionAlign = lockObject.transform;
		chargeLock.ExplosionEffectPrefab = blast;
		lockObject.SetActive(true);
		Engine.Frame();

		// No charge in the pockets: nothing happens.
		CSInteract interact = chargeLock.GetInteractState(saboteur);
		Assert.IsType<CSPlaceCharge>(interact);
		chargeLock.Interact(saboteur.gameObject);
		Assert.Equal(1, chargeLock.ChargesRequired);
		Assert.False(chargeLock.IsInteracting);

		// With a charge in the pockets, two seconds place it and blow the lock. The charge is
		// spent, the saboteur is idle, and the lock no longer asks to be interacted with.
		pockets.AddCharges(1);
		interact.Activate(chargeLock);
		Engine.Run(2f);
		Assert.Equal(0, chargeLock.ChargesRequired);
		Assert.Equal(0, pockets.NumCharges);
		Assert.False(chargeLock.IsInteracting);
		Assert.False(saboteur.State<CSPlaceCharge>().IsActive());
		Assert.IsType<CSIdle>(saboteur.CurrentState);
		// The blast was heard.
		Assert.True(guard.HighestPreviousAlertState >= AIController.AlertStates.Surprised);
		Assert.False(chargeLock.ShouldInteract());
	}

	[Fact]
	public void ElevatorCarriesTheRiderToItsExitElevatorAndLetsItOut()
	{
		MakeLevelServices();
		MakeFloor();
		// A LevelFlow object is present for the elevators.
		new GameObject("LevelFlow").AddComponent<LevelFlow>();
		Character rider = MakeCharacter("Player", Vector3.zero, "elevator_enter", "elevator_exit", "walk", "run", "run_relaxed");
		// The upper elevator is 20 units further along z from the lower one.
		Elevator lower = MakeElevator("Lower", new Vector3(0f, 0f, 1f));
		// Farther along the movement plane (x = 0).
		Elevator upper = MakeElevator("Upper", new Vector3(0f, 0f, 21f));
		lower.ExitElevator = upper;
		Engine.Frame();

		// The ride starts in the elevator state. After 1 s the rider is at the upper elevator's
		// exit point, z 20, and the upper elevator is arriving.
		lower.GetInteractState(rider).Activate(lower);
		Assert.IsType<CSElevator>(rider.CurrentState);
		Engine.Run(1f);
		// Through the closed doors, the rider is at the exit elevator, which arrives.
		Assert.IsType<CSElevator>(rider.CurrentState);
		Assert.True(rider.transform.position == new Vector3(0f, 0f, 20f));
		Assert.Equal(Elevator.States.Arriving, upper.State);

		// Its doors open, the rider steps out, and they close behind it.
		Engine.Run(3f);
		Assert.IsType<CSIdle>(rider.CurrentState);
		Assert.True(rider.transform.position == new Vector3(0f, 0f, 20f));
		Assert.Equal(Elevator.States.Closed, upper.State);
		Assert.Equal(Elevator.States.Closed, lower.State);
		Assert.False(lower.IsInteracting);
	}

	static Elevator MakeElevator(string name, Vector3 position)
	{
		GameObject elevatorObject = new GameObject(name);
		elevatorObject.transform.position = position;
		GameObject enter = new GameObject("EnterSync");
		enter.transform.parent = elevatorObject.transform;
		// The enter point is 0.95 in front of the elevator and the exit point 1 in front. For the
		// upper one the exit point lies at world z 20.
		enter.transform.localPosition = new Vector3(0f, 0f, -0.95f);
		GameObject exit = new GameObject("ExitSync");
		exit.transform.parent = elevatorObject.transform;
		exit.transform.localPosition = new Vector3(0f, 0f, -1f);
		// The elevator wakes with its sync points already set.
		elevatorObject.SetActive(false);
		Elevator elevator = elevatorObject.AddComponent<Elevator>();
		elevator.EnterSync = enter.transform;
		elevator.ExitSync = exit.transform;
		elevatorObject.SetActive(true);
		return elevator;
	}

	[Fact]
	public void GuardThatLostTrackOfThePlayerRadiosForHelpOnceOutOfTheJammer()
	{
		MakeLevelServices();
		MakeFloor();
		Character player = MakeCharacter("Player", new Vector3(0f, 0f, 6f));
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Team>();
		// The guard at z 4 stands in the middle of the jammer's 2 by 4 by 2 box.
		AIController guard = MakeGuard("Guard", new Vector3(0f, 0f, 4f));
		GameObject jammer = new GameObject("Jammer");
		jammer.transform.position = new Vector3(0f, 0f, 4f);
		BoxCollider zone = jammer.AddComponent<BoxCollider>();
		zone.size = new Vector3(2f, 4f, 2f);
		zone.isTrigger = true;
		jammer.AddComponent<AIRadioJammer>();
		Engine.Run(0.2f);

		// Touched once, the guard attacks; having lost track of the player for some seconds it
		// wants to call for help, but the jammer keeps it off the radio.
		Senses.SendTouchEvent(player.gameObject, new Vector3(0f, 0f, 4f), 2f, StealthDef.StealthReactionType.Attack);
		// Twelve seconds of frames pass without a radio call while the jammer is on, and the guard
		// keeps attacking.
		Assert.False(RadiosWithin(guard, 12f));
		Assert.Equal(AIController.AlertStates.Attacking, guard.AlertState);

		// With the jammer off, the guard radios within two seconds and its character enters the
		// radio state.
		jammer.SetActive(false);
		Assert.True(RadiosWithin(guard, 2f));
		Assert.IsType<CSRadio>(guard.GetComponent<Character>().CurrentState);
	}

	static bool RadiosWithin(AIController guard, float seconds)
	{
		// Counts frames as 1/30 of a second each, so 12 seconds is about 360 frames. Returns as
		// soon as a frame ends with the guard in its radio state.
		for (float t = 0f; t < seconds; t += 1f / 30f)
		{
			Engine.Frame();
			if (guard.CurrentState is AIRadio)
			{
				return true;
			}
		}
		return false;
	}

	[Fact]
	public void ArmedTrapThenChargeLockTakeTheSafesInteractionBeforeItsSearch()
	{
		// A safe with a trap and a charge lock on it. Only the order in which they take over is
		// checked, so no frames beyond the first are needed.
		Character thief = MakeCharacter("Thief", Vector3.zero);
		GameObject safeObject = new GameObject("Safe");
		safeObject.AddComponent<Inventory>();
		Searchable safe = safeObject.AddComponent<Searchable>();
		Trap trap = safeObject.AddComponent<Trap>();
		trap.IsTrapActive = true;
		ChargeLock chargeLock = safeObject.AddComponent<ChargeLock>();
		Engine.Frame();

		// While the trap is armed, validating the interaction gives the trap.
		Assert.Same(trap, safe.ValidateInteraction(thief));
		// Defused (the trap menu's result), the trap steps aside for the lock, and the blown lock
		// for the search.
		trap.IsTrapActive = false;
		Assert.Same(chargeLock, safe.ValidateInteraction(thief));
		chargeLock.ChargesRequired = 0;
		Assert.Same(safe, safe.ValidateInteraction(thief));
		Assert.IsType<CSSearch>(safe.GetInteractState(thief));
	}

	[Fact]
	public void SecurityCameraThatSensesThePlayerRaisesTheAlarmForTheGuardsAround()
	{
		// Adds a warning event heard 12 units away that makes guards attack.
		MakeLevelServices(new StealthDef
		{
			Identifier = "AI_WARN_OF_PLAYER", EventType = StealthDef.StealthEventType.AIWarnOfPlayer,
			ReactionType = StealthDef.StealthReactionType.Attack, SenseType = Senses.SenseEventType.Sound, Radius = 12f,
		});
		MakeFloor();
		Character player = MakeCharacter("Player", new Vector3(0f, 0f, 3f));
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Team>();
		// From the camera at (0, 3, 0), Guard is about 8.5 away, inside the warning's 12, and Far
		// about 30.1 away, outside it.
		AIController guard = MakeGuard("Guard", new Vector3(8f, 0f, 0f));
		AIController farGuard = MakeGuard("Far", new Vector3(30f, 0f, 0f));

		// The camera: its senses with their vision bounds, the swivel model and the sensor.
		GameObject cameraObject = new GameObject("SecurityCamera");
		cameraObject.transform.position = new Vector3(0f, 3f, 0f);
		cameraObject.SetActive(false);
		cameraObject.AddComponent<Team>().TeamNumber = 1;
		cameraObject.AddComponent<Animation>();
		GameObject vision = new GameObject("Vision");
		vision.transform.parent = cameraObject.transform;
		vision.transform.localPosition = Vector3.zero;
		vision.AddComponent<DMBoundsCone>();
		vision.AddComponent<SenseBounds>();
		cameraObject.AddComponent<Senses>().SenseConfig.ListenForSenseEvents = true;
		SecurityCamera securityCamera = cameraObject.AddComponent<SecurityCamera>();
		cameraObject.SetActive(true);
		Engine.Run(0.2f);

		// A touch at the camera's own position with radius 1 makes it sense the player. After half
		// a second it has warned Guard, and Far stays normal.
		Senses.SendTouchEvent(player.gameObject, cameraObject.transform.position, 1f, StealthDef.StealthReactionType.Attack);
		Engine.Run(0.5f);
		// The camera fixes on the player and, after its short delay, warns the guards within reach.
		Assert.Same(player.gameObject, securityCamera.Target);
		Assert.Same(player.gameObject, guard.Target);
		Assert.True(guard.HighestPreviousAlertState >= AIController.AlertStates.Surprised);
		Assert.Equal(AIController.AlertStates.Normal, farGuard.HighestPreviousAlertState);
	}
}
