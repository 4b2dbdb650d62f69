using UnityEngine;

// The Charge state should only be activated if an AI agent is engaged in battle and is not close to it's target.
// It also tells the AIManager that it has started charging.
public class AICharge : AIController.AIFSM.AIState 
{
	[System.Serializable]	// So config will show up in Unity
	public class Config
	{
		// Charging only happens when the AI is at max this distance from the target.
		public float MaxChargeDistance;
		// Once the player is within this distance, the charging can stop.
		public float MinDistance;
		// The amount of time required since the player has entered behind cover to start charging again
		public float TimeBeforeChargeOncePlayerEntersCover;
	}
	
	private Config mConfig;
	private Character mTargetCharacter;
	private CSVestibule mTargetVestibuleState;
	private CSMovement mCSMovement;

	public AICharge(AIController.AIFSM fsm, Character Character, AIController Controller, Config config) : 
		base(fsm, Character, Controller)
	{	mConfig = config; }
	

	// Public flag to flag that we would like to charge on the player, but they are currently
	// out of range. We may not be granted permission by the AIManager, but if jump out of the
	// current state (by out of player bow shot for example), we will attempt to make the trip
	// once again now (ignoring the cooldown).
	public bool Requested { get; set; }
	
	// Called by the AIController when it is determining the next state
	public override bool ShouldActivate()
	{
		if (Target == null)
		{
			return false;
		}
		
		// Requested is cleared on each try. Permission is asked whenever the charge is not
		// already active. Permission is never asked while already active.
		if (IsActive() == false)
		{
			Requested = false;
			
			// Ask AIManager for permission to charge
			if (AIManager.Instance.RequestPermissionToCharge() == false)
			{
				return false;
			}
		}

		// Do not charge if player has entered cover too recently
		Character targetCharacter = (mAIController != null) ? mAIController.Target.GetComponent<Character>() : null;
		CSVestibule targetCoverState = (targetCharacter != null) ? targetCharacter.State<CSVestibule>() : null;
		// This runs before the IsActive check, so a fresh cover entry also stops an active charge
		// from being re-selected.
		if (targetCoverState != null && targetCoverState.IsActive()) {
			float enteredCoverTime = Time.time - targetCoverState.LastCoverEnterTime;
			if (enteredCoverTime < mConfig.TimeBeforeChargeOncePlayerEntersCover) {
				return false;
			}
		}

		// Get target character if not cache or cached target does not match current selected target
		if (mTargetCharacter == null || mTargetCharacter.gameObject != Target)
		{
			mTargetCharacter = Target.GetComponent<Character>();
			mTargetVestibuleState = (mTargetCharacter != null) ? mTargetCharacter.State<CSVestibule>() : null;
		}

		// Can only charge at target player characters
		if (mTargetCharacter == null || mTargetVestibuleState == null || !mTargetVestibuleState.IsActive())
		{
			return false;
		}
		
		// If the target is too far away
		if (mAIController.HorizontalDistanceToTarget > mConfig.MaxChargeDistance)
		{
			return false;
		}

		return true;
	}

	// The target position that the DM is running at
	private Vector3 TargetPos
	{
		get
		{
			Vector3 target = Target.transform.position;
			target.z = 0.0f;

			// Target the back of the player
			if (mCharacter.transform.position.x < target.x)
			{
				target.x -= mConfig.MinDistance;
			}
			else
			{
				target.x += mConfig.MinDistance;
			}

			return target;
		}
	}

	// Called when this state is pushed onto the FSM stack
	protected override void Enter(FSM.FSMState previousState)
	{
		if (mCSMovement == null)
		{
			mCSMovement = mCharacter.State<CSMovement>();
		}

		mCSMovement.Activate(CSMovement.MoveTypes.Run, TargetPos);

		// Report to AIManager that a charge has been made
		AIManager.Instance.ReportCharge();
	}
	
	// Called from the AIControllers FixedUpdate before the state is transitioned
	// Monitors the proximity to the target, and changes to idle state if the target is within minimum charge distance.
	public override void Update()
	{
		// The charge ends as soon as the target leaves cover.
		if (Target == null || !mTargetVestibuleState.IsActive())
		{
			SetComplete();
		}
		else
		{
			Vector3 targetPosition = TargetPos;
			
			// Stop if we are the close enough to target
			if((targetPosition - mCharacter.transform.position).sqrMagnitude < mConfig.MinDistance * mConfig.MinDistance)
			{  
				mCharacter.State<CSIdle>().Activate();
			}
			else
			{
				if (!mCSMovement.IsActive())
				{
					mCSMovement.Activate(CSMovement.MoveTypes.Run);
				}

				mCSMovement.Destination = targetPosition;
				
				if (mAIController.NavigationAgent.IsPathReady && mAIController.NavigationAgent.IsInaccessible)
				{
					// We can never get to the player, so we're stuck
					SetComplete();
				}
			}
		}
	}
}
