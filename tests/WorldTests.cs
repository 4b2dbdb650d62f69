using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The world: effect pools, the CRT test tool, device FX, excluder volumes, audio layers.
public class WorldTests
{
	public WorldTests()
	{
		Engine.Reset();
	}

	static GameObject Prefab(string name)
	{
		GameObject prefab = new GameObject(name);
		prefab.SetActive(false);
		return prefab;
	}

	// At its limit a gun effect's pool (FIFO) hands back its oldest instance and a hard-limited pool
	// refuses; an object the pool did not make is destroyed instead of pooled.
	[Fact]
	public void PoolsAtTheirLimitReuseTheOldestOrRefuseAndStrayObjectsAreDestroyed()
	{
		GameObject flash = Prefab("Muzzle Flash");
		GunVFXPool.InitPool(flash, 1, 1);
		GameObject first = GunVFXPool.Spawn(flash, Vector3.zero, Quaternion.identity);
		Assert.Same(first, GunVFXPool.Spawn(flash, Vector3.zero, Quaternion.identity));

		GameObject crate = Prefab("Crate");
		VFXPool.InitPool("Crates", crate, 1, 1, PoolLimitType.HardLimit);
		Assert.NotNull(VFXPool.Spawn("Crates", crate, Vector3.zero, Quaternion.identity));
		Assert.Null(VFXPool.Spawn("Crates", crate, Vector3.zero, Quaternion.identity));

		GameObject stray = new GameObject("Stray");
		VFXPool.Despawn("Crates", stray);
		Engine.Frame();
		Assert.True(stray == null);
	}

	// A damage effect that follows its target is despawned when the target is gone; spawned again
	// without a target, it stays where it is put.
	[Fact]
	public void ATrackedDamageEffectGoesWithItsTargetAndComesBackUntracked()
	{
		GameObject sparks = Prefab("Sparks");
		sparks.AddComponent<ParticleSystem>();
		DamageVFXPool.InitPool(sparks, 1, 1);
		GameObject target = new GameObject("Target");
		GameObject effect = DamageVFXPool.Spawn(sparks, Vector3.zero, Quaternion.identity);
		DamageVFXPool.Track(effect, target.transform, Vector3.up, Quaternion.identity);
		target.transform.position = new Vector3(3f, 0f, 0f);
		Engine.Frame();
		Assert.True(effect.transform.position == new Vector3(3f, 1f, 0f));

		Object.Destroy(target);
		Engine.Frame();
		Engine.Frame();
		Assert.False(effect.activeSelf);
		Assert.Same(effect, DamageVFXPool.Spawn(sparks, new Vector3(0f, 0f, 5f), Quaternion.identity));
		Engine.Frame();
		Assert.True(effect.activeSelf);
		Assert.True(effect.transform.position == new Vector3(0f, 0f, 5f));
	}

	// The CRT test tool: K adds its effect to the post camera's screen effects while the camera is
	// off, and the effect is made under the camera when it comes back on.
	[Fact]
	public void KAddsTheCrtEffectUnderThePostCamera()
	{
		// The game's CRT effect is internal to the game assembly.
		GameObject crt = new GameObject("CRT Tweak");
		crt.AddComponent(typeof(ScreenEffect).Assembly.GetType("ScreenEffectCRT_Tweak"));
		GameObject postCamera = new GameObject("Post Effect Camera(Clone)", typeof(Camera), typeof(ScreenEffectManager));
		new GameObject("CRT Test").AddComponent<FX_DragDropCRT>().CRTEffectPrefab = crt.GetComponent<ScreenEffect>();
		Engine.SetKey(KeyCode.K, true);
		Engine.Frame();
		Engine.SetKey(KeyCode.K, false);
		Engine.Run(0.2f);
		Assert.True(postCamera.activeSelf);
		Assert.NotNull(postCamera.transform.Find("CRT Tweak(Clone)"));
	}

	[Fact]
	public void DyingScreenFlickersThenSwitchesItselfOff()
	{
		GameObject device = new GameObject("Computer");
		GameObject screen = new GameObject("Screen", typeof(MeshRenderer));
		screen.transform.parent = device.transform;
		FX_ScreenController controller = screen.AddComponent<FX_ScreenController>();
		controller.deactivateOnFinish = true;

		controller.DeactivateScreen(true);
		Assert.True(controller.IsDeactivationInProgress);
		Engine.Run(0.5f);
		Assert.True(screen.activeSelf);

		Engine.Run(0.6f);
		Assert.False(controller.IsDeactivationInProgress);
		Assert.False(screen.GetComponent<MeshRenderer>().enabled);
		Assert.False(screen.activeSelf);

		// Without the animation the screen goes dark at once, and stays on as an object.
		GameObject plain = new GameObject("Plain Screen", typeof(MeshRenderer));
		FX_ScreenController plainController = plain.AddComponent<FX_ScreenController>();
		plainController.DeactivateScreen(false);
		Assert.False(plain.GetComponent<MeshRenderer>().enabled);
		Assert.False(plainController.IsDeactivationInProgress);
		Assert.True(plain.activeSelf);
	}

	[Fact]
	public void LedsBlinkInTurnAndGoOutWhenTheDeviceDies()
	{
		GameObject device = new GameObject("Safe");
		GameObject a = new GameObject("LED A");
		GameObject b = new GameObject("LED B");
		FX_LightBlinkController leds = device.AddComponent<FX_LightBlinkController>();
		leds.Lights = new GameObject[] { a, b };

		Engine.Run(0.2f);
		Assert.NotEqual(a.activeSelf, b.activeSelf);
		bool aBefore = a.activeSelf;
		Engine.Run(0.5f);
		Assert.NotEqual(aBefore, a.activeSelf);

		leds.DeactivateLights(true);
		Engine.Run(0.5f);
		Assert.NotEqual(a.activeSelf, b.activeSelf);
		Engine.Run(0.6f);
		Assert.False(a.activeSelf);
		Assert.False(b.activeSelf);
		Engine.Run(1f);
		Assert.False(a.activeSelf || b.activeSelf);
	}

