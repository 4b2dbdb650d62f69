using UnityEngine;

// Used to AIPathFollow and ignore everything else
// Need this because some enemies need to happily follow paths all the time ignoring everything else
public class AIForcedPathFollow : AIController.AIFSM.AIState 
{
	public AIForcedPathFollow(AIController.AIFSM fsm, Character Character, AIController Controller) : 
		base(fsm, Character, Controller)
	{ }
	
	// Called by the AIController when determining the next state
	public override bool ShouldActivate()
	{
		// Needs both the force flag and AIPathFollow being willing to run.
		if (mAIController.ForcePathFollow && this.State<AIPathFollow>().ShouldActivate())
		{
			return true;
		}
		return false;
	}

	// Called when this state is Pushed onto the FSM stack
	protected override void Enter(FSM.FSMState PreviousState)
	{
		if (this.State<AIPathFollow>().ShouldActivate())
		{

			this.State<AIPathFollow>().Push();

		}
	}
	
	// Called when this state is popped from the FSM stack
	protected override void Exit(FSM.FSMState NewState)
	{
		// Cleared on exit, so each forced follow lasts one activation.
		mAIController.ForcePathFollow = false;
	}

}
