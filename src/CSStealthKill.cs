/*
 * Runs the attacker's side of a paired grab move such as a stealth kill, melee grab or cover kill,
 * and drives the victim's matching CSStealthKill_Target state on the target character. A caller
 * uses Push to supply the target and move, and Enter plays the grab, sets up any camera cut,
 * aligns both characters to a shared world sync pose and activates the victim. Update moves from
 * Grab to Hold when the grab clip ends, then waits in Hold until Success or Failure is called. The
 * chosen outcome plays its clip on both characters, applies damage once, pops the camera and
 * completes. Animation names come from a table indexed by move type and phase.
 */
using UnityEngine;
using static Character;

/// <summary>
/// Both characters share the phase values, and the victim follows whatever phase the attacker
/// passes to SetPhase.
/// </summary>
public class CSStealthKill : CharacterFSM.CharState {
	[System.Serializable]
	public class Config {
		public float CharacterControllerRadius = .1f;
		public float FadeTime = .6f;
	}
	/// <summary>
	/// Tuning values shared with the victim state, which the constructor hands the same instance.
	/// </summary>
	Config mConfig;

	public Character Target { get; private set; }
	public enum Phase {
		Grab,
		Hold,
		Success,
		Failure,
	}

	public Phase CurrentPhase { get; private set; }
	/// <summary>
	/// Starts as Hold in Enter; Success and Failure overwrite it, and UpdateHoldState acts on it
	/// only while the phase is Hold.
	/// </summary>
	Phase mRequestedPhase;
	public Phase RequestedPhase { get { return mRequestedPhase; } }
	
	/// <summary>
	/// Null means the sync pose is computed from the two characters' positions in Enter instead of
	/// taken from a scene transform.
	/// </summary>
	Transform mSyncTransform;
	/// <summary>
	/// Non-null only while this state has a camera pushed, which keeps PushCamera and PopCamera
	/// balanced.
	/// </summary>
	GameObject mCameraObject;
	HandToHand.Move mMove = null;
	/// <summary>
	/// Makes sure the outcome damage is applied once per outcome phase.
	/// </summary>
	bool mAppliedDamage = false;

	/// <summary>
	/// The row is the move type's integer value and the column is the phase's integer value, so
	/// Success reads the third column and Failure the fourth.
	/// </summary>
	static string[,] mAnimNames = new string[,]{
//		Grab,						Hold,							Death							Escape
		{"stealth_kill_grab",		"stealth_kill_hold",			"stealth_kill_death",			"stealth_kill_escape"},
		{"melee_attack_grab",		"melee_attack_hold",			"melee_attack_death",			"melee_attack_fail"},
		{"melee_knock_back_grab",	"melee_knock_back_hold",		null,							"melee_knock_back_death"},
		{"high_cover_left_stealth_kill_grab",	"high_cover_left_stealth_kill_hold",	"high_cover_left_stealth_kill_death",	"high_cover_left_stealth_kill_fail"},
		{"high_cover_right_stealth_kill_grab",	"high_cover_right_stealth_kill_hold",	"high_cover_right_stealth_kill_death",	"high_cover_right_stealth_kill_fail"},
		{"low_cover_left_stealth_kill_grab",	"low_cover_left_stealth_kill_hold",	"low_cover_left_stealth_kill_death",	"low_cover_left_stealth_kill_fail"},
		{"low_cover_right_stealth_kill_grab",	"low_cover_right_stealth_kill_hold",	"low_cover_right_stealth_kill_death",	"low_cover_right_stealth_kill_fail"},
	};


	public CSStealthKill(CharacterFSM fsm, Character Character, Config config)
		: base(fsm, Character) {
		mConfig = config;

		// Registers the victim state on the same FSM, so any character built with this state also
		// has the CSStealthKill_Target that Enter later looks up on the target.
		fsm.RegisterState(new CSStealthKill_Target(fsm, Character, config));
		
		AllowHitReactionOverlay = false;	// No hit reaction overlay, because that could screw the timing up.
		AllowHitReactionInterrupt = false;	// Ignore incoming attacks.
	}

	public override string GetDebugDisplayString () {
		return string.Format("{0} {1}", base.GetDebugDisplayString(), CurrentPhase);
	}
	
