using UnityEngine;

// The advance state is used to have the AI move towards its target and attack until they are no
// longer within an advance distance. The current aim state (if any) is pushed onto the stack so
// the AI will maintain his aiming state as he moves towards the target and returns to that state
// when the movement is complete. When the advance state becomes complete, a signal is sent to the
// AIManager saying that the AI has finished the advance, which allows another AI to request permission
// to advance.
public class AIAdvance : AIController.AIFSM.AIState 
{
	[System.Serializable]
	public class Config
	{
		// Minimum distance that this agent will try to be from the player.
		public float MinDistance;

		// Once the player is at less than this distance, stop advancing.
		// If this is less than the AIs minimum distance, the AI will stop at the minimum distance
		// (i.e. This variable serves only an upper bound that he advance needs to get into for it
		//  to end)
		public float AdvanceUntilDistance;
		// If we are further away than this distance, we will start running towards the player.
		public float RunUntilDistance;

		// The timeout to use when finding a path.
		public float FindPathTimeout = 1f;
		// Cooldown period between subsequent advance calls
		public float AdvanceCooldownTime = 10;
		
		// When the target is moving away from the advancing agent, they may stop if the player
		// starts heading in the other direction, unless it looks as though the player is continuing
		// in that direction. The following threshold (expressed in angles) limits the allowable
		// difference between the players direction and straight towards the target before the enemy
		// stops advancing.
		public float MovingAwayThresholdDegrees = 60f;
		
		// If the advance is heading towards the player, the AI should remain relatively
		// focused on the player (to allow him to be tracked while advancing). A small turn rate
		// given by SteeringRate is used to change the direction of the weapon. When the user begins
		// moving in the other direction, this threshold is used to decide when the enemy should just
		// turn + run in the other direction versus continue on as they were.
		public float MovingTowardsThresholdDegrees = 45f;
		
		// The maximum turn rate (in degrees per second) that the target can be tracked in when
		// the target is moving towards the enemy. If the user moves away from the enemy, they turn
		// and move in that direction at run speed.
		public float SteeringRate = 90f;

		// The amount of time required since the player has entered behind cover to start advancing again
		public float TimeBeforeAdvanceOncePlayerEntersCover = 3.5f;
	}

	// FSM States
	private AIFiringPattern mFiringPattern;
	private CSStandAim mStandAim;

	// Controller variables
	private WeaponSet mWeaponSet;
	private AIAdvance.Advance mAdvance;
	private AIAdvance.Reload mReload;
	private Config mConfig;  

	private bool mFindingPath;
	private float mStartFindingPathTime;
	private float mLastActiveTime;

	public AIAdvance(AIController.AIFSM fsm, Character Character, AIController Controller, Config config) :
		base(fsm, Character, Controller)
	{
		mConfig = config;
		mFiringPattern = Character.GetComponent<AIFiringPattern>();

		// Create and register child states
		mAdvance = new AIAdvance.Advance(fsm, Character, Controller, mConfig);
		mReload = new AIAdvance.Reload(fsm, Character, Controller);
		fsm.RegisterState(mAdvance);
		fsm.RegisterState(mReload);

		Inventory inventory = mCharacter.GetComponent<Inventory>();
		if (inventory)
		{
			mWeaponSet = inventory.GetItemSet<WeaponSet>();
		}
	}

	// Public flag to flag that we would like to Advance on the player, but they are currently
	// out of range. We may not be granted permission by the AIManager, but if jump out of the
	// current state (by out of player bow shot for example), we will attempt to make the trip
	// once again now (ignoring the cooldown).
	public bool Requested { get; set; }
	/// <summary>
	/// Once set, ShouldActivate returns true past the cooldown and Requested checks. UpdateState
	/// also keeps shooting instead of completing, both at range and when the path is inaccessible.
	/// Nothing here clears it.
	/// </summary>
	public bool StayInState { get; set; }

