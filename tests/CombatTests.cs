/*
 * Builds small scenes from the game's own components by hand, runs the engine frame by frame with
 * Engine.Frame and Engine.Run, and checks the health, inventory, ammo, threat and money that
 * result. The static helpers make the pieces: a player, trigger pickups, a shootable guard, an
 * instant-hit gun, definition tables and a disabled game-state manager. Tests that look up
 * definitions or read the game-state models must create those two managers first, since
 * SetInstance is what registers them. Pickups and checkpoints act only when WalkTo places the
 * player inside their trigger and a frame runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Damage and death, pickups, guns and ammo, checkpoints and buying with in-game money, through the
// game's components joined as a level joins them.
public class CombatTests
{
	/// <summary>
	/// Every test starts from a reset engine with one frame already run, so nothing made by an
	/// earlier test is left in the world.
	/// </summary>
	public CombatTests()
	{
		Engine.Reset();
		Engine.Frame();
	}

	// The player as the pickups and checkpoints see it: tagged Player, moved by a CharacterController.
	static GameObject MakePlayer()
	{
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		// The start at x = -20 is away from every pickup (x = 5 or 30) and the checkpoint (x =
		// 10), so nothing triggers until WalkTo moves the player; the checkpoint test also reads
		// this point back as the first respawn point.
		player.transform.position = new Vector3(-20, 0, 0);
		player.AddComponent<CharacterController>();
		player.AddComponent<Health>();
		player.AddComponent<Inventory>();
		return player;
	}

	/// <summary>
	/// Sets the position directly rather than moving through the CharacterController, then runs one
	/// frame for the triggers at the new spot; tests that then check pickup == null run one more
	/// frame so the pickup's Destroy has taken effect.
	/// </summary>
	static void WalkTo(GameObject player, Vector3 position)
	{
		player.transform.position = position;
		Engine.Frame();
	}

	static T MakePickup<T>(Vector3 position) where T : InventoryItem
	{
		GameObject pickup = new GameObject(typeof(T).Name);
		pickup.transform.position = position;
		// A trigger collider, so the player passes into the pickup instead of colliding with it.
		pickup.AddComponent<BoxCollider>().isTrigger = true;
		return pickup.AddComponent<T>();
	}

	// A guard standing at z = 10 whose body the guns' damage raycast can hit.
	static Health MakeTarget()
	{
		GameObject target = new GameObject("Guard");
		target.layer = LayerMask.NameToLayer("Character");
		target.transform.position = new Vector3(0, 0, 10);
		target.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
		Health health = target.AddComponent<Health>();
		DamageTargets targets = target.AddComponent<DamageTargets>();
		GameObject body = new GameObject("Body");
		body.transform.parent = target.transform;
		body.transform.localPosition = Vector3.zero;
		DMBoundsCube cube = body.AddComponent<DMBoundsCube>();
		cube.BoundsSize = new Vector3(1, 2, 1);
		// The only damage target is the 1 x 2 x 1 "Body" box centred on the guard, matching the
		// collider's size, so a shot straight down +z from the origin lands on it.
		DamageTargets.TargetData data = new DamageTargets.TargetData();
		data.TargetName = "Body";
		data.TargetBounds = cube;
		targets.Targets = new DamageTargets.TargetData[] { data };
		return health;
	}

	// An instant-hit pistol that always hits, held by a shooter at the origin looking down +z.
	static Gun MakeGun(float damage)
	{
		GameObject shooter = new GameObject("Shooter");
		Gun gun = new GameObject("Pistol").AddComponent<Gun>();
		gun.Owner = shooter;
		gun.IsInstantHit = true;
		gun.IsSilenced = true;
		// No delay between shots, so FireAndWait can fire once per frame.
		gun.RateOfFire = 0;
		// A clip of 3 is what the ammo tests count on: a store of 4 fills the clip and keeps 1, a
		// store of 10 covers exactly three shots.
		gun.ClipSize = 3;
		gun.ReloadTime = 1;
		gun.AmmoType = AmmoTypes.Pistol;
		gun.Accuracy.Accuracy = 1;
		gun.Damage = new DamageInfo[] { new DamageInfo(DamageInfo.DamageTypes.Bullet, damage) };
		return gun;
	}

	static bool FireAndWait(Gun gun)
	{
		// The tests treat Fire's result as whether the shot went off and hit: true on a hit, false
		// once the clip is empty.
		bool hit = gun.Fire(Vector3.forward);
		Engine.Frame();
		return hit;
	}

	static DefinitionManager MakeDefinitions(params DefinitionTable[] tables)
	{
		DefinitionManager definitions = new GameObject("Definitions").AddComponent<DefinitionManager>();
		// Registering it first lets later lookups such as InventoryItemDef.Get find the tables
		// added below; with no tables it is still the registered manager, only empty.
		definitions.SetInstance();
		foreach (DefinitionTable table in tables)
		{
			definitions.AddTable(table);
		}
		return definitions;
	}

	static GameStateManager MakeGameState()
	{
		// The models only: its Start would connect to the game's server.
		GameStateManager gameState = new GameObject("GameStateManager").AddComponent<GameStateManager>();
		gameState.SetInstance();
		// A disabled component gets no Start from the engine, so only the static models are used.
		gameState.enabled = false;
		return gameState;
	}

	static GunDef MakeGunDef(string id)
	{
		GameObject template = new GameObject(id + " template");
		// The template stays inactive, and the weapon pickup test checks that the gun made from it
		// is inactive in the inventory as well.
		template.SetActive(false);
		template.AddComponent<Gun>();
		template.AddComponent<InventoryItem>();
		GunDef gunDef = new GunDef();
		gunDef.Identifier = id;
		gunDef.Name = id;
		gunDef.Description = id;
		gunDef.PrefabTemplate = template;
		gunDef.Slot = InventorySlot.Weapon;
		gunDef.IsSelectable = true;
		// AK47 rather than Pistol, so a test can tell the gun was built from this definition.
		gunDef.AmmoType = AmmoTypes.AK47;
		gunDef.Damage = new DamageInfo[] { new DamageInfo(DamageInfo.DamageTypes.Bullet, 25) };
		return gunDef;
	}

	[Fact]
	public void GunShotsLowerHealthUntilTheKillingShotRaisesDeath()
	{
		// Traced with 40 damage on 100 health: 60, then 20, then the third shot kills. Its event
		// reports only the 20 that was left, and the accumulated damage stops at 100.
		Health target = MakeTarget();
		Gun gun = MakeGun(40);
		AmmoStore store = new AmmoStore();
		store.AddAmmo(AmmoTypes.Pistol, 10);
		gun.LoadInitialAmmo(store);
		int deaths = 0;
		Health.DamageEventArgs death = null;
		target.DeathEvent += (sender, e) => { deaths++; death = e; };

		Assert.True(FireAndWait(gun));
		Assert.Equal(60f, target.CurrentHealth);
		Assert.Equal(0, deaths);
		Assert.Same(gun.Owner, target.LastDamageEvent.Instigator);
		Assert.Same(gun.gameObject, target.LastDamageEvent.Source);

		FireAndWait(gun);
		FireAndWait(gun);
		Assert.Equal(0f, target.CurrentHealth);
		Assert.Equal(1, deaths);
		Assert.True(death.WillKill);
		Assert.Equal(20f, death.Amount);
		Assert.Equal(100f, target.AccumulatedDamage);
	}

	[Fact]
	public void GrenadeBlastHurtsWhatIsInItsRadiusLessWithDistance()
	{
		new GameObject("Definitions").AddComponent<DefinitionManager>().SetInstance();
		// The AI manager is present but disabled, so it takes no part in the blast.
		new GameObject("AIManager").AddComponent<AIManager>().enabled = false;
		Health near = MakeCrate(new Vector3(2, 0, 0));
		Health far = MakeCrate(new Vector3(9, 0, 0));
		Bullet grenade = new GameObject("Grenade").AddComponent<Bullet>();
		// No death effects, so detonating has nothing to spawn.
		grenade.DeathEffects = new GameObject[0];
		grenade.Damage = new DamageInfo[] { new DamageInfo(DamageInfo.DamageTypes.Explosion, 50, 0, 5) };
		Engine.Frame();

		grenade.Detonate();
		Engine.Frame();

		// The crate's near face is 1.5 from the blast: 70% of 50.
		Assert.Equal(65f, near.CurrentHealth, 3);
		Assert.Equal(DamageInfo.DamageTypes.Explosion, near.LastDamageEvent.Damage.DamType);
		// The far crate's near face is 8.5 from the blast, beyond the distance the near crate's
		// 70% implies, so it keeps all its health.
		Assert.Equal(100f, far.CurrentHealth);
		// The grenade destroys itself on detonating; after the frame its reference compares equal
		// to null.
		Assert.True(grenade == null);
	}

	static Health MakeCrate(Vector3 position)
	{
		GameObject crate = new GameObject("Crate");
		crate.transform.position = position;
		// A solid unit box centred on the crate, so its near face is 0.5 closer to the blast than
		// its centre.
		crate.AddComponent<BoxCollider>();
		return crate.AddComponent<Health>();
	}

	// The player of a mission scene: a character with its model and the death clips, and its
	// PlayerController.
	static void MakeMissionPlayer()
	{
		GameObject player = new GameObject("Player");
		// Kept inactive while components are added, so they wake only once it is complete, when
		// SetActive(true) runs before CharacterFixup.
		player.SetActive(false);
		player.tag = "Player";
		GameObject model = new GameObject("Model");
		model.transform.parent = player.transform;
		model.AddComponent<Animation>();
		model.AddComponent<CharacterModelData>();
		CharacterAnimSet clips = ScriptableObject.CreateInstance<CharacterAnimSet>();
		clips.Name = "unarmed";
		clips.Clips = new AnimationClip[]
		{
			new AnimationClip { name = "idle", length = 1f },
			new AnimationClip { name = "death_bullet_front", length = 1f },
			new AnimationClip { name = "death_bullet_back", length = 1f },
			new AnimationClip { name = "hit_front", length = 0.5f },
			new AnimationClip { name = "hit_back", length = 0.5f },
		};
		player.AddComponent<AnimationInfo>().RootTransform = model.transform;
		player.AddComponent<RootMotion>();
		player.AddComponent<CharacterController>();
		player.AddComponent<CharacterAnim>().AnimationSets = new CharacterAnimSet[] { clips };
		player.AddComponent<Health>();
		player.AddComponent<Inventory>();
		player.AddComponent<CharacterAim>();
		Character character = player.AddComponent<Character>();
		// No death animations and no ragdoll, so dying needs nothing more than the clips above.
		character.DyingConfig.Animations = new CSFullBodyHitReactionBase.Variation[0];
		character.DyingConfig.UseRagdoll = false;
		// Clips 3 and 4 are the two hit clips of the set.
		character.HitReactionConfig.FrontAnimations = new AnimationClip[] { clips.Clips[3] };
		character.HitReactionConfig.BackAnimations = new AnimationClip[] { clips.Clips[4] };
		player.AddComponent<PlayerController>().RumbleConfig = new PlayerController.RumbleConfigData();
		player.SetActive(true);
		CharacterFixup.DoFixup(player);
	}

	[Fact]
	public void ThePlayersDeathFailsTheMission()
	{
		LevelDef mission = new LevelDef { Identifier = "MISSION_1", LevelType = LevelDef.LevelTypes.East, SceneFile = "Mission" };
		PmaActionTests.BootToFrontend(mission);
		// The engine calls this when a scene is loaded; only the "Mission" scene gets the player.
		Engine.SceneBuilder = name =>
		{
			if (name == "Mission")
			{
				MakeMissionPlayer();
			}
		};
		LevelFlow flow = LevelFlow.Instance;
		bool failed = false;
		flow.LevelFailEvent += (sender, e) => failed = true;
		flow.LoadLevel(mission);
		// One second of frames brings the level flow to Active with the player spawned.
		Engine.Run(1f);
		Assert.Equal(LevelFlowStates.Active, flow.State);

		Health health = GameObject.FindGameObjectWithTag("Player").GetComponent<Health>();
		// 500 is far beyond full health. The failure is asserted with no frame run after it, so
		// the level fails inside this call.
		health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 500), null);

		Assert.True(failed);
		Assert.Equal(LevelCompleteType.Failure, flow.CurrentLevelCompleteType);
		Assert.Equal(LevelFlowStates.Complete, flow.State);
	}

	[Fact]
	public void InvulnerabilityResistanceAndArmourLimitWhatAHitTakes()
	{
		Health health = new GameObject("Camera").AddComponent<Health>();
		int hits = 0;
		health.DamageEvent += (sender, e) => hits++;

		// While invulnerable a hit takes nothing and raises no DamageEvent, so hits stays 0.
		health.SetInvulnerable(true);
		Assert.Equal(0f, health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 30), null));
		Assert.Equal(100f, health.CurrentHealth);
		Assert.Equal(0, hits);
		health.SetInvulnerable(false);

		// An armoured camera shrugs off bullets, but the hit is still reported (with 0 taken).
		Health.ArmorMultiplier bulletProof = new Health.ArmorMultiplier();
		bulletProof.DamType = DamageInfo.DamageTypes.Bullet;
		bulletProof.Multiplier = 0;
		health.ArmorMultipliers = new Health.ArmorMultiplier[] { bulletProof };
		Assert.Equal(0f, health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 30), null));
		Assert.Equal(1, hits);
		Assert.Equal(0f, health.GetArmorMult(DamageInfo.DamageTypes.Bullet));

		// Armour soaks up damage first; armour-piercing bullets go straight to health.
		health.ModifyArmor(25);
		// Traced: 25 armour absorbs 25 of the 40, and 15 reaches health (85 left). With 50 armour
		// the piercing 10 bypasses it (75 left), and the 30-point explosion is absorbed whole,
		// leaving 20 armour. The bullet multiplier of 0 does not touch explosions.
		Assert.Equal(15f, health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Explosion, 40), null));
		health.ModifyArmor(50);
		Assert.Equal(10f, health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.BulletArmorPiercing, 10), null));
		Assert.Equal(0f, health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Explosion, 30), null));
		Assert.Equal(75f, health.CurrentHealth);
	}

	[Fact]
	public void HealthPickupHealsOnlyAHurtPlayerAndIsUsedUp()
	{
		GameObject player = MakePlayer();
		Health health = player.GetComponent<Health>();
		Inventory inventory = player.GetComponent<Inventory>();
		int added = 0;
		inventory.AddEvent += (sender, e) => added++;
		HealthPickup pickup = MakePickup<HealthPickup>(new Vector3(5, 0, 0));
		pickup.HealthAmount = 30;

		// At full health the pickup is left in place and nothing reaches the inventory.
		WalkTo(player, pickup.transform.position);
		Assert.True(pickup != null);
		Assert.Equal(0, added);

		// Leaving and walking back in is needed for the trigger to fire again.
		WalkTo(player, new Vector3(-20, 0, 0));
		health.ReceiveDamage(new DamageInfo(DamageInfo.DamageTypes.Bullet, 50), null);
		WalkTo(player, pickup.transform.position);
		Engine.Frame();
		// 100 - 50 + 30 = 80. The pickup is counted as added once but is used up, so the inventory
		// ends empty.
		Assert.Equal(80f, health.CurrentHealth);
		Assert.True(health.GainedHealth);
		Assert.True(pickup == null);
		Assert.Equal(1, added);
		Assert.Empty(inventory);
	}

	[Fact]
	public void WeaponPickupPutsItsGunInTheInventory()
	{
		GunDefTable guns = ScriptableObject.CreateInstance<GunDefTable>();
		guns.Definitions = new GunDef[] { MakeGunDef("RIFLE_01") };
		MakeDefinitions(guns);
		GameObject player = MakePlayer();
		Inventory inventory = player.GetComponent<Inventory>();
		WeaponPickup pickup = MakePickup<WeaponPickup>(new Vector3(5, 0, 0));
		pickup.WeaponDefId = "RIFLE_01";

		WalkTo(player, pickup.transform.position);
		Engine.Frame();

		Assert.True(pickup == null);
		Assert.True(inventory.HasItem("RIFLE_01"));
		Gun gun = inventory.GetItemSet<WeaponSet>().GetItem(0) as Gun;
		Assert.NotNull(gun);
		Assert.Equal(AmmoTypes.AK47, gun.AmmoType);
		Assert.Same(player, gun.GetComponent<InventoryItem>().Owner);
		Assert.False(gun.gameObject.activeSelf);
	}

	[Fact]
	public void AmmoPickupGoesToTheAmmoStoreAndLoadsTheSelectedGun()
	{
		GameObject player = MakePlayer();
		GameObject model = new GameObject("Model");
		model.transform.parent = player.transform;
		model.AddComponent<Animation>();
		model.AddComponent<CharacterModelData>();
		player.AddComponent<CharacterAnim>();
		Character character = player.AddComponent<Character>();
		character.enabled = false;
		Inventory inventory = player.GetComponent<Inventory>();
		Gun gun = new GameObject("Pistol").AddComponent<Gun>();
		gun.gameObject.AddComponent<InventoryItem>();
		gun.AmmoType = AmmoTypes.Pistol;
		gun.ClipSize = 8;
		// The gun is placed as a starting item, then Next selects it so the pickup can load it.
		inventory.Add(gun.GetComponent<InventoryItem>(), Inventory.AddModes.Initial);
		inventory.GetItemSet<WeaponSet>().Next();
		AmmoPickup pickup = MakePickup<AmmoPickup>(new Vector3(5, 0, 0));
		pickup.AmmoType = AmmoTypes.Pistol;
		pickup.AmmoAmount = 12;

		WalkTo(player, pickup.transform.position);
		Engine.Frame();

		Assert.True(pickup == null);
		Assert.Equal(8, gun.CurrentAmmo);
		// Of the 12 rounds, 8 fill the empty clip of 8 and 4 go to the character's store; the
		// inventory holds only the gun, not the pickup.
		Assert.Equal(4, character.AmmoStore.GetAmmoCount(AmmoTypes.Pistol));
		Assert.Same(gun.GetComponent<InventoryItem>(), inventory.Single());
	}

	[Fact]
	public void ThreatReducerPickupLowersTheThreat()
	{
		MakeDefinitions();
		MakeGameState();
		GameObject player = MakePlayer();
		ThreatMeter threat = player.AddComponent<ThreatMeter>();
		// The frame runs before the value is set, so the meter has started; the pickup's -1 then
		// takes 3 to 2 on the trigger frame itself.
		Engine.Frame();
		threat.CurrentThreatValue = 3;
		ThreatReducerPickup pickup = MakePickup<ThreatReducerPickup>(new Vector3(5, 0, 0));
		pickup.ThreatChange = -1;

		WalkTo(player, pickup.transform.position);

		Assert.Equal(2f, threat.CurrentThreatValue);
		Assert.Empty(player.GetComponent<Inventory>());
	}

	static CollectableFileDef MakeFileDef(string id, PickupDef.Types type)
	{
		CollectableFileDef file = new CollectableFileDef();
		file.Identifier = id;
		file.Name = id;
		file.Description = id;
		file.Type = type;
		file.FileType = CollectableFileTypes.Dossier;
		file.Category = "DOSSIER_A";
		return file;
	}

	[Fact]
	public void CollectableFilePickupIsKeptAndPossessedByThePlayer()
	{
		GameObject template = new GameObject("file template");
		template.SetActive(false);
		template.AddComponent<CollectableFilePickup>();
		// Both definitions share the category; the completed-file entry goes in the table beside
		// the single file.
		CollectableFileDef dossier = MakeFileDef("DOSSIER_A", PickupDef.Types.CompletedFile);
		CollectableFileDef file = MakeFileDef("DOSSIER_A_01", PickupDef.Types.CollectableFile);
		file.PrefabTemplate = template;
		CollectableFileDefTable files = ScriptableObject.CreateInstance<CollectableFileDefTable>();
		files.Definitions = new CollectableFileDef[] { dossier, file };
		MakeDefinitions(files);
		MakeGameState();
		GameObject player = MakePlayer();
		Engine.Frame();
		// The pickup comes from the definition's template, so it must be activated and given its
		// own trigger collider.
		GameObject pickup = file.CreateInstance();
		pickup.SetActive(true);
		pickup.transform.position = new Vector3(5, 0, 0);
		pickup.AddComponent<BoxCollider>().isTrigger = true;

		WalkTo(player, pickup.transform.position);

		Inventory inventory = player.GetComponent<Inventory>();
		InventoryItem held = inventory.Single();
		Assert.Same(pickup, held.gameObject);
		Assert.False(pickup.activeSelf);
		Assert.True(GameStateManager.playerInventoryModel.IsPossessed(file));
	}

	[Fact]
	public void SearchHandsOverOnlyWhatTheSearcherMayTake()
	{
		GameObject player = MakePlayer();
		Inventory locker = new GameObject("Locker").AddComponent<Inventory>();
		// At x = 30 both pickups sit far from the player, so only Transfer moves them, never a
		// trigger.
		HealthPickup medkit = MakePickup<HealthPickup>(new Vector3(30, 0, 0));
		PassportPickup passport = MakePickup<PassportPickup>(new Vector3(30, 0, 0));
		locker.Add(medkit, Inventory.AddModes.Initial);
		locker.Add(passport, Inventory.AddModes.Initial);

		Inventory inventory = player.GetComponent<Inventory>();
		inventory.Transfer(locker);

		// Full health: the medkit stays in the locker, the passport moves.
		Assert.Same(medkit, locker.Single());
		Assert.Same(passport, inventory.Single());
		Assert.Same(player, passport.Owner);
	}

	[Fact]
	public void FireSpendsAmmoReloadRefillsFromTheStoreAndAnEmptyStoreStopsFire()
	{
		// A guard to be hit, so every shot has a target in front of it.
		MakeTarget();
		Gun gun = MakeGun(1);
		AmmoStore store = new AmmoStore();
		store.AddAmmo(AmmoTypes.Pistol, 4);
		gun.LoadInitialAmmo(store);
		Assert.Equal(3, gun.CurrentAmmo);
		Assert.Equal(1, store.GetAmmoCount(AmmoTypes.Pistol));

		FireAndWait(gun);
		FireAndWait(gun);
		Assert.Equal(1, gun.CurrentAmmo);

		// While reloading the gun cannot fire. The reload time is 1, so 1.1 seconds completes it:
		// the single stored round joins the one in the clip.
		gun.StartReload(store);
		Assert.False(gun.CanFire);
		Engine.Run(1.1f);
		Assert.Equal(2, gun.CurrentAmmo);
		Assert.Equal(0, store.GetAmmoCount(AmmoTypes.Pistol));

		FireAndWait(gun);
		FireAndWait(gun);
		Assert.False(gun.CanFire);
		Assert.False(gun.Fire(Vector3.forward));
		Assert.False(gun.CanReload(store));
		// A reload started on an empty store leaves the clip at 0.
		gun.StartReload(store);
		Engine.Run(1.1f);
		Assert.Equal(0, gun.CurrentAmmo);
	}

	[Fact]
	public void CheckpointSetsTheRespawnPointThePlayerComesBackTo()
	{
		GameObject player = MakePlayer();
		ContinueOnDeath continueOnDeath = player.AddComponent<ContinueOnDeath>();
		GameObject checkpoint = new GameObject("Respawn Checkpoint");
		checkpoint.transform.position = new Vector3(10, 0, 0);
		checkpoint.AddComponent<BoxCollider>().isTrigger = true;
		checkpoint.AddComponent<PlayerRespawnCheckpoint>();
		// Before any checkpoint the respawn point is where the player started.
		Assert.Equal(new Vector3(-20, 0, 0), continueOnDeath.CurrentRespawnPoint);

		WalkTo(player, new Vector3(10, 0, 0));
		// Walking on past the checkpoint keeps the checkpoint's own position as the respawn point,
		// not the player's later position.
		WalkTo(player, new Vector3(40, 0, 0));
		Assert.Equal(new Vector3(10, 0, 0), continueOnDeath.CurrentRespawnPoint);

		Health health = player.GetComponent<Health>();
		health.Die(null);
		// Called directly, as no death animation plays here: it moves the player back to the
		// respawn point and restores full health.
		continueOnDeath.OnDeathAnimEnd();
		Assert.Equal(new Vector3(10, 0, 0), player.transform.position);
		Assert.Equal(health.MaxHealth, health.CurrentHealth);
	}

	[Fact]
	public void PurchasesTakeThePriceAndGrantTheItemOrSkillButNeverOverspend()
	{
		GunDefTable guns = ScriptableObject.CreateInstance<GunDefTable>();
		guns.Definitions = new GunDef[] { MakeGunDef("RIFLE_01") };
		CatalogEntryDef rifle = new CatalogEntryDef();
		rifle.Identifier = "BUY_RIFLE_01";
		rifle.ItemIds = new string[] { "RIFLE_01" };
		rifle.Price = 300;
		CatalogEntryDefTable catalog = ScriptableObject.CreateInstance<CatalogEntryDefTable>();
		catalog.Definitions = new CatalogEntryDef[] { rifle };
		PlayerSkillDef armour = new PlayerSkillDef();
		armour.Identifier = "SKILL_ARMOR_01";
		armour.Name = "SKILL_ARMOR_01";
		armour.Description = "SKILL_ARMOR_01";
		armour.Category = PlayerSkillCategories.PlayerAttribute;
		armour.Attribute = PlayerSkillAttributes.ArmorModifier;
		armour.Cost = 500;
		PlayerSkillDefTable skills = ScriptableObject.CreateInstance<PlayerSkillDefTable>();
		skills.Definitions = new PlayerSkillDef[] { armour };
		MakeDefinitions(guns, catalog, skills);
		MakeGameState();
		PlayerInventoryModel bank = GameStateManager.playerInventoryModel;
		PlayerSkillsModel skillsModel = GameStateManager.playerSkillsModel;
		Engine.Frame();
		// Traced: 700 - 300 for the rifle leaves 400, still enough money, so the second refusal
		// comes from the rifle already being owned. The 500 skill is refused at 400 and leaves the
		// money alone. After +100 the skill takes the whole 500, down to 0.
		bank.AddMoney(700);

		Assert.True(bank.CanPurchase(rifle));
		bank.Purchase(rifle);
		Assert.Equal(400, bank.Money);
		Assert.True(bank.IsPossessed(InventoryItemDef.Get("RIFLE_01")));
		Assert.False(bank.CanPurchase(rifle));

		skillsModel.Unlock(armour);
		Assert.False(skillsModel.Purchase(armour));
		Assert.Equal(400, bank.Money);
		Assert.False(skillsModel.IsPurchased(armour));

		bank.AddMoney(100);
		Assert.True(skillsModel.Purchase(armour));
		Assert.Equal(0, bank.Money);
		Assert.True(skillsModel.IsPurchased(armour));
	}
}
