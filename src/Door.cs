/*
 * Door interactable with an optional key lock, an animated open and close, and linked activation
 * volumes. Open and Close only record a requested state and toggle the blocking collider. Update
 * turns a request into an Opening or Closing transition with sound and animation, then settles
 * into Open or Closed once IsAnimationFinished reports true. Opening activates the linked volumes,
 * and finishing a close deactivates them. While the door is locked, Update discards any request.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Welvidex/Object/Interactables/Door")]
public class Door : Interactable
{
	public bool IsLocked = false;
	public bool AllowClose = false;
	public bool LockAfterUse = false;
	public GameObject DoorCollision;
	public Door.States InitialState = Door.States.Closed;
	public string KeyName = null;
	public AnimationClip OpenRightAnimation;
	public AnimationClip OpenLeftAnimation;
	public AudioSet UnlockSound;
	public AudioSet OpenSound;
	public AudioSet CloseSound;
	public AudioSet IsLockedSound;
	public GameObject DoorModel;
	public GameObject DoorInteractionVolume;
	public float SoundVolume = 1.0f;

	Door.States mRequestedState = Door.States.Closed;
	Character mCharacter = null;
	Animation mAnimation = null;
	AnimationState mAnimationState = null;
	AnimationClip mAnimationLast = null;
	/// <summary>
	/// Stays false until the first Update, so PlaySound is silent during Awake, for example when an
	/// initially locked door calls Lock.
	/// </summary>
	bool mIsFirstUpdate = false;
	bool mIsActivatingVolumes = false;
	List<ActivationVolume> mLinkedActivationVolumes = new List<ActivationVolume>();

	public bool IsOpen
	{
		get
		{
			return (State == States.Open || State == States.Opening);
		}
	}

	public Door.States State
	{
		get;
		private set;
	}

	public Door.States RequestedState
	{
		get
		{
			return mRequestedState;
		}
	}

	public void LinkToActivationVolumes(List<ActivationVolume> vols)
	{
		mLinkedActivationVolumes.AddRange(vols);
	}

	public void BeginActivation()
	{
		// The flag stops repeated Open calls from activating the volumes twice. Each linked volume
		// and its direct children are activated with this door as the source, and EndActivation
		// undoes the same set.
		if (!mIsActivatingVolumes && mLinkedActivationVolumes.Count > 0)
		{
			for (int i = 0; i < mLinkedActivationVolumes.Count; i++)
			{
				ActivationVolume v = mLinkedActivationVolumes[i];
				if (v != null)
				{
					v.Activate(gameObject);

					if (v.ChildVolumes != null)
					{
						for (int j = 0; j < v.ChildVolumes.Length; j++)
						{
							ActivationVolume c = v.ChildVolumes[j];
							if (c != null)
							{
								c.Activate(gameObject);
							}
						}
					}
				}
			}

			mIsActivatingVolumes = true;
			// Forces a garbage collection after each activation pass.
			System.GC.Collect();
		}
	}

	public void EndActivation()
	{
		if (mIsActivatingVolumes)
		{
			for (int i = 0; i < mLinkedActivationVolumes.Count; i++)
			{
				ActivationVolume v = mLinkedActivationVolumes[i];
				if (v != null)
				{
					v.Deactivate(gameObject);

					if (v.ChildVolumes != null)
					{
						for (int j = 0; j < v.ChildVolumes.Length; j++)
						{
							ActivationVolume c = v.ChildVolumes[j];
							if (c != null)
							{
								c.Deactivate(gameObject);
							}
						}
					}
				}
			}

			mIsActivatingVolumes = false;
		}
	}

	public void Lock()
	{
		if (!IsLocked)
		{
			IsLocked = true;
			// Locking plays the same UnlockSound clip as unlocking.
			PlaySound(UnlockSound);

			SendPmaEvent(PmaActions.DoorEvent.Events.Locked);
		}
	}

	public InventoryItem LockAndGenerateKey(string keyName)
	{
		// The name is stored before locking so that a later Interact looks up exactly this key.
		// The returned item is not placed in any inventory here.
		KeyName = keyName;
		Lock();

		GameObject keyObj = new GameObject(keyName);
		InventoryItem invItem = keyObj.AddComponent<InventoryItem>();

		invItem.StringIdDisplayName = "PICKUP_KEY";
		invItem.DefaultDefinitionId = "KEY_PICKUP_01";
		invItem.IconName = "key";

		return invItem;
	}

	public void Unlock()
	{
		if (IsLocked)
		{
			IsLocked = false;
			PlaySound(UnlockSound);

			SendPmaEvent(PmaActions.DoorEvent.Events.Unlocked);
		}
	}

	public void Open()
	{
		BeginActivation();
		mRequestedState = Door.States.Open;
		DisableCollision();
	}

	public void Close()
	{
		if (AllowClose)
		{
			mRequestedState = Door.States.Closed;
			EnableCollision();
		}
	}

	void EnableCollision()
	{
		if (DoorCollision != null)
		{
			DoorCollision.SetActive(true);
		}
	}

	void DisableCollision()
	{
		if (DoorCollision != null)
		{
			DoorCollision.SetActive(false);
		}
	}

	public bool IsCharFacingRight(Character character)
	{
		if (character != null)
		{
			Vector3 delta = (transform.position - character.transform.position);
			// Returns true when the character stands on the side the door's forward axis points
			// to. For example, with the door at the origin facing (0,0,1) and the character at
			// (0,0,2), delta is (0,0,-2), the dot is -2, and the result is true.
			if (Vector3.Dot(delta, transform.forward) < 0)
			{
				return true;
			}
		}

		return false;
	}

	public override void Interact(GameObject character)
	{
		base.Interact(character);

		mCharacter = character.GetComponent<Character>();

		if (IsLocked)
		{
			Inventory inv = character.GetComponent<Inventory>();
			// A matching key is used up: the door is unlocked, and the item is removed from the
			// inventory and its GameObject destroyed.
			InventoryItem item = (inv != null) ? inv.GetItem(KeyName) : null;
			if (inv != null && KeyName != null && item != null)
			{
				EventsMenuController.Instance.AddUnlockedEvent(character, item);

				Unlock();
				inv.Remove(item);
				Destroy(item.gameObject);
			}
			else
			{
				EventsMenuController.Instance.AddLockedEvent(character, this);
				PlaySound(IsLockedSound);
			}
		}
		else
		{
			// An unlocked door toggles. When open, it asks to close, which Close ignores if
			// AllowClose is false.
			if (IsOpen)
			{
				Close();
			}
			else
			{
				Open();
			}
		}
	}

	public override bool ShouldDeinteract()
	{
		// The interaction ends as soon as the character's CSDoor state is no longer active.
		if (mCharacter == null || !mCharacter.State<CSDoor>().IsActive())
		{
			return true;
		}

		return false;
	}

	public override CSInteract GetInteractState(Character character)
	{
		return character.State<CSDoor>();
	}

	public override InteractPrompt.PromptType GetPromptType()
	{
		return (IsLocked) ? InteractPrompt.PromptType.Locked : InteractPrompt.PromptType.Door;
	}

	void Awake()
	{
		// Overrides any inspector value, so closing is allowed unless other code changes it later.
		AllowClose = true;
		mAnimation = DMGameObject.FindComponentInChildren<Animation>(gameObject);

		if (mAnimation != null)
		{
			//Add rigidbodys to the animated door colliders
			Collider[] colliders = mAnimation.GetComponentsInChildren<Collider>();
			// Colliders moved by the door animation are given kinematic Rigidbodies if they lack
			// one.
			for (int i = 0; i < colliders.Length; i++)
			{
				if (colliders[i].GetComponent<Rigidbody>() == null)
				{
					Rigidbody rb = colliders[i].gameObject.AddComponent<Rigidbody>();
					rb.isKinematic = true;
				}
			}
		}

		State = States.Closed;
		mRequestedState = State;

		switch (InitialState)
		{
			case States.Closed:
			case States.Closing:
				break;
			case States.Open:
			case States.Opening:
				// An initially open door is requested to open, so the first Update animates it
				// open. This path does not call Open, so volumes and collision are left as they
				// are.
				mRequestedState = States.Opening;
				break;
		}

		if (IsLocked)
		{
			// Clearing the flag first lets Lock pass its guard and send the Locked event.
			IsLocked = false;
			Lock();
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		mCharacter = null;
		mAnimation = null;
		mAnimationState = null;
		mAnimationLast = null;
		mLinkedActivationVolumes.Clear();
		mLinkedActivationVolumes = null;
	}

	void Update()
	{
		mIsFirstUpdate = true;

		// Opening starts only from Closed or Closing, and closing only from Open or Opening.
		if (mRequestedState != State && !IsLocked)
		{
			if (mRequestedState == Door.States.Open || mRequestedState == Door.States.Opening)
			{
				if (State != Door.States.Open && State != Door.States.Opening)
				{
					State = Door.States.Opening;
					PlaySound(OpenSound);
					// The opening clip depends on which side the interacting character stands.
					PlayAnimation(IsCharFacingRight() ? OpenRightAnimation : OpenLeftAnimation, 1);
				}
			}
			else if (mRequestedState == Door.States.Closed || mRequestedState == Door.States.Closing)
			{
				if (State != Door.States.Closed && State != Door.States.Closing)
				{
					State = Door.States.Closing;
					PlaySound(CloseSound);
					// Closing replays the last opening clip backwards, so the door swings shut
					// from the side it opened.
					PlayAnimation(mAnimationLast, -1);
				}
			}
		}

		// Collapses the request to the current state each frame, so a request that could not act,
		// for example while locked, is dropped rather than kept.
		mRequestedState = State;

		switch (State)
		{
			case States.Closed:
			case States.Open:
				{
					//If our owner is not using
					if (IsInteracting)
					{
						if (mCharacter == null || !mCharacter.State<CSDoor>().IsActive())
						{
							Deinteract();
						}
					}
				}
				break;

			case States.Closing:
				{
					//If our animation completed then we are closed
					if (IsAnimationFinished())
					{
						State = States.Closed;
						EndActivation();

						SendPmaEvent(PmaActions.DoorEvent.Events.Closed);

						if (LockAfterUse)
						{
							IsLocked = true;
						}

						if (IsLocked)
						{
							Lock();
						}
					}
				}
				break;

			case States.Opening:
				{
					//If our animation completed then we are open
					if (IsAnimationFinished())
					{
						State = States.Open;

						SendPmaEvent(PmaActions.DoorEvent.Events.Opened);
						// Once open, the door stays interactable only if it may be closed again.
						IsActive = AllowClose;

						if (IsLocked)
						{
							Lock();
						}
					}
				}
				break;
		}
	}

	void PlaySound(AudioSet audioSet)
	{
		// Sound plays only once Update has run at least once.
		if (mIsFirstUpdate && audioSet != null)
		{
			audioSet.Play(gameObject, SoundVolume);
		}
	}

	void PlayAnimation(AnimationClip clip, int direction)
	{
		mAnimationState = null;

		if (mAnimation != null && clip != null)
		{
			mAnimation.CrossFade(clip.name);

			mAnimationState = mAnimation[clip.name];
			mAnimationLast = clip;

			if (mAnimationState != null)
			{
				//Forward
				if (direction > 0)
				{
					mAnimationState.normalizedTime = 0;
					mAnimationState.speed = 1;
				}
				else
				{
					mAnimationState.normalizedTime = 1;
					mAnimationState.speed = -1;
				}
			}
		}
	}

	bool IsAnimationFinished()
	{
		if (mAnimationState != null)
		{
			//If not playing or trying to play in forward direction or trying to play in reverse direction
			return !(mAnimation.IsPlaying(mAnimationState.name) && !(mAnimationState.speed > 0 && mAnimationState.normalizedTime >= 1) && !(mAnimationState.speed < 0 && mAnimationState.normalizedTime <= 0));
		}
		else
		{
			return true;
		}
	}

	bool IsCharFacingRight()
	{
		return IsCharFacingRight(mCharacter);
	}

	void SendPmaEvent(PmaActions.DoorEvent.Events e)
	{
		this.SendPmaEvent<Door>((int)e);
	}

	public enum States
	{
		Closed = 0,
		Closing = 1,
		Open = 2,
		Opening = 3
	}
}
