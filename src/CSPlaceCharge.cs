/*
 * Drives a character through placing a charge at a ChargeLock as a chain of pushed states. Enter
 * picks a target pose and pushes CSAlign, and when that pops, Uncovered starts placing. Placing
 * runs in LateUpdate until the clip stops or an exit is requested. Then the lock is released, any
 * Searchable reports success when the character has a PlayerController, and CSReturn is pushed.
 * Once CSReturn pops, the state completes. The entering and exiting phases run only when their
 * Animations entries are non-empty.
 */
using System;
using static Character;
using static FSM;
using UnityEngine;

public class CSPlaceCharge : CSInteract
{
	#region Nested classes

	public enum Phase
	{
		Align,
		Entering,
		Placing,
		Exiting,
		Return,
	}

	[Serializable]
	public class Config
	{
		public Vector3 TargetOffset = new Vector3(0.0f, 0.0f, 0.5f);
	}

	#endregion

	private Config mConfig;

	private Phase mPhase;

	private ChargeLock mChargeLock;

	private Vector3 mTargetPos;
	private Quaternion mTargetRot;

	// Entering, placing and exiting animations
	private static string[] Animations = new string[]
	{
		string.Empty,
		"place_charge_safe",
		string.Empty,
	};

	public Phase CurrentPhase
	{
		get { return mPhase; }
	}

	public CSPlaceCharge(CharacterFSM fsm, Character Character, Config config) : base(fsm, Character)
	{
		mConfig = config;
	}

	public override void Activate(Interactable i)
	{
		// Enter reads this lock without a null check, so the interactable passed here must carry a
		// ChargeLock.
		mChargeLock = i.GetComponent<ChargeLock>();
		base.Activate(i);
	}

	public override bool IsExiting()
	{
		return (mPhase == Phase.Exiting || mPhase == Phase.Return);
	}

	protected override void Enter(FSMState PreviousState)
	{
		this.OverrideSnapToMovementPlane(false);
		mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;

		if (mChargeLock.SearchAlign != null)
		{
            mTargetPos = mChargeLock.SearchAlign.position;
			mTargetRot = mChargeLock.SearchAlign.rotation;
		}
		else
		{
			// Without an align marker, the target is the lock's nearest point on the movement
			// plane at the character's own height, shifted by TargetOffset turned from +z onto the
			// plane normal; the default (0, 0, 0.5) becomes half a unit along the normal.
			mTargetPos = mCharacterAnim.GetNearestPointOnMovementPlane(mChargeLock.transform.position);
			mTargetPos.y = mCharacter.transform.position.y;
			mTargetPos += Quaternion.FromToRotation(Vector3.forward, mCharacterAnim.MovementPlane.normal) * mConfig.TargetOffset;
				
			// The target rotation looks along the plane normal, the same axis the offset was
			// pushed along.
			mTargetRot = Quaternion.LookRotation(mCharacterAnim.MovementPlane.normal);
		}

		mPhase = Phase.Align;

		mIsExitRequested = false;
		
		State<CSAlign>().Push(mTargetPos, mTargetRot, false);
	}

	protected override void Uncovered(FSMState PoppedState)
	{
		switch (mPhase)
		{
			case Phase.Align:
			{
				// Animations[0] is empty, so an Align pop goes straight to StartPlacing and the
				// Entering phase is never reached.
				if (Animations[0].Length > 0)
				{
					mCharacterAnim.Play(Animations[0]);
					mPhase = Phase.Entering;
				}
				else
				{
					StartPlacing();
				}
				break;
			}
			
			case Phase.Return:
			{
				SetComplete();
				break;
			}
		}
	}
	
	public override void Update()
	{
	}
	
	public override void LateUpdate()
	{
		switch (mPhase)
		{
			case Phase.Entering:
			{
				if (!mCharacterAnim.IsPlaying())
				{
					StartPlacing();
				}
				break;
			}
			
			case Phase.Placing:
			{
				// An exit request cuts the placing clip short; either way the lock is released
				// before leaving the phase.
				if (mIsExitRequested || !mCharacterAnim.IsPlaying())
				{					
					mChargeLock.Deinteract();
					
					if (Animations[2].Length > 0)
					{
						mCharacterAnim.Play(Animations[2]);
						mPhase = Phase.Exiting;
					}
					else
					{
						FinishSearch();
					}
				}
				break;
			}
			
			case Phase.Exiting:
			{
				if (mCharacterAnim.IsFinished())
				{
					FinishSearch();
				}
				break;
			}
			
			case Phase.Return:
			{
				break;
			}
		}
	}

	private void StartPlacing()
	{
		mChargeLock.Interact(mCharacter.gameObject);

		// If the lock did not accept the interaction, the placing clip is skipped and the
		// character goes straight back to the plane.
		if (mChargeLock.IsInteracting)
		{
			mPhase = Phase.Placing;
			mCharacterAnim.Play(Animations[1]);
		}
		else
		{
			mPhase = Phase.Return;
			State<CSReturn>().Push();
		}
	}
	
	private void FinishSearch()
	{
		Searchable interactable = InteractableObject.GetComponent<Searchable>();
		PlayerController player = mCharacter.GetComponent<PlayerController>();
		if (interactable != null && player != null)
		{
			interactable.SearchSuccess(mCharacter.gameObject);
		}
		
		State<CSReturn>().Push();
		mPhase = Phase.Return;
	}

	protected override void Exit(FSMState NewState)
	{
		mCharacterAnim.Mode = RootMotionMode.MovementZ;
		this.ResetSnapToMovementPlane();
	}
}