	public Vector3 SyncPosition {
		get { return mCharacterAnim.WorldSyncPos; }
	}
	public Quaternion SyncRotation {
		get { return mCharacterAnim.WorldsyncRot; }
	}

	/// <summary>
	/// Clears the sync transform so Enter derives the sync pose from the two characters.
	/// </summary>
	public void Push(Character target, HandToHand.Move move) {
		mMove = move;
		Target = target;
		mSyncTransform = null;
		Push();
	}
	public void Push(Character target, HandToHand.Move move, Transform sync) {
		mMove = move;
		Target = target;
		mSyncTransform = sync;
		Push();
	}

	/// <summary>
	/// Only records the request; the switch happens on the next Update while the phase is Hold.
	/// </summary>
	public void Success() {
		mRequestedPhase = Phase.Success;
	}
	public void Failure() {
		mRequestedPhase = Phase.Failure;
	}

	protected override void Enter(FSM.FSMState PreviousState) {
		// Narrows the controller radius so the two characters can stand close enough for the
		// paired animation.
		SetColliderState(mConfig.CharacterControllerRadius, ColliderHeight, ColliderCenter);
		
		CurrentPhase = Phase.Grab;
		mRequestedPhase = Phase.Hold;
		mCharacterAnim.Play(GetAnimName());
		mAppliedDamage = false;

		// A camera cut at the start hides any snap, so the sync blends in instantly; otherwise it
		// fades over FadeTime.
		float camBlend = mConfig.FadeTime;
		if (mMove.CameraCutAtStart) {
			PushCamera(mMove.CameraLeftObject, mMove.CameraAnimationLeft, mMove.CameraRightObject, mMove.CameraAnimationRight);
			camBlend = 0;
		}

		CSStealthKill_Target targetState = Target.State<CSStealthKill_Target>();
		if (mSyncTransform) {
			mCharacterAnim.StartWorldSync(mSyncTransform, camBlend);
			// Inform our target of what sync transform to use.
			targetState.Activate(mCharacter, mSyncTransform, mMove);
		}
		else {
			Vector3 syncPos = Target.transform.position;
			Vector3 playerPos = mCharacter.transform.position;
			Quaternion syncRot = Quaternion.identity;

			// Uses the higher of the two feet so neither character is pulled below the other's
			// ground level.
			syncPos.y = Mathf.Max(Target.transform.position.y, mCharacter.transform.position.y);

			// Example with target at (3,1,5) and attacker at (1,2,0): Enemy gives (3,2,5) with the
			// target's rotation, Player gives (3,2,0) with the attacker's rotation, and Zero gives
			// (3,2,0) facing +x or -x according to the attacker's forward.x.
			switch (mMove.SyncPlane) {
			case HandToHand.SyncPlane.Enemy:
				syncRot = Target.transform.rotation;
				break;
			case HandToHand.SyncPlane.Player:
				syncPos.z = playerPos.z;
				syncRot = mCharacter.transform.rotation;
				break;
			case HandToHand.SyncPlane.Zero:
				syncPos.z = 0;
				syncRot = (mCharacter.transform.forward.x > 0 ? Quaternion.LookRotation(Vector3.right) : Quaternion.LookRotation(Vector3.left));
				break;
			}

			// The attacker starts its own sync before activating the victim, whose Enter reads
			// SyncPosition and SyncRotation without a sync transform.
			mCharacterAnim.StartWorldSync(syncPos, syncRot, camBlend);
			// Inform our target of what sync transform to use.
			targetState.Activate(mCharacter, mMove);
		}
	}

	public bool CurrentMoveIsStealth() {
		return mMove != null && HandToHand.MoveTypeIsStealth(mMove.Type);
	}

	public override void Update() {
		switch (CurrentPhase) {
		case Phase.Grab:
			if (mCharacterAnim.IsFinished()) {
				CurrentPhase = Phase.Hold;
				mCharacterAnim.Play(GetAnimName(), 0);
			}
			break;
		case Phase.Hold:
			UpdateHoldState();
			break;
		case Phase.Success:
			UpdateSuccessState();
			break;
		case Phase.Failure:
			UpdateFailureState();
			break;
		}
	}

