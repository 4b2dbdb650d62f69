using UnityEngine;

// The Investigate state is simply used to have an AI move to a sense location and perform an animation when they arrive.
// This state needs to request permission from the AIManager for how many AIs are allowed to investigate at any one point in time.
// Because there's such a rush on investigate at the beginning of battle, the permission request gets a random value assigned when
// it's asked for.  This just means that it won't occur immediately, which helps spread out the reactions.
public class AIInvestigate : AIController.AIFSM.AIState 
{
	// A state for the AIInvestigate flow.
	private enum State
	{
		None,
		Moving,
		Investigating
	}
	
	[System.Serializable]
	public class Config
	{
		public float ArriveDistance;
		public float MinInvestigateTime;
		public float MaxInvestigateTime;
	}

	private const string InvestigateAnim = "alert_sound";
	
	// Variables to store info about the sense location and what sense event caused the investigate
	public Senses.SenseEventType SenseEventType;
	public Vector3 SenseLocation;
	public bool Requested;
	
	private Config mConfig;
	private CSMovement mCSMovement;
	private CSIdle mCSIdle;
	private CSPlayAnimation mCSPlayAnim;
	private float mStopInvestigatingTime;   // the time until the investigation ends
	private State mState;

	public AIInvestigate(AIController.AIFSM fsm, Character Character, AIController Controller, Config config) :
			base(fsm, Character, Controller)
	{ 
		mConfig = config;
	}
	
	public override bool ShouldActivate()
	{
		if(IsActive())
		{
			return true;
		}
		
		// We may be requesting to Investigate, but cannot until the AIManager grants permission.
		if (Requested && AIManager.Instance && !AIManager.Instance.RequestPermissionToInvestigate())
		{
			Requested = false;
		}
		
		return Requested;
	}
	
	protected override void Enter(FSM.FSMState previousState)
	{
		mCSMovement = mCharacter.State<CSMovement>();
		mCSPlayAnim = mCharacter.State<CSPlayAnimation>();
		mCSIdle = mCharacter.State<CSIdle>();
		
		if (AIManager.Instance)
		{
			AIManager.Instance.ReportInvestigating(mAIController);
		}
		
		// Reset the requested flag
		Requested = false;
	}
	
	protected override void Exit(FSM.FSMState newState)
	{
		// Report to AIManager that this AI has stopped investigating
		if (AIManager.Instance)
		{
			AIManager.Instance.ReportStopInvestigating(mAIController);
		}
		// Cleared so a finished investigation does not leave a stale sense type behind.
		SenseEventType = Senses.SenseEventType.None;
		mState = State.None;
	}
	
	// Called by AIController.FixedUpdate() before the state is transitioned.
	// This state should check if the AI has reached the sense location, and if so it plays an 'investigate' animation,
	// then waits for a short while before ending the investigate state.
	public override void Update()
	{
		// If we are set to investigate, we should only surprise the player (to be consumed by our
		// patrol state as determining his next state).
		if (mAIController.Target != null)
		{
			// Raised on every update while a target exists.
			mAIController.CauseSurprise(Senses.SenseEventType.Sight, mAIController.Target.transform.position, 1f);
		}

		if (mAIController.NavigationAgent.IsPathReady &&
		    mAIController.NavigationAgent.IsInaccessible)
		{
			SetComplete();
		}
		else if (Vector3.Distance(mCharacter.transform.position, SenseLocation) > mConfig.ArriveDistance)
		{
			if (mCSMovement.IsActive() == false)
			{
				mCSMovement.Activate();
			}
			
			mCSMovement.MoveType = CSMovement.MoveTypes.Patrol;
			mCSMovement.Destination = SenseLocation;
			mState = State.Moving;
		}
		// Begin investigation
		else if (mState != State.Investigating || mCSIdle.IsActive() == false)
		{
			// Calculate time to stop investigating
			mStopInvestigatingTime = Time.time + Random.Range(mConfig.MinInvestigateTime, mConfig.MaxInvestigateTime);
			mState = State.Investigating;

			// Start investigating, by idling in place and playing the investigate animation
			mCSIdle.Activate();
			
			// Play the investigate animation
			mCSPlayAnim.Push(InvestigateAnim);
		}
		else if (Time.time > mStopInvestigatingTime)
		{
			SetComplete();
		}
	}
}
