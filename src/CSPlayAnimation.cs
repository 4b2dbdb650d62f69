/*
 * Plays a named clip as a pushed state, optionally keeping the character synced to a world
 * transform. It completes with Done once the clip finishes, and the sync started in Enter is
 * cleared in Exit.
 */
using static Character;
using static FSM;
using UnityEngine;

public class CSPlayAnimation : CharacterFSM.CharState
{
	private string mAnimationName;
	private Transform mSyncTransform;
	
	public CSPlayAnimation(CharacterFSM fsm, Character Character) : base(fsm, Character)
	{
	}
	
	public void Push(string animation)
	{
		Push(animation, null);
	}
	
	public void Push(string animation, Transform worldSync)
	{
		mAnimationName = animation;
		mSyncTransform = worldSync;
		Push();
	}

	protected override void Enter(FSMState previousState)
	{
		mAnimationState = mCharacterAnim.Play(mAnimationName);
		
		// Only a non-null sync transform starts world sync, matching the check in Exit.
		if (mSyncTransform)
		{
			mCharacterAnim.StartWorldSync(mSyncTransform);
		}
	}
	
	protected override void Exit(FSMState newState)
	{
		if (mSyncTransform)
		{
			mCharacterAnim.ClearWorldSync();
		}
	}
	
	public override void Update()
	{
		if (mCharacterAnim.IsFinished())
		{
			SetComplete(Completion.Done);
		}
	}
}
