/*
 * Walks a character to a target position and then turns it to a target rotation, all within one
 * character state. Push stores the target and enters the state. Enter then decides whether to walk
 * first or go straight to turning. Update drives the Move phase, steering toward the travel
 * direction until the character is close or has passed the target. StartTurnPhase then picks a
 * turn clip or goes to FinalAlign. LateUpdate runs the Turn and FinalAlign phases, sliding toward
 * the position until the target rotation is faced. Exit restores the root-motion mode saved in
 * Enter and resets movement-plane snapping.
 */
using UnityEngine;


public class CSAlign : Character.CharacterFSM.CharState
{
	/// <summary>
	/// WalkBackwardDistance is how close a target behind the final facing must be to skip walking.
	/// AlignDistance is the arrival radius. AlignNoTurnAngle is the largest remaining angle handled
	/// by rotating in place instead of playing a turn clip.
	/// </summary>
	[System.Serializable]
	public class Config
	{
		public float WalkDistance = 1f;
		public float WalkBackwardDistance = 2f;
		public float AlignDistance = 0.1f;
		public float AlignRotationSpeed = 45f;
		public float AlignNoTurnAngle = 15f;
		public float AlignSnapAngle = 10f;
		public float AlignSlideSpeed = 1f;
	}

	public enum Phase
	{
		Move,
		Turn,
		FinalAlign,
	}

	private Config mConfig;

	private Phase mPhase;
	private Vector3 mTargetPosition;
	private Quaternion mTargetRotation;
	private bool mIsTargetOnGameplayPlane;
	/// <summary>
	/// Root-motion mode on entry, restored in Exit so this state leaves the caller's mode as it
	/// found it.
	/// </summary>
	private RootMotionMode mSavedMotionMode;
	/// <summary>
	/// Facing along the horizontal path to the target, computed once in Enter and not updated while
	/// moving.
	/// </summary>
	private Quaternion mMovementRotation;

	public CSAlign(Character.CharacterFSM fsm, Character Character, Config config) : base(fsm, Character)
	{
		mConfig = config;
	}

	public void Push(Vector3 position, Quaternion rotation, bool onGameplayPlane)
	{
		mTargetPosition = position;
		mTargetRotation = rotation;
		mIsTargetOnGameplayPlane = onGameplayPlane;
		Push();
	}

	protected override void Enter(FSM.FSMState PreviousState)
	{
		OverrideSnapToMovementPlane(mIsTargetOnGameplayPlane);
		mSavedMotionMode = mCharacterAnim.Mode;
		mCharacterAnim.Mode = RootMotionMode.MovementZ;
		if (mIsTargetOnGameplayPlane)
		{
			// Projecting first makes the later distance tests and sliding aim at the point on the
			// movement plane rather than at the raw position.
			mTargetPosition = mCharacterAnim.GetNearestPointOnMovementPlane(mTargetPosition);
		}

		Vector3 deltaPos = mTargetPosition - mCharacter.transform.position;
		// The vertical offset is dropped so height differences count neither toward distance nor
		// toward the LookRotation direction.
		deltaPos.y = 0;

		// Choose locomotion animation
		string locoAnim = "run_relaxed";
		if (mAnimation["run"] != null)
		{
			if (mCharacterAnim.IsPlaying("run") || deltaPos.sqrMagnitude > mConfig.WalkDistance * mConfig.WalkDistance)
			{
				locoAnim = "run_relaxed";
			}
		}

		// A clip that is already playing is not restarted; only its speed is reset to normal.
		if (!mCharacterAnim.IsPlaying(locoAnim))
		{
			mCharacterAnim.Play(locoAnim);
		}
		else
		{
			mAnimation[locoAnim].speed = 1f;
		}

		// Evaluate how to procceed
		float deltaMag = deltaPos.magnitude;
		// True when the target lies behind the final facing. For example, facing +Z with the
		// target 1 unit toward -Z gives a dot of -1.
		bool needsBackwardsTurn = Vector3.Dot(deltaPos, mTargetRotation * Vector3.forward) < 0f;
		// Walking is skipped when already within AlignDistance, or when the target is behind and
		// closer than WalkBackwardDistance. With the defaults, a target 1.5 units behind turns in
		// place, while one 2.5 units behind walks.
		if (deltaMag < mConfig.AlignDistance || 
			needsBackwardsTurn && deltaMag < mConfig.WalkBackwardDistance)
		{
			StartTurnPhase();
		}
		else
		{
			// The travel direction is captured once, and Update keeps steering to it.
			mMovementRotation = Quaternion.LookRotation(deltaPos);
			mPhase = Phase.Move;
		}
	}