	[Fact]
	public void FlickeringLightFadesOutToDark()
	{
		GameObject card = new GameObject("Light Card", typeof(MeshRenderer));
		card.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Glow"));
		card.GetComponent<MeshRenderer>().sharedMaterial.color = Color.white;
		FX_LightFlicker flicker = card.AddComponent<FX_LightFlicker>();

		Engine.Run(0.5f);
		float level = card.GetComponent<MeshRenderer>().material.color.r;
		Assert.InRange(level, flicker.MinIntensity, flicker.MaxIntensity);

		flicker.FadeOut();
		Engine.Run(0.7f);
		Assert.False(card.GetComponent<MeshRenderer>().enabled);
		Assert.Equal(0f, card.GetComponent<MeshRenderer>().material.color.r);
	}

	[Fact]
	public void PlayerInTheExcluderKeepsTheVolumesObjectsOff()
	{
		GameObject fx = new GameObject("Steam");
		GameObject volumeObject = new GameObject("FX Volume", typeof(BoxCollider));
		volumeObject.GetComponent<BoxCollider>().size = new Vector3(10, 10, 10);
		volumeObject.GetComponent<BoxCollider>().isTrigger = true;
		GameObject excluderObject = new GameObject("Excluder", typeof(BoxCollider));
		excluderObject.transform.position = new Vector3(3, 0, 0);
		excluderObject.GetComponent<BoxCollider>().size = new Vector3(2, 10, 10);
		excluderObject.GetComponent<BoxCollider>().isTrigger = true;
		FX_ExcluderVolume excluder = excluderObject.AddComponent<FX_ExcluderVolume>();
		FX_ActivationVolumeExcluder volume = volumeObject.AddComponent<FX_ActivationVolumeExcluder>();
		volume.objectsToActivate = new GameObject[] { fx };
		volume.excluder = excluder;

		GameObject player = new GameObject("Player", typeof(BoxCollider));
		player.transform.position = new Vector3(20, 0, 0);
		player.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
		// Only marks the player; the controller itself needs a whole character.
		player.AddComponent<PlayerController>().enabled = false;

		Engine.Frame();
		Assert.False(fx.activeSelf);

		player.transform.position = new Vector3(-2, 0, 0);
		Engine.Frame();
		Assert.True(fx.activeSelf);

		player.transform.position = new Vector3(3, 0, 0);
		Engine.Frame();
		Assert.True(excluder.IsActive);
		Assert.False(fx.activeSelf);

		player.transform.position = new Vector3(-2, 0, 0);
		Engine.Frame();
		Assert.False(excluder.IsActive);
		Assert.True(fx.activeSelf);
	}

	[Fact]
	public void AudioLayerNamesOfEachSchemeFallInTheSameVolumeGroup()
	{
		AudioLevelsData levels = ScriptableObject.CreateInstance<AudioLevelsData>();
		levels.UpdateVolumeArrays();
		Assert.Equal(10, levels.SFXVolumes.Length);
		Assert.Equal(3, levels.VoiceVolumes.Length);
		Assert.Equal(3, levels.MusicVolumes.Length);

		Assert.Same(levels.SFXVolumes, levels.GetLayerVolumeArray(AudioSetLayers.SFX_9));
		Assert.Same(levels.SFXVolumes, levels.GetLayerVolumeArray(AudioSetLayers.UISFX_1));
		Assert.Same(levels.VoiceVolumes, levels.GetLayerVolumeArray(AudioSetLayers.Voice03));
		Assert.Same(levels.MusicVolumes, levels.GetLayerVolumeArray(AudioSetLayers.Music_1));
		Assert.Equal(AudioSetLayers.SfxElevator, levels.SFXVolumes[levels.GetLayerVolumeArrayIndex(AudioSetLayers.SFX10)].Layer);
		Assert.Equal(AudioSetLayers.VoiceNarrator, levels.VoiceVolumes[levels.GetLayerVolumeArrayIndex(AudioSetLayers.Voice03)].Layer);

		// A resize keeps the volumes of the layers that stay.
		levels.MusicVolumes[2].Volume = 0.25f;
		levels.MusicVolumes = new AudioLayerVolume[] { levels.MusicVolumes[2] };
		levels.UpdateVolumeArrays();
		Assert.Equal(0.25f, levels.MusicVolumes[levels.GetLayerVolumeArrayIndex(AudioSetLayers.MusicAmbience)].Volume);
		Assert.Equal(1f, levels.MusicVolumes[0].Volume);
	}

	internal static GameObject MakeCamera(string name, Vector3 position)
	{
		GameObject camera = new GameObject(name, typeof(Camera));
		camera.transform.position = position;
		return camera;
	}

	// A camera manager as a level has one: made inactive so its prefabs are set before Awake.
	internal static CameraManager CameraManagerWithRig()
	{
		GameObject rigPrefab = Prefab("Camera Rig");
		MakeCamera("Live Camera", Vector3.zero).transform.parent = rigPrefab.transform;
		GameObject postPrefab = Prefab("Post Effect Camera");
		postPrefab.AddComponent<Camera>();
		postPrefab.AddComponent<ScreenEffectManager>();

		GameObject managerObject = new GameObject("Camera Manager");
		managerObject.SetActive(false);
		CameraManager manager = managerObject.AddComponent<CameraManager>();
		manager.CameraPrefab = rigPrefab;
		manager.PostEffectCameraPrefab = postPrefab;
		managerObject.SetActive(true);
		CameraManager.LiveCameraRig.SetActive(true);
		return manager;
	}

