/*
 * Connects a Unity character object to its sibling components and to a character state machine
 * that holds every movement, combat and interaction state. Awake caches components, subscribes to
 * Health damage and death events and, unless the character is spawner-only, runs OnCreated, which
 * builds damage targets, the state machine and the ragdoll; Start needs that state machine and
 * returns early with an error without it. Each frame Update picks a weapon if none is selected,
 * finishes completed reloads, falls back to idle, ticks the state machine, then runs failsafes and
 * debug text. Reload and hit-reaction overlays are additive animation states that the character
 * and its states share, and pooled reuse goes through OnSpawned and OnDespawned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

// The Character class manages creation of, an access to, character components and their corresponding states.
[AddComponentMenu("Welvidex/Character/Character")]
public class Character : MonoBehaviour
{
	/// <summary>
	/// Carries the character that raised an event; OnDespawned passes itself as both the sender and
	/// the argument.
	/// </summary>
	public class CharacterEventArgs : System.EventArgs
	{
		public CharacterEventArgs(Character character) { this.Character = character; }

		public Character Character;
	}

	public delegate void CharacterEventHandler(object sender, CharacterEventArgs e);
	/// <summary>
	/// A plain delegate field, not an event, so assigning with = replaces every existing handler.
	/// It is invoked last in OnDespawned, after the per-life fields are reset, and is null-checked
	/// so having no handlers is fine.
	/// </summary>
	public CharacterEventHandler OnCharacterDespawned;


	public enum AlertStates
	{
		Normal,
		Alert
	}

	/// <summary>
	/// Chosen by callers of StopReload; Detach only has an effect when a reload overlay was playing
	/// at the time of the call.
	/// </summary>
	public enum AttachWeapon
	{
		Attach,
		Detach
	}

	public enum DebugDisplayType {
		None,
		Animation,
		FSM,
		Senses,
		DistFrom,
		Inventory,
		Indicator,
		SwipeMovement
	}

	/// <summary>
	/// When true, Awake skips OnCreated, so the state machine, damage targets, ragdoll and weapon
	/// set stay unset until OnCreated is called; Start logs an error and returns if that has not
	/// happened, and Update, LateUpdate and State&lt;T&gt; all dereference the state machine.
	/// </summary>
	public bool	IsSpawnerOnlyCharacter = false;

	public CharacterDef CharacterDef { get; set; }
	public bool HasRunFixup { get; set; }

	public bool InHideArea = false;
	
	public Transform AimTargetTransform = null;
	public Transform LookTargetTransform = null;
	public AudioSet HitSound = null;
	public AudioSet ExplosionHitSound = null;
	public GameObject CharacterModel = null;
	public GameObject RagdollPrefab = null;
	public bool AlwaysBlockHandToHand = false;
	
	public GameObject DamageTargetTemplate = null;
	
	public InteractionVolume.Set.Config InteractionConfig = new InteractionVolume.Set.Config();
	
	public DMBounds ProjectileIgnoreBounds;
	public DMBounds ProjectileIgnoreBounds_Standing;

	/// <summary>
	/// Returns the standing bounds only when they are assigned, the vestibule state is active with
	/// a vestibule object, and that object's cover type is Standing; in every other case it returns
	/// the default bounds. It calls State&lt;CSVestibule&gt;, so it needs the state machine built.
	/// </summary>
	public DMBounds CurrentProjectileIgnoreBounds
	{
		get
		{
			// If this character has a "standing" version of the projectile ignore bounds
			if(ProjectileIgnoreBounds_Standing != null)
			{
				// If we are in a vestibule,
				CSVestibule vestibuleState = State<CSVestibule>();
				if(vestibuleState.IsActive() && vestibuleState.VestibuleObject != null)
				{
					if(vestibuleState.VestibuleObject.CoverType == Vestibule.Type.Standing)
					{
						return ProjectileIgnoreBounds_Standing;
					}
				}
			}

			return ProjectileIgnoreBounds;
		}
	}

	// Things set by other classes
	public AlertStates	AlertState		{ get; set; }
	/// <summary>
	/// Assigned only by InitRagdoll, and only when a RagdollPrefab is set.
	/// </summary>
	public RagdollPump	RagdollPump		{ get; private set; }
	public CharacterHat	Hat				{ get; set; }
	public GameObject	DetachedModelObject		{ get; set; }

	// Animation & Reload
	public bool IsHitReaction {
		// True while the overlay started by PlayHitReactionOverlay is enabled with positive
		// weight; OnDespawned drops the reference, which makes this false.
		get { return mHitAnimation != null && mHitAnimation.enabled && mHitAnimation.weight > 0; }
	}
	public bool IsDying	{
		get { return mIsDying; }
	}
	public bool CanFire {
		get { return mCharacterAim.IsAiming; }
	}

	// The various config data structs
	public float StealthKillDistance = 1.0f;
	public float StealthKillSyncDistance = 0.4f;
	[System.Serializable]
	public class DebugData {
		/// <summary>
		/// Static, so a single setting switches the debug text for every character at once; None
		/// hides each character's text object on its next Update.
		/// </summary>
		public static DebugDisplayType DebugDisplay = DebugDisplayType.None;
		public GameObject DebugAnimationText = null;
	}
	public DebugData DebugConfig = new DebugData();
	/// <summary>
	/// Spare ammo for this character: it is passed to Gun.StartReload and Gun.LoadInitialAmmo and
	/// read by the inventory debug text.
	/// </summary>
	public AmmoStore AmmoStore = new AmmoStore();
	
	/// <summary>
	/// Each config is handed to its matching state constructor in InitCharacterFSM; JumpConfig goes
	/// to four states (fall, jump, land, ledge grab) and LedgeConfig to two (jump, ledge grab).
	/// </summary>
	public CSAlign.Config			AlignConfig			= new CSAlign.Config();
	public CSCrouch.Config			CrouchConfig		= new CSCrouch.Config();
	public CSDoor.Config			DoorConfig			= new CSDoor.Config();
	public CSDive.Config			DiveConfig			= new CSDive.Config();
	public CSDying.Config			DyingConfig			= new CSDying.Config();
	public CSElevator.Config		ElevatorConfig		= new CSElevator.Config();
	public CSHitReaction.Config		HitReactionConfig	= new CSHitReaction.Config();
	public CSIdle.Config			IdleConfig			= new CSIdle.Config();
	/// <summary>
	/// Passed to CSIdle as the second array element after IdleConfig, so the array position is the
	/// only thing that tells the two apart.
	/// </summary>
	public CSIdle.Config			IdleAlertConfig		= new CSIdle.Config();
	public CSJump.Config			JumpConfig			= new CSJump.Config();
	public CSLadder.Config			LadderConfig		= new CSLadder.Config();
	public CSLedgeGrab.Config		LedgeConfig			= new CSLedgeGrab.Config();
	public CSMovement.Config		MovementConfig		= new CSMovement.Config();
	public CSRadio.Config			RadioConfig			= new CSRadio.Config();
	public CSReturn.Config			ReturnConfig		= new CSReturn.Config();
	public CSSearch.Config			SearchConfig		= new CSSearch.Config();
	public CSPlaceCharge.Config	 	PlaceChargeConfig  	= new CSPlaceCharge.Config();
	public CSStairway.Config		StairwayConfig		= new CSStairway.Config();
	public CSStandAim.Config		StandAimConfig		= new CSStandAim.Config();
	public CSStandReload.Config		StandReloadConfig	= new CSStandReload.Config();
	public CSStealthKill.Config		StealthKillConfig	= new CSStealthKill.Config();
	public CSSurrender.Config		SurrenderConfig		= new CSSurrender.Config();
	public CSThrow.Config			ThrowConfig			= new CSThrow.Config();
	public CSVent.Config		    VentConfig			= new CSVent.Config();
	public CSVestibuleBase.Config	VestibuleConfig		= new CSVestibuleBase.Config();

	public ChangeWeaponConfigData ChangeWeaponConfig = new ChangeWeaponConfigData();

	[System.Serializable]
	public class ChangeWeaponConfigData
	{
		public float ChangeWeaponTime = 0.4f;
	}

	// ------------
	protected CharacterController mCharacterController;
	protected Health mHealth;
	protected Attachments mAttachments;
	protected CharacterAnim mCharacterAnim;
	protected CharacterAim mCharacterAim;
	protected CharacterFSM mFSM;
	protected InteractionVolume.Set mInteractables;
	
	protected AnimationState mHitAnimation;
	
	/// <summary>
	/// Stays null when the character has no Inventory; StartReload fetches it again from the
	/// inventory each time it starts a reload.
	/// </summary>
	WeaponSet mWeaponSet; // Used to trigger reloading
	/// <summary>
	/// Set by StartReload only after a gun has started reloading, and cleared by StopReload or
	/// UpdateReloading; while it is true, StartReload refuses to start and IsReloadDone is false.
	/// </summary>
	bool mIsReloading;
	/// <summary>
	/// The additive reload overlay currently playing, or null; SwitchReloadOverlay refuses to run
	/// without one, and StopReloadOverlay clears it.
	/// </summary>
	AnimationState mReloadAnimation;
	
	/// <summary>
	/// Set only by the first DeathEventHandler call, so later death events are ignored;
	/// UpdateDeathFailsafe reads it and OnDespawned clears it.
	/// </summary>
	protected bool mIsDying;

	// Debugging
	private GameObject mAnimDebugObject;
	
	/// <summary>
	/// Created together with the debug text object and reused every frame after being truncated, so
	/// the debug text does not allocate a new builder each frame.
	/// </summary>
	private StringBuilder mDebugDisplayString;

	public InteractionVolume.Set InteractionVolumes { get { return mInteractables; } }


	// --- Cache the player skills model ---
	private PlayerSkillsModel mSkills = null;
	
	public void Awake()
	{
		// Built first, from the serialized InteractionConfig, so InteractionVolumes is available
		// to the rest of Awake and to OnDisable.
		mInteractables = new InteractionVolume.Set(this, InteractionConfig);
		
		mCharacterController = GetComponent<CharacterController>();
		mHealth = GetComponent<Health>();
		mAttachments = GetComponent<Attachments>();
		mCharacterAnim = GetComponent<CharacterAnim>();
		mCharacterAim = GetComponent<CharacterAim>();

		// Cache the player skills model
		mSkills = GameStateManager.playerSkillsModel;

		// Health is optional; without it no damage or death event reaches the states, and mIsDying
		// never becomes true.
		if(mHealth != null) {
			mHealth.DamageEvent += DamageEventHandler;
			mHealth.DeathEvent += DeathEventHandler;
		}

		if(!IsSpawnerOnlyCharacter) {
			OnCreated();
		}
	}

	/// <summary>
	/// Awake calls this unless IsSpawnerOnlyCharacter is set. Damage targets come first, then the
	/// state machine, then the ragdoll, which reads DyingConfig.RagdollRootTransform; the weapon
	/// set is cached last. A repeated call does not rebuild the state machine or the ragdoll
	/// because both are null-guarded, but it re-enables the damage targets and re-applies the
	/// helmet.
	/// </summary>
	public void OnCreated()
	{
		InitDamageTargets();

		InitCharacterFSM();

		InitRagdoll();
		
		Inventory inventory = GetComponent<Inventory>();
		if (inventory != null)
		{
			mWeaponSet = inventory.GetItemSet<WeaponSet>();
		}
	}

	/// <summary>
	/// Builds the state machine once; later calls do nothing. Each state's base constructor caches
	/// the character's components at this moment, so a component added afterwards is not seen by
	/// the states.
	/// </summary>
	void InitCharacterFSM() 
	{
		if (mFSM == null)
		{
			mFSM = new CharacterFSM();
			mFSM.RegisterState(new CSAlert(mFSM, this));
			mFSM.RegisterState(new CSAlign(mFSM, this, AlignConfig));
			mFSM.RegisterState(new CSCrouch(mFSM, this, CrouchConfig));
			mFSM.RegisterState(new CSDoor(mFSM, this, DoorConfig));
			mFSM.RegisterState(new CSDive(mFSM, this, DiveConfig));
			mFSM.RegisterState(new CSDizzy(mFSM, this));
			mFSM.RegisterState(new CSDying(mFSM, this, DyingConfig));
			mFSM.RegisterState(new CSElevator(mFSM, this, ElevatorConfig));
			mFSM.RegisterState(new CSFall(mFSM, this, JumpConfig));
			mFSM.RegisterState(new CSHide(mFSM, this));
			mFSM.RegisterState(new CSHitReaction(mFSM, this, HitReactionConfig));
			// CSIdle receives both idle configs together as an array, normal first and alert
			// second.
			mFSM.RegisterState(new CSIdle(mFSM, this, new CSIdle.Config[] { IdleConfig, IdleAlertConfig }));
			mFSM.RegisterState(new CSInteract(mFSM, this));
			mFSM.RegisterState(new CSJump(mFSM, this, JumpConfig, LedgeConfig));
			mFSM.RegisterState(new CSLadder(mFSM, this, LadderConfig));
			mFSM.RegisterState(new CSLand(mFSM, this, JumpConfig));
			mFSM.RegisterState(new CSLedgeGrab(mFSM, this, LedgeConfig, JumpConfig));
			mFSM.RegisterState(new CSMovement(mFSM, this, MovementConfig));
			mFSM.RegisterState(new CSPlayAnimation(mFSM, this));
			mFSM.RegisterState(new CSPunch(mFSM, this));
			mFSM.RegisterState(new CSRadio(mFSM, this, RadioConfig));
			mFSM.RegisterState(new CSReturn(mFSM, this, ReturnConfig));
			mFSM.RegisterState(new CSRethrowGrenade(mFSM, this));
			mFSM.RegisterState(new CSSearch(mFSM, this, SearchConfig));
			mFSM.RegisterState(new CSPlaceCharge(mFSM, this, PlaceChargeConfig));
			mFSM.RegisterState(new CSStairway(mFSM, this, StairwayConfig));
			mFSM.RegisterState(new CSStandAim(mFSM, this, StandAimConfig));
			mFSM.RegisterState(new CSStandReload(mFSM, this, StandReloadConfig));
			mFSM.RegisterState(new CSStealthKill(mFSM, this, StealthKillConfig));
			mFSM.RegisterState(new CSStunned(mFSM, this));
			mFSM.RegisterState(new CSSurrender(mFSM, this, SurrenderConfig));
			mFSM.RegisterState(new CSThrow(mFSM, this, ThrowConfig));
			mFSM.RegisterState(new CSVent(mFSM, this, VentConfig));
			mFSM.RegisterState(new CSVestibule(mFSM, this, VestibuleConfig));
		}
	}
	
	/// <summary>
	/// Prefers a DamageTargets component on the character itself and falls back to applying the
	/// template's component. The helmet receives whichever result came out, which is null when
	/// neither source exists.
	/// </summary>
	void InitDamageTargets() 
	{
		// Block This will "steal" the Damage Target object from the Root of the Prefab and make sure it's enabled.
		DamageTargets damageTargets = GetComponent<DamageTargets>();
		if (damageTargets != null)
		{
			damageTargets.enabled = true;
		}
		else if(DamageTargetTemplate != null)
		{
			// If we didn't find the DamageTargets on the root prefab, check the template
			DamageTargets dmTemplate = DamageTargetTemplate.GetComponent<DamageTargets>();
			if(dmTemplate != null)
			{
				damageTargets = DamageTargets.ApplyTemplateToCharacter(dmTemplate, this);
			}
		}
		
		// Pass damage targets to helmet if exists and is enabled
		Helmet helmet = GetComponent<Helmet>();
		// Relies on Unity's bool conversion of the component, so a missing helmet skips this step.
		if(helmet && helmet.enabled)
		{
			helmet.Apply(damageTargets);
		}
	}

	/// <summary>
	/// RagdollManager receives this character and the dying config's root transform, not the prefab
	/// itself; the prefab only decides whether a ragdoll is created at all.
	/// </summary>
	private void InitRagdoll() {
		if (RagdollPump == null && RagdollPrefab != null) {
			RagdollPump = RagdollManager.NewRagdoll(this, DyingConfig.RagdollRootTransform);
		}
	}

	// Use this to initialize generic reuseable objects or components
	public void Start()
	{	
		if (mFSM == null)
		{
			Debug.LogError(string.Format("Start called on character {0} with uninitialized FSM", name));
			return;
		}

		// Prep any blend
		List<string> animEnableSet = new List<string>();
		// Both bullet-hit names and every recoil name below are looked up by name in the Animation
		// component, so each one is expected to exist there.
		animEnableSet.Add("hit_bullet_front");
		animEnableSet.Add("hit_bullet_back");

		// Recoil animations
		if(mCharacterAim != null) {
			// Adds one recoil animation per aim config entry.
			foreach(CharacterAim.AimConfigData config in mCharacterAim.AimConfig) {
				animEnableSet.Add(config.RecoilAnimation.name);
			}
		}

		Animation animation = mCharacterAnim.AnimationComponent;
		if (animation != null) 
		{
			foreach (string animName in animEnableSet)
			{
				AnimationState anim = animation[animName];
				// Enabled at weight zero, each additive state contributes nothing to the pose
				// until other code raises its weight.
				anim.blendMode = AnimationBlendMode.Additive;
				anim.weight = 0f;
				
				anim.layer = -1;	// Make sure that the anim is at the lowest layer
				anim.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Re-enables the CharacterController and clears the dying state's AlreadyDead flag left over
	/// from a previous life; mIsDying itself was already cleared in OnDespawned.
	/// </summary>
	public void OnSpawned()
	{
		mCharacterController.enabled = true;
		
		// Clear dying flag if it was already set.
		if (mFSM != null)
		{
			CSDying dying = State<CSDying>();
			if (dying != null)
			{
				if (dying.AlreadyDead)
					dying.AlreadyDead = false;
			}
		}
	}
	
	/// <summary>
	/// Resets only the per-life fields kept on this component; state machine states and the gun's
	/// own reload state are left untouched. Handlers of OnCharacterDespawned run last and see the
	/// cleared values.
	/// </summary>
	public void OnDespawned()
	{
		Hat = null;

		AlertState = AlertStates.Normal;
		
		mHitAnimation = null;
		
		mIsReloading = false;
		mReloadAnimation = null;
		
		mIsDying = false;
		
		// Hidden here; UpdateDebugDisplay shows it again if a debug mode is still selected.
		if (mAnimDebugObject != null)
			mAnimDebugObject.SetActive(false);

		if (OnCharacterDespawned != null)
			OnCharacterDespawned(this, new CharacterEventArgs(this));
	}
	
	/// <summary>
	/// Makes the character leave every interaction volume it is in while it is disabled. After
	/// OnDestroy the set is null, so the check skips it.
	/// </summary>
	public void OnDisable() {
		if(InteractionVolumes != null)
			InteractionVolumes.ExitAll();
	}

	/// <summary>
	/// Forwards to the state machine, so it throws NullReferenceException before OnCreated has run
	/// or after OnDestroy.
	/// </summary>
	public T State<T>() where T : CharacterFSM.CharState
	{
		return mFSM.State<T>();
	}
	
	/// <summary>
	/// The base state of the machine. TopState and GetCurrentState return the machine's current
	/// state instead, which can differ from the base when a state such as the hit reaction has been
	/// pushed on top.
	/// </summary>
	public CharacterFSM.CharState CurrentState
	{
		get { return (CharacterFSM.CharState)mFSM.BaseState; }
	}

	public CharacterFSM.CharState PreviousState
	{
		get { return (CharacterFSM.CharState)mFSM.PreviousBaseState; }
	}

	public CharacterFSM.CharState TopState
	{
		get{ return (CharacterFSM.CharState)mFSM.CurrentState; }
	}
	
	/// <summary>
	/// With no base state the character counts as interruptible.
	/// </summary>
	public bool IsInterruptible
	{
		get {
			if(mFSM.BaseState == null) {
				return true;
			}
			return mFSM.BaseState.IsInterruptible();
		}
	}

	/// <summary>
	/// The order matters: a weapon is selected before reload polling uses the weapon set, a
	/// finished reload is cleared before states run, idle is activated so the machine always has a
	/// base state to tick, and the failsafes run after the tick so they see this frame's result.
	/// </summary>
	public void Update()
	{
		// If nothing is selected, this tries SelectFirstWeapon every frame until a weapon is
		// selected.
		if (mWeaponSet != null && mWeaponSet.SelectedGun == null)
		{
			mWeaponSet.SelectFirstWeapon();
		}
		
		UpdateReloading();
		
		if (CurrentState == null)
		{
			State<CSIdle>().Activate();
		}	
		
		// CharacterFSM.Update also advances each state's TimeActive after the base update.
		mFSM.Update();

		if (InteractionVolumes != null)
		{
			InteractionVolumes.UpdateFailsafe();
		}
		
		UpdateDeathFailsafe();
		UpdateDebugDisplay();
	}
	
	public void LateUpdate()
	{
		mFSM.LateUpdate();
	}

	/// <summary>
	/// ComponentIter.CleanUp runs before the state machine's own OnDestroy, which clears its
	/// tracked state list; every cached reference is then dropped.
	/// </summary>
	public void OnDestroy()
	{
		ComponentIter.CleanUp();
		
		if (mFSM != null)
		{
			mFSM.OnDestroy();
		}
		
		mCharacterController = null;
		mHealth = null;
		mAttachments = null;
		mCharacterAnim = null;
		mCharacterAim = null;
		mFSM = null;
		mInteractables = null;
		mHitAnimation = null;
		mWeaponSet = null;
		mReloadAnimation = null;
		mAnimDebugObject = null;
		mDebugDisplayString = null;
		mSkills = null;
	}
	
	/// <summary>
	/// Activates CSDying without damage arguments, unlike DeathEventHandler. Because it runs after
	/// the state machine tick, a state that replaced dying during this frame is corrected in the
	/// same frame.
	/// </summary>
	void UpdateDeathFailsafe()
	{
		// If Character is set to dying, but Dying is not active, then activate it 
		// (Should be a Debug only thing, but used in case there was a missed event)
		if (mIsDying && !State<CSDying>().IsActive())
		{
			Debug.LogWarning("Character was set to dying, but CSDying was not active! " + gameObject.name);
			State<CSDying>().Activate();	
		}
	}
	
	/// <summary>
	/// Not called from Update in this class, so outlines refresh only when another component calls
	/// it.
	/// </summary>
	public void UpdateInteractables()
	{
		mInteractables.UpdateOutline();
	}
	
	// Gizmo Drawing to display interactable areas
	public void OnDrawGizmosSelected()
	{
		// mInteractables is only created in Awake, so gizmos are drawn only in play mode.
		if (Application.isPlaying)
		{
			if (mInteractables != null)
				mInteractables.OnDrawGizmos();
		}
	}

	/// <summary>
	/// Creates the text object from the prefab the first time it is needed, attaches it to the
	/// character and then reuses it, rebuilding its text every frame from the mode chosen in the
	/// shared static. Each of the seven non-None modes has its own case. A missing prefab logs an
	/// error on every frame in which a mode is active.
	/// </summary>
	void UpdateDebugDisplay()
	{
		// Sanity Check - Make sure debug mode is enabled
		if ( DebugData.DebugDisplay == DebugDisplayType.None )
		{
			if ( mAnimDebugObject != null ) 
				mAnimDebugObject.SetActive(false);
			
			return;
		}

		if (DebugConfig.DebugAnimationText != null)
		{
			if ( mAnimDebugObject == null )
			{
				// Create a debug text object attached to the character
				mAnimDebugObject = Instantiate(DebugConfig.DebugAnimationText) as GameObject;

				Attachments attach = GetComponent<Attachments>();
				// Needs an Attachments component on the character.
				attach.AttachObject(mAnimDebugObject);

				mDebugDisplayString = new StringBuilder(100);
			}
			else
				mAnimDebugObject.SetActive(true);			
			
			// Setting Length to zero empties the builder but keeps its buffer.
			mDebugDisplayString.Length = 0;
			switch ( DebugData.DebugDisplay )
			{
			case DebugDisplayType.FSM:
				SetDebugDisplayTextForFSM();
				break;
			case DebugDisplayType.Animation:
				SetDebugDisplayTextForAnimation();
				break;
			case DebugDisplayType.Senses:
				SetDebugDisplayTextForSenses();
				break;
			case DebugDisplayType.DistFrom:
				SetDebugDisplayTextForDistance();
				break;
			case DebugDisplayType.Inventory:
				SetDebugDisplayTextForInventory();
				break;
			case DebugDisplayType.Indicator:
				SetDebugDisplayTextForIndicator();
				break;
			case DebugDisplayType.SwipeMovement:
				SetDebugDisplayTextForSwipeMovement();
				break;
			}

			// The prefab is expected to carry a TextMesh.
			TextMesh debugText = mAnimDebugObject.GetComponent<TextMesh>();
			debugText.text = mDebugDisplayString.ToString();
		}
		else
		{
			Debug.LogError("Missing Debug Text Prefab");
		}
	}

	/// <summary>
	/// Writes the player controller's machine first, then the AI controller's, each followed by a
	/// "---" line, and ends with the character state machine's text.
	/// </summary>
	void SetDebugDisplayTextForFSM()
	{
		PlayerController pc = GetComponent<PlayerController>();
		if (pc)
		{
			PlayerController.PlayerFSM FSM = pc.GetFSM();
			mDebugDisplayString.Append(FSM.GetDebugDisplayString());
			mDebugDisplayString.Append("---\n");
		}
		
		AIController ai = GetComponent<AIController>();
		if (ai)
		{
			AIController.AIFSM FSM = ai.GetFSM();
			mDebugDisplayString.Append(FSM.GetDebugDisplayString());
			mDebugDisplayString.Append("---\n");
		}

		mDebugDisplayString.Append(mFSM.GetDebugDisplayString());
	}

	/// <summary>
	/// Lists each animation that has weight or is the current one. "&gt;" marks the current
	/// animation and "&gt;!" marks a current animation with zero weight. Frames count at 30 per
	/// second within the current loop: normalizedTime 2.25 on a 2 s clip gives fraction 0.25, then
	/// 0.25 × 2 × 30 = frame 15, written as "walk (0): f15 w1 s1" for a clip named walk.
	/// </summary>
	void SetDebugDisplayTextForAnimation()
	{
		foreach (AnimationState anim in mCharacterAnim.AnimationComponent)
		{
			// Display if the animation has a weight, of it's the current animation
			if ( anim.weight > 0.0f || anim == mCharacterAnim.CurrentAnimState )
			{
				// Show if it's the current animation
				if ( anim == mCharacterAnim.CurrentAnimState )
				{
					mDebugDisplayString.Append(">");
					if ( anim.weight == 0.0f )
						mDebugDisplayString.Append("!");
				}
				
				// Get fraction part of current time value
				float fraction = anim.normalizedTime - Mathf.Floor(anim.normalizedTime); 
				int frame = (int)(fraction * anim.length * 30f);
				mDebugDisplayString.AppendFormat("{0} ({4}): f{1} w{2} s{3}\n", anim.name, frame, anim.weight, anim.speed, anim.layer);
			}
		}
		
		AIController ai = GetComponent<AIController>();
		if (ai != null)
		{
			// Shows the AI state's type name, or "(null)" when the AI has no current state.
			mDebugDisplayString.AppendFormat("AI: {0}\n", ai.CurrentState == null ? "(null)" : ai.CurrentState.GetType().ToString());
		}
	}

	void SetDebugDisplayTextForSenses()
	{
		Senses senses = GetComponent<Senses>();
		AIController ai = GetComponent<AIController>();
		if (senses)
		{
			mDebugDisplayString.AppendFormat("State: {0}\n", ai.AlertState);
			
			string name = (senses.Target != null) ? senses.Target.name : "(none)";
			mDebugDisplayString.AppendFormat("Target: {0}\n", name);
			
			if (senses.Target != null)
			{
				// The time since the target was last sensed is shown to one decimal, for example
				// 3.46 s as "3.5".
				float timeSinceSensed = Time.time - senses.TargetLastSenseTime;
				mDebugDisplayString.AppendFormat("Time Since Sensed: {0:0.0}\n", timeSinceSensed);
			}
		}
		
		if (ai != null)
		{
			mDebugDisplayString.AppendFormat("AI Target: {0}\n", (ai.Target != null) ? ai.Target.name : "(none)");
			mDebugDisplayString.AppendFormat("Surprise Radio: {0}\n", ai.State<AISurprised>().TotalRadioTriggerValue);
		}
	}

	/// <summary>
	/// A gun is listed with its clip count and the spare count that AmmoStore holds for its ammo
	/// type; any other item is listed on its own.
	/// </summary>
	void SetDebugDisplayTextForInventory()
	{
		Inventory inventory = GetComponent<Inventory>();

		if(inventory != null)
		{
			foreach(InventoryItem item in inventory)
			{
				Gun gun = item.GetComponent<Gun>();

				if(gun != null)
				{
					int countInClip = gun.CurrentAmmo;
					int countSpare = AmmoStore.GetAmmoCount(gun.AmmoType);

					mDebugDisplayString.AppendFormat("{0} clip: {1} spare {2}\n", item, countInClip, countSpare);
				}
				else
				{
					mDebugDisplayString.AppendFormat("{0}\n", item);
				}
			}
		}
	}

	void SetDebugDisplayTextForIndicator()
	{
		AIController ai = GetComponent<AIController>();
		if(ai && ai.Indicator != null)
		{
			ai.Indicator.SetDebugDisplayText(mDebugDisplayString);
		}
	}

	void SetDebugDisplayTextForSwipeMovement()
	{
		PlayerController pc = GetComponent<PlayerController>();
		if(pc != null)
		{
			pc.SetSwipeMovementDebugDisplayText(mDebugDisplayString);
		}
	}

	/// <summary>
	/// The player is found by the "Player" tag and the camera through CameraManager; "???" replaces
	/// a distance when either is missing. Distances are straight-line magnitudes in world units.
	/// </summary>
	void SetDebugDisplayTextForDistance()
	{
		mDebugDisplayString.Append("Distance To:\n");

		GameObject player1GameObject = GameObject.FindGameObjectWithTag("Player");
		string dist = (player1GameObject != null) ? (player1GameObject.transform.position - transform.position).magnitude.ToString() : "???";
		mDebugDisplayString.AppendFormat("Player: {0}\n", dist);

		Camera liveCamera = CameraManager.LiveCamera;
		dist = (liveCamera) ? (liveCamera.transform.position - transform.position).magnitude.ToString() : "???";
		mDebugDisplayString.AppendFormat("Camera: {0}", dist);
	}
	
	public CharacterFSM.CharState GetCurrentState()
	{
		return (CharacterFSM.CharState)mFSM.CurrentState;
	}
	
	/// <summary>
	/// Without an AimTargetTransform this returns the character's position. A zero aimFromPos,
	/// which is the default, means no shooter position is given, so no hiding offset is computed; a
	/// shooter standing exactly at the world origin is treated the same way. That zero default also
	/// keeps GetLookTarget's call back into this method from reaching IsHiddenFrom.
	/// </summary>
	public Vector3 GetAimTarget(Vector3 aimFromPos = default(Vector3))
	{
		if(AimTargetTransform != null) {
			Vector3 target = AimTargetTransform.position;

			Vector3 hiddenOffset = Vector3.zero;
			if(aimFromPos != Vector3.zero) {
				CSVestibule vestState = State<CSVestibule>();
				if(vestState != null && vestState.IsActive()
					&& vestState.CurrentPhase == CSVestibuleBase.Phase.Inside
					&& vestState.IsHiddenFrom(aimFromPos, GetLookTarget(), 90.0f)
					&& vestState.VestibuleObject != null) {
					// Relaxed cover shifts the target half a unit sideways along the facing sync
					// transform, negated when facing left; every other cover type lifts it half a
					// unit. For example, a target at (0, 1.5, 0) behind Standing cover becomes (0,
					// 2, 0).
					switch(vestState.VestibuleObject.CoverType) {
						case Vestibule.Type.Relaxed: {
								Vector3 right = (vestState.CurrentFacing == Vestibule.Side.Left)
									? -vestState.VestibuleObject.FaceLeftSync.right
									: vestState.VestibuleObject.FaceRightSync.right;
								hiddenOffset = 0.5f * right;
							}
							break;

						default: {
								hiddenOffset = 0.5f * Vector3.up;
							}
							break;
					}
				}
			}

			return target + hiddenOffset;
		}

		return transform.position;
	}

	/// <summary>
	/// A plain object returns its position; a character returns its aim target without a shooter
	/// position, so no hiding offset is applied.
	/// </summary>
	public static Vector3 GetAimTarget(GameObject obj)
	{
		Vector3 res = obj.transform.position;
		Character character = obj.GetComponent<Character>();
		if(character != null) {
			res = character.GetAimTarget();
		}

		return res;
	}

	public Vector3 GetLookTarget()
	{
		if(LookTargetTransform != null) {
			return LookTargetTransform.position;
		}

		return GetAimTarget();
	}

	/// <summary>
	/// Damage goes to the top state, not the base state, so a pushed state handles it first;
	/// nothing happens when there is no state.
	/// </summary>
	void DamageEventHandler(object sender, Health.DamageEventArgs e)
	{
		CharacterFSM.CharState curState = GetCurrentState();
		if(curState != null)
		{
			curState.OnDamage(sender, e);
		}
	}
	
	/// <summary>
	/// Picks a random front clip when the damage origin lies in the character's forward half
	/// (positive dot product) and a back clip otherwise; Random.Range with ints excludes its upper
	/// bound, so every index is valid. The speed stretches the clip over HitReactionTime: a 0.6 s
	/// clip with HitReactionTime 0.3 plays at speed 2. Layer 10 puts it above the reload overlay on
	/// layer 5.
	/// </summary>
	protected void PlayHitReactionOverlay(Health.DamageEventArgs e)
	{
		// Play an overlay animation
		mHitAnimation = null;
		
		// Determine an overlay animation
		Vector3 dv = e.Origin - transform.position;
		Animation anim = mCharacterAnim.AnimationComponent;

		if (Vector3.Dot(dv, transform.forward) > 0.0f)
		{
			AnimationClip clip = HitReactionConfig.FrontAnimations[ Random.Range(0, HitReactionConfig.FrontAnimations.Length) ];
			mHitAnimation = anim[clip.name];
		}
		else
		{
			AnimationClip clip = HitReactionConfig.BackAnimations[ Random.Range(0, HitReactionConfig.BackAnimations.Length) ];
			mHitAnimation = anim[clip.name];
		}

		// Don't restart the animation if it's currently playing.
		if(!mHitAnimation.enabled || mHitAnimation.normalizedTime > 0.2f)
		{
			// Configure it
			mHitAnimation.blendMode = AnimationBlendMode.Additive;
			mHitAnimation.wrapMode = WrapMode.Once;
			mHitAnimation.enabled = true;
			mHitAnimation.weight = 1.0f;
			mHitAnimation.speed = mHitAnimation.length / HitReactionConfig.HitReactionTime;
			mHitAnimation.time = 0.0f;
			mHitAnimation.layer = 10;
		}
	}

	/// <summary>
	/// The explosion sound is used only for explosion damage and only when it is assigned;
	/// otherwise HitSound is returned, which may be null.
	/// </summary>
	public AudioSet GetHitSound(DamageInfo damage)
	{
		if(damage.DamType == DamageInfo.DamageTypes.Explosion && ExplosionHitSound != null) {
			return ExplosionHitSound;
		}
		else {
			return HitSound;
		}
	}
	
	/// <summary>
	/// Only the first death event activates CSDying, and it passes on the damage arguments.
	/// </summary>
	void DeathEventHandler(object sender, Health.DamageEventArgs e)
	{
		if (!mIsDying)
		{
			mIsDying = true;
			State<CSDying>().Activate(e);
		}
	}
	
	/// <summary>
	/// Plays the clip additively on layer 5 at full blend weight, scaled so it lasts reloadTime: a
	/// 2 s clip with a 1.5 s reload plays at speed 1.33. A reloadTime of zero or less keeps the
	/// clip's current speed. StartReload passes the gun's ReloadTime here even when it is given an
	/// override time. A missing clip only logs a warning and leaves mReloadAnimation null.
	/// </summary>
	void PlayReloadOverlay(string reloadAnimation, float reloadTime)
	{
		Animation anim = mCharacterAnim.AnimationComponent;
		mReloadAnimation = anim[reloadAnimation];
		
		if(mReloadAnimation)
		{
			// Configure it
			mReloadAnimation.blendMode = AnimationBlendMode.Additive;
			mReloadAnimation.layer = 5;
			anim.Blend(reloadAnimation, 1.0f);
			
			if (reloadTime > 0)
			{
				mReloadAnimation.speed = mReloadAnimation.length / reloadTime;
			}
		}
		else
		{
			DMDebug.LogWarning("Reload Animation {0} not found", reloadAnimation);
		}
	}

	/// <summary>
	/// Swaps to another reload clip partway through, keeping its progress; choosing the clip that
	/// is already playing does nothing.
	/// </summary>
	public void SwitchReloadOverlay(string reloadAnimation)
	{
		if(!mReloadAnimation)
		{
			Debug.LogWarning("Character isn't currently reloading");
			return;
		}
		
		Animation anim = mCharacterAnim.AnimationComponent;
		AnimationState newAnimState = anim[reloadAnimation];

		if(newAnimState)
		{
			if(newAnimState != mReloadAnimation)
			{
				// Configure it
				newAnimState.blendMode = AnimationBlendMode.Additive;
				newAnimState.layer = 5;
			
				// Sync it to old animations time
				newAnimState.normalizedTime = mReloadAnimation.normalizedTime;
				newAnimState.normalizedSpeed = mReloadAnimation.normalizedSpeed;

				// Stop + remove old one
				StopReloadOverlay();

				// Activate new one
				anim.Blend(reloadAnimation, 1.0f);
				mReloadAnimation = newAnimState;
			}
		}
		else
		{
			DMDebug.LogWarning("Reload Animation {0} not found", reloadAnimation);
		}
	}

	/// <summary>
	/// Returns the state to ordinary blending, disabled at weight 1 on layer 0, so a later normal
	/// play of the same clip is not additive; clearing the reference makes IsReloadOverlayDone
	/// true.
	/// </summary>
	void StopReloadOverlay()
	{
		if(mReloadAnimation)
		{
			// Stop the animation
			mCharacterAnim.AnimationComponent.Stop(mReloadAnimation.name);

			// Configure it
			mReloadAnimation.blendMode = AnimationBlendMode.Blend;
			mReloadAnimation.enabled = false;
			mReloadAnimation.weight = 1.0f;
			mReloadAnimation.layer = 0;
			mReloadAnimation = null;
		}
	}

	/// <summary>
	/// A null animation means no overlay, and -1 means the gun's own reload time is used.
	/// </summary>
	public void StartReload()
	{
		StartReload(null, -1);
	}

	public void StartReload(string reloadAnimation)
	{
		StartReload(reloadAnimation, -1);
	}


	/// <summary>
	/// Only acts when the character has an Inventory and a selected gun; otherwise it returns
	/// silently without setting mIsReloading. With an animation name it first attaches a gun if
	/// none is attached and then plays the overlay. Any overrideTime of zero or more, including
	/// zero, replaces the gun's ReloadTime for the gun reload.
	/// </summary>
	public void StartReload(string reloadAnimation, float overrideTime)
	{
		if (!mIsReloading)
		{
			Inventory inventory = GetComponent<Inventory>();
			if (inventory != null)
			{
				mWeaponSet = inventory.GetItemSet<WeaponSet>();
				
				Gun gun = mWeaponSet.SelectedGun;
				if (gun)
				{
					if (reloadAnimation != null )
					{
						if(mWeaponSet.AttachedGun == null) {
							mWeaponSet.Attach();
						}

						// Reload overlay
						PlayReloadOverlay(reloadAnimation, gun.ReloadTime);
					}
					
					// Generic reload code (send along the current ammo to reload...)
					float reloadTime = overrideTime >= 0 ? overrideTime : gun.ReloadTime;
					gun.StartReload(AmmoStore, reloadTime);
					mIsReloading = true;
				}
			}
		}
		else
		{
			Debug.LogWarning("StartReload() called while already reloading");
		}
	}
	
	/// <summary>
	/// The two halves are independent: the overlay is stopped if one exists, with an optional
	/// detach that keeps guns marked attach-on-select in hand, and the gun's own reload is ended
	/// only while mIsReloading is set, passing success through to the gun.
	/// </summary>
	public void StopReload(bool success, AttachWeapon attach)
	{
		// Stop animation
		if ( mReloadAnimation )
		{
			StopReloadOverlay();
		
			if (attach == AttachWeapon.Detach)
			{
				// Detach attached gun if any
				Gun attachedGun = mWeaponSet.AttachedGun;
				if (attachedGun != null)
				{
					InventoryItem item = attachedGun.GetComponent<InventoryItem>();
					if (item.IsAttachOnSelect == false)
					{
						mWeaponSet.Detach();
					}
				}
			}
		}
		
		// Update gun
		if (mIsReloading)
		{
			mWeaponSet.SelectedGun.StopReload(success);
			mIsReloading = false;
		}
	}
	
	// Rules for weapons to reload/attach/detach depending if supported animation states are active
	public static bool StateSupportsReload(FSM.FSMState state)
	{
		if (state == null)
			return true;

		return ((state != null) &&
			( (state is CSIdle) ||
			  (state is CSMovement) ||
			  (state is CSVestibule) ||
			  (state is CSStandAim)
			)
		);
	}

	public bool IsReloadOverlayDone {
		get { return mReloadAnimation == null || !mReloadAnimation.enabled; }
	}
	public bool IsReloadDone {
		get { return !mIsReloading; }
	}
	/// <summary>
	/// When the gun finishes reloading on its own, this ends the gun's reload as a success and
	/// clears the flag, but the overlay animation is left as it is.
	/// </summary>
	void UpdateReloading()
	{
		// Reset reload if we happened to complete the guns...
		if (mIsReloading)
		{
			// If the weapon set's gun says it's complete, end the reload, make sure we're not doing some other weird thing...
			if (!mWeaponSet.SelectedGun.IsReloading )
			{
				mWeaponSet.SelectedGun.StopReload(true);
				mIsReloading = false;
			}
		}
	}

	/// <summary>
	/// Gives tranquilizer damage only when the cached skills model has the non-lethal stealth kill
	/// ability, and melee damage otherwise, including when no skills model was cached in Awake.
	/// </summary>
	public DamageInfo.DamageTypes GetStealthKillDamageType() {
		if(mSkills != null && mSkills.IsAbility(PlayerSkillAbilities.NonLethalStealthKill)) {
			return DamageInfo.DamageTypes.Tranquilizer;
		}
		else {
			return DamageInfo.DamageTypes.Melee;
		}
	}

	// Temp.  These are kept around for developer testing.
	public void ApplyRunSpeedMultiplier(float multiplier) 
	{
		// Before the state machine exists, the multiplier is only stored in MovementConfig.
		MovementConfig.RunSpeedMultiplier = multiplier;

		if (mFSM != null) {
			State<CSMovement>().ApplySpeedMultipliers();
		}
	}

	////////////////////
	// Changing weapons
	////////////////////
	public enum ChangeWeaponDirection {
		None,
		NextWeapon,
		PreviousWeapon,
		SpecificWeapon,
	};

	/// <summary>
	/// Returns true only when the selection changed to a non-null weapon. The index is read only
	/// for SpecificWeapon, as a slot index into the player inventory model's equipped weapons, and
	/// that happens for any character. After a change it swaps the animation set, re-attaches if a
	/// gun had been attached or the item attaches on select, and loads a gun's initial ammo from
	/// AmmoStore.
	/// </summary>
	public bool ChangeWeapon(ChangeWeaponDirection direction, int index) {
		Inventory inv = GetComponent<Inventory>();
		if(inv == null) {
			Debug.LogError("Character.ChangeWeapon: Character doesn't have an inventory component.", this);
			return false;
		}

		WeaponSet weapons = inv.GetItemSet<WeaponSet>();
		if(weapons == null) {
			return false;
		}
		Weapon curWeapon = weapons.SelectedWeapon;

		// Read before the selection changes, so a weapon that was in hand stays in hand after
		// switching.
		bool wasAttached = weapons.AttachedGun != null;

		// None matches no case, so the selection is unchanged and the check below returns false.
		switch(direction) {
			case ChangeWeaponDirection.NextWeapon: {
					weapons.Next();
				}
				break;
			case ChangeWeaponDirection.PreviousWeapon: {
					weapons.Previous();
				}
				break;
			case ChangeWeaponDirection.SpecificWeapon: {
					PlayerInventoryModel inventoryModel = GameStateManager.playerInventoryModel;
					InventoryItemDef itemDef = inventoryModel.GetEquippedInSlot(InventorySlot.Weapon, index);
					if(itemDef != null) {
						weapons.Select(itemDef);
					}
				}
				break;
		}

		// If new weapon is the same as the old (e.g. there's only one gun in the set or wrapped around), do nothing.
		if(weapons.SelectedWeapon == curWeapon) {
			curWeapon = null;
			weapons = null;
			return false;
		}

		Weapon wep = weapons.SelectedWeapon;
		if(wep == null) {
			return false;
		}

		InventoryItem item = wep.GetComponent<InventoryItem>();
		// The current animation is stopped before the new set is applied.
		if(item.AnimationSet != null) {
			mCharacterAnim.Stop();
			mCharacterAnim.SetAnimationSet(item.AnimationSet);
		}

		if(wasAttached || item.IsAttachOnSelect) {
			weapons.Attach();
		}

		{
			Gun gun = wep as Gun;
			if(gun != null) {
				gun.LoadInitialAmmo(this.AmmoStore);
			}
		}

		return true;
	}

	/// <summary>
	/// Adds per-state time tracking to the base machine by keeping its own list of every registered
	/// CharState; states of other types are registered normally but are not timed.
	/// </summary>
	public class CharacterFSM : FSM {
		List<CharacterFSM.CharState> mCharStates = new List<CharacterFSM.CharState>();

		public CharacterFSM() : base() { }

		public override FSM.FSMState RegisterState(FSMState state) {
			// Whatever instance the base registration returns is the one that is tracked and
			// returned.
			state = base.RegisterState(state);

			CharacterFSM.CharState charState = state as CharacterFSM.CharState;
			if(charState != null) {
				mCharStates.Add(charState);
			}

			return state;
		}

		/// <summary>
		/// Times are updated after the base tick, so a state activated this frame already gets this
		/// frame's deltaTime and one deactivated this frame is reset to zero.
		/// </summary>
		public override void Update() {
			base.Update();

			UpdateActiveTimes();
		}

		public override void OnDestroy() {
			base.OnDestroy();

			mCharStates.Clear();
		}

		// Character States
		private void UpdateActiveTimes() {
			// For example, a state active for three frames of 0.02 s reads 0.06, and it drops to 0
			// on the first update in which it is inactive.
			for(int i=0; i<mCharStates.Count; i++) {
				CharacterFSM.CharState charState = mCharStates[i];

				// Update this state's current time in it's current state
				if(charState.IsActive()) {
					charState.TimeActive += Time.deltaTime;
				}
				else {
					charState.TimeActive = 0;
				}
			}
		}

		/// <summary>
		/// Base for every character state. It caches the character's components when constructed
		/// and provides collider, animation, snapping and audio helpers plus default damage
		/// handling that plays sounds and chooses between a full-body hit reaction and an overlay.
		/// </summary>
		public class CharState : FSM.FSMState {
			//---------
			// Members
			//---------
			public float TimeActive = 0.0f;

			protected Character mCharacter;
			protected Animation mAnimation;
			protected AnimationState mAnimationState;
			protected CharacterAnim mCharacterAnim;
			protected CharacterAim mCharacterAim;
			protected CharacterAudio mCharacterAudio;

			UnityEngine.CharacterController mCharacterController;
			UnityEngine.CapsuleCollider mCapsuleCollider;

			protected Health mHealth;

			protected float mCCRadius;
			protected float mCCHeight;
			protected Vector3 mCCCenter;

			bool mWasSnapToMovementPlane;
			bool mOverrideSnapToMovementPlane;

			//-------------
			// Constructors
			//-------------
			public CharState(FSM fsm, Character Character) : base(fsm)
			{
				// The components are looked up once, here, when the state is registered. The
				// overlay flag starts true while the interrupt flag keeps its default false, so by
				// default damage plays only the overlay.
				mCharacter = Character;
				mCharacterAim = mCharacter.GetComponent<CharacterAim>();
				mCharacterAnim = mCharacter.GetComponent<CharacterAnim>();
				mCharacterAudio = mCharacter.GetComponent<CharacterAudio>();

				mCharacterController = mCharacter.GetComponent<UnityEngine.CharacterController>();
				mCapsuleCollider = mCharacter.GetComponent<CapsuleCollider>();

				mHealth = mCharacter.GetComponent<Health>();
				
				mAnimation = CharacterAnim.FindAnimationComponent(mCharacter.gameObject);

				AllowHitReactionOverlay = true;
			}

			~CharState()
			{
				// Release references.
				mCharacter = null;
				mCharacterAim = null;
				mCharacterAnim = null;
				mCharacterAudio = null;

				mCharacterController = null;
				mCapsuleCollider = null;

				mHealth = null;

				// Release reference
				mAnimation = null;
			}

			// Collider parameters that work w/ either capsule collider or character controller
			protected float ColliderRadius {
				// These prefer the CharacterController and fall back to the CapsuleCollider when
				// the character has none.
				get { return (mCharacterController != null) ? mCharacterController.radius : mCapsuleCollider.radius; }
			}
			protected float ColliderHeight {
				get { return (mCharacterController != null) ? mCharacterController.height : mCapsuleCollider.height; }
			}
			protected Vector3 ColliderCenter {
				get { return (mCharacterController != null) ? mCharacterController.center : mCapsuleCollider.center; }
			}
			
			// Animation helpers
			protected bool UpdateSlide(Vector3 Target, float Speed)
			{
				return mCharacterAnim.UpdateSlide(Target, Speed);
			}
			
			protected void SetRotationOverride(Quaternion RotationOverride)
			{
				mCharacterAnim.SetRotationOverride(RotationOverride);
			}

			/// <summary>
			/// Holds the pose at time 0 by stopping playback.
			/// </summary>
			protected void AnimationPlayFirstFrame(string name)
			{
				mCharacterAnim.Play(name);
				mCharacterAnim.CurrentAnimState.speed = 0.0f;
				mCharacterAnim.CurrentAnimState.time = 0.0f;
			}
			
			protected void AnimationPlayLastFrame(string name)
			{
				mCharacterAnim.Play(name);
				mCharacterAnim.CurrentAnimState.speed = 0.0f;
				// Holds the pose 1/60 s before the end: a 1.0 s clip freezes at 0.9833 s.
				mCharacterAnim.CurrentAnimState.time = mCharacterAnim.CurrentAnimState.clip.length - (1.0f / 60.0f);
			}
			
			/// <summary>
			/// Saves the current values before applying the new ones so ResetColliderState can
			/// restore them; a second call before the reset would save the already-changed values
			/// instead, so calls must be paired.
			/// </summary>
			protected void SetColliderState(float radius, float height, Vector3 center)
			{
				if (mCharacterController != null) {
					mCCRadius = mCharacterController.radius;
					mCCHeight = mCharacterController.height;
					mCCCenter = mCharacterController.center;
					mCharacterController.radius = radius;
					mCharacterController.height = height;
					mCharacterController.center = center;
				} else {
					mCCRadius = mCapsuleCollider.radius;
					mCCHeight = mCapsuleCollider.height;
					mCCCenter = mCapsuleCollider.center;
					mCapsuleCollider.radius = radius;
					mCapsuleCollider.height = height;
					mCapsuleCollider.center = center;
				}
			}
			
			protected void ResetColliderState()
			{
				if (mCharacterController != null) {
					mCharacterController.radius = mCCRadius;
					mCharacterController.height = mCCHeight;
					mCharacterController.center = mCCCenter;
				} else {
					mCapsuleCollider.radius = mCCRadius;
					mCapsuleCollider.height = mCCHeight;
					mCapsuleCollider.center = mCCCenter;
				}
			}

			/// <summary>
			/// Only the first call saves the original snapping; a repeated call warns and keeps
			/// that first saved value while still applying the new setting.
			/// </summary>
			protected void OverrideSnapToMovementPlane(bool isSnap)
			{
				if(mOverrideSnapToMovementPlane) {
					Debug.LogWarning("OverrideSnapToMovementPlane() called already. Original state will be lost!");
				}
				else {
					mOverrideSnapToMovementPlane = true;
					mWasSnapToMovementPlane = mCharacterAnim.IsSnapToMovementPlane;
				}

				mCharacterAnim.IsSnapToMovementPlane = isSnap;
			}

			/// <summary>
			/// Restores the saved value and clears the override flag, so the next
			/// OverrideSnapToMovementPlane call saves a fresh original.
			/// </summary>
			protected void ResetSnapToMovementPlane()
			{
				if(!mOverrideSnapToMovementPlane) {
					Debug.LogWarning("OverrideSnapToMovementPlane() was not called, or ResetSnapToMovementPlane() was called more than once. ");
				}

				mOverrideSnapToMovementPlane = false;
				mCharacterAnim.IsSnapToMovementPlane = mWasSnapToMovementPlane;
			}

			protected void PlayAudioSet(AudioSet audioSet) {
				// Looks up CharacterAudio on each call rather than using the cached one, and does
				// nothing when it is missing.
				CharacterAudio charAudio = mCharacter.GetComponent<CharacterAudio>();
				if(charAudio != null) {
					charAudio.PlayAudioSet(audioSet);
				}
			}
			
			/// <summary>
			/// Zero DamAmount skips everything. Sound and voice lines need a CharacterAudio and
			/// e.Amount above zero, and the hit sound also needs HitSound to be set, even when an
			/// explosion sound exists. With interrupts allowed and a threshold of 20, an amount of
			/// 25 plays the full-body reaction while 10 falls through to the overlay, if the
			/// overlay is allowed.
			/// </summary>
			public virtual void OnDamage(System.Object sender, Health.DamageEventArgs e)
			{
				if (e.Damage.DamAmount == 0.0f)
				{				
					// No damage?  Skip these events.
					return;
				}
				
				// Play Hit Sound/VO
				CharacterAudio charAudio = mCharacter.GetComponent<CharacterAudio>();
				if(charAudio != null && e.Amount > 0f) {
					if (mCharacter.HitSound != null)
					{					
						charAudio.PlayAudioSet(mCharacter.GetHitSound(e.Damage));
					}

					// Play the enemy hit VO
					VOManager.TryPlayVOLine(VOManager.VOEvents.Damaged, charAudio);
				}

				// Play a hit reaction?
				if(AllowHitReactionInterrupt && e.Amount >= mCharacter.HitReactionConfig.TriggerOnTotalDamage) {
					PlayFullBodyHitReaction(e);
				}
				else if(AllowHitReactionOverlay) {
					mCharacter.PlayHitReactionOverlay(e);
				}
			}

			/// <summary>
			/// Makes idle the base state first, so the hit reaction is pushed on top of idle with
			/// the damage arguments.
			/// </summary>
			protected void PlayFullBodyHitReaction(Health.DamageEventArgs e) {
				CSIdle idleState = mCharacter.State<CSIdle>();
				if(!idleState.IsActive()) {
					idleState.Activate();
				}

				mCharacter.State<CSHitReaction>().Push(e);
			}

			public override string GetDebugDisplayString()
			{
				// Appends the time active to two decimals, for example "1.25".
				return string.Format("{0} {1:0.00}", base.GetDebugDisplayString(), TimeActive);
			}

			public bool AllowHitReactionOverlay { get; protected set; }
			public bool AllowHitReactionInterrupt { get; protected set; }

			/// <summary>
			/// States that allow aiming or shooting override these; by default both are false.
			/// </summary>
			public virtual bool CanAim {
				get { return false; }
			}
			public virtual bool CanShoot {
				get { return false; }
			}
		} // CharFSMState
	}
} // Character