	public override void Update()
	{
		switch (mPhase)
		{
		case Phase.Move:
			mCharacterAnim.RotateTowards(mMovementRotation);
			// If something replaced the locomotion clip, run_relaxed is restarted so the character
			// keeps moving.
			if (!mCharacterAnim.IsPlaying("walk") && !mCharacterAnim.IsPlaying("run") && !mCharacterAnim.IsPlaying("run_relaxed"))
			{
				mCharacterAnim.Play("run_relaxed");
			}
			mCharacterAnim.CurrentAnimState.speed = 1f;

			// Check if we're close enough to transition into a floating velocity
			Vector3 deltaPos = mTargetPosition - mCharacter.transform.position;
			float deltaSqMag = deltaPos.sqrMagnitude;
			// Arrival is only tested once the character faces the travel direction. A negative dot
			// means it has walked past the target, which also ends the move.
			if (mCharacterAnim.IsFacingRotation(mMovementRotation))
			{
				if (deltaSqMag < mConfig.AlignDistance * mConfig.AlignDistance ||
					Vector3.Dot(deltaPos, mCharacter.transform.forward) < 0f)
				{
					StartTurnPhase();
				}
			}
			break;
		}
	}

	private void StartTurnPhase()
	{
		// The signed angle to the final facing decides the next step. Positive plays the left turn
		// clip and negative the right. Below AlignNoTurnAngle, for example 10 against the default
		// 15, no clip plays.
		float deltaAngle = mCharacterAnim.AngleToTarget(mTargetRotation);
		if (Mathf.Abs(deltaAngle) < mConfig.AlignNoTurnAngle)
		{
			// Root motion is off, so only RotateTowards and UpdateSlide move the character during
			// FinalAlign.
			mCharacterAnim.Mode = RootMotionMode.None;
			mPhase = Phase.FinalAlign;
		}
		else if (deltaAngle > 0f)
		{
			// MovementRotationXZ lets the turn clip's rotation drive the character.
			mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
			mCharacterAnim.Play("turn_wall_left", 0f);
			mPhase = Phase.Turn;
		}
		else
		{
			mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
			mCharacterAnim.Play("turn_wall_right", 0f);
			mPhase = Phase.Turn;
		}
	}

	public override void LateUpdate()
	{
		switch (mPhase)
		{
		case Phase.Turn:
			mCharacterAnim.UpdateSlide(mTargetPosition, mConfig.AlignSlideSpeed);
			// If the turn clip ends before the facing is reached, idle plays and FinalAlign
			// rotates through the remainder.
			if (mCharacterAnim.IsFacingRotation(mTargetRotation))
			{
				SetComplete();
			}
			else if (!mCharacterAnim.IsPlaying())
			{
				mCharacterAnim.Play("idle_base");
				mPhase = Phase.FinalAlign;
			}
			break;

		case Phase.FinalAlign:
			mCharacterAnim.RotateTowards(mTargetRotation, mConfig.AlignRotationSpeed);
			mCharacterAnim.UpdateSlide(mTargetPosition, mConfig.AlignSlideSpeed);
			if (mCharacterAnim.IsFacingRotation(mTargetRotation))
			{
				SetComplete();
			}
			break;
		}
	}

	protected override void Exit(FSM.FSMState NewState)
	{
		ResetSnapToMovementPlane();
		mCharacterAnim.Mode = mSavedMotionMode;
	}
}
