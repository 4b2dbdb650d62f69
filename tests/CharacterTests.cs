using UnityEngine;
using Xunit;

// Characters, their body states and the world objects they use, built as the spawn path builds them:
// a character object with its model child, readied by CharacterFixup.DoFixup, and frames run.
public class CharacterTests
{
	public CharacterTests()
	{
		Engine.Reset();
	}

	static AnimationClip Clip(string name, float length)
	{
		return new AnimationClip { name = name, length = length };
	}

	// A character with its model (Animation and CharacterModelData) under it, given one animation set
	// with the clips it plays.
	static Character MakeCharacter(string name, Vector3 position, params string[] clips)
	{
		GameObject root = new GameObject(name);
		root.transform.position = position;

		GameObject model = new GameObject("Model");
		model.transform.parent = root.transform;
		model.transform.localPosition = Vector3.zero;
		model.AddComponent<Animation>();
		model.AddComponent<CharacterModelData>();
		GameObject head = new GameObject("head");
		head.transform.parent = model.transform;
		head.transform.localPosition = new Vector3(0f, 1.7f, 0f);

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

		AnimationInfo info = root.AddComponent<AnimationInfo>();
		info.RootTransform = model.transform;
		GameObject driver = new GameObject("driver");
		driver.transform.parent = model.transform;
		info.DriverTransform = driver.transform;
		root.AddComponent<RootMotion>();
		CharacterController controller = root.AddComponent<CharacterController>();
		controller.center = new Vector3(0f, 1f, 0f);
		controller.height = 2f;
		controller.radius = 0.4f;
		CharacterAnim anim = root.AddComponent<CharacterAnim>();
		anim.AnimationSets = new CharacterAnimSet[] { set };
		root.AddComponent<Health>();
		Character character = root.AddComponent<Character>();

		CSHitReaction.Config hit = character.HitReactionConfig;
		hit.FrontAnimations = new AnimationClip[] { set.Clips[3] };
		hit.BackAnimations = new AnimationClip[] { set.Clips[2], set.Clips[4] };
		hit.TriggerOnTotalDamage = 30f;
		hit.HeavyDamage = 30f;

		CharacterFixup.DoFixup(root);
		return character;
	}

	// The ground the characters stand on.
	static void MakeFloor()
	{
		GameObject floor = new GameObject("Floor");
		floor.transform.position = new Vector3(0f, -0.5f, 0f);
		floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
	}

	// Unity's serializer gives a component's [Serializable] class fields (and arrays) their objects
	// before it wakes, as the prefab holds them; the engine stand-in leaves them null, so they are
	// made here for a component added to an inactive object.
	static T Serialized<T>(GameObject obj) where T : Component
	{
		T component = obj.AddComponent<T>();
		Fill(component, 0);
		return component;
	}

	static void Fill(object target, int depth)
	{
		foreach (System.Reflection.FieldInfo field in target.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
		{
			System.Type type = field.FieldType;
			if (field.GetValue(target) != null || field.IsInitOnly)
			{
				continue;
			}
			if (type.IsArray)
			{
				field.SetValue(target, System.Array.CreateInstance(type.GetElementType(), 0));
			}
			else if (type.IsClass && type.IsDefined(typeof(System.SerializableAttribute), false)
				&& !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(System.Type.EmptyTypes) != null && depth < 4)
			{
				object value = System.Activator.CreateInstance(type);
				Fill(value, depth + 1);
				field.SetValue(target, value);
			}
		}
	}

	static Animation ModelAnimation(Character character)
	{
		return character.GetComponent<CharacterAnim>().AnimationComponent;
	}

	[Fact]
	public void CharacterIdlesAndAHeavyHitPlaysAHitReactionThatBlocksUntilItEnds()
	{
		Character guard = MakeCharacter("Guard", Vector3.zero);
		Health health = guard.GetComponent<Health>();
		GameObject shooter = new GameObject("Shooter");
		shooter.transform.position = new Vector3(0f, 0f, 5f);

		Engine.Frame();
		Assert.IsType<CSIdle>(guard.CurrentState);
		Assert.True(ModelAnimation(guard).IsPlaying("idle"));
		Assert.Same(guard.transform.Find("Model/head"), guard.LookTargetTransform);

		// A light hit from the front only plays the additive overlay; the guard stays in idle.
		health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 10f), shooter);
		Assert.True(guard.IsHitReaction);
		Assert.IsType<CSIdle>(guard.TopState);