	[Fact]
	public void CameraManagerPushesBlendsPopsSwitchesAndResets()
	{
		CameraManagerWithRig();
		GameObject onFoot = MakeCamera("On Foot", new Vector3(0, 0, -10));
		GameObject cutscene = MakeCamera("Cutscene", new Vector3(10, 0, -10));
		GameObject other = MakeCamera("Other", new Vector3(-4, 3, -10));
		Transform rig = CameraManager.LiveCameraRig.transform;
		// A level that is not a mobile one sets only the desktop prefabs.
		Assert.Equal("Camera Rig(Clone)", rig.name);

		CameraManager.Push(onFoot, CameraManager.BlendLayers.Base, CameraManager.BlendModes.Cut, 0f);
		Engine.Frame();
		Assert.True(rig.position == onFoot.transform.position);
		Assert.False(onFoot.GetComponent<Camera>().enabled);

		// A Script camera blends in over the duration, then holds.
		CameraManager.Push(cutscene, CameraManager.BlendLayers.Script, CameraManager.BlendModes.Slerp, 1f);
		Engine.Run(0.5f);
		Assert.True(CameraManager.IsBlending);
		Assert.InRange(rig.position.x, 0.5f, 9.5f);
		Engine.Run(0.7f);
		Assert.True(rig.position == cutscene.transform.position);
		Assert.Same(cutscene, CameraManager.ActiveCameraObject);

		// Popping the Script layer goes back to the Base camera.
		CameraManager.Pop(CameraManager.BlendLayers.Script, CameraManager.BlendModes.Cut, 0f);
		Engine.Frame();
		Assert.True(rig.position == onFoot.transform.position);

		CameraManager.Switch(other, CameraManager.BlendLayers.Base, CameraManager.BlendModes.Cut, 0f);
		Engine.Frame();
		Assert.True(rig.position == other.transform.position);

		CameraManager.Reset(CameraManager.BlendLayers.Base, CameraManager.BlendModes.Cut, 0f);
		Engine.Frame();
		Assert.Null(CameraManager.ActiveCameraObject);
	}

