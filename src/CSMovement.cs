using System;
using static Character;
using static FSM;
using UnityEngine;

// Movement state, changes animations based on player direction and speed
public class CSMovement : Character.CharacterFSM.CharState, IReloadState
{
	#region Nested classes

	/// <summary>
	/// Tuning values; the multipliers become animation playback speeds, and the two distances are
	/// in world units.
	/// </summary>
	[Serializable]
	public class Config
	{
		public float SneakSpeedMultiplier = 1.0f;
		public float WalkSpeedMultiplier = 1.0f;
		public float PatrolSpeedMultiplier = 1.0f;
		public float RunSpeedMultiplier = 1.0f;

		/// <summary>
		/// Compared squared, so the default 0.2 means a destination must move more than 0.04 in
		/// squared distance before the agent repaths.
		/// </summary>
		public float DestinationChangeThreshold = 0.2f;
		/// <summary>
		/// Within this distance of the steering target, rotation is skipped.
		/// </summary>
		public float RotateMinDistance = 0.2f;
	}

	// Move types are faded between at different rates based on which move
	// type is requested
	public enum MoveTypes
	{
		Sneak,
		Walk,
		Patrol,
		Run,
		WalkBackwards,
	}

	#endregion
	// Management
	#region Member Variables

	// Animations are separate for standing or in alert mode
	static string[,] mAnimationNames =
	{
		{
			// Not in alert
			"sneak",		// MoveTypes.Sneak
			"walk",			// MoveTypes.Walk
			"walk",			// MoveTypes.Patrol
			"run",			// MoveTypes.Run
			"strafe_walk_backward",	// MoveTypes.WalkBackwards
		},
		{
			// In alert
			"sneak",		// MoveTypes.Sneak
			"alert_walk",	// MoveTypes.Walk
			"alert_walk",	// MoveTypes.Patrol
			"alert_run",	// MoveTypes.Run
			"strafe_walk_backward",	// MoveTypes.WalkBackwards
		}
	};
	
	// Turn 180 when running

	static string[,] mTurn180AnimationNames =
	{
		{
			// Not in alert
			null,			// MoveTypes.Sneak
			null,			// MoveTypes.Walk
			null,			// MoveTypes.Patrol
			"run_180_turn",	// MoveTypes.Run
			null,			// MoveTypes.WalkBackwards
		},
		{
			// In alert
			null,			// MoveTypes.Sneak
			null,			// MoveTypes.Walk
			null,			// MoveTypes.Patrol
			"run_180_turn",	// MoveTypes.Run
			null,			// MoveTypes.WalkBackwards
		}
	};

	/// <summary>
	/// Indexed by (int)MoveTypes, so its order must match the enum and the second dimension of both
	/// name tables.
	/// </summary>
	private float[] mAnimationSpeeds = new float[5];		// {SNEAK, WALK, PATROL, RUN, WALKBACKWARDS}

	Config mConfig;

	MoveTypes mCurrentMoveType;
	MoveTypes mRequestedMoveType;
	Vector3 mDirection;
	bool mDirectionChanged;

	NavAgentProxy mNavAgent;
	bool mUsingNavMesh;
	Vector3 mNavMeshDestination;
	Vector3 mLastSteeringDestination;

	bool mIsTurning;
	bool mIsTurningWithoutAnim;

	const string ReloadAnimName = "stand_reload";
	WeaponSet mWeaponSet;

	#endregion

	// Constructors
	#region Constructors

	public CSMovement(CharacterFSM fsm, Character character, Config config) : base(fsm, character)
	{
		mConfig = config;
		ApplySpeedMultipliers();
		mNavAgent = NavAgentProxyFactory.Create(character.gameObject);

		AllowHitReactionInterrupt = true;
		AllowHitReactionOverlay = true;
	}

	#endregion

	// Public interface
	#region Properties
	
	public MoveTypes MoveType
	{
		get { return mRequestedMoveType; }
		
		set
		{
			mRequestedMoveType = value;
		}
	}

	// Direction vector is locked to the movement plane
	public Vector3 Direction
	{
		get { return mDirection; }
		
		set
		{
			// Accumulates with |=, so a change stays flagged until Update consumes it, even if a
			// later set repeats the same value.
			mDirectionChanged |= (!mDirection.Equals(value));
			mDirection = value;
		}
	}
	