	// Called by the AIController when it is determining the next state
	public override bool ShouldActivate()
	{
		// Does the AIManager want AIs to advance at the moment
		if (!mAIController.CanAdvance)
		{
			return false;
		}

		if (mAIController != null && mAIController.State<AIThrowProjectile>().IsActive())
		{
			return false;
		}
		
		// If we have a target
		if (!mAIController.Target)
		{
			return false;
		}

		// Do not advance if player has entered cover too recently
		Character targetCharacter = (mAIController != null) ? mAIController.Target.GetComponent<Character>() : null;
		CSVestibule targetCoverState = (targetCharacter != null) ? targetCharacter.State<CSVestibule>() : null;
		// This runs before the IsActive check, so a target that has just entered cover makes this
		// return false even during an advance.
		if (targetCoverState != null && targetCoverState.IsActive()) {
			float enteredCoverTime = Time.time - targetCoverState.LastCoverEnterTime;
			if (enteredCoverTime < mConfig.TimeBeforeAdvanceOncePlayerEntersCover) {
				return false;
			}
		}

		// If we are already advancing, just stay in the state
		if (IsActive() || StayInState)
		{
			return true;
		}

		// A constant advancer with a selected gun latches StayInState here.
		if (mWeaponSet != null && mWeaponSet.SelectedGun && mAIController.ConstantlyAdvance) {
			StayInState = true;
			return true;
		}

		// The cooldown counts from the last Exit, e.g. an exit at 20 s with cooldown 10 blocks
		// until 30 s. mLastActiveTime starts at 0, so the first AdvanceCooldownTime seconds are
		// blocked too.
		if (Time.time < mLastActiveTime + mConfig.AdvanceCooldownTime) {
			return false;
		}

		if (Requested)
		{
			// E.g. AdvanceUntilDistance 4 and MinTargetDistance 6 give 6; the agent never tries to
			// get nearer than its minimum.
			float advanceDist = Mathf.Max(mConfig.AdvanceUntilDistance, mAIController.MinTargetDistance);
			
			// Keep advancing. Note: This is the player's ACTUAL position, opposed to the target position
			if (mAIController.HorizontalDistanceToTarget > advanceDist)
			{
				return true;
			}
			
			// We have now arrived at the target without interruption. Don't advance now,
			// so we are resetting our requested flag to false.
			Requested = false;
		}
		
		// All other conditions have failed
		return false;
	}

	// Called when this state is pushed on the FSM stack
	protected override void Enter(FSM.FSMState previousState)
	{
		mStandAim = mCharacter.State<CSStandAim>();

		// Notify AIManager that advance has started
		AIManager.Instance.ReportStartAdvancing(mAIController);
		
		// Cleared so that StartFindingPath always sets a fresh destination on entry.
		mFindingPath = false;
		StartFindingPath();
	}
	
	protected override void Exit(FSM.FSMState newState)
	{
		// Flag the last time the enemy was advancing to disallow him from moving closer consequently
		mLastActiveTime = Time.time;

		// Notify AIManager that advance has stopped
		AIManager.Instance.ReportStopAdvancing(mAIController);

		// Stop firing pattern
		mFiringPattern.StopPattern();
	}

	/// <summary>
	/// When Advance or Reload pops, the next step is chosen at once instead of waiting for Update.
	/// </summary>
	protected override void Uncovered(FSM.FSMState poppedState)
	{
		UpdateState(poppedState);
	}
	
	public override void Update()
	{
		// Check whether path has been found yet
		if (mFindingPath)
		{
			// The search ends when a path is ready or on timeout. After a timeout, UpdateState
			// sees no ready path and starts a new search with a new timer.
			if (mAIController.NavigationAgent.IsPathReady ||
			    Time.time > mStartFindingPathTime + mConfig.FindPathTimeout)
			{
				mFindingPath = false;
			}
		}

		// If path has been found, update state
		if (!mFindingPath)
		{
			UpdateState(null);
		}
	}

	// The position of the target (on the plane)
	private Vector3 TargetPosition
	{
		get 
		{
			Vector3 target = Target.transform.position;
			// Destinations are kept on the z = 0 plane.
			target.z = 0.0f;
			return target;
		}
	}

