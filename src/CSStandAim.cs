/*
 * Controls a character aiming while standing or kneeling. Enter picks the starting phase: it
 * resumes a pending reload overlay, plays a synced dive-to-aim clip, jumps straight to Aim after a
 * stealth kill, a reload or an alert shotgun, or else plays a speed-scaled enter animation.
 * Callers steer it by writing RequestedPhase, RequestedMoveState, Pose and FacingDirection. Update
 * applies phase requests, pose transitions and move animations, while LateUpdate turns Turn into
 * Aim once facing is within 2.0 and ends Reload. Each internal transition sets the requested phase
 * equal to the current one, so a difference means an outside request.
 */
using UnityEngine;

public class CSStandAim :
Character.CharacterFSM.CharState,
IReloadState {
	public const string DiveToAimAnimation = "dive_roll_to_stand_aim";
	public const string ReloadAnimation = "stand_aim_reload";
	
	/// <summary>
	/// Rows follow AimPose and columns are indexed by the character's AlertState cast to int. Any
	/// AlertState value above 1 would fall outside these two columns.
	/// </summary>
	public static string[,] EnterAnimation =
	{
		{ "stand_aim_enter", "alert_idle_to_stand_aim" },
		{ "kneel_aim_enter", "kneel_aim_enter" },
	};
	public static string[,] ExitAnimation =
	{
		{ "stand_aim_exit", "stand_aim_exit" },
		{ "kneel_aim_exit", "kneel_aim_exit" },
	};

	public static string[] AimAnimation =
	{
		"stand_aim",
		"kneel_aim",
	};

	public enum Phase
	{
		Enter = 0,
		Aim,
		Tell,
		Turn,
		Exit,
		Reload,
		None,
	};

	public enum AimPose
	{
		Standing = 0,
		Kneeling,
	};

	public enum MoveState
	{
		Idle = 0,
		WalkBackward,
		WalkForward,
	};

	[System.Serializable]
	public class Config {
		public float EnterAimTime		= 0.33333334f;
		public float ExitAimTime		= 0.33333334f;
		public float ExitInterruptTime	= 0.1f;
		public string WalkForwardAnimation  = "strafe_walk_forward";
		public string WalkBackwardAnimation = "strafe_walk_backward";
	}
	
	private Phase mCurrentPhase;
	private Phase mRequestedPhase;
	private MoveState mCurrentMoveState;
	private MoveState mRequestedMoveState;
	private Vector3 mFacingDirection;
	private Config mConfig;
	private AimPose mPose;
	/// <summary>
	/// mPose is the pose requested through Pose, and mCurrentPose is the pose actually shown.
	/// Update plays a transition when they differ during Aim.
	/// </summary>
	private AimPose mCurrentPose;

	private AIController aiCont;
	private WeaponSet mWeaponSet;

	public CSStandAim( Character.CharacterFSM fsm, Character Character, Config config ) : base( fsm, Character ) {
		mConfig = config;
		Inventory inv = mCharacter.GetComponent< Inventory >();
		if ( inv != null ) {
			mWeaponSet = inv.GetItemSet< WeaponSet >();
		}
		if ( mCharacter != null ) {
			aiCont = mCharacter.GetComponent<AIController>();
		}
		AllowHitReactionInterrupt = true;
	}
	
	public Phase CurrentPhase {
		get {
			return mCurrentPhase;
		}
	}
	
	public Phase RequestedPhase {
		get {
			return mRequestedPhase;
		}
		set {
			mRequestedPhase = value;
		}
	}
	
	public Vector3 FacingDirection {
		get {
			return mFacingDirection;
		}
		set {
			// Drops the vertical component without normalizing, so (1, 1, 0) becomes (1, 0, 0).
			mFacingDirection = value - Vector3.Project( value, Vector3.up );
		}
	}
	
	public MoveState RequestedMoveState {
		get {
			return mRequestedMoveState;
		}
		set {
			mRequestedMoveState = value;
		}
	}
	
	public AimPose Pose {
		get {
			return mPose;
		}
		set {
			mPose = value;
		}
	}
	
	public override bool CanAim {
		get {
			return true;
		}
	}
	
	public override bool CanShoot {
		get {
			// && binds tighter than ||, so shooting is allowed in Aim, or in Reload once the
			// reload is done.
			return mCurrentPhase == Phase.Aim ||
					mCurrentPhase == Phase.Reload && mCharacter.IsReloadDone;
		}
	}
	
	public bool IsRecoiling {
		get {
			return mCharacterAim.IsRecoiling;
		}
	}
	
	public void Reload() {
		// Ends any reload already in progress, weapon attached, before starting a new one.
		mCharacter.StopReload( false, Character.AttachWeapon.Attach );
		mCharacter.StartReload( ReloadAnimation );
		mCurrentPhase = mRequestedPhase = Phase.Reload;
		mCharacterAim.AimAllowed = true;
		// Reload is shown standing while mPose is kept. After the reload returns to Aim, a
		// kneeling request makes Update play the kneel enter animation again.
		mCurrentPose = AimPose.Standing;
		PlayMoveStateAnimation( mCurrentMoveState );
	}
	
	public void SwitchWeapon() {
		mCharacter.StopReload( false, Character.AttachWeapon.Attach );
		// Works like Reload, but the reload lasts the configured weapon-change time.
		mCharacter.StartReload( ReloadAnimation, mCharacter.ChangeWeaponConfig.ChangeWeaponTime );
		mCurrentPhase = mRequestedPhase = Phase.Reload;
		mCharacterAim.AimAllowed = true;
		mCurrentPose = AimPose.Standing;
		PlayMoveStateAnimation( mCurrentMoveState );
	}
	
	public void Tell() {
		mCurrentPhase = mRequestedPhase = Phase.Tell;
		mCharacterAim.AimAllowed = true;
		mCurrentMoveState = MoveState.Idle;
		// Update treats Tell like Enter and goes on to Turn once this clip ends.
		mAnimationState = mCharacterAnim.Play( EnterAnimation[ (int)Pose, (int)mCharacter.AlertState ] );
	}

	protected override void Enter( FSM.FSMState PreviousState ) {
		
		mCurrentMoveState = MoveState.Idle;
		mCurrentPose = Pose;
		// A reload overlay still running on entry is carried on in the Reload phase.
		if ( !mCharacter.IsReloadOverlayDone ) {
			mCharacter.SwitchReloadOverlay( ReloadAnimation );
			mCurrentPhase = Phase.Reload;
			mCharacterAnim.Play( AimAnimation[ (int)Pose ] );
			mCharacterAim.AimAllowed = true;
			mCurrentPose = AimPose.Standing;
		} else if ( PreviousState is CSDive ) {
			mCurrentPhase = Phase.Enter;
			mCharacterAnim.PlaySynced( DiveToAimAnimation );
		} else if ( ( Pose == AimPose.Standing && 
					PreviousState is CSStealthKill_Target ) ||				// If we were in stealth kill
					PreviousState is CSStandReload ||						// If we reloaded previously
					( mWeaponSet.SelectedGun != null &&						// If we are using a shotgun and in alert, we assume we need to aim quickly
					  mWeaponSet.SelectedGun.AmmoType == AmmoTypes.Shotgun &&
					  mCharacter.AlertState == Character.AlertStates.Alert ) ) {
			mCurrentPhase = Phase.Aim;
			mWeaponSet.Attach();
			mCharacterAnim.Play( AimAnimation[ (int)Pose ] );
			mCharacterAim.AimAllowed = true;
		}	else {
			mCurrentPhase = Phase.Enter;
			mAnimationState = mCharacterAnim.Play( EnterAnimation[ (int)Pose, (int)mCharacter.AlertState ] );
			// Scales the clip to fit EnterAimTime: a 1.0 s clip with the default 0.333 plays at
			// speed 3.
			mAnimationState.speed = mAnimationState.length / mConfig.EnterAimTime;
			SetInterruptible();
		}
		// Syncing the requests here keeps HandleRequestedPhaseChange from undoing the phase just
		// chosen.
		mRequestedPhase = mCurrentPhase;
		mRequestedMoveState = mCurrentMoveState;
		SetCurrentAimConfig();
	}

	protected override void Exit( FSM.FSMState NewState ) {
		mCharacterAim.AimAllowed = false;
		// only stop reload if we're not going into a state that supports reloads
		if (!Character.StateSupportsReload(NewState))
		{
			// do not attach the weapon because a gun specific delegate for the new state will take care of that (EquipWeapon call usually)
			mCharacter.StopReload(false, Character.AttachWeapon.Detach);
		}
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		aiCont = null;
		mWeaponSet = null;
	}

	public override void Update() {
		
		HandleRequestedPhaseChange();
		
		if ( mCurrentPhase == Phase.Aim &&
			 mCurrentPose != mPose ) {
			string animName;
			if ( mPose == AimPose.Standing ) {
				// Standing up plays the exit clip of the pose being left, and kneeling plays the
				// kneel enter clip. Both go through Enter, then Turn, back to Aim.
				animName = ExitAnimation[ (int)mCurrentPose, (int)mCharacter.AlertState ];
			} else {
				animName = EnterAnimation[ (int)mPose, (int)mCharacter.AlertState ];
			}
			mAnimationState = mCharacterAnim.Play( animName );
			mCurrentPose = mPose;
			mCurrentPhase = mRequestedPhase = Phase.Enter;
		}
		
		switch ( mCurrentPhase ) {
		case Phase.Enter :
		case Phase.Tell :
			mCharacterAnim.RotateTowards( mFacingDirection );
			
			// Once the clip ends, the state goes to Turn and LateUpdate waits for the facing angle
			// to settle.
			if ( mCharacterAnim.IsFinished() ) {
				mCharacterAnim.Play( AimAnimation[ (int)Pose ] );
				mCharacterAim.AimAllowed = true;
				mCurrentPhase = Phase.Turn;
				mRequestedPhase = Phase.Turn;
				mCompletionState = Completion.Active;
			}
			break;
		case Phase.Aim :
		case Phase.Reload:
			mCharacterAnim.RotateTowards( mFacingDirection );
			HandleRequestedMoveStateChange();
			// Re-attaches the selected gun if a different one, or none, is attached.
			if ( mWeaponSet != null && mWeaponSet.SelectedGun != mWeaponSet.AttachedGun ) {
				DMDebug.LogWarning( "CSStandAim({0}): Gun was not attached when aim started. SelectedGun({1}) != AttachedGun({2})", mCharacter.name, mWeaponSet.SelectedGun, mWeaponSet.AttachedGun );
				mWeaponSet.Attach();
			}
			break;
		case Phase.Turn :
			mCharacterAnim.RotateTowards( mFacingDirection );
			break;
		case Phase.Exit :
			// A standing exit completes at once, while a kneeling exit waits for its clip.
			if ( mPose == AimPose.Standing ||
				 mCharacterAnim.IsFinished() ) {
				SetComplete();
			}
			break;
		}
	}
	
	public override void LateUpdate() {
		switch ( mCurrentPhase ) {
		case Phase.Aim :
			mCharacterAim.AimAllowed = true;
			break;
		case Phase.Turn :
			if ( Mathf.Abs( mCharacterAnim.AngleToTarget( mFacingDirection ) ) < 2.0f ) {
				mCharacterAim.AimAllowed = true;
				mCurrentPhase = Phase.Aim;
				mRequestedPhase = Phase.Aim;
			}
			break;
		case Phase.Reload:
			if ( mCharacter.IsReloadOverlayDone ||
				 ( mCharacter.IsReloadDone && mCharacterAim.IsRecoiling ) ) {
				mCharacter.StopReload( true, Character.AttachWeapon.Attach );
				mCurrentPhase = Phase.Aim;
				mRequestedPhase = Phase.Aim;
			}
			break;
		}
	}

	// Each aim state (walking forward, idle, and walking backwards) has its own aim adjustments based on how much
	// the character needs to adjust for that speed. At the moment the only adjustment is for shotguns since the homing
	// in the CharacterAim for them overshoots if you are moving towards the target.
	private void SetCurrentAimConfig() {
		CharacterAim charAim = mCharacter.GetComponent<CharacterAim>();
		if ( charAim != null ) {
			switch ( mCurrentMoveState ) {
			case MoveState.Idle:
				charAim.SelectAimConfig("stand");
				break;
			case MoveState.WalkForward:
				charAim.SelectAimConfig("walk_forward");
				break;
			case MoveState.WalkBackward:
				charAim.SelectAimConfig("walk_backward");
				break;
			}
		}
	}

	/// <summary>
	/// Requests for Enter, Tell or None have no case, so they leave the current phase unchanged.
	/// </summary>
	private void HandleRequestedPhaseChange() {
		if ( mRequestedPhase != mCurrentPhase ) {
			switch ( mRequestedPhase ) {
			case Phase.Exit :
				// The weapon is detached on exit only if its item isn't attach-on-select and no
				// reload is pending.
				if ( mWeaponSet.AttachedItem != null &&
					 !mWeaponSet.AttachedItem.GetComponent< InventoryItem >().IsAttachOnSelect &&
					 mCharacter.IsReloadDone ) {
					mWeaponSet.Detach();
				}
				mCurrentPhase = Phase.Exit;
				SetInterruptible();
				break;
			case Phase.Aim :
				mCurrentPhase = Phase.Aim;
				mCharacterAnim.Play( AimAnimation[ (int)Pose ] );
				mCharacterAim.AimAllowed = true;
				break;
			case Phase.Reload:
				Reload();
				break;
			case Phase.Turn:
				mCurrentPhase = Phase.Turn;
				break;
			}
		}
	}
   
	private void HandleRequestedMoveStateChange() {
		if ( mRequestedMoveState != mCurrentMoveState ) {
			// Attaches first so the walk animation plays with the gun in hand.
			mWeaponSet.Attach();
			PlayMoveStateAnimation( mRequestedMoveState );
			mCurrentMoveState = mRequestedMoveState;
			SetCurrentAimConfig();
		}
	}
	
	private void PlayMoveStateAnimation( MoveState moveState ) {
		switch ( moveState ) {
		case MoveState.Idle :
			mCharacterAnim.Play( AimAnimation[ (int)Pose ] );
			break;
		case MoveState.WalkForward :
			mAnimationState = mCharacterAnim.Play( mConfig.WalkForwardAnimation );
			// dependant on Alert's walking animation speed
			if (aiCont != null && aiCont.ConstantlyAdvance)
				mAnimationState.speed = aiCont.AdvanceSpeed;
			break;
		case MoveState.WalkBackward :
			mCharacterAnim.Play( mConfig.WalkBackwardAnimation );
			break;
		}
	}
	
	private bool ShouldReverseMovementAnimation() {
		return ( FacingDirection.x < 0.0f );
	}
	
	public override string GetDebugDisplayString() {
		// Appends the current phase to the base debug text.
		return string.Format( "{0} {1}", base.GetDebugDisplayString(), mCurrentPhase );
	}
}