	public Vector3 Destination
	{
		get { return mNavMeshDestination; }
		
		set
		{
			if (mNavAgent != null)
			{
				Vector3 delta = value - mNavAgent.Destination;
				mNavMeshDestination = value;
				
				// Only the first set after activation, or a move beyond the threshold, resets the
				// agent; small shifts in the target leave the current path running.
				if (!mUsingNavMesh || delta.sqrMagnitude > (mConfig.DestinationChangeThreshold * mConfig.DestinationChangeThreshold))
				{
					mNavAgent.Destination = mNavMeshDestination;
					mNavAgent.Stop();
				}
				
				mUsingNavMesh = true;
			}
			else
			{
				// Without a nav agent, the destination becomes a raw direction, which Update
				// projects onto the movement plane and normalizes.
				Direction = value - mCharacter.transform.position;
			}
		}
	}

	public bool IsTurning
	{
		get
		{
			return mIsTurning;
		}
	}
	#endregion

	// Public methods
	#region Public methods
	
	public void Reload()
	{
		mCharacter.StopReload(false, Character.AttachWeapon.Attach);		// First put the reload weapon in its hand
		mCharacter.StartReload(ReloadAnimName);
	}

	public void SwitchWeapon()
	{
		mCharacter.StopReload(false, Character.AttachWeapon.Attach);		// First put the reload weapon in its hand
		mCharacter.StartReload(ReloadAnimName, mCharacter.ChangeWeaponConfig.ChangeWeaponTime);
	}

	public void ApplySpeedMultipliers()
	{
		mAnimationSpeeds[(int)MoveTypes.Sneak] = mConfig.SneakSpeedMultiplier;
		mAnimationSpeeds[(int)MoveTypes.Walk] = mConfig.WalkSpeedMultiplier;
		mAnimationSpeeds[(int)MoveTypes.Patrol] = mConfig.PatrolSpeedMultiplier;
		mAnimationSpeeds[(int)MoveTypes.Run] = mConfig.RunSpeedMultiplier;
		mAnimationSpeeds[(int)MoveTypes.WalkBackwards] = mConfig.WalkSpeedMultiplier;
	}

	public void Activate(MoveTypes moveType, Vector3 destination)
	{
		Destination = destination;
		// Both are set together so Update does not see a pending move type change and crossfade on
		// the first frame.
		mCurrentMoveType = mRequestedMoveType = moveType;
		Activate();
	}
	
	public void Activate(MoveTypes moveType)
	{
		mCurrentMoveType = mRequestedMoveType = moveType;
		Activate();
	}
	
	#endregion	

	// Private/Protected methods
	#region Private/Protected methods
	
	protected override void Enter(FSMState PreviousState)
	{
		// Keeps a direction set before activation; otherwise it starts facing forward, so no turn
		// triggers.
		if (!mDirectionChanged)
		{
			Direction = mCharacter.transform.forward;
		}
		
		PlayRequestedAnimation(true, false);
		
		if (!mCharacter.IsReloadOverlayDone)
		{
			mCharacter.SwitchReloadOverlay(ReloadAnimName);
		}
	}
	
	protected override void Uncovered(FSMState poppedState)
	{
		base.Uncovered(poppedState);

		// Go to idle if a combat takedown was interrupted
		if (poppedState == State<CSStealthKill>())
		{
			State<CSIdle>().Activate();
		}
	}

	public override void Update()
	{
		// Normalize the direction
		
		if (mDirectionChanged)
		{
			NormalizeDirection();
		}
		
		// Rotate toward the movement direction
		
		if (mIsTurning)
		{
			// A turn without an animation ends on the next frame; a turn with one waits for the
			// clip to finish before the move animation resumes.
			if (mIsTurningWithoutAnim || !mCharacterAnim.IsPlaying())
			{
				mCharacter.transform.forward = mDirection;
				PlayRequestedAnimation(false, false);
				
				mIsTurning = false;
				mIsTurningWithoutAnim = false;
			}
		}
		else if (mDirectionChanged)
		{
			// Any change of more than 90 degrees counts as a turn; smaller changes are left to
			// RotateTowards.
			const float AngleTestThreshold = 0.0f;	// 180 degrees difference on forward means the dot product will be -1
			float dot = Vector3.Dot(mDirection, mCharacter.transform.forward);
			
			if (dot < AngleTestThreshold)
			{
				mCharacter.transform.forward = mDirection;
				
				if (!PlayTurnAnimation())
				{
					// No turn clip for this move type (only Run has one), so the turn completes on
					// the next Update.
					mIsTurning = true;
					mIsTurningWithoutAnim = true;
				}
			}
			
			mDirectionChanged = false;
		}

		// The move type and steering are held while a turn is in progress.
		if (!mIsTurning)
		{
			if (mRequestedMoveType != mCurrentMoveType)
			{
				// A crossfade keeps the normalized time, so switching from walk to run stays in
				// step with the stride.
				PlayRequestedAnimation(true, true);
			}
			else
			{
				ValidateRequestedAnimation();
			}

			// Update the direction, and steer toward the next corner if necessary
			
			if (mUsingNavMesh)
			{
				if (mNavAgent.IsPathReady)
				{
					// While a path is ready, steering replaces any direction set from outside.
					mDirection = mNavAgent.SteeringTarget - mCharacter.transform.position;
					NormalizeDirection();
				}

				// Slow turns
				if (Vector3.Distance(mNavAgent.SteeringTarget, mCharacter.transform.position) > mConfig.RotateMinDistance)
				{
					mCharacterAnim.RotateTowards(mDirection);
				}
			}
			else
			{
				mCharacterAnim.RotateTowards(mDirection);
			}
		}

		// reset overlay
		if (mCharacter.IsReloadOverlayDone)
		{
			mCharacter.StopReload(true, Character.AttachWeapon.Detach);
		}
	}
	