	private void StartFindingPath()
	{
		StartShooting();

		// During a search, the destination is replaced only once the target has moved past
		// DestinationChangeThreshold, so a moving target does not restart the search every frame.
		if (mFindingPath == false ||
		    Vector3.Distance(mAIController.NavigationAgent.Destination, TargetPosition)
		    > mCharacter.MovementConfig.DestinationChangeThreshold)
		{
			mAIController.NavigationAgent.Destination = TargetPosition;
			mStartFindingPathTime = Time.time;
			mFindingPath = true;
		}	
	}

	private void StartShooting()
	{
		Vector3 facingDirection = (Target.transform.position - mCharacter.transform.position).normalized;
		
		if (mStandAim.IsActive() == false)
		{
			mStandAim.Activate();
		}
		
		mStandAim.RequestedMoveState = CSStandAim.MoveState.Idle;
		mStandAim.FacingDirection = facingDirection;
		
		if (mFiringPattern.IsActive == false)
		{
			mFiringPattern.StartPattern();
		}
	}

	private void UpdateState(FSM.FSMState previousState)
	{
		// Reload waits for the last shot's recoil to finish.
		if (mWeaponSet.SelectedGun.CurrentAmmo == 0 && !mStandAim.IsRecoiling)
		{
			State<Reload>().Push();
		}
		// We are changing to a new behaviour
		else if (!mAIController.NavigationAgent.IsPathReady)
		{
			// We should be advancing, but the path has not been found
			StartFindingPath();
		}
		else if (mAIController.NavigationAgent.IsInaccessible)
		{
			if (StayInState) {
				// We can never get to the player, so we're stuck, but the AI wants to continue
				StartShooting();
			} else {
				// We can never get to the player, so we're stuck. Cancel current behaviour
				SetComplete ();
			}
		}
		else
		{
			// Just in case
			mFindingPath = false;

			// Use horizontal distance ignoring when target position on Y is lower than character position that
			// is produce by the target raycasting downwards to the floor
			float distanceToTarget = mAIController.HorizontalDistanceToTarget;

			// If in range to charge, AND he is the player character, charge!
			if (mAIController.CanCharge &&
			    distanceToTarget < mAIController.ChargeConfig.MaxChargeDistance &&
			    mAIController.Target.GetComponent<PlayerController>() != null)
			{
				// Only a request. AICharge consumes it and asks the AIManager for permission.
				State<AICharge>().Requested = true;
			}

			// Both limits are raised to MinTargetDistance. With RunUntil 12, AdvanceUntil 5 and
			// Min 3: at 15 it runs to 12, at 8 it walks to 5, at 4 it is done.
			float runUntil = Mathf.Max(mConfig.RunUntilDistance, mAIController.MinTargetDistance);
			float advanceUntil = Mathf.Max(mConfig.AdvanceUntilDistance, mAIController.MinTargetDistance);

			// Run towards the player if the target is far enough away
			if (distanceToTarget > runUntil)
			{
				// Advance pops at the given distance, and Uncovered then re-runs this method for
				// the next leg.
				State<Advance>().Push(runUntil, true);
			}
			// Advance towards the player if not far enough away
			else if (distanceToTarget > advanceUntil)
			{
				State<Advance>().Push(advanceUntil, false);
			}
			else if (StayInState) {
				StartShooting();
			}
			else
			{
				// Made it, stop advancing
				SetComplete();
			}
			
		}
	}

	////////////////////////////////////////////////////////////////////////////
	// Advance State (running to within some distance of the player)
	////////////////////////////////////////////////////////////////////////////
	private class Advance : AIController.AIFSM.AIState
	{
		/// <summary>
		/// Squared, compared against the squared horizontal offset to the target.
		/// </summary>
		private float mDistanceSqr;
		private bool mRunning;
		private Config mConfig;
		private AIFiringPattern mFiringPattern;
		private AIFiringPattern.PatternPhases mPrevFiringPatternPhase;
		private CSMovement mCSMovement;
		private CSStandAim mCSStandAim;
		private CharacterAim mCharacterAim;
		private NavAgentProxy mNavAgent;
		private Gun mGun;

		public Advance(AIController.AIFSM fsm, Character Character, AIController Controller, Config config) : 
			base(fsm, Character, Controller)
		{
			mConfig = config;
		}

