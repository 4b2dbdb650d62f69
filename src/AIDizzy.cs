using UnityEngine;

// Dizzy state when enemy is hit in the face.
public class AIDizzy : AIController.AIFSM.AIState 
{
	private CSDizzy mDizzy;

	public AIDizzy(AIController.AIFSM fsm, Character Character, AIController Controller)
		: base(fsm, Character, Controller)
	{ }

	// Activate if in the Dizzy state (Flagged by hit in the face)
	public override bool ShouldActivate()
	{
		// Stays active for as long as the controller's Dizzy flag is set.
		return mAIController.Dizzy;
	}

	// Called when this state is Pushed onto the state stack
	protected override void Enter(FSM.FSMState previousState)
	{
		if (mDizzy == null)
		{
			mDizzy = mCharacter.State<CSDizzy>();
		}

		mDizzy.Push();
	}

	// Called when this state is popped from the stack
	protected override void Exit(FSM.FSMState nextState)
	{
		// Update alert state
		mAIController.AlertState = AIController.AlertStates.Alert;

		mDizzy.Finish();
	}
}