	[Fact]
	public void DramaTimeRampsTheTimeScaleAndAPauseHoldsItsQueue()
	{
		DramaTime drama = DramaTime.instance;
		Engine.Frame();

		drama.ShiftTimeScale(0.5f, 1f);
		Engine.Frame(0.5f);
		Assert.Equal(0.75f, Time.timeScale, 2);
		Engine.Frame(0.6f);
		Assert.Equal(0.5f, Time.timeScale);

		// A moment queued for 1 s later waits out a pause of 2 s.
		drama.QueueShiftTimeScale(1f, 1f, 0f);
		drama.Pause();
		Assert.Equal(0f, Time.timeScale);
		Engine.Frame(2f);
		drama.Unpause();
		Assert.Equal(0.5f, Time.timeScale);
		Engine.Frame(0.5f);
		Assert.Equal(0.5f, Time.timeScale);
		Engine.Frame(0.6f);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void SoundSetPlaysOnItsEmitterWithinItsInstanceLimit()
	{
		new GameObject("Audio Set Manager").AddComponent<AudioSetManager>();
		AudioClip clip = AudioClip.Create("Gunshot", 44100, 1, 44100, true, false);
		AudioSet shot = ScriptableObject.CreateInstance<AudioSet>();
		shot.name = "Gunshot";
		shot.Clips = new AudioClip[] { clip };
		shot.Layer = AudioSetLayers.SfxWeapons;
		shot.InstanceLimit = 1;
		shot.InstanceLimitMode = InstanceLimitModes.PreventNew;
		GameObject guard = new GameObject("Guard");

		AudioSetInstance first = shot.Play(guard);
		Assert.Same(clip, first.Source.clip);
		Assert.True(first.Source.isPlaying);
		Assert.True(shot.IsPlaying);
		Assert.Null(shot.Play(guard));

		// Replacing the oldest stops it and plays again.
		shot.InstanceLimitMode = InstanceLimitModes.ReplaceOldest;
		AudioSetInstance second = shot.Play(guard);
		Assert.NotNull(second);
		Assert.True(second.Source.isPlaying);
		Engine.Frame();
		Assert.Equal(1, AudioSetManager.Instance.GetActiveCount(shot));
	}

	[Fact]
	public void SparkSetsOffAStuckExplosiveItLandsIn()
	{
		GameObject gel = new GameObject("Explosive Gel", typeof(SphereCollider));
		Bullet bullet = gel.AddComponent<Bullet>();
		bullet.Damage = new DamageInfo[0];
		bullet.DeathEffects = new GameObject[0];
		SparksIgnite ignite = gel.AddComponent<SparksIgnite>();
		ignite.enabled = false;
		GameObject shooter = new GameObject("Shooter");
		Engine.Frame();

		// Flying (not stuck) gel does not listen; a stuck one only to sparks inside it.
		Sparks.Spark(Vector3.zero, shooter);
		ignite.enabled = true;
		Sparks.Spark(new Vector3(3, 0, 0), shooter);
		Engine.Frame();
		Assert.False(gel == null);

		Sparks.Spark(new Vector3(0.2f, 0, 0), shooter);
		Assert.Same(shooter, bullet.Instigator);
		Engine.Frame();
		Assert.True(gel == null);
	}

	[Fact]
	public void ActivationVolumeSwitchesItsRoomOffWhenThePlayerLeavesAndOnWhenBack()
	{
		PmaActionTests.BootToFrontend();
		GameObject room = new GameObject("Room", typeof(BoxCollider));
		room.GetComponent<BoxCollider>().size = new Vector3(10, 10, 10);
		room.GetComponent<BoxCollider>().isTrigger = true;
		room.AddComponent<ActivationVolume>();
		GameObject lamp = new GameObject("Lamp", typeof(MeshRenderer));
		lamp.isStatic = true;
		lamp.transform.position = new Vector3(2, 0, 0);
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		player.AddComponent<PlayerController>().enabled = false;
		new GameObject("Activation").AddComponent<ActivationVolumeManager>();
		Engine.Frame();
		MeshRenderer lampRenderer = lamp.GetComponent<MeshRenderer>();
		Assert.True(lampRenderer.enabled);

		// The exit waits for four frames outside, so a short step out does nothing.
		player.transform.position = new Vector3(30, 0, 0);
		Engine.Frame();
		Engine.Frame();
		Assert.True(lampRenderer.enabled);
		Engine.Frame();
		Engine.Frame();
		Engine.Frame();
		Assert.False(lampRenderer.enabled);

		player.transform.position = Vector3.zero;
		Engine.Frame();
		Assert.True(lampRenderer.enabled);
	}

	static AssemblyMetadata Metadata(string name, Bounds bounds, params AssemblyMetadata.Door[] doors)
	{
		AssemblyMetadata metadata = ScriptableObject.CreateInstance<AssemblyMetadata>();
		metadata.name = name;
		metadata.LocalBounds = bounds;
		metadata.InternalBounds = bounds;
		metadata.Doors = doors;
		return metadata;
	}

	// A baked room: art of the given width from x = 0 and one design variant with its doors.
	internal static BakedAssemblyDef Room(string id, string assemblyId, float width, AssemblyTag tag, params AssemblyMetadata.Door[] doors)
	{
		Bounds bounds = new Bounds(new Vector3(width / 2, 2, 0), new Vector3(width, 4, 6));
		BakedAssemblyDef def = new BakedAssemblyDef { Identifier = id, ArtMetadata = Metadata(id + "_Art", bounds), BakedLevelPath = "Assets/Baked/" + id + ".unity" };
		def.BakedResources = ScriptableObject.CreateInstance<BakedAssemblyResources>();
		def.Variants = new[] { new BakedAssemblyDef.DesignVariant { Name = "Main", AssemblyId = assemblyId, TagSet = new[] { tag }, DesMetadata = Metadata(id + "_Des", bounds, doors) } };
		return def;
	}

	// The baked level of a room: a reference to its baked prefab, which holds the art and the design
	// parts (as the bake makes them); fit, when given, adds to the design part.
	internal static void BuildBakedLevel(BakedAssemblyDef def, System.Action<GameObject> fit = null)
	{
		GameObject prefab = Prefab(def.Identifier + "_Baked");
		GameObject artChild = new GameObject("Art");
		artChild.AddComponent<AssemblyInstance>().Assembly = def.ArtMetadata;
		artChild.transform.parent = prefab.transform;
		GameObject designChild = new GameObject("Design");
		designChild.AddComponent<AssemblyInstance>().Assembly = def.Variants[0].DesMetadata;
		designChild.transform.parent = prefab.transform;
		if (fit != null)
		{
			fit(designChild);
		}
		BakedAssemblyPrefabReference reference = new GameObject("Prefab Reference").AddComponent<BakedAssemblyPrefabReference>();
		reference.BakedIdentifier = def.Identifier;
		reference.BakedPrefab = prefab;
	}

	internal static AssemblyMetadata.Door Door(float x, float facing)
	{
		return new AssemblyMetadata.Door { Position = new Vector3(x, 0, 0), Forwards = new Vector3(facing, 0, 0) };
	}

	[Fact]
	public void ProceduralLevelPlacesTheRecipesRoomsDoorToDoorAndStartsTheLevel()
	{
		LevelDef mission = new LevelDef
		{
			Identifier = "PROC_1", SceneFile = "Procedural",
			Goals = new[] { new LevelDef.GoalData { GoalType = "LevelGoalPlayerAction", Parameter = "Jump" } },
		};
		PmaActionTests.BootToFrontend(mission);
		BakedAssemblyDefTable baked = ScriptableObject.CreateInstance<BakedAssemblyDefTable>();
		baked.Definitions = new[]
		{
			Room("ROOM_START_A", "AA", 10, AssemblyTag.Start, Door(10, -1)),
			Room("ROOM_START_B", "AB", 6, AssemblyTag.Start, Door(6, -1)),
			Room("ROOM_END", "AC", 8, AssemblyTag.End, Door(0, 1)),
		};
		RecipeDefTable recipes = ScriptableObject.CreateInstance<RecipeDefTable>();
		recipes.Definitions = new[]
		{
			new RecipeDef { Identifier = "RECIPE_SHORT", Rules = new[] { new RecipeDef.Rule { RequiredTags = new[] { AssemblyTag.Start } }, new RecipeDef.Rule { RequiredTags = new[] { AssemblyTag.End } } } },
		};
		DefinitionManager.Instance.AddTable(recipes);
		foreach (BakedAssemblyDef def in baked.Definitions)
		{
			Engine.Scenes.Add(System.IO.Path.GetFileNameWithoutExtension(def.BakedLevelPath));
		}
		Engine.Scenes.AddRange(CharacterSpawnManager.CharacterAssetLevels);
		List<string> built = new List<string>();
		Engine.SceneBuilder = name =>
		{
			built.Add(name);
			if (name == "Procedural")
			{
				new GameObject("A*").AddComponent<AstarPath>();
				new GameObject("Audio Set Manager").AddComponent<AudioSetManager>();
				new GameObject("Activation").AddComponent<ActivationVolumeManager>();
				GameObject director = new GameObject("Procedural Level Manager");
				director.SetActive(false);
				ProceduralLevelManager manager = director.AddComponent<ProceduralLevelManager>();
				manager.AssemblyDefinitions = baked;
				manager.RecipeIdentifier = "RECIPE_SHORT";
				// The seed kept (0) and no memory of rooms seen in earlier levels: the layout is the seed's.
				manager.RandomizeSeed = false;
				manager.UseSeenAssemblies = false;
				director.SetActive(true);
			}
			else if (baked.LookupDefinition(name) != null)
			{
				BuildBakedLevel(baked.LookupDefinition(name));
			}
		};
		List<LevelFlowEventArgs> starts = new List<LevelFlowEventArgs>();
		LevelFlow.Instance.LevelStartEvent += (sender, args) => starts.Add(args);

		LevelFlow.Instance.LoadLevel(mission);
		Engine.Run(5f);

		ProceduralLevelManager level = ProceduralLevelManager.instance;
		Assert.True(level.IsLevelSpawned);
		Assert.Equal(LevelFlowStates.Active, LevelFlow.Instance.State);
		Assert.Single(starts);
		Assert.Equal(LevelGoalPlayerAction.Actions.Jump, LevelGoalManager.Instance.FindGoal<LevelGoalPlayerAction>().Action);

		// A start room, then the end room with its left door on the start room's right door.
		ProceduralLevelManager.SpawnedAssembly[] rooms = level.GetSpawnedAssemblies();
		Assert.Equal(2, rooms.Length);
		Assert.Equal("ROOM_END", rooms[1].definition.Identifier);
		float startWidth = rooms[0].definition.Identifier == "ROOM_START_A" ? 10 : 6;
		Assert.Equal(new Vector3(startWidth, 0, 0), rooms[1].location);
		Assert.Equal(new Vector3(startWidth, 0, 0), rooms[1].root.transform.position);
		Assert.True(rooms[1].root.activeSelf);
		Assert.NotNull(rooms[1].root.transform.Find("Design(Clone)"));
		Assert.Contains(rooms[0].definition.Identifier, built);
		Assert.Contains(rooms[1].activation[0].GetComponent<ActivationVolume>(), rooms[0].activation[0].GetComponent<ActivationVolume>().ChildVolumes);

		// The same seed builds the same level again.
		string levelId = level.CurrentLevelId;
		LevelFlow.Instance.LoadLevel(mission);
		Engine.Run(5f);
		Assert.Equal(levelId, ProceduralLevelManager.instance.CurrentLevelId);
		Assert.True(ProceduralLevelManager.instance.IsLevelSpawned);
	}

	// A guard's pool template as its CharacterModelDef names it: the character with its Senses and AIController.
	internal static AIDef GuardDefinition()
	{
		CharacterAnimSet set = ScriptableObject.CreateInstance<CharacterAnimSet>();
		set.Name = "unarmed";
		set.Clips = new AnimationClip[] { new AnimationClip { name = "idle", length = 1f, wrapMode = WrapMode.Loop } };
		GameObject model = Prefab("GuardModel");
		model.AddComponent<Animation>();
		model.AddComponent<CharacterModelData>().AnimationSets = new CharacterAnimSet[] { set };
		new GameObject("head").transform.parent = model.transform;
		GameObject template = Prefab("GuardTemplate");
		template.AddComponent<AnimationInfo>();
		template.AddComponent<RootMotion>();
		template.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
		template.AddComponent<CharacterAnim>().AnimationSets = new CharacterAnimSet[] { set };
		template.AddComponent<Health>();
		template.AddComponent<Inventory>();
		template.AddComponent<Team>().TeamNumber = 1;
		template.AddComponent<Character>().IsSpawnerOnlyCharacter = true;
		template.AddComponent<Senses>();
		template.AddComponent<AIController>();

		CharacterModelDefTable models = ScriptableObject.CreateInstance<CharacterModelDefTable>();
		models.Definitions = new[] { new CharacterModelDef { Identifier = "GUARD_MODEL", CharacterTemplate = template, CharacterModel = model } };
		AIDefTable guards = ScriptableObject.CreateInstance<AIDefTable>();
		guards.Definitions = new[] { new AIDef { Identifier = "SOV_Guard_01", Name = "Guard", CharacterModelId = "GUARD_MODEL", InitialHealth = 100 } };
		DifficultyDefTable difficulty = ScriptableObject.CreateInstance<DifficultyDefTable>();
		difficulty.Definitions = new[] { new DifficultyDef { Identifier = "DIFF_SPAWN", DifficultyAttribute = DifficultyDef.DifficultyDefType.EnemySpawnPercent, InitialValue = 1, LevelIncrements = new float[1] } };
		VOSettingsDefTable vo = ScriptableObject.CreateInstance<VOSettingsDefTable>();
		vo.Definitions = new VOSettingsDef[] { new VOSettingsDef { Identifier = "VO_SETTINGS" } };
		FightScalingDefTable fights = ScriptableObject.CreateInstance<FightScalingDefTable>();
		fights.Definitions = new FightScalingDef[] { new FightScalingDef { Identifier = "FIGHT_1", AttackPhaseMinAttackers = 1, AttackPhaseMaxAttackers = 2, PausePhaseLengthMin = 1f, PausePhaseLengthMax = 2f } };
		foreach (DefinitionTable table in new DefinitionTable[] { models, guards, difficulty, vo, fights })
		{
			DefinitionManager.Instance.AddTable(table);
		}
		return AIDef.Get("SOV_Guard_01");
	}

	[Fact]
	public void SpawnGroupSpawnsGuardsFromThePoolThatLeaveWithThePlayerAndComeBackWhereTheyWere()
	{
		// The pool's spawned count is static; the game clears it at level start.
		CharacterSpawnPool.Reset();
		PmaActionTests.BootToFrontend();
		new GameObject("Services").AddComponent<Services>();
		new GameObject("AIManager").AddComponent<AIManager>();
		AIDef guard = GuardDefinition();
		new GameObject("Difficulty").AddComponent<DifficultyManager>();
		new GameObject("Character Spawn Manager").AddComponent<CharacterSpawnManager>().SpawnCaps = new int[0];
		AnimationInfo host = new GameObject("Pool Host").AddComponent<AnimationInfo>();
		host.StartCoroutine(CharacterSpawnPool.InitPool(host, guard, 2, 2));
		Engine.Run(0.5f);

		GameObject floor = new GameObject("Floor");
		floor.transform.position = new Vector3(0, -0.5f, 0);
		floor.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);

		// A room with a group of two enemy clusters, one spawn point each.
		GameObject room = new GameObject("Room", typeof(BoxCollider));
		room.GetComponent<BoxCollider>().size = new Vector3(20, 10, 10);
		room.GetComponent<BoxCollider>().isTrigger = true;
		room.AddComponent<ActivationVolume>();
		GameObject groupObject = new GameObject("Group 1");
		groupObject.isStatic = true;
		groupObject.SetActive(false);
		CharacterSpawnPoint[] points = new CharacterSpawnPoint[2];
		for (int i = 0; i < 2; ++i)
		{
			GameObject enemy = new GameObject("Enemy " + i);
			enemy.transform.parent = groupObject.transform;
			GameObject pointObject = new GameObject("Spawner " + i);
			pointObject.transform.parent = enemy.transform;
			pointObject.transform.position = new Vector3(-4 + 8 * i, 0, 0);
			// Facing along the level, so the guard moves in its plane.
			pointObject.transform.rotation = Quaternion.Euler(0, 90, 0);
			pointObject.isStatic = true;
			points[i] = pointObject.AddComponent<CharacterSpawnPoint>();
			points[i].OverrideDefaultSpawnSelection = true;
			points[i].SpawnDefinitions = new[] { new CharacterSpawnPoint.SpawnData { SpawnDefinitionId = "SOV_Guard_01", Ratio = 1 } };
		}
		SpawnPointGroup group = groupObject.AddComponent<SpawnPointGroup>();
		group.OverrideMinMax = true;
		group.MinNumToSpawn = 2;
		group.MaxNumToSpawn = 2;
		groupObject.SetActive(true);
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		player.AddComponent<PlayerController>().enabled = false;
		new GameObject("Activation").AddComponent<ActivationVolumeManager>();
		Engine.Frame();

		// The level's first spawn: each cluster's point is queued and spawned a little apart.
		group.Spawn();
		Engine.Run(0.5f);
		Assert.Equal(2, group.NumSpawned);
		Assert.Equal(2, CharacterSpawnPool.NumCurrentlySpawnedCharacters);
		GameObject first = points[0].LastSpawn;
		Assert.Same(guard, first.GetComponent<Character>().CharacterDef);
		Assert.Same(points[0], first.GetComponent<AIController>().SourceSpawnPoint);
		Assert.True(first.transform.position == new Vector3(-4, 0, 0));

		// The guard walks along the level; the player leaves: the guards go back to the pool, the
		// points keep where they were.
		first.transform.position = new Vector3(-2, 0, 0);
		first.GetComponent<Health>().Heal(-60f);
		player.transform.position = new Vector3(40, 0, 0);
		Engine.Run(0.3f);
		Assert.Equal(0, CharacterSpawnPool.NumCurrentlySpawnedCharacters);
		Assert.True(points[0].HasDespawned);
		Assert.False(points[0].gameObject.activeSelf);

		// Back in: each point respawns the guard it recorded, where it was.
		player.transform.position = Vector3.zero;
		Engine.Run(0.5f);
		Assert.Equal(2, CharacterSpawnPool.NumCurrentlySpawnedCharacters);
		Assert.False(points[0].HasDespawned);
		Assert.True(points[0].LastSpawn.activeInHierarchy);
		Assert.Same(points[0], points[0].LastSpawn.GetComponent<AIController>().SourceSpawnPoint);
		Assert.True(points[0].LastSpawn.transform.position == new Vector3(-2, 0, 0));
		Assert.True(points[1].LastSpawn.transform.position == new Vector3(4, 0, 0));
		// The hurt guard comes back hurt; the other guards of its kind are not.
		Assert.Equal(40f, points[0].LastSpawn.GetComponent<Health>().CurrentHealth);
		Assert.Equal(100f, points[1].LastSpawn.GetComponent<Health>().CurrentHealth);
		Assert.Equal(100f, guard.InitialHealth);
	}

