using UnityEngine;

/// <summary>
/// Interacting with an Interactable. The plain state interacts on entering and stays while the
/// interactable keeps the interaction (a trap's menu, for example); it ends once the interactable
/// lets go or agrees to a requested exit, and deinteracts on leaving. Doors, elevators, vents,
/// searchables and charge locks derive their own sequences from it.
/// </summary>
public class CSInteract : Character.CharacterFSM.CharState
{
	/// <summary>
	/// Set by RequestExit, cleared on every Activate. Derived states read it to cut their
	/// sequence short.
	/// </summary>
	protected bool mIsExitRequested;

	public CSInteract(Character.CharacterFSM fsm, Character character) : base(fsm, character)
	{
	}

	/// <summary>
	/// The object being interacted with, set by Activate(Interactable).
	/// </summary>
	public Interactable InteractableObject { get; private set; }

	/// <summary>
	/// Starts interacting with i. Derived states take what they need from i first, then call this.
	/// </summary>
	public virtual void Activate(Interactable i)
	{
		InteractableObject = i;
		mIsExitRequested = false;
		Activate();
	}

	/// <summary>
	/// True once the state is on its way out, so the player may steer the exit.
	/// </summary>
	public virtual bool IsExiting()
	{
		return mIsExitRequested;
	}

	/// <summary>
	/// Asks the state to end the interaction when it can.
	/// </summary>
	public void RequestExit()
	{
		mIsExitRequested = true;
	}

	protected override void Enter(FSMState previousState)
	{
		InteractableObject.Interact(mCharacter.gameObject);
	}

	public override void Update()
	{
		if (!InteractableObject.IsInteracting || InteractableObject.ShouldDeinteract())
		{
			SetComplete();
		}
	}

	protected override void Exit(FSMState newState)
	{
		if (InteractableObject.IsInteracting)
		{
			InteractableObject.Deinteract();
		}
	}
}
