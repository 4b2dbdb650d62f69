/*
 * Elevator interactable with an optional key lock, doors driven by one OpenAnimation played
 * forward or reversed, and an arrival phase. Open, Close and Arrive only set a requested state,
 * which Update turns into transitions with sound and animation. Arriving plays the arrival sound
 * and waits ArriveDelayTime, then requests Open. Interact only unlocks and does not open the
 * doors. Once the level is complete, every Update requests a close.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Interactables/Elevator")]
public class Elevator : Interactable
{
	public enum States
	{	
		Closed = 0,
		Closing = 1,
		Open = 2,
		Opening = 3,
		Arriving = 4
	}

	public bool IsLocked = false;
	public string KeyName = string.Empty;
	public Elevator ExitElevator;
	public AnimationClip OpenAnimation;
	public Transform EnterSync;
	public Transform ExitSync;


	//Sound/Arrive
	public float SoundVolume = 1.0f;
	public AudioSet OpenSound;
	public AudioSet CloseSound;
	public AudioSet ArriveSound;
	public AudioSet UnlockSound;
	public AudioSet IsLockedSound;
	public float ArriveDelayTime = 1.0f; 
	/// <summary>
	/// An absolute Time.time at which the Arriving state requests Open.
	/// </summary>
	float mArriveTime = 0.0f;

	// Elevator Model
	public GameObject ElevatorModel;
	public GameObject ElevatorLeftDoor;
	public GameObject ElevatorRightDoor;
	public GameObject ElevatorInteractionVolume;
    Character mCharacter;


	public States State
	{
		get;
		private set;
	}

	public States RequestedState
	{
		get
		{
			return mRequestedState;
		}
	}

	public bool IsOpen
	{
		get
		{
			return State == States.Open  || State == States.Opening;
		}
	}



	//Members
	Animation mAnimation;
	AnimationState mAnimationState;
	States mRequestedState;
	bool mIsFirstUpdate;


	public override void Interact(GameObject character)
	{
		base.Interact(character);

		// If the base call did not start an interaction, nothing further happens.
		if (IsInteracting)
		{
            mCharacter = character.GetComponent<Character>();

			if (IsLocked)
			{
				Inventory inv = character.GetComponent<Inventory>();
				InventoryItem item = (inv != null) ? inv.GetItem(KeyName) : null;
				// The key stays in the inventory after unlocking.
				if (inv != null && KeyName != null && item != null)
				{
					EventsMenuController.Instance.AddUnlockedEvent(character, item);
					Unlock();
				}
				else
				{
					EventsMenuController.Instance.AddLockedEvent(character, this);
					PlaySound(IsLockedSound);
				}
			}
		}
	}

	public override bool ShouldInteract()
	{
		// Requires an exit elevator. Awake assigns this elevator when none is set, so an unset
		// field still passes.
		return base.ShouldInteract() && ExitElevator != null;
	}

	public override bool ShouldDeinteract()
	{
		return (mCharacter == null || !mCharacter.State<CSElevator>().IsActive());
	}

	public override CSInteract GetInteractState(Character character)
	{
		return character.State<CSElevator>();
	}

	public override InteractPrompt.PromptType GetPromptType()
	{
		return (IsLocked) ? InteractPrompt.PromptType.Locked : InteractPrompt.PromptType.Door;
	}

	public override Transform GetPromptIconBaseTransform(Character character)
	{
		return EnterSync;
	}

	public void Lock()
	{
		if (!IsLocked)
		{
			IsLocked = true;
			PlaySound(UnlockSound);
			SendPmaEvent<Elevator>((int)PmaActions.ElevatorEvent.Events.Locked);
		}
	}

	public void Unlock()
	{
		if (IsLocked)
		{
			IsLocked = false;
			PlaySound(UnlockSound);
			SendPmaEvent<Elevator>((int)PmaActions.ElevatorEvent.Events.Unlocked);
		}
	}

	public void Open()
	{
		// Ignored when already Open or Opening, or while locked.
		if (!IsOpen && !IsLocked)
		{
			mRequestedState = States.Open;
		}
	}

	public void Close()
	{
		if (IsOpen)
		{
			mRequestedState = States.Closed;
		}
	}

	public void Arrive()
	{
		// Ignored while Open or Opening.
		if (!IsOpen)
		{
			mRequestedState = States.Arriving;
		}
	}

    public void Awake()
    {
        State = States.Closed;
        mRequestedState = State;

        if (ExitElevator == null)
        {
            ExitElevator = this;
        }

        mAnimation = GetComponent<Animation>();

        if (mAnimation == null)
        {
            mAnimation = GetComponentInChildren<Animation>();
        }

        if (IsLocked)
        {
            IsLocked = false;
            // Clearing the flag first lets Lock pass its guard and send the Locked event.
            Lock();
        }
    }
	
	// Update is called once per frame
	public void Update ()
    {
        if (LevelFlow.Instance.IsCurrentLevelComplete)
        {
            // Reapplied every frame, which overrides any Open or Arrive request once the level is
            // complete.
            mRequestedState = States.Closed;
        }

		mIsFirstUpdate = true;

		// The request is never reset to the state here. Each branch re-checks IsOpen, so a request
		// already satisfied does nothing.
		if (mRequestedState != State)
		{
			if (mRequestedState == States.Open && !IsOpen)
			{
				PlayAnimation(1);
				PlaySound(OpenSound);
				State = States.Opening;
			}
			else if (mRequestedState == States.Closed && IsOpen)
			{
				PlayAnimation(-1);
				PlaySound(CloseSound);
				State = States.Closing;
			}
			else if (mRequestedState == States.Arriving && !IsOpen)
			{
				PlaySound(ArriveSound);
				// For example, with ArriveDelayTime 1 and Arrive handled at Time.time 5, Open is
				// requested on the first frame at 6 or later. It then opens because Arriving is
				// not an open state.
				mArriveTime = Time.time + ArriveDelayTime;
				State = States.Arriving;
			}
		}

		switch (State)
		{
		case States.Closed:
		case States.Open:
			break;

		case States.Opening:
			{	
				//If our animation completed then we are open
				if (IsAnimationFinished())
				{
					State = States.Open;		
					SendPmaEvent<Elevator>((int)PmaActions.ElevatorEvent.Events.Opened);
				}
			}
			break;

		case States.Closing:
			{	
				//If our animation completed then we are closed
				if (IsAnimationFinished())
				{
					State = States.Closed;
					SendPmaEvent<Elevator>((int)PmaActions.ElevatorEvent.Events.Closed);
				}
			}
			break;

		case States.Arriving:
			{
				if (Time.time >= mArriveTime)
				{
					mRequestedState = States.Open;
				}
			}
			break;
		}
	}

	void PlayAnimation(int direction)
	{
		if (mAnimation != null && OpenAnimation != null)
		{
			mAnimation.Play(OpenAnimation.name);
			mAnimationState = mAnimation[OpenAnimation.name];

			//Forward
			if (direction > 0)
			{
				mAnimationState.normalizedTime = 0;
				mAnimationState.speed = 1;
			}
			else
			{
				mAnimationState.normalizedTime = 1;
				// Reverse play starts at the clip's end and runs backwards to close the doors.
				mAnimationState.speed = -1;
			}
		}
	}

	bool IsAnimationFinished()
	{
		if (mAnimation != null && mAnimationState != null)
		{
			//If not playing
			return (!mAnimation.IsPlaying(mAnimationState.name));
		}
		else
		{
			return true;
		}
	}

	void PlaySound(AudioSet audioSet)
	{
		if (audioSet != null && mIsFirstUpdate)
		{
			audioSet.Play(gameObject, SoundVolume);
		}
	}
}
