/*
 * Plays the animation named through Push(string) when the state is entered, and marks the state
 * Done once that animation reports it has finished.
 */
using UnityEngine;


public class CSAlert : Character.CharacterFSM.CharState {
	public string AnimationName;
	
	public CSAlert(Character.CharacterFSM fsm, Character Character) : base(fsm, Character)
	{
	}

	public void Push(string animation)
	{
		AnimationName = animation;
		Push();
	}
	
	protected override void Enter(FSM.FSMState previousState)
	{
		mAnimationState = mCharacterAnim.Play(AnimationName);
	}
	
	public override void Update()
	{
		if(mCharacterAnim.IsFinished())
		{
			SetComplete(FSM.FSMState.Completion.Done);
		}
	}
}
