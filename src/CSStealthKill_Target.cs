/*
 * Runs the victim's side of a paired grab move, started by the attacker's CSStealthKill through
 * Activate. Enter plays the grab and aligns to either a scene sync transform or the attacker's
 * current sync pose; Update then advances Grab to Hold on its own. SetPhase, called by the
 * attacker, switches to the outcome clip, optionally resyncs and, when the move kills, prepares a
 * ragdoll swap that Exit hands to CSDying. The state ends when its clip finishes, or early if the
 * attacker's state is no longer active and the outcome is not Success. Clip names come from a
 * table indexed by move type and phase, with alert-specific overrides.
 */
using UnityEngine;
using static Character;

public class CSStealthKill_Target : CharacterFSM.CharState {
	CSStealthKill.Config mConfig;

	public Character Attacker { get; private set; }
	
	CSStealthKill.Phase mCurrentPhase;
	public CSStealthKill.Phase CurrentPhase { get { return mCurrentPhase; } }

	Transform mSyncTransform;

	/// <summary>
	/// Set only when the outcome kills; while set, it is updated instead of checking for the end of
	/// the clip.
	/// </summary>
	RagdollPump mRagdollPump;
	
	HandToHand.Move mMove;

	/// <summary>
	/// Indexed like the attacker's table, the row being the move type and the column being the
	/// phase.
	/// </summary>
	static string[,] mAnimNames = new string[,]{
//		Grab,						Hold,							Death							Escape
		{"stealth_kill_grab_extra1", "stealth_kill_hold_extra1",	"stealth_kill_death_extra1",	"stealth_kill_escape_extra1"},
		{"melee_attack_grab_extra1", "melee_attack_hold_extra1",	"melee_attack_death_extra1",	"melee_attack_fail_extra1"},
		{"melee_knock_back_grab_extra1", "melee_knock_back_hold_extra1", null,					"melee_knock_back_death_extra1"},
		{"high_cover_left_stealth_kill_grab_extra1",	"high_cover_left_stealth_kill_grab_extra1",	"high_cover_left_stealth_kill_death_extra1",	"high_cover_left_stealth_kill_fail_extra1"},
		{"high_cover_right_stealth_kill_grab_extra1",	"high_cover_right_stealth_kill_grab_extra1",	"high_cover_right_stealth_kill_death_extra1",	"high_cover_right_stealth_kill_fail_extra1"},
		{"high_cover_left_stealth_kill_grab_extra1",	"high_cover_left_stealth_kill_grab_extra1",	"high_cover_left_stealth_kill_death_extra1",	"high_cover_left_stealth_kill_fail_extra1"},
		{"high_cover_right_stealth_kill_grab_extra1",	"high_cover_right_stealth_kill_grab_extra1",	"high_cover_right_stealth_kill_death_extra1",	"high_cover_right_stealth_kill_fail_extra1"},
	};

	/// <summary>
	/// Only the first row has entries, and its escape column is empty, so alert clips apply to
	/// grab, hold and death of that one move type.
	/// </summary>
	static string[,] mAlertAnimNames = new string[,]{
		//		Grab,									Hold,									Death											Escape
		{ "stealth_kill_alert_grab_extra1",		"stealth_kill_alert_hold_extra1",		"stealth_kill_alert_death_extra1",		string.Empty },
		{ string.Empty,						string.Empty,							string.Empty,					string.Empty },
		{ string.Empty,						string.Empty,							string.Empty,					string.Empty },
		{ string.Empty,						string.Empty,							string.Empty,					string.Empty },
		{ string.Empty,						string.Empty,							string.Empty,					string.Empty },
		{ string.Empty,						string.Empty,							string.Empty,					string.Empty },
		{ string.Empty,						string.Empty,							string.Empty,					string.Empty },
	};

	public CSStealthKill_Target(CharacterFSM fsm, Character Character, CSStealthKill.Config config)
		: base(fsm, Character) {
		mConfig = config;
	}

	/// <summary>
	/// Clears any sync transform from an earlier activation so Enter follows the attacker's pose.
	/// </summary>
	public void Activate(Character attacker, HandToHand.Move move) {
		Attacker = attacker;
		mSyncTransform = null;
		mMove = move;
		Activate();
	}

	public void Activate(Character attacker, Transform syncTransform, HandToHand.Move move) {
		Attacker = attacker;
		mSyncTransform = syncTransform;
		mMove = move;
		Activate();
	}

	/// <summary>
	/// Forwards damage to the base state only when the move marks the victim as aware; otherwise
	/// the event is dropped while paired.
	/// </summary>
	public override void OnDamage(object sender, Health.DamageEventArgs e) {
		if (mMove != null && mMove.VictimIsAware) {
			base.OnDamage(sender, e);
		}
	}
	