	[Fact]
	public void PlayerInteractsWithATrappedSafe_CuttingAGoodWireDefusesItAndHandsTheLoot()
	{
		PlayerController controller = CharacterTests.MakePlayer(Vector3.zero);
		Character player = controller.GetComponent<Character>();
		TrapMenu menu = ((GameObject)Object.Instantiate(Resources.Load<GameObject>("UI/Elements/Mission/TrapMenu"))).GetComponent<TrapMenu>();
		GameObject safe = CharacterTests.InteractionZone("Safe", new Vector3(0f, 1f, 0.5f));
		Inventory drawer = safe.AddComponent<Inventory>();
		drawer.Add(new GameObject("Money").AddComponent<InventoryItem>(), Inventory.AddModes.Initial);
		safe.AddComponent<Searchable>();
		Trap trap = safe.AddComponent<Trap>();
		trap.IsTrapActive = true;
		safe.AddComponent<InteractionVolume>();
		Engine.Run(0.2f);

		// The interact key opens the defuse menu instead of searching.
		CharacterTests.Tap(KeyCode.E);
		Engine.Frame();
		Assert.True(trap.IsInteracting);
		Assert.True(menu.IsDisplayed);
		Assert.NotNull(drawer.GetItem("Money"));

		// Any wire but the bad one defuses: the trap is off and the safe's loot goes to the player.
		int bad = (int)typeof(TrapMenu).GetField("mBadWire", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu);
		UICamera.Tap(menu.transform.Find(bad == 0 ? "GreenButton" : "RedButton").gameObject);
		Engine.Run(0.3f);
		Assert.True(trap.IsDefused);
		Assert.False(trap.IsTrapActive);
		Assert.False(trap.IsInteracting);
		Assert.False(menu.IsDisplayed);
		Assert.NotNull(player.GetComponent<Inventory>().GetItem("Money"));
		Assert.Null(drawer.GetItem("Money"));
	}