	protected override void Exit(FSMState NewState)
	{
		mDirectionChanged = false;
		mIsTurning = false;
		mIsTurningWithoutAnim = false;

		// The reload overlay survives only into states that support it.
		if (!Character.StateSupportsReload(NewState))
			mCharacter.StopReload(false, Character.AttachWeapon.Detach);

		// Cleared so the next Destination set always sends a fresh destination to the agent.
		mUsingNavMesh = false;
	}
	
	private void PlayRequestedAnimation(bool bBlend, bool bCrossfade)
	{
		// Sampled before Play replaces the current state.
		float normalizedTime = (mCharacterAnim.CurrentAnimState == null) ? 0.0f : mCharacterAnim.CurrentAnimState.normalizedTime;
		string animName = mAnimationNames[(int)mCharacter.AlertState, (int)mRequestedMoveType];
		float speed = mAnimationSpeeds[(int)mRequestedMoveType];
		
		AnimationState newAnimState = bBlend ? mCharacterAnim.Play(animName) : mCharacterAnim.Play(animName, 0.0f);
		// A zero-length state, or the default clip played in its place, means the alert clip is
		// missing, so this falls back to row 0, the non-alert set.
		if (newAnimState.length == 0 || newAnimState.name != animName)
		{
			animName = mAnimationNames[0, (int)mRequestedMoveType];
			newAnimState = bBlend ? mCharacterAnim.Play(animName) : mCharacterAnim.Play(animName, 0.0f);
		}
		
		newAnimState.speed = speed;
		
		if (bCrossfade)
		{
			newAnimState.normalizedTime = normalizedTime;
		}
		
		mCurrentMoveType = mRequestedMoveType;
	}
	
	private void ValidateRequestedAnimation()
	{
		string animName = mAnimationNames[(int)mCharacter.AlertState, (int)mRequestedMoveType];
		// A clip that has been stopped or disabled is restarted with a blend.
		AnimationState animState = mAnimation[animName];
		// A missing alert clip was replaced by the non-alert one when it was played.
		if (animState == null || animState.length == 0)
		{
			animState = mAnimation[mAnimationNames[0, (int)mRequestedMoveType]];
		}
		
		if (!animState.enabled)
		{
			PlayRequestedAnimation(true, false);
		}
	}
	
	private bool PlayTurnAnimation()
	{
		string animName = mTurn180AnimationNames[(int)mCharacter.AlertState, (int)mRequestedMoveType];
		if (animName != null &&
			mCharacterAnim.AnimationComponent[animName])
		{
			AnimationState animState = mCharacterAnim.Play(animName, 0.0f);
			animState.speed = 1.5f;
			
			// A zero-length clip makes the caller fall back to an instant turn.
			if (animState.length > 0)
			{
				mIsTurning = true;
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Removes the component along the character's up axis and optionally snaps to the plane's
	/// right axis. A zero result, such as a purely vertical direction, falls back to the current
	/// forward.
	/// </summary>
	private void NormalizeDirection()
	{
		// Keep direction vector on movement plane
		Vector3 projectedDirection = Vector3.Project(mDirection, mCharacter.transform.up);
		mDirection -= projectedDirection;
		
		if (mCharacterAnim.IsSnapToMovementPlane)
		{
			// Snap mode restricts movement to left and right along the plane; for example, (0.6,
			// 0, 0.8) with right (1, 0, 0) becomes (0.6, 0, 0), then (1, 0, 0) after normalizing.
			mDirection = Vector3.Project(mDirection, mCharacterAnim.MovementPlaneRight);
		}
		
		float magnitude = mDirection.magnitude;
		
		if (magnitude > 0.0)
		{
			mDirection = mDirection / mDirection.magnitude;
		}
		else
		{
			mDirection = mCharacter.transform.forward;
		}
	}
	
	#endregion
}