	/// <summary>
	/// Grab and Hold leave the phase unchanged and never kill; the outcome sets the phase, plays
	/// its clip and reads the move's kill flag.
	/// </summary>
	public void SetPhase(CSStealthKill.Phase phase) {
		bool kill = false;
		if (phase == CSStealthKill.Phase.Success) {
			mCurrentPhase = CSStealthKill.Phase.Success;
			mCharacterAnim.Play(GetAnimName(), 0);
			
			// Start the sync if we're supposed to.
			if (mSyncTransform && mMove.SyncOnSuccess) {
				mCharacterAnim.StartWorldSync(mSyncTransform, 0);
			}
			
			kill = mMove.KillOnSuccess;
		}
		else if (phase == CSStealthKill.Phase.Failure) {
			mCurrentPhase = CSStealthKill.Phase.Failure;
			mCharacterAnim.Play(GetAnimName(), 0);
			
			// Start the sync if we're supposed to.
			if (mSyncTransform && mMove.SyncOnFailure) {
				mCharacterAnim.StartWorldSync(mSyncTransform, 0);
			}
			
			kill = mMove.KillOnFailure;
		}
		
		if (kill) {
			// Passes the length of the outcome clip just started, so the ragdoll swap is timed to
			// that clip.
			mRagdollPump = RagdollManager.PrepareToSwap(mCharacter, mCharacterAnim.CurrentAnimState.length, 0);
			mRagdollPump.SetDeathSource(Attacker.gameObject);

			// Marks the dying state so it can skip treating this as a fresh death when the ragdoll
			// is handed over in Exit.
			mCharacter.State<CSDying>().AlreadyDead = true;
		}
	}

	protected override void Enter(FSM.FSMState PreviousState) {
		SetColliderState(mConfig.CharacterControllerRadius, ColliderHeight, ColliderCenter);
		mCurrentPhase = CSStealthKill.Phase.Grab;
		mCharacterAnim.Play(GetAnimName(), 0);		

		if (mSyncTransform) {
			mCharacterAnim.StartWorldSync(mSyncTransform, 0);
		}
		else {
			// Matches the attacker's blend: instant under a start camera cut, otherwise FadeTime.
			float duration = mMove.CameraCutAtStart ? 0 : mConfig.FadeTime;
			mCharacterAnim.StartWorldSync(Attacker.State<CSStealthKill>().SyncPosition, Attacker.State<CSStealthKill>().SyncRotation, duration);
		}
	}

	public override void Update() {
		switch (mCurrentPhase) {
		case CSStealthKill.Phase.Grab:
			if (mCharacterAnim.IsFinished()) {
				mCurrentPhase = CSStealthKill.Phase.Hold;
				mCharacterAnim.Play(GetAnimName(), 0);
			}
			break;
		case CSStealthKill.Phase.Hold:
			// Waits for the attacker to call SetPhase.
			break;
		case CSStealthKill.Phase.Success:
		case CSStealthKill.Phase.Failure:
			// After the animation is done, if we're not sync'd, clear the sync.
			if (mCharacterAnim.IsWorldSyncActive && !(mCurrentPhase == CSStealthKill.Phase.Success ? mMove.SyncOnSuccess : mMove.SyncOnFailure)) {
				mCharacterAnim.ClearWorldSync();
				mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
				mCharacterAnim.SyncJointTransform("pelvis");
			}
			// A killing outcome leaves completion to the ragdoll pump and the state change it
			// drives.
			if (mRagdollPump != null) {
				mRagdollPump.Update();
			}
			else if (mCharacterAnim.IsFinished()) {
				SetComplete();
			}
			break;
		}
		
		// If the attacker has left the stealth kill, we're done.
		if (!Attacker.State<CSStealthKill>().IsActive() && mCurrentPhase != CSStealthKill.Phase.Success) {
			SetComplete();
		}
	}

	protected override void Exit(FSM.FSMState NewState) {
		if (mRagdollPump != null) {
			CSDying dying = this.State<CSDying>();
			// The pump is handed over only when the next state is CSDying; any other exit drops it
			// when the field is cleared below.
			if (NewState == dying) {
				dying.SetRagdollPump(mRagdollPump);
			}
		}
		ResetColliderState();
		mCharacterAnim.ClearWorldSync();		
		mCharacterAnim.Mode = RootMotionMode.MovementZ;

		mRagdollPump = null;
	}

	string GetAnimName(CSStealthKill.Phase phase) {
		// Ugly access order for this, I think, but it works for now.
		int move = (int)mMove.Type;
		int p = (int)phase;
		// If the suspect is aware, use the alert anim if there is one specified there.
		if (mCharacter.AlertState == Character.AlertStates.Alert) {
			string animName = mAlertAnimNames[move, p];
			if (animName.IsSpecified()) {
				return animName;
			}
		}
		// Otherwise fall back to the regular anims.
		return mAnimNames[move, p];
	}
	string GetAnimName() {
		return GetAnimName(mCurrentPhase);
	}
}