	// A mission as the game reaches one: the host's boot scene, run to the main menu with the backend
	// stand-in on 127.0.0.1, then Play into the tutorial. Printed on the screen: session's output.
	sealed class HostMission : System.IDisposable
	{
		public readonly System.IO.StringWriter Shown = new System.IO.StringWriter();
		public readonly Session Session;
		readonly Server.GameServer server;

		public HostMission(System.Action beforePlay = null, System.Action beforeBoot = null)
		{
			server = BootTests.StartServer();
			if (beforeBoot != null)
			{
				beforeBoot();
			}
			Session = BootTests.BootHost(server, Shown);
			Session.Run("wait 6");
			if (beforePlay != null)
			{
				beforePlay();
			}
			Session.Run("tap Play");
			Session.Run("wait 5");
			Player = GameObject.FindGameObjectWithTag("Player").GetComponent<Inventory>();
		}

		public Inventory Player { get; private set; }

		// What the screen showed since the mark.
		public string Since(int mark)
		{
			return Shown.ToString().Substring(mark);
		}

		public void Dispose()
		{
			BootTests.StopHost(server);
		}
	}

	static T Item<T>(string name) where T : InventoryItem
	{
		return new GameObject(name).AddComponent<T>();
	}

	// Something picked up in a mission shows its name on one line (money with the sum it adds).
	[Fact]
	public void AnItemThePlayerPicksUpInAMissionShowsThePickupPopupWithItsName()
	{
		using (HostMission mission = new HostMission())
		{
			InventoryItem item = Item<InventoryItem>("Shotgun");
			item.StringIdDisplayName = "ITEM_SHOTGUN_NAME";
			mission.Player.Add(item);
			mission.Session.Run("wait 0.5");
			Assert.Contains("panel PickupPopup: SHOTGUN\n", mission.Shown.ToString());
			Assert.True(GameObject.Find("PickupPopup/Layout 1 Line").activeSelf);

			// It goes after its time, and the next one follows.
			int mark = mission.Shown.ToString().Length;
			MoneyPickup cash = Item<MoneyPickup>("Cash");
			cash.StringIdDisplayName = "ITEM_MONEY_NAME";
			cash.CollectableCount = 250;
			mission.Player.Add(cash);
			mission.Session.Run("wait 1");
			Assert.DoesNotContain("CASH", mission.Since(mark));
			mission.Session.Run("wait 3.5");
			Assert.Contains("panel PickupPopup: CASH | +$250 | ", mission.Since(mark));
		}
	}