		private Vector3 TargetPosition
		{
			get
			{
				Vector3 target = Target.transform.position;
				target.z = 0.0f;
				return target;
			}
		}
		
		private Vector3 Position
		{
			get { return mCharacter.transform.position; }
		}
		
		public void Push(float desiredDistance, bool bRunning)
		{
			mDistanceSqr = desiredDistance * desiredDistance;
			mRunning = bRunning;
			// The gun is captured at push, so a weapon change during the leg is not seen.
			mGun = mCharacter.GetComponent<Inventory>().GetItemSet<WeaponSet>().SelectedGun;
			Push();
		}
		
		public override bool ShouldActivate()
		{
			// Never starts this state by itself. It only keeps it while already active and a
			// movement or stand-aim character state runs.
			return IsActive() && (mCSMovement.IsActive() || mCSStandAim.IsActive());
		}
		
		// Called when this state is Pushed onto the state stack
		protected override void Enter(FSM.FSMState previousState)
		{
			mCSMovement = mCharacter.State<CSMovement>();
			mCSStandAim = mCharacter.State<CSStandAim>();
			mFiringPattern = mCharacter.GetComponent<AIFiringPattern>();
			mPrevFiringPatternPhase = mFiringPattern.CurrentPhase;

			mNavAgent = mAIController.NavigationAgent;
			mCharacterAim = mCharacter.GetComponent<CharacterAim>();
			
			// Running moves without the firing pattern. Walking fires while stepping if the
			// pattern is active, else walks plainly.
			if (mRunning)
			{
				mCSMovement.Activate(CSMovement.MoveTypes.Run, TargetPosition);
			}
			else
			{
				if (mFiringPattern.IsActive == false)
				{
					mFiringPattern.StartPattern();
				}

				// Checked again after StartPattern; if it still is not active, the agent walks
				// without aiming.
				if (mFiringPattern.IsActive)
				{
					if (mCSStandAim.IsActive() == false)
					{
						mCSStandAim.Activate();
					}

					mCSStandAim.RequestedMoveState = CSStandAim.MoveState.WalkForward;
				}
				else
				{
					mCSMovement.Activate(CSMovement.MoveTypes.Walk, TargetPosition);
				}
			}
		}
		
		protected override void Exit(FSM.FSMState newState)
		{
			mFiringPattern.StopPattern();
			mCSStandAim.RequestedMoveState = CSStandAim.MoveState.Idle;
		}

		public override void Update()
		{
			// Target was destroyed, so we're done advancing
			if (!mAIController.Target)
			{
				// Recoil is allowed to finish before completing.
				if (!mCharacterAim.IsRecoiling) { // finish recoiling before completing
					SetComplete();
				}
				return;
			}

			if (mGun.CurrentAmmo == 0 && !mCharacterAim.IsRecoiling)
			{
				SetComplete();
				return;
			}

			// We should be advancing, but the path has not been found
			if (mNavAgent.IsPathReady)
			{
				if (mNavAgent.IsInaccessible)
				{
					SetComplete();
					return;
				}
			}

			UpdateCharacterState();
		}

