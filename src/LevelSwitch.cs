/*
 * A switch with several states that moves to its next state when a character interacts with it and
 * shows each state with a material. Press only requests the next state, and only when the switch
 * is idle. Update applies the request on the next frame, swaps the material, sends an event and
 * ends the interaction. A Loop switch then stops there. A PingPong switch waits
 * TransitionPingPongTime and then steps back one state.
 */
using System;

using HutongGames.PlayMaker;

using UnityEngine;

[AddComponentMenu("Welvidex/Object/Interactables/LevelSwitch")]
public class LevelSwitch : Interactable
{
	public int NumStates = 2;
	public int InitialState;
	public Material[] StateMaterials;
	public TransitionTypes StateTransitionType;
	public float TransitionPingPongTime = 0.25f;

	private int mCurrentState;
	private int mRequestedState;
	private TransitionStates mTransitionState;
	private float mTransitionStartTime;

	public int StateIndex
	{
		get
		{
			return mCurrentState;
		}
	}

	public void Press()
	{
		if( mRequestedState == mCurrentState &&
		    mTransitionState == TransitionStates.Done )
		{
			// Wraps around: with 2 states and current state 1, the request becomes (1 + 1) % 2 =
			// 0.
			mRequestedState = (mCurrentState + 1) % NumStates;
			SendPmaEvent(PmaActions.LevelSwitchEvent.Events.Pressed);
		}
	}

	public override void Interact(GameObject character)
	{
		base.Interact(character);
		Press();
	}

	public void Awake()
	{
		if( NumStates > StateMaterials.Length )
		{
			Debug.LogError("LevelSwitch: Missing materials for number of states.");
		}

		// The modulo keeps a large InitialState in range, so InitialState 5 with 2 states starts
		// at state 1.
		mCurrentState = InitialState % NumStates;
		mRequestedState = mCurrentState;
		UpdateMaterial();
	}

	public void Update()
	{
		// The Transition case sets the current state to the requested one in the same frame, so
		// this branch and its sound run once per request.
		if( mRequestedState != mCurrentState )
		{
			mTransitionState = TransitionStates.Transition;

			if(audio != null)
			{
				audio.Play();
			}
		}

		switch( mTransitionState )
		{
			case TransitionStates.Done:
			break;
			case TransitionStates.Transition:
				mCurrentState = mRequestedState;
				UpdateMaterial();
				// The event value is the state plus one, so state 0 sends the event at enum value
				// 1.
				SendPmaEvent((PmaActions.LevelSwitchEvent.Events)(1 + mCurrentState));
				if( StateTransitionType == TransitionTypes.Loop )
				{
					mTransitionState = TransitionStates.Done;
				}
				else
				{
					mTransitionState = TransitionStates.Return;
					mTransitionStartTime = Time.time;
				}
				Deinteract();
			break;
			case TransitionStates.Return:
				if( mTransitionStartTime + TransitionPingPongTime < Time.time )
				{
					mTransitionState = TransitionStates.Done;
					mTransitionStartTime = 0;
					// Steps back one state and wraps, so state 0 with 3 states becomes (0 - 1 + 3)
					// % 3 = 2.
					mCurrentState = (mCurrentState - 1 + NumStates) % NumStates;
					mRequestedState = mCurrentState;
					UpdateMaterial();
					SendPmaEvent((PmaActions.LevelSwitchEvent.Events)(1 + mCurrentState));
				}
			break;
		}
	}

	private void UpdateMaterial()
	{
		// A state that has no material keeps the material already shown.
		if( mCurrentState < StateMaterials.Length )
		{
			renderer.material = StateMaterials[mCurrentState];
		}
	}

	public enum TransitionTypes
	{
		Loop,
		PingPong
	}

	public enum TransitionStates
	{
		Done,
		Transition,
		Return
	}

	private void SendPmaEvent(PmaActions.LevelSwitchEvent.Events e)
	{
		SendPmaEvent<LevelSwitch>((int)e);
	}
}