	// The last piece of a file: the popup names the piece and counts the set up to complete, then
	// turns to the completed set.
	[Fact]
	public void TheLastPieceOfAFileThePlayerPicksUpCountsItsSetThenShowsTheSetComplete()
	{
		using (HostMission mission = new HostMission(() => HelpEventsModel.Instance.SetAsShown(HelpEvents.PlayerDossier)))
		{
			CollectableFilePickup piece = Item<CollectableFilePickup>("File");
			piece.DefaultDefinitionId = "DOSSIER_RIVAL_PART_1";
			piece.StringIdDisplayName = "DOSSIER_RIVAL_NAME";
			mission.Player.Add(piece);
			mission.Session.Run("wait 0.3");
			Assert.Contains("panel PickupPopup: DOSSIERS | The Rival | 0/1", mission.Shown.ToString());
			mission.Session.Run("wait 0.6");
			Assert.Contains("panel PickupPopup: DOSSIERS | The Rival | 1/1", mission.Shown.ToString());
			mission.Session.Run("wait 1.5");
			Assert.Contains("panel PickupPopup: COMPLETE | The Rival", mission.Shown.ToString());
			Transform popup = DMUIManager.instance.GetElement("Mission/HUD/PickupPopup").transform;
			Assert.False(popup.Find("Layout 2 Lines").gameObject.activeSelf);
			Assert.True(popup.Find("Layout 2 Lines Complete").gameObject.activeSelf);
			mission.Session.Run("wait 3.5");
			Assert.False(popup.gameObject.activeSelf);
		}
	}