	/// <summary>
	/// Drops the world sync once an outcome phase whose move flag says not to stay synced is
	/// running, and hands positioning back to root motion at the pelvis.
	/// </summary>
	void UpdateSync() {
		// Clear the sync if we're a success AND we're not sync'd OR we're a failure AND we're not sync'd
		bool clearSync = mCharacterAnim.IsWorldSyncActive && 
						(CurrentPhase == Phase.Success && !mMove.SyncOnSuccess ||
						CurrentPhase == Phase.Failure && !mMove.SyncOnFailure);
		
		if (clearSync) {
			mCharacterAnim.ClearWorldSync();
			mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
			mCharacterAnim.SyncJointTransform("pelvis");
		}
	}

	void UpdateHoldState() {
		// Runs every frame in Hold, so the attack ends if the victim leaves its paired state
		// before an outcome is chosen.
		if (Target == null || !Target.State<CSStealthKill_Target>().IsActive()) {
			Debug.LogError("Stealth kill target was lost, cancelling.", Target);
			SetComplete();
			return;	// Safest to just return here.
		}
		
		if (mRequestedPhase == Phase.Success) {
			OnSuccess();
		}
		else if (mRequestedPhase == Phase.Failure) {
			OnFailure();
		}
	}

	void UpdateSuccessState() {
		// We're basically done with the sync after the move finishes.
		UpdateSync();

		bool isFinished = mCharacterAnim.IsFinished();
	   
		// Deal damage in the right part of the animation. In pieces where we don't kill the target, time this to the enemy part of the sequence.
		if (!mAppliedDamage && (TimeActive > mMove.ApplyDamageAfterSecs || isFinished)) {
			Health h = Target.GetComponent<Health>();
			if (h) {
				h.ReceiveDamage(mMove.SuccessDamage, mCharacter.gameObject);
			}
			mAppliedDamage = true;
		}

		// Pop the camera shake.
		if (mCameraObject && TimeActive > mMove.PopCameraDelaySuccess) {
			PopCamera();
			ClearSync();
		}
		
		// Completion is checked before interruptibility, so a finished clip always ends the state;
		// an InterruptableTimeSuccess of zero or less keeps the move uninterruptible.
		if (isFinished) {
			SetComplete();
		}
		else  if (mMove.InterruptableTimeSuccess > 0 && TimeActive > mMove.InterruptableTimeSuccess) {
			SetInterruptible();
		}
	}

	/// <summary>
	/// Mirrors UpdateSuccessState, but the attacker takes FailDamage from the target and the
	/// failure timings apply.
	/// </summary>
	void UpdateFailureState() {
		UpdateSync();
		
		bool isFinished = mCharacterAnim.IsFinished();
	   
		// Deal damage in the right part of the animation. In pieces where we don't kill the target, time this to the enemy part of the sequence.
		if (!mAppliedDamage && (TimeActive > mMove.ApplyDamageAfterSecs || isFinished)) {
			if (mHealth) {
				mHealth.ReceiveDamage(mMove.FailDamage, Target.gameObject);
			}
			mAppliedDamage = true;
		}

		// Pop the camera shake.
		if (mCameraObject && TimeActive > mMove.PopCameraDelayFailure) {
			PopCamera();
			ClearSync();
		}

		if (isFinished) {
			SetComplete();
		}
		else if (mMove.InterruptableTimeFailure > 0 && TimeActive > mMove.InterruptableTimeFailure) {
			SetInterruptible();
		}
	}

	/// <summary>
	/// Resetting TimeActive makes the damage, camera and interrupt timings count from the start of
	/// the outcome.
	/// </summary>
	void OnSuccess() {
		TimeActive = 0;
		CurrentPhase = Phase.Success;

		mCharacterAnim.Play(GetAnimName(), 0);

		if (!mMove.SyncOnSuccess) {
			ClearSync();
		}

		if (mMove.CameraCutOnSuccess) {
			PushCamera(mMove.CameraLeftObject, mMove.CameraAnimationLeft, mMove.CameraRightObject, mMove.CameraAnimationRight);
		}

		// The victim plays its matching outcome clip and, if the move says so, prepares its
		// ragdoll death.
		Target.State<CSStealthKill_Target>().SetPhase(CurrentPhase);

		// For stealth moves, mark the victim on its AI controller.
		if (HandToHand.MoveTypeIsStealth(mMove.Type)) {
			AIController tAIController = Target.GetComponent<AIController>();
			if (tAIController != null) {
				tAIController.IsVictimOfStealthKill = true;
			}
		}
	}

