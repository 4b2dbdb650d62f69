/*
 * Holds a caught grenade with its component disabled while the character decides, then hands it to
 * a pushed CSThrow. Success aims at the grenade's instigator and Failure drops it ahead. Exit
 * re-enables the grenade, and the state completes when the throw state pops.
 */
using static Character;
using static FSM;
using UnityEngine;

public class CSRethrowGrenade : CharacterFSM.CharState
{
	private Bullet mGrenade;
	
	public CSRethrowGrenade(CharacterFSM fsm, Character character) : base(fsm, character)
	{
	}
	
	public void Push(Bullet grenade)
	{
		if (grenade == null)
		{
			throw new System.ArgumentNullException("grenade");
		}
		mGrenade = grenade;
		mGrenade.enabled = false;
		Push();
	}
	
	protected override void Exit(FSMState newState)
	{
		if (mGrenade != null)
		{
			mGrenade.enabled = true;
            mGrenade = null;
		}
	}

	protected override void Uncovered(FSMState poppedState)
	{
		SetComplete();
	}
	
	public void Success()
	{
		if (mGrenade != null)
		{
			Vector3 grenadeTarget;
			
			if (mGrenade.Instigator != null)
			{
				grenadeTarget = mGrenade.Instigator.transform.position;
			}
			else
			{
				// Without an instigator, the target is 10 units along the character's forward.
				grenadeTarget = mCharacter.transform.position + 10 * mCharacter.transform.forward;
			}
			
			mGrenade.WasThrownBack = true;
			mCharacter.State<CSThrow>().Push(mGrenade.gameObject, grenadeTarget);	// rethrow againsts it's owner						
		}
		else
		{
			SetComplete();
		}
	}

	public void Failure()
	{
		if (mGrenade != null)
		{
			// 5 * Vector3.back shifts the target 5 units along world -z from a point 10 units
			// ahead; unlike Success, WasThrownBack is not set.
			Vector3 grenadeTarget = mCharacter.transform.position + 10 * mCharacter.transform.forward + 5*Vector3.back;
			mCharacter.State<CSThrow>().Push(mGrenade.gameObject, grenadeTarget);	// drop grenade in front
		}
		else
		{
			SetComplete();
		}
	}
}
