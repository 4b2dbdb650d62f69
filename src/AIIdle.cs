/*
 * An AI state whose activation check always succeeds, and which puts the character into its idle
 * state when entered; leaving or updating it does nothing.
 */
using UnityEngine;

public class AIIdle : AIController.AIFSM.AIState 
{
	public AIIdle(AIController.AIFSM fsm, Character Character, AIController Controller) : 
		base(fsm, Character, Controller)
	{ }
	
	public override bool ShouldActivate()
	{
		return true;
	}
	
	protected override void Enter(FSM.FSMState PreviousState)
	{
		// The check skips activating CSIdle again when it is already running.
		if (!mCharacter.State<CSIdle>().IsActive())
		{
			mCharacter.State<CSIdle>().Activate();
		}

	}
	
	protected override void Exit(FSM.FSMState NewState)
	{
		
	}
	
	public override void Update()
	{

	}
}