	/// <summary>
	/// Unlike success, failure restarts the sync with no blend when a sync transform was given.
	/// </summary>
	void OnFailure() {
		TimeActive = 0;
		CurrentPhase = Phase.Failure;

		mCharacterAnim.Play(GetAnimName(), 0);

		// Only sync in a failure if we're syncing when we start.
		if (mSyncTransform) {
			mCharacterAnim.StartWorldSync(mSyncTransform, 0);
		}

		if (mMove.CameraCutOnFailure) {
			PushCamera(mMove.FailureCameraLeftObject, mMove.FailureCameraAnimationLeft, mMove.FailureCameraRightObject, mMove.FailureCameraAnimationRight);
		}

		Target.State<CSStealthKill_Target>().SetPhase(CurrentPhase);
	}

	/// <summary>
	/// Undoes Enter for every exit path, including a cancelled hold, and returns to forward-only
	/// root motion on the ground.
	/// </summary>
	protected override void Exit(FSM.FSMState NewState) {
		PopCamera();
		ResetColliderState();
		mCharacterAnim.ClearWorldSync();		
		mCharacterAnim.Mode = RootMotionMode.MovementZ;
		mCharacterAnim.SnapToGround();
	}

	/// <summary>
	/// Same as the clear in UpdateSync, plus a ground snap, since this runs mid-animation.
	/// </summary>
	void ClearSync() {
		mCharacterAnim.ClearWorldSync();
		mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
		mCharacterAnim.SyncJointTransform("pelvis");
		mCharacterAnim.SnapToGround();
	}

	/// <summary>
	/// Applies a fixed 50 melee damage to this character, with the move's victim as instigator,
	/// only for AwareKill moves that name a victim.
	/// </summary>
	public void CauseMeleeDamage() {
		if ((mMove != null) && (mMove.Victim != null) && (mMove.Type == HandToHandMoves.AwareKill)) { // melee death
			// Everyone who dies a melee death gets the same amount of damage.
			DamageInfo di = new DamageInfo(DamageInfo.DamageTypes.Melee, 50, 0, 0);
			mHealth.ReceiveDamage(di, mMove.Victim.gameObject);
		}
	}

	void PushCamera(GameObject cameraLeft, AnimationClip animationLeft, GameObject cameraRight, AnimationClip animationRight) {
		// Pops any camera already pushed first so at most one interaction camera is on the stack
		// from this state.
		PopCamera();
		
		if (cameraLeft || cameraRight) {
			// Use the direction that the character is facing as the sign.
			bool isCharacterFacingRight = (mCharacter.transform.forward.x > 0);
			// A character with forward.x exactly 0 counts as facing left.
			mCameraObject = (isCharacterFacingRight ? cameraRight : cameraLeft);
			if (mCameraObject == null) {
				Debug.LogError("Hand-to-hand move specifies only one camera. Must specify both left and right!");
			}

			CameraManager.Push(mCameraObject, CameraManager.BlendLayers.Interaction, CameraManager.BlendModes.Cut, 0);

			// Play the animation for the camera
			AnimationClip animation = (isCharacterFacingRight ? animationRight : animationLeft);
			if (animation != null && mCameraObject.animation) {
				mCameraObject.animation.Play(animation.name, PlayMode.StopAll);
			}
		}
	}

	void PopCamera() {
		if (mCameraObject) {
			CameraManager.Pop(CameraManager.BlendLayers.Interaction, CameraManager.BlendModes.Cut, 0);
			mCameraObject = null;
		}
	}
	/// <summary>
	/// Relies on the move's type value being a valid row, 0 to 6.
	/// </summary>
	string GetAnimName(Phase phase) {
		return mAnimNames[(int)mMove.Type, (int)phase];
	}
	string GetAnimName() {
		return GetAnimName(CurrentPhase);
	}
}