		// A heavy hit from behind pushes the full-body reaction with the heavy back clip.
		shooter.transform.position = new Vector3(0f, 0f, -5f);
		health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 40f), shooter);
		Assert.IsType<CSHitReaction>(guard.TopState);
		Assert.IsType<CSIdle>(guard.CurrentState);
		Assert.False(guard.State<CSHitReaction>().IsInterruptible());
		Assert.True(ModelAnimation(guard).IsPlaying("hit_heavy_back"));

		Engine.Run(1f);
		Assert.IsType<CSIdle>(guard.TopState);
		Assert.True(guard.State<CSHitReaction>().IsInterruptible());
		Assert.True(ModelAnimation(guard).IsPlaying("idle"));
		Assert.Equal(50f, health.CurrentHealth);
	}

	[Fact]
	public void LockedDoorStaysShutUntilTheCharacterBringsItsKey()
	{
		Character guard = MakeCharacter("Guard", Vector3.zero, "door_unlock", "door_push");
		Inventory inventory = guard.gameObject.AddComponent<Inventory>();
		// The HUD's event list (an internal class), which the door tells about locks and keys.
		new GameObject("Events").AddComponent(typeof(Door).Assembly.GetType("EventsMenuController"));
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
		Engine.Run(1f);
		Assert.True(door.IsLocked);
		Assert.Equal(Door.States.Closed, door.State);
		Assert.False(door.IsInteracting);
		Assert.IsType<CSIdle>(guard.CurrentState);

		InventoryItem key = new GameObject("Key").AddComponent<InventoryItem>();
		inventory.Add(key);
		door.GetInteractState(guard).Activate(door);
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
		Character guard = MakeCharacter("Guard", Vector3.zero);
		GameObject switchObject = new GameObject("Switch");
		LevelSwitch levelSwitch = switchObject.AddComponent<LevelSwitch>();
		Engine.Frame();

		CSInteract interact = levelSwitch.GetInteractState(guard);
		Assert.Same(guard.State<CSInteract>(), interact);
		interact.Activate(levelSwitch);
		Assert.True(levelSwitch.IsInteracting);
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
		Character guard = MakeCharacter("Guard", Vector3.zero, "jump_up", "jump_forward", "jump_up_land", "jump_forward_land", "ledge_grab", "ledge_hang");
		GameObject ledgeObject = new GameObject("Ledge");
		ledgeObject.transform.position = new Vector3(0f, 3f, 0.5f);
		ledgeObject.AddComponent<Ledge>();
		Engine.Frame();

		// In place, with the ledge above within the jump's height: an Up jump targeting it.
		Vector3 start = guard.transform.position;
		guard.State<CSJump>().Activate(CSJump.JumpTypes.Vertical, Vector3.forward);
		CSJump jump = guard.State<CSJump>();
		Assert.True(jump.HasTargetLedge);
		Assert.Equal(CSJump.JumpTypes.Up, jump.JumpType);
		Assert.Equal(CSJump.Phase.Launch, jump.CurrentPhase);
		Assert.Equal(start, jump.LaunchPosition);

		Engine.Run(0.2f);
		Assert.Equal(CSJump.Phase.InAir, jump.CurrentPhase);
		Assert.True(guard.transform.position.y > start.y);

		Engine.Run(1f);
		Assert.IsType<CSLedgeGrab>(guard.CurrentState);
		Assert.Same(ledgeObject.GetComponent<Ledge>(), guard.State<CSLedgeGrab>().CurrentLedge);
	}

	// What a level scene holds for its AI: the build configuration, the definitions the AI reads
	// (voice-over settings, fight sizes, how far an explosion is heard), the service registry and the AI manager.
	static void MakeLevelServices()
	{
		new GameObject("Configuration").AddComponent<Configuration>();
		VOSettingsDefTable vo = ScriptableObject.CreateInstance<VOSettingsDefTable>();
		vo.Definitions = new VOSettingsDef[] { new VOSettingsDef { Identifier = "VO_SETTINGS", SenseNearMaxDistance = 5f, SenseMinorMaxRadius = 5f } };
		GameObject defs = new GameObject("Definitions");
		defs.SetActive(false);
		FightScalingDefTable fights = ScriptableObject.CreateInstance<FightScalingDefTable>();
		fights.Definitions = new FightScalingDef[] { new FightScalingDef { Identifier = "FIGHT_1", AttackPhaseMinAttackers = 1, AttackPhaseMaxAttackers = 2, PausePhaseLengthMin = 1f, PausePhaseLengthMax = 2f } };
		StealthDefTable stealth = ScriptableObject.CreateInstance<StealthDefTable>();
		stealth.Definitions = new StealthDef[]
		{
			new StealthDef
			{
				Identifier = "SEARCHABLE_EXPLOSION", EventType = StealthDef.StealthEventType.SearchableExplosion,
				ReactionType = StealthDef.StealthReactionType.Alert, SenseType = Senses.SenseEventType.Sound, Radius = 15f,
			},
		};
		defs.AddComponent<DefinitionManager>().DefinitionTables = new DefinitionTable[] { vo, fights, stealth };
		defs.SetActive(true);
		new GameObject("Services").AddComponent<Services>();
		new GameObject("AIManager").AddComponent<AIManager>();
	}

	// A guard's Senses listening for sense events, added as the prefab has it (its Config set before
	// it wakes), on team 1 (the player's team is 0).
	static Senses AddSenses(Character character)
	{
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
		Senses.SendStealthEvent(player.gameObject, player.transform.position, shot, null);
		Assert.Same(player.gameObject, near.Target);
		Assert.Null(far.Target);

		// A touch reaches only the senses within its radius.
		Senses.SendTouchEvent(player.gameObject, new Vector3(0f, 0f, 27f), 2f, StealthDef.StealthReactionType.Attack);
		Assert.Null(far.Target);
		Senses.SendTouchEvent(player.gameObject, new Vector3(0f, 0f, 29f), 2f, StealthDef.StealthReactionType.Attack);
		Assert.Same(player.gameObject, far.Target);

		Assert.True(AIRadioJammer.IsPositionJammed(far.transform.position));
		Assert.False(AIRadioJammer.IsPositionJammed(near.transform.position));
		jammer.SetActive(false);
		Assert.False(AIRadioJammer.IsPositionJammed(far.transform.position));
	}

	// A guard as its prefab has it: Senses listening for sense events and AIController, on team 1.
	static AIController MakeGuard(string name, Vector3 position)
	{
		Character guard = MakeCharacter(name, position, "walk", "run", "alert_walk", "alert_run", "alert_sight", "stand_aim");
		guard.gameObject.AddComponent<Team>().TeamNumber = 1;
		guard.gameObject.SetActive(false);
		Serialized<Senses>(guard.gameObject).SenseConfig.ListenForSenseEvents = true;
		AIController ai = Serialized<AIController>(guard.gameObject);
		guard.gameObject.SetActive(true);
		return ai;
	}

	[Fact]
	public void GuardIdlesUntilThePlayerTouchesItThenAttacksWithTheManagersLeave()
	{
		MakeLevelServices();
		Character player = MakeCharacter("Player", new Vector3(0f, 0f, 6f));
		player.gameObject.tag = "Player";
		player.gameObject.AddComponent<Team>();
		AIController ai = MakeGuard("Guard", Vector3.zero);
		AIController other = MakeGuard("Other", new Vector3(20f, 0f, 0f));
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

	[Fact]
	public void HandToHandPicksAStealthKillBehindAnUnawareGuardAndNoneFacingIt()
	{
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
		guard.transform.position = new Vector3(0f, 0f, 3f);
		Assert.Null(melee.SelectMove());
	}

	[Fact]
	public void SearchingADeskHandsItsLootToTheSearcher()
	{
		MakeFloor();
		Character thief = MakeCharacter("Thief", Vector3.zero, "run_relaxed", "walk", "run",
			"search_furniture_in", "search_furniture", "search_furniture_out");
		Inventory pockets = thief.gameObject.AddComponent<Inventory>();
		GameObject deskObject = new GameObject("Desk");
		deskObject.transform.position = new Vector3(0f, 0f, 1f);
		deskObject.AddComponent<InteractionVolume>();
		Inventory drawer = deskObject.AddComponent<Inventory>();
		Searchable desk = deskObject.AddComponent<Searchable>();
		desk.SearchAlignPosition = new GameObject("SearchHere");
		desk.SearchAlignPosition.transform.position = new Vector3(0f, 0f, 0.05f);
		desk.SearchType = SearchableTypes.Desk;
		desk.SearchTime = 0f;
		drawer.Add(new GameObject("Money").AddComponent<InventoryItem>(), Inventory.AddModes.Initial);
		Engine.Frame();

		CSInteract interact = desk.GetInteractState(thief);
		Assert.IsType<CSSearch>(interact);
		interact.Activate(desk);
		Assert.Equal(CSSearch.Phase.Align, thief.State<CSSearch>().CurrentPhase);
		Engine.Run(2f);
		Assert.True(desk.IsSearched());
		Assert.False(desk.IsInteracting);
		Assert.NotNull(pockets.GetItem("Money"));
		Assert.Null(drawer.GetItem("Money"));
	}

	[Fact]
	public void SabotagedComputerCountsDownThenBlowsUpAndAlertsTheGuardsInEarshot()
	{
		MakeLevelServices();
		MakeFloor();
		Character saboteur = MakeCharacter("Player", Vector3.zero);
		saboteur.gameObject.tag = "Player";
		AIController nearGuard = MakeGuard("Near", new Vector3(10f, 0f, 0f));
		AIController farGuard = MakeGuard("Far", new Vector3(40f, 0f, 0f));
		GameObject computer = new GameObject("Computer");
		computer.transform.position = new Vector3(0f, 0f, 1f);
		Health health = computer.AddComponent<Health>();
		computer.AddComponent<Breakable>();
		SelfDestruct selfDestruct = computer.AddComponent<SelfDestruct>();
		selfDestruct.Countdown = 3;
		Engine.Frame();

		selfDestruct.StartCountdown(saboteur.gameObject);
		Engine.Run(1.5f);
		Assert.Equal(2, selfDestruct.Count);
		Assert.True(health.CurrentHealth > 0f);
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
		MakeFloor();
		Character guard = MakeCharacter("Guard", Vector3.zero, "crouch_down", "grate_remove", "crouch_idle", "crouch_up");
		GameObject ventObject = new GameObject("Vent");
		ventObject.transform.position = new Vector3(0f, 0f, 1f);
		GameObject grate = new GameObject("Grate");
		grate.transform.parent = ventObject.transform;
		ventObject.SetActive(false);
		Vent vent = ventObject.AddComponent<Vent>();
		vent.Moveable = grate;
		ventObject.SetActive(true);
		Engine.Frame();
		Assert.False(vent.IsOpen);

		vent.GetInteractState(guard).Activate(vent);
		Assert.IsType<CSVent>(guard.CurrentState);
		Engine.Run(1f);
		Assert.Equal(Vent.States.Open, vent.State);
		Assert.True(grate == null);
		Assert.IsType<CSCrouch>(guard.CurrentState);
		Assert.False(vent.IsInteracting);
	}

	[Fact]
	public void ForwardJumpWithoutALedgeCarriesTheCharacterAlongAndLands()
	{
		MakeFloor();
		Character guard = MakeCharacter("Guard", Vector3.zero, "jump_up", "jump_forward", "jump_up_land", "jump_forward_land");
		Engine.Run(0.2f);
		Vector3 start = guard.transform.position;

		// Along the character's movement plane (it faces +z, the plane's way), turned half round.
		guard.State<CSJump>().Activate(CSJump.JumpTypes.Forward, Vector3.back);
		CSJump jump = guard.State<CSJump>();
		Assert.False(jump.HasTargetLedge);
		Assert.True(Vector3.Angle(Vector3.back, guard.transform.forward) < 0.1f);
		Assert.True(ModelAnimation(guard).IsPlaying("jump_forward"));

		Engine.Run(0.3f);
		Assert.Equal(CSJump.Phase.InAir, jump.CurrentPhase);
		Assert.True(guard.transform.position.y > start.y);
		Assert.True(guard.transform.position.z < start.z);

		Engine.Run(1.5f);
		Assert.False(jump.IsActive());
		Assert.Equal(CSJump.JumpTypes.Forward, guard.State<CSLand>().JumpType);
		Assert.Equal(start.y, guard.transform.position.y, 1);
		Assert.True(guard.transform.position.z < start.z - 1f);
	}

	[Fact]
	public void CharacterSpawnedFromItsDefinitionWearsTheHatItsSpawnPointAsksFor()
	{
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
		Serialized<Inventory>(template);
		template.AddComponent<Helmet>();
		template.AddComponent<Character>().IsSpawnerOnlyCharacter = true;

		CharacterModelDefTable models = ScriptableObject.CreateInstance<CharacterModelDefTable>();
		models.Definitions = new CharacterModelDef[]
		{
			new CharacterModelDef { Identifier = "GUARD_MODEL", CharacterTemplate = template, CharacterModel = model, HatModel = cap, AltHatModel = helmetHat },
		};
		PlayerDefTable players = ScriptableObject.CreateInstance<PlayerDefTable>();
		players.Definitions = new PlayerDef[] { new PlayerDef { Identifier = "HERO", Name = "Hero", CharacterModelId = "GUARD_MODEL" } };
		GameObject defs = new GameObject("Definitions");
		defs.SetActive(false);
		defs.AddComponent<DefinitionManager>().DefinitionTables = new DefinitionTable[] { models, players };
		defs.SetActive(true);
		new GameObject("Services").AddComponent<Services>();

		PlayerDef def = PlayerDef.Get("HERO");
		AnimationInfo host = new GameObject("Spawner").AddComponent<AnimationInfo>();
		host.StartCoroutine(CharacterSpawnPool.InitPool(host, def, 1, 2));
		Engine.Run(0.5f);
		Assert.Equal(1, CharacterSpawnPool.GetNumAvailable(def));

		GameObject spawned = def.CreateInstance(new Vector3(3f, 0f, 0f), Quaternion.identity, null, new PlayerDefOverrides { AltHatChance = 1f });
		Character hero = spawned.GetComponent<Character>();
		Assert.Same(def, hero.CharacterDef);
		Assert.True(spawned.GetComponent<Helmet>().enabled);
		Assert.Contains("HelmetHat", hero.Hat.name);
		Assert.Same(CharacterFixup.FindBone(spawned.transform, "head"), hero.Hat.transform.parent);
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
}