		private void UpdateCharacterState()
		{
			Vector3 targetPosition   = TargetPosition;
			Vector3 steeringPosition = (mNavAgent.IsPathReady) ? mNavAgent.SteeringTarget : TargetPosition;
			Vector3 toTarget         = targetPosition - Position;   // TargetPosition is where the user is facing
			Vector3 directionOfMovement = steeringPosition - Position;    // SteeringTarget is where the users movement vector is
			
			// If we are within desired distance, end the move
			toTarget.y = 0.0f;
			if (Vector3.SqrMagnitude(toTarget) <= mDistanceSqr)
			{
				SetComplete(); 
				return;
			}
			// Otherwise, keep moving
			else
			{
				if (mRunning)
				{
					// When running, movement stopping on its own ends the leg.
					if (!mCSMovement.IsActive())
					{
						// Hit an obstacle and stopped moving
						SetComplete(); 
						return;
					}
				}
				else // If we are walking
				{
					// While aiming the wider MovingAway angle applies (60 by default), otherwise
					// MovingTowards (45). Angles over 90 count as backwards.
					float movingAwayThresholdDegree = (mCSStandAim.IsActive()) ?
						mConfig.MovingAwayThresholdDegrees : mConfig.MovingTowardsThresholdDegrees;

					float angleDiff = Vector3.Angle(directionOfMovement, toTarget);
					bool isMovingTowardsTarget = angleDiff < movingAwayThresholdDegree;
					bool isMovingBackwards = angleDiff > 90f;
					
					// Moving towards the target while in the burst, or we just recoiled: keep your feet still and aim to fire
					if (isMovingTowardsTarget &&
					    (mFiringPattern.CurrentPhase == AIFiringPattern.PatternPhases.Burst ||
					     mFiringPattern.CurrentPhase == AIFiringPattern.PatternPhases.PrepareToFire ||
					     mFiringPattern.CurrentPhase == AIFiringPattern.PatternPhases.Tell ||
					     mCharacterAim.IsRecoiling))
					{
						// Tell plays only on the update the phase switches into Tell, detected
						// against mPrevFiringPatternPhase.
						if (mFiringPattern.CurrentPhase == AIFiringPattern.PatternPhases.Tell &&
						    mPrevFiringPatternPhase != AIFiringPattern.PatternPhases.Tell) {
							mCSStandAim.Tell();
						}

						// Just use standaim
						if (mCSStandAim.IsActive() == false)
						{
							mCSStandAim.Activate();
						}

						// Only walk forward when not shooting or telling.
						if (mCharacterAim.IsRecoiling == false && mFiringPattern.CurrentPhase != AIFiringPattern.PatternPhases.Tell)
						{
							// Moving towards target
							mCSStandAim.RequestedMoveState = CSStandAim.MoveState.WalkForward;
						}
						
						// The nav destination changes only past the threshold, to avoid repathing
						// every update.
						if (Vector3.Distance(mNavAgent.Destination, TargetPosition) >
						    mCharacter.MovementConfig.DestinationChangeThreshold)
						{
							mNavAgent.Destination = targetPosition;
						}

						// Skips steering below about 0.22 units, where the normalized direction is
						// unstable.
						if (directionOfMovement.sqrMagnitude > 0.05f)
						{
							Vector3 normDir = directionOfMovement.normalized;
							// E.g. 90 degrees/s over a 0.02 s step turns the aim at most 1.8
							// degrees (about 0.031 rad).
							float radianSteeringRate = mConfig.SteeringRate * Mathf.Deg2Rad * Time.deltaTime;
							mCSStandAim.FacingDirection = Vector3.RotateTowards(mCSStandAim.FacingDirection, normDir, radianSteeringRate, 1f);
						}
					}
					// Otherwise, just turn to face the target and walk towards it
					else
					{
						// Walking towards target
						if (mCSMovement.IsActive() == false)
						{
							mCSMovement.Activate(CSMovement.MoveTypes.Walk, TargetPosition);
						}

						mCSMovement.MoveType = 
							(isMovingBackwards) ? CSMovement.MoveTypes.WalkBackwards : CSMovement.MoveTypes.Walk;
						
						// Destination
						mCSMovement.Destination = targetPosition;
						
					}
					
				}
			}

			// Stored for edge detection of the Tell phase; early returns above skip it.
			mPrevFiringPatternPhase = mFiringPattern.CurrentPhase;
		}
	}
	
	////////////////////////////////////////////////////////////////////////////
	// Reload State
	////////////////////////////////////////////////////////////////////////////
	private class Reload : AIController.AIFSM.AIState
	{
		private CSStandReload mCSStandReload;

		public Reload(AIController.AIFSM fsm, Character Character, AIController Controller)
			: base(fsm, Character, Controller)
		{ }
		
		protected override void Enter(FSM.FSMState previousState)
		{
			mCSStandReload = mCharacter.State<CSStandReload>();
			mCSStandReload.Activate();
		}
		
		public override void Update()
		{
			// Completing pops back to AIAdvance, whose Uncovered picks the next step.
			if (mCSStandReload.IsComplete())
			{
				SetComplete();
			}
		}
	}
}