	// A launch data piece goes past the queue: its banner opens at once.
	[Fact]
	public void ALaunchDataPieceThePlayerPicksUpShowsTheLaunchPlanBanner()
	{
		using (HostMission mission = new HostMission())
		{
			mission.Player.Add(InventoryItemDef.Get("LAUNCH_PLAN_1_PART_1").CreateInstance().GetComponent<InventoryItem>());
			mission.Session.Step();
			Assert.Contains("panel LaunchPlanBanner: LAUNCH DATA COLLECTED", mission.Shown.ToString());
			Assert.True(DMUIManager.instance.IsShowing("Mission/HUD/LaunchPlanBanner"));
			mission.Session.Run("wait 3.5");
			Assert.False(DMUIManager.instance.IsShowing("Mission/HUD/LaunchPlanBanner"));
		}
	}

	// The passport on the rival's corpse (a money pickup) names the rival, says it is retrieved and the money it adds.
	[Fact]
	public void TheRivalsPassportThePlayerTakesShowsTheRivalLootPopup()
	{
		using (HostMission mission = new HostMission(() =>
		{
			GameStateManager.passportsModel.SetBeatRival("rival", "Viper", 900);
			// Not the help on the rival's body, which would pause the mission.
			Configuration.SetEnabled(Configuration.Features.DisableHelpDialogs, true);
		}))
		{
			mission.Player.Add(InventoryItemDef.Get("PASSPORT_PICKUP_01").CreateInstance().GetComponent<InventoryItem>());
			mission.Session.Run("wait 0.5");
			Assert.Contains("panel RivalLootPopup: Viper | Passport retrieved | +$500", mission.Shown.ToString());
			Assert.Null(GameObject.Find("PickupPopup"));
		}
	}

	// The first time in a mission the score passes the rival's, the HUD says so with the rival's name.
	[Fact]
	public void PassingTheRivalsScoreInAMissionShowsTheRivalPopup()
	{
		RivalManager.RivalData rival = new RivalManager.RivalData { userId = "rival", username = "viper", displayName = "Viper", score = 50 };
		using (HostMission mission = new HostMission(() => GameStateManager.scoreModel.UpdateRival(rival)))
		{
			GameStateManager.statsModel.AddEvent(StatsEventTypes.EnemyKilled, 1, new GameObject("Guard"));
			mission.Session.Run("wait 0.5");
			Assert.Contains("panel RivalPopup: RIVAL BEATEN Viper", mission.Shown.ToString());
			// Then the callout layout, with the same words.
			Transform popup = DMUIManager.instance.GetElement("Mission/HUD/RivalPopup").transform;
			mission.Session.Run("wait 0.5");
			Assert.True(popup.Find("Layout Complete").gameObject.activeSelf);
			Assert.False(popup.Find("Layout Base").gameObject.activeSelf);
			Assert.Equal("RIVAL BEATEN\nViper", popup.Find("Layout Complete/C Label").GetComponent<UILabel>().text);
			mission.Session.Run("wait 3");
			Assert.False(popup.gameObject.activeSelf);
		}
	}

	// A help of the crawl type types its message out on the mission's screen, then goes.
	[Fact]
	public void ACrawlHelpTypesItsMessageOutThenGoes()
	{
		using (HostMission mission = new HostMission())
		{
			HelpDef crawl = new HelpDef { Identifier = "HELP_CRAWL", Type = HelpDef.HelpType.Crawl, Message = "HELP_DIALOG_GAME_WEAPONS_01_MESSAGE" };
			Assert.True(SingletonMonoBehaviour<HelpManager>.instance.Show(crawl));
			mission.Session.Run("wait 1.6");
			Assert.Contains("panel CrawlPopup: You are c", mission.Shown.ToString());
			Assert.DoesNotContain("weapon.", mission.Shown.ToString());
			mission.Session.Run("wait 4");
			Assert.Contains("panel CrawlPopup: You are carrying more than one weapon.", mission.Shown.ToString());
			mission.Session.Run("wait 1.2");
			Assert.Null(GameObject.Find("CrawlPopup"));
		}
	}

	// In Japanese the crawl is the Japanese view (of its own font).
	[Fact]
	public void ACrawlInJapaneseTypesItsMessageInTheJapaneseView()
	{
		using (HostMission mission = new HostMission())
		{
			StringTable.Instance.Language = SystemLanguage.Japanese;
			HelpDef crawl = new HelpDef { Identifier = "HELP_CRAWL", Type = HelpDef.HelpType.Crawl, Message = "SPLASH_SCREEN_PROCEDURAL" };
			Assert.True(SingletonMonoBehaviour<HelpManager>.instance.Show(crawl));
			mission.Session.Run("wait 5");
			Assert.Contains("panel CrawlPopup_JAP: ミッションはプレイするたびに部屋の組み合わせから新しく作られます。", mission.Shown.ToString());
			Assert.DoesNotContain("panel CrawlPopup:", mission.Shown.ToString());
		}
	}

	// Full threat in a mission starts the launch countdown, whose shipped help crawls over the HUD.
	[Fact]
	public void FullThreatCrawlsItsHelpOverTheHud()
	{
		using (HostMission mission = new HostMission())
		{
			Object.FindObjectOfType<ThreatMeter>().CurrentThreatValue = 5;
			mission.Session.Run("wait 10");
			Assert.Contains("panel CrawlPopup: The launch countdown has started. Finish the mission before it reaches zero.", mission.Shown.ToString());
			Assert.Contains("LAUNCH COUNTDOWN", mission.Shown.ToString());
		}
	}
}
