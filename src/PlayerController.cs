/*
 * Sets up the player's controller component. Start gathers the character's components, registers
 * the player FSM states and their priority order, and initialises aiming. Each frame, Update
 * processes touches, lets the FSM activate the highest-priority state that wants control and run
 * it, then updates weapon-selection controls. The component also holds the aim, rumble, ledge and
 * heatmap tuning, reacts to damage and death with analytics, shake, rumble and aim penalties, and
 * applies saved inventory, skills and ammo. Weapon changes are requested through
 * ChangeWeaponRequested and its index and carried out later by UpdateWeaponSelection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent( typeof( Character ) )]
[AddComponentMenu( "Welvidex/Player/PlayerController" )]
public partial class PlayerController : MonoBehaviour
{
	#region Nested Types
	/// <summary>
	/// Aim tuning edited in the inspector. Reticule radii are fractions of screen height; distances
	/// are in world units.
	/// </summary>
	[Serializable]
	public class AimConfigData
	{
		/// <summary>
		/// Per-mode input tuning; CurrentAimAdjustSettings picks one of the three sets.
		/// </summary>
		[Serializable]
		public class AimAdjustSettings
		{
			/// <summary>
			/// Touch aim deltas are divided by this.
			/// </summary>
			public float AimTouchRate = 100.0f;
			public AnimationCurve TouchVelocityCurve = AnimationCurve.Linear( 0, 0, 1, 1 );

			public float AimKeyboardDeadZone = 0.05f;
			public float AimKeyboardRate = 1.0f;
			public AnimationCurve AimKeyboardCurve = AnimationCurve.EaseInOut( 0, 0, 1, 1 );

			public float AimPS3Rate = 1.0f;
			public float AimPS3DeadZone = 0.05f;
			public AnimationCurve AimPS3Curve = AnimationCurve.EaseInOut( 0, 0, 1, 1 );
			/// <summary>
			/// Rate multiplier by seconds held past AimPS3AccelerationThreshold: 1.0 at 0 s, easing
			/// to 1.5 at 1 s.
			/// </summary>
			public AnimationCurve AimPS3AccelerationCurve = AnimationCurve.EaseInOut( 0, 1.0f, 1.0f, 1.5f );
			public float AimPS3AccelerationThreshold = 0.9f;
			public float AimPS3AccelerationClearAngle = 60.0f;
			/// <summary>
			/// Window in seconds in which a stick swing wider than the clear angle resets
			/// acceleration.
			/// </summary>
			public float AimPS3AccelerationClearTime = 0.2f;
			/// <summary>
			/// Gamepad axis smoothing times: damping applies while deflection grows and gravity
			/// while it shrinks; 0 disables smoothing.
			/// </summary>
			public float AimPS3DampingTime = 0.25f;
			public float AimPS3GravityTime = 0.1f;
		}

		public bool Enable2DAimSystem = true;
		/// <summary>
		/// The Max radius applies at ReticuleCastRadiusMaxDist (2) or closer, and the Min radius at
		/// ReticuleCastRadiusMinDist (20) or farther.
		/// </summary>
		public float ReticuleCastRadiusMin = 14.0f / 1000.0f;
		public float ReticuleCastRadiusMax = 45.0f / 1000.0f;
		public float ReticuleCastRadiusMinDist = 20.0f;
		public float ReticuleCastRadiusMaxDist = 2.0f;
		public float ReticuleCastScale_Vita = 1.3f;

		public float CustomCoverAimFOV = 35;
		public float CustomCoverAimHorizRotate = 10;
		public float CustomCoverAimVertRotate = 7;
		public float CustomCoverAimEdgeScreenPercent = .5f;

		/// <summary>
		/// Clamp box in character-local units at Aim2DClampDistance ahead, used only when
		/// EnableAim2DClamp is set.
		/// </summary>
		public bool EnableAim2DClamp = false;
		public float Aim2DClampDistance = 15.0f;
		public float Aim2DClampLeft = -12.0f;
		public float Aim2DClampRight = 12.0f;
		public float Aim2DClampBottom = -6.0f;
		public float Aim2DClampTop = 15.0f;

		public GameObject AimReticuleObject;

		public float AimReticuleOffset = 0.25f;
		public float AimMaxRotation = 60;
		/// <summary>
		/// Side-view pitch limits in degrees; Down is negative.
		/// </summary>
		public float AimMaxRotationUp = 80;
		public float AimMaxRotationDown = -70;
		/// <summary>
		/// Side-view candidates farther than this in z from the player are skipped, as are those
		/// whose viewport bounds lie more than SideViewMaxOffScreenDist off screen.
		/// </summary>
		public float SideViewMaxZOffset = 3.0f;
		public float SideViewMaxOffScreenDist = 0.15f;
		/// <summary>
		/// Seconds aim stays held after aim input stops, when DelayAimExit is enabled.
		/// </summary>
		public float AimExitDelay = 1.0f;
		/// <summary>
		/// Radii of the aim cone drawn in the selected-object gizmo.
		/// </summary>
		public float AimConeSmallRadius = 0.5f;
		public float AimConeLargeRadius = 3;

		public AimAdjustSettings CoverAimSettings;
		public AimAdjustSettings CoverLookSettings;
		public AimAdjustSettings SideViewAimSettings;

		public bool AimAssistSnapToTarget;
		public float AimAssistSnapSpeed = 100;
		/// <summary>
		/// Friction multiplier by world distance while the reticule is over a target: 0.2 at 0
		/// rising to 1 at 50.
		/// </summary>
		public AnimationCurve AimAssistFrictionByDistance = AnimationCurve.Linear( 0, .2f, 50, 1 );
		public AnimationCurve AimAssistFrictionHorizontal = AnimationCurve.Linear( 0, .8f, 1, 0 );
		public AnimationCurve AimAssistFrictionVertical = AnimationCurve.Linear( 0, .3f, 1, 1 );
		public AnimationCurve AimAssistFrictionBoxScaleByDistance = AnimationCurve.Linear( 0, 1f, 50, 1 );
		/// <summary>
		/// Optional; when empty, the width curve is used for height too.
		/// </summary>
		public AnimationCurve AimAssistFrictionBoxScaleHeightByDistance;
		public float AimAssistFictionByReticuleDelta = 0.10f;

		public float AimScreenSpaceAngle = 20;

		/// <summary>
		/// Steady-aim bonus and damage-penalty timings in seconds; a DamagePenaltyTime of 0
		/// disables the penalty.
		/// </summary>
		public float AimBonusTime = 1.0f;
		public float AimBonusAngle = 10.0f;
		public float AimBonusDamageIncrease = 1.5f;
		public float DamageAccuracyPenalty = 0.8f;
		public float DamagePenaltyTime = 0.75f;
	}

	[Serializable]
	public class RumbleConfigData
	{
		public Rumble DamageRumble;
		public Rumble DeathRumble;
	}

	[Serializable]
	public class LedgeTestData
	{
		public LayerMask LedgeTestLayers;
		public float LedgeTestDistance = 1.25f;
		public float LedgeTestHeight = 1.5f;
		public float LedgeTestRadius = 0.25f;
	}

	[Serializable]
	public class HeatmapConfigData
	{
		public float HeatmapMovementThreshold = 1;
		public float HeatmapStationaryThreshold = 0.1f;
		public float HeatmapStationaryTime = 1.0f;
	}

	/// <summary>
	/// Filled by the aim raycasts; the caller allocates it, and HitDistance starts at
	/// float.MaxValue.
	/// </summary>
	public class AimRaycastHit
	{
		public GameObject HitObject;
		public Component HitComponent;
		public DamageTargets.TargetData HitTarget;
		public Vector3 HitPoint;
		public Vector3 HitNormal;
		public float HitDistance;

		public AimRaycastHit()
		{
			HitObject = null;
			HitComponent = null;
			HitTarget = null;
			HitPoint = Vector3.zero;
			HitNormal = Vector3.zero;
			HitDistance = float.MaxValue;
		}
	}
	#endregion

    /// <summary>
    /// Squared stick magnitude needed for side-view manual aiming.
    /// </summary>
    private const float ManualAimThreshold = 0.7f;
	private const float ManualAimSmoothingTime = 0.3f;
	/// <summary>
	/// Stick angle change in degrees at which manual-aim smoothing drops to nothing.
	/// </summary>
	private const float ManualAimMaxSmoothedAngle = 10.0f;
	private const float ManualAimSmoothFactorExponent = 4.0f;
	/// <summary>
	/// Sized for 0.3 s of frames at 60 fps; entries are also filtered by age in
	/// UpdateAimDirection_SideView.
	/// </summary>
	private static int ManualAimAngleHistoryLength = Mathf.FloorToInt( 0.3f / ( 1.0f / 60.0f ) ); // Default to 60 fps

	/// <summary>
	/// Seconds a queued fire press stays valid.
	/// </summary>
	public float AimQueueTimeout = 0.4f;
    public AimConfigData AimConfig;
	public RumbleConfigData RumbleConfig;
	public LedgeTestData LedgeTest;
	public HeatmapConfigData HeatmapConfig;
    public PCRethrowGrenadeMinigame.Config RethrowGrenadeConfig = new PCRethrowGrenadeMinigame.Config();
    public PCDefault.Config DefaultConfig = new PCDefault.Config();
    public PCJump.Config JumpConfig = new PCJump.Config();
    public PCStandAim.Config StandAimConfig = new PCStandAim.Config();
    public PCVestibule.Config VestibuleConfig = new PCVestibule.Config();
    public PCDebugFly.Config DebugFlyConfig = new PCDebugFly.Config();

	// Time after which weapon selection is allowed (set once the level starts)
	private float mWeaponSelectAllowTime = -1.0f;

	/// <summary>
	/// References.
	/// </summary>
	private Character mCharacter;
	private CharacterAim mCharacterAim;
	private CharacterAnim mCharacterAnim;
	private CharacterController mCharacterController;
	private PlayerInventoryModel mInventoryModel;
	private WeaponSet mWeaponSet;
	private TouchInput mTouchInput;
	private StatsModel mStats;

	private PlayerFSM mFSM;
	/// <summary>
	/// States in priority order, highest first, with PCDefault last.
	/// </summary>
	private List<FSM.FSMState> mPrioritizedStates;

	private Vector3 mHeatmapLastPosition = Vector3.zero;
	private float mHeatmapLastTime;

	private bool mSetAnimationSet;
    private bool mIsSkillsApplied = false;

	private CSInteract mCSInteract;
    private CSVestibule mCSVestibule;

	/// <summary>
	/// Returns true if the aim input should be ignored (such as if the object aimed at is uninteractable)
	/// </summary>
	private bool mIsDisableCurrentAim;
	
	/// <summary>
	/// Returns true if the fire input should be ignored
	/// </summary>
	private bool mIsDisableCurrentFire;

	/// <summary>
	/// Last time aim input was seen; the player states also write it through PlayerState.
	/// </summary>
	private float mLastAimButtonTime;
	private float mLastTouchAimTime;
	private SwipeMoveStates mSwipeMoveState = SwipeMoveStates.Stop;
	/// <summary>
	/// Set once the persisted selected weapon or a requested change has been applied.
	/// </summary>
	private bool mIsSelectedWeaponApplied;
	/// <summary>
	/// Cached ledge result and the direction it was tested for; see IsAtLedge.
	/// </summary>
	private bool mIsAtLedge;
	private float mLedgeDirection;
	/// <summary>
	/// State captured at touch-down that swipes are judged against.
	/// </summary>
	private SwipeMoveStates mInitialSwipeMoveState;
	/// <summary>
	/// Touch state from last frame, used to detect touch-down.
	/// </summary>
	private bool mWasTouching = false;

	public void Awake()
	{
		// Set the requested weapon index to an invalid value so no specific weapon is requested.
		ChangeWeaponRequestedIndex = -1;

		// Listen for level start - want to be told when the first level is loaded
		if( LevelFlow.Instance != null )
		{
			LevelFlow.Instance.RegisterLevelStartEvent( OnLevelStart, false );
		}
	}

	/// <summary>
	/// Touch weapon selection opens one second after level start; until then mWeaponSelectAllowTime
	/// stays -1 and blocks it.
	/// </summary>
	private void OnLevelStart( object sender, LevelFlowEventArgs args )
	{
		mWeaponSelectAllowTime = Time.time + 1.0f;
	}

	public void OnCreated()
	{
	}

	// Use this for initialization
	void Start()
	{
		// Components are fetched first because InitAiming resets state through mCharacterAim and
		// the states read components in their constructors.
		if( TouchInput.Instance == null )
		{
			Debug.LogError( "Missing TouchInput object." );
		}
		mTouchInput = TouchInput.Instance;

		mCharacter = GetComponent<Character>();
		DMDebug.ValidateObject( mCharacter, "PlayerController: Missing Character Component." );
		mCharacterAim = GetComponent<CharacterAim>();
		DMDebug.ValidateObject( mCharacterAim, "PlayerController: Missing CharacterAim Component." );
		mCharacterAnim = GetComponent<CharacterAnim>();
		DMDebug.ValidateObject( mCharacterAnim, "PlayerController: Missing CharacterAnim Component." );
		Inventory inventory = GetComponent<Inventory>();
		DMDebug.ValidateObject( inventory, "PlayerController: Missing Inventory Component." );
		mCharacterController = GetComponent<CharacterController>();
		DMDebug.ValidateObject( mCharacterController, "PlayerController: Missing CharacterController Component." );

		if( inventory != null )
		{
			mWeaponSet = inventory.GetItemSet<WeaponSet>();
		}

		mStats = GameStateManager.statsModel;
		DMDebug.ValidateObject( mStats, "PlayerController: Missing StatsModel component." );

		Health health = GetComponent<Health>();
		if( health != null )
		{
			health.DamageEvent += DamageEventHandler;
			health.DeathEvent += DeathEventHandler;
		}

		// Needs mCharacterAim, fetched above.
		InitAiming();

		mFSM = new PlayerController.PlayerFSM();

		mFSM.RegisterState( new PCCrouch( mFSM, mCharacter, this ) );
		mFSM.RegisterState( new PCDebugFly( mFSM, mCharacter, this, DebugFlyConfig ) );
		mFSM.RegisterState( new PCDefault( mFSM, mCharacter, this, DefaultConfig ) );
		mFSM.RegisterState( new PCInteract( mFSM, mCharacter, this ) );
		mFSM.RegisterState( new PCJump( mFSM, mCharacter, this, JumpConfig ) );
		mFSM.RegisterState( new PCLadder( mFSM, mCharacter, this ) );
		mFSM.RegisterState( new PCLedgeGrab( mFSM, mCharacter, this ) );
		mFSM.RegisterState( new PCOverride( mFSM, mCharacter, this ) );
		mFSM.RegisterState( new PCStandAim( mFSM, mCharacter, this, StandAimConfig ) );
		mFSM.RegisterState( new PCStealthKill( mFSM, mCharacter, this ) );
		mFSM.RegisterState( new PCVestibule( mFSM, mCharacter, this, VestibuleConfig ) );

		// Build a sorted list of all the states from higher priority to lower priority
		// The Default state is the lowest, so the player will always be in some state
		mPrioritizedStates = new List<FSM.FSMState>();
		mPrioritizedStates.Add( State<PCDebugFly>() );
		mPrioritizedStates.Add( State<PCOverride>() );
		mPrioritizedStates.Add( State<PCLedgeGrab>() );
		mPrioritizedStates.Add( State<PCJump>() );
		mPrioritizedStates.Add( State<PCCrouch>() );
		mPrioritizedStates.Add( State<PCStealthKill>() );
		mPrioritizedStates.Add( State<PCStandAim>() );
		mPrioritizedStates.Add( State<PCLadder>() );
        mPrioritizedStates.Add( State<PCVestibule>() );
        mPrioritizedStates.Add( State<PCInteract>() );
		mPrioritizedStates.Add( State<PCDefault>() );

		// Starts in the default state so a state is active before the first priority pass.
		State<PCDefault>().Activate();
		
		if ( Configuration.IsEnabled( Configuration.Features.SnapTargetAim ) )
		{
			AimConfig.AimAssistSnapToTarget = true;
		}

        if( mCharacter != null )
        {
            // Aiming reads mCSVestibule every frame, so it must be set before the first Update.
            mCSVestibule = mCharacter.State<CSVestibule>();
            mCharacter.AmmoStore = GameStateManager.ammoStoreModel.PersistenceState as AmmoStore;
            GameStateManager.ammoStoreModel.SetCharacter( mCharacter );
        }
	}

	// Update is called once per frame
	void Update()
	{
		// Set the weapon animation set the first time
		if( mSetAnimationSet && mWeaponSet != null && mWeaponSet.SelectedWeapon != null && mWeaponSet.SelectedWeapon.GetComponent<InventoryItem>() != null && mCharacter.State<CSIdle>().IsActive() )
		{
			// Runs once after ApplyGameState sets mSetAnimationSet, waiting until the character is
			// idle; the flag clears even when the weapon has no animation set.
			string animationSet = mWeaponSet.SelectedWeapon.GetComponent<InventoryItem>().AnimationSet;
			if( DMString.IsSpecified( animationSet ) )
			{
				mCharacterAnim.Stop();
				mCharacterAnim.SetAnimationSet( animationSet );
				mCharacter.State<CSIdle>().Activate();
			}

			mSetAnimationSet = false;
		}

		//check for player input last for touch input (after all touch input checks occur this frame)
		TouchInput.Instance.ProcessTouches();
		
		// States run only while time advances, so with deltaTime 0 the player logic freezes while
		// touches are still processed.
		if (Time.deltaTime > 0f)
		{
			// Give all the states a chance to call Activate or Deactivate before calling Update()
			mFSM.PriorityActivate( mPrioritizedStates );
			mFSM.Update();
			UpdateWeaponSelectionControls();
		}
	}

    /// <summary>
    /// Called just before object destruction.  Used to perform cleanup.
    /// </summary>
    public void OnDestroy()
    {
		// Releases references and detaches the ammo model from this character.
		DeinitAiming();

        if( mCharacter != null )
        {
            mCharacter.AmmoStore = null;
			if( GameStateManager.ammoStoreModel != null )
			{
	            GameStateManager.ammoStoreModel.SetCharacter( null );
			}
        }

        if( mFSM != null )
        {
            mFSM.OnDestroy();
        }

        if( mPrioritizedStates != null )
        {
            mPrioritizedStates.Clear();
        }

        mFSM = null;
        mCharacter = null;
        mPrioritizedStates = null;
		mCharacterAim = null;
		mCharacterAnim = null;
		mCharacterController = null;
		mInventoryModel = null;
		mWeaponSet = null;
		mTouchInput = null;
		mStats = null;

		mCSInteract = null;
		mCSVestibule = null;
    }

	public void OnDrawGizmosSelected()
	{
		if( mCharacterAim != null && mWeaponSet != null && mWeaponSet.SelectedGun != null && IsAimButton )
		{
			Gizmos.color = Color.red;
			DMCone.DrawGizmo( new DMCone( new DMLineSegment( AimOrigin, mAimDirection.normalized * mWeaponSet.SelectedGun.MaxRange ), AimConfig.AimConeSmallRadius, AimConfig.AimConeLargeRadius ) );
		}

		// Also runs the ledge test with gizmos, which can update the cached ledge state.
		IsAtLedge( transform.forward.x, true );
	}
	
	/// <summary>
	/// On damage, logs heatmap and death stats, plays the instigator's voice line, shakes the
	/// camera, rumbles for positive damage, shows the screen effect, restarts the aim bonus, starts
	/// the accuracy penalty, and forwards the event to the current state.
	/// </summary>
	private void DamageEventHandler( object sender, Health.DamageEventArgs e )
	{
		Analytics.HeatmapEvent( "PlayerDamage", transform.position );

		if( e.WillKill )
		{
			Analytics.HeatmapEvent( "PlayerDeath", transform.position );
			Analytics.OnPlayerDeath( e );

			if( mStats != null )
			{
				mStats.AddEvent( StatsEventTypes.PlayerDeath, 1, gameObject, transform.position );
			}
		}

		if( e.Instigator != null )
		{
			VOManager.TryPlayVOLine( VOManager.VOEvents.DamageTarget, e.Instigator.GetComponent<CharacterAudio>() );
		}

		CameraShake.Activate( CameraManager.LiveCameraRig, GetShakeFromDamage( sender as Health, e ), 1 );

		if( e.Amount > 0.0f )
		{
			RumbleManager.Play( e.WillKill ? RumbleConfig.DeathRumble : RumbleConfig.DamageRumble );
		}
		
		ScreenDamageEffect.OnDamageEvent( e );

		ResetAimBonus();
		StartAimPenalty();

		// send message to the current state
		if( mFSM != null )
		{
			PlayerFSM.PlayerState state = mFSM.CurrentState as PlayerFSM.PlayerState;
			if( state != null )
			{
				state.DamageEventHandler( sender, e );
			}
		}
	}

	/// <summary>
	/// Shake chosen by the damage share of max health: under 10% light, over 40% heavy, otherwise
	/// normal, so 30 of 100 gives 0.3 and a normal shake. Zero or negative damage gives none.
	/// </summary>
	private static CameraShake.Types GetShakeFromDamage( Health victimHealth, Health.DamageEventArgs e )
	{
		if( victimHealth == null )
		{
			return CameraShake.Types.None;
		}

		CameraShake.Types shakeType = CameraShake.Types.None;

		float damageRatio = e.Amount / victimHealth.MaxHealth;
		if( damageRatio > 0 )
		{
			if( damageRatio < 0.1f )
			{
				shakeType = CameraShake.Types.PlayerHitLight;
			}
			else if( damageRatio > 0.4f )
			{
				shakeType = CameraShake.Types.PlayerHitHeavy;
			}
			else
			{
				shakeType = CameraShake.Types.PlayerHit;
			}
		}
		else
		{
			if( e.Damage.DamType == DamageInfo.DamageTypes.Explosion )
			{
				shakeType = CameraShake.Types.None;
			}
		}
		
		return shakeType;
	}

	/// <summary>
	/// Any player death fails the level.
	/// </summary>
	private void DeathEventHandler( object sender, Health.DamageEventArgs e )
	{
		if( LevelFlow.Instance != null )
		{
			LevelFlow.Instance.SetLevelSuccess( LevelCompleteType.Failure );
		}
	}

	/// <summary>
	/// Logs a movement event after moving more than HeatmapMovementThreshold (1), or after
	/// HeatmapStationaryTime (1 s) with more than HeatmapStationaryThreshold (0.1) moved.
	/// </summary>
	private void UpdateHeatmapEvents()
	{
		float moveDist = Vector3.Distance( transform.position, mHeatmapLastPosition );
		float timeDiff = Time.time - mHeatmapLastTime;
		if( moveDist > HeatmapConfig.HeatmapMovementThreshold || ( timeDiff > HeatmapConfig.HeatmapStationaryTime && moveDist > HeatmapConfig.HeatmapStationaryThreshold ) )
		{
			Analytics.HeatmapEvent( "Player Movement", transform.position );
			mHeatmapLastPosition = transform.position;
			mHeatmapLastTime = Time.time;
		}
	}

	/// <summary>
	/// A temporarily blocked interactable gets a failed-attempt callback; otherwise its own
	/// interact state is stored in mCSInteract and activated with it.
	/// </summary>
	public void InteractWith( Interactable i )
	{
		if( i != null )
		{
			if( i.TemporarilyNotInteractable( mCharacter ) )
			{
				i.OnFailedInteractAttempt();
			}
			else
			{
				// set the interactable and activate the interact state
				mCSInteract = i.GetInteractState( mCharacter );
				mCSInteract.Activate( i );
			}
		}
	}

	/// <summary>
	/// Touching an object with Senses alerts it to attack unless the current stealth-kill move is
	/// stealthy; own children and static objects are ignored.
	/// </summary>
	private void OnCharacterCollision( Collider other )
	{
		if( other == null || other.transform.IsChildOf( transform ) || other.gameObject.isStatic )
		{
			return;
		}

		bool isStealthy = false;
		CSStealthKill stealthKillState = mCharacter.State<CSStealthKill>();
		if( stealthKillState != null && stealthKillState.IsActive() )
		{
			isStealthy = stealthKillState.CurrentMoveIsStealth();
		}

		if( !isStealthy )
		{
			Senses senses = other.GetComponent<Senses>();
			if( senses != null )
			{
				Senses.SenseTouchEvent( gameObject, senses, StealthDef.StealthReactionType.Attack );
			}
		}
	}

	public bool IsAtLedge( float dir )
	{
		return IsAtLedge( dir, false );
	}

	/// <summary>
	/// A ledge is where a downward sphere cast just ahead finds nothing. The cast starts
	/// LedgeTestDistance + radius ahead in x and height - radius up, and travels LedgeTestHeight +
	/// height - 2 x radius down. With the defaults and a controller 2 high with radius 0.5: 1.5
	/// ahead, 1.5 up, 2.5 down, so the sphere centre ends 1 below the feet. A positive result is
	/// cached for that direction until ClearAtLedge or a different direction; a negative result is
	/// retested on every call.
	/// </summary>
	private bool IsAtLedge( float dir, bool drawGizmos )
	{
		Vector3 edge = Vector3.right * dir;

		if( !mIsAtLedge || mLedgeDirection != dir )
		{
			mIsAtLedge = false;

			// just check for geometry in the way
			int layerMask = LedgeTest.LedgeTestLayers.value;

			RaycastHit rayResult;

			Vector3 start = transform.position;
			start += edge * ( LedgeTest.LedgeTestDistance + LedgeTest.LedgeTestRadius );
			start += Vector3.up * ( mCharacterController.height - mCharacterController.radius );

			float distance = LedgeTest.LedgeTestHeight + mCharacterController.height - mCharacterController.radius * 2.0f;
			float radius = LedgeTest.LedgeTestRadius;

			bool directHit = Physics.SphereCast( start, radius, Vector3.down, out rayResult, distance, layerMask );
			if( !directHit )
			{
				mIsAtLedge = true;
				mLedgeDirection = dir;
			}

			if( drawGizmos )
			{
				Gizmos.color = Color.blue;
				DMGizmos.DrawWireCapsule( start, start + Vector3.down * distance, radius );
				if( directHit )
				{
					Gizmos.color = Color.red;
					Gizmos.DrawWireSphere( rayResult.point + rayResult.normal * radius, radius );
				}
			}
		}

		return mIsAtLedge;
	}

	/// <summary>
	/// In cover means the character's vestibule state is active.
	/// </summary>
	public bool IsInCover
	{
		get
		{
			CSVestibule stateVestibule = mCharacter.State<CSVestibule>();
			return ( stateVestibule != null && stateVestibule.IsActive() );
		}
	}

	public void ClearAtLedge()
	{
		mIsAtLedge = false;
	}
	
	/// <summary>
	/// When saved data is loaded, clears and reapplies the inventory, applies skills once, and
	/// reattaches the ammo store. It then selects the first weapon and flags the animation set for
	/// Update. With more than one weapon, a help prompt is scheduled by name via Invoke after 1 s.
	/// </summary>
	public void ApplyGameState()
	{
        Inventory inventory = GetComponent<Inventory>();
        PlayerInventoryModel playerInventoryModel = GameStateManager.playerInventoryModel;
        if( inventory != null && playerInventoryModel != null && playerInventoryModel.IsPersistenceLoaded )
		{
			inventory.Reset();
			playerInventoryModel.ApplyToPlayer( gameObject );
		}

        if( !mIsSkillsApplied )
        {
            PlayerSkillsModel playerSkillsModel = GameStateManager.playerSkillsModel;
            if( playerSkillsModel != null && playerSkillsModel.IsPersistenceLoaded )
            {
                mIsSkillsApplied = true;
                playerSkillsModel.ApplyToPlayer( gameObject );
            }
        }

		if( mCharacter != null )
		{
			mCharacter.AmmoStore = GameStateManager.ammoStoreModel.PersistenceState as AmmoStore;
			GameStateManager.ammoStoreModel.SetCharacter( mCharacter );
		}

		if( mWeaponSet != null )
		{
			mWeaponSet.SelectFirstWeapon();
			mSetAnimationSet = true;

			if( mWeaponSet.GetCount() > 1 )
			{
				Invoke( "ShowWeaponHelp", 1.0f );
			}
		}
	}

	private void ShowWeaponHelp()
	{
		HelpEventsModel.Show( HelpEvents.PlayerMultipleWeapons );
	}

	#region Weapon Switching
	/// <summary>
	/// Called from UI panels to set a weapon to switch to
	/// </summary>
	public bool ChangeWeaponRequested { get; set; }
	/// <summary>
	/// The index in the weapon list to switch to
	/// </summary>
	public int ChangeWeaponRequestedIndex { get; set; }

	/// <summary>
	/// Updates player weapon selection if necessary.
	/// </summary>
	public void UpdateWeaponSelection()
	{
		// A requested change wins (a specific index, or the next weapon when the index is
		// negative); otherwise the saved selected index is applied once. ChangeWeapon is called
		// only with more than one weapon, but the request is cleared and a reload state is
		// notified either way.
		bool needsChange = false;
		Character.ChangeWeaponDirection switchDirection = Character.ChangeWeaponDirection.NextWeapon;
		int weaponIndex = -1;

		if( mInventoryModel == null )
		{
			mInventoryModel = GameStateManager.playerInventoryModel;
		}

		if( ChangeWeaponRequested )
		{
			if( ChangeWeaponRequestedIndex >= 0 )
			{
				switchDirection = Character.ChangeWeaponDirection.SpecificWeapon;
				weaponIndex = ChangeWeaponRequestedIndex;
			}
			else
			{
				switchDirection = Character.ChangeWeaponDirection.NextWeapon;
			}

			needsChange = true;
		}
		else if( !mIsSelectedWeaponApplied && mInventoryModel.SelectedWeaponIndex >= 0 )
		{
			switchDirection = Character.ChangeWeaponDirection.SpecificWeapon;
			weaponIndex = mInventoryModel.SelectedWeaponIndex;
			needsChange = true;
		}

		if( needsChange )
		{
			if( mWeaponSet.Count > 1 )
			{
				mCharacter.ChangeWeapon( switchDirection, weaponIndex );
				mInventoryModel.SelectedWeaponIndex = weaponIndex;
			}
			
			IReloadState state = mCharacter.CurrentState as IReloadState;
			if( state != null )
			{
				state.SwitchWeapon();
			}

			ChangeWeaponRequested = false;
			ChangeWeaponRequestedIndex = -1;
			mIsSelectedWeaponApplied = true;
		}
	}

	/// <summary>
	/// Updates the controls and any UI elements for selecting weapons.
	/// Use this to handle showing and hiding hud weapon display.
	/// </summary>
	public void UpdateWeaponSelectionControls()
	{
		// Touch: after the post-start delay, a weapon-selection touch updates the weapon panel and
		// opens it once held longer than HoldTime. Buttons: the first pressed of up, down, left
		// and right shows the panel and selects that slot.
		if ( Configuration.IsEnabled( Configuration.Features.SwipeMovement ) )
		{
			if ( mWeaponSelectAllowTime >= 0 && Time.time > mWeaponSelectAllowTime )
			{
				if ( mTouchInput.IsWeaponSelection() )
				{
					//show weapon panel if it isn't showing, and do any swipe updates
					WeaponSelectorPanel weaponSelectorPanel = SingletonMonoBehaviour<DMUIManager>.instance.GetPanel( HudTopPanel.WeaponPanelPath ) as WeaponSelectorPanel;
					if ( weaponSelectorPanel != null )
					{
						weaponSelectorPanel.UpdateWeaponSelectionControls();

						//if hold time and not showing, show the weapon panel
						if ( mTouchInput.TouchTime( 0 ) >  mTouchInput.HoldTime && !weaponSelectorPanel.showing  )
						{
							SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel( weaponSelectorPanel );
						}
					}
				}
			}
		}
		
		DirectionPad.ButtonDirection weaponIndex = DirectionPad.ButtonDirection.Up;
		bool shouldShowWeaponPanel = false;
		
		if ( InputMap.IsButtonPressed( InputVirtualButtons.SelectWeaponUp ) )
		{
			shouldShowWeaponPanel = true;
			weaponIndex = DirectionPad.ButtonDirection.Up;
		}
		else if ( InputMap.IsButtonPressed( InputVirtualButtons.SelectWeaponDown ) )
		{
			shouldShowWeaponPanel = true;
			weaponIndex = DirectionPad.ButtonDirection.Down;
		}
		else if ( InputMap.IsButtonPressed( InputVirtualButtons.SelectWeaponLeft ) )
		{
			shouldShowWeaponPanel = true;
			weaponIndex = DirectionPad.ButtonDirection.Left;
		}
		else if ( InputMap.IsButtonPressed( InputVirtualButtons.SelectWeaponRight ) )
		{
			shouldShowWeaponPanel = true;
			weaponIndex = DirectionPad.ButtonDirection.Right;
		}
		
		//show weapon panel if we are trying to switch weapons by button
		if ( shouldShowWeaponPanel )
		{
			WeaponSelectorPanel selector = SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel( HudTopPanel.WeaponPanelPath ) as WeaponSelectorPanel;
			if (selector != null)
			{
				selector.SelectWeaponAndHide( weaponIndex );
			}
		}
	}
	#endregion
	
	// Returns the player state of the given type.
	public T State<T>() where T : PlayerController.PlayerFSM.PlayerState
	{
		// Delegates to the FSM, which exists only after Start.
		return mFSM.State<T>();
	}

    public PlayerController.PlayerFSM GetFSM()
    {
        return mFSM;
    }

    #region From Player Default
	/// <summary>
	/// Gets or sets whether weapon switching is currently allowed
	/// </summary>
	public bool CanSwitchWeapon { get; private set; }

	public bool IsDebugFlyMode { get; set; }

    public CharacterController PlayerCharacterController { get { return mCharacterController; } }
    #endregion

    public bool TUTORIALHACK_CurrentStealthKillPerformIsStealthy { get; set; }
}
