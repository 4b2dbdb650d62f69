/*
 * Runs an AI's fight from a cover object (a Vestibule): choose one, run to it, enter it, fire from
 * inside, and now and then move to a different one. Enter chooses a vestibule if none is stored in
 * the shared mData, points navigation at it, raises the alert and turns off
 * snap-to-movement-plane, which Exit restores unless the character is dying. Each Update drops a
 * vestibule owned by another character, may pick a new one on a throttled check, calls
 * TryGrenadeThrow, and then leaves cover, moves toward the vestibule, switches sides when the
 * target is behind the sync point, or starts firing once inside. With no target it ends in AIIdle,
 * and with no vestibule outside cover it ends in AIShoot.
 */
using UnityEngine;

public class AIShoot_Vestibule : AIShootBase
{
	private bool mWasSnapToMovementPlane;

	/// <summary>
	/// Time.time of the last entry into a vestibule; 0 means the current choice has not been
	/// entered yet, and that value blocks the cover-advance check.
	/// </summary>
	private float mLastVestibuleEnterTime;

	private float mLastCoverAdvanceCheckTime;

	/// <summary>
	/// Distance to the navigation target at the previous check, used to enter once the approach
	/// stops getting closer.
	/// </summary>
	private float mPrevDistanceToVestibule;

	/// <summary>
	/// Minimum number of seconds between two cover-advance checks.
	/// </summary>
	private float mMinTimeBetweenCoverAdvanceCheck = 1f;

	public AIShoot_Vestibule(AIController.AIFSM fsm, Character Character, AIController Controller, AIShootBase.ShootStateData ShootData)
		: base(fsm, Character, Controller)
	{
		mData = ShootData;
	}

	protected override void Enter(FSM.FSMState PreviousState)
	{
		base.Enter(PreviousState);
		if (mData.CoverVestibule == null)
		{
			SelectNewVestibule();
		}
		if (mData.CoverVestibule != null && mAIController.Target != null)
		{
			UnityEngine.Vector3 navigationTarget = mData.CoverVestibule.GetAINavigationTarget(mAIController.Target);
			mAIController.NavigationAgent.Destination = navigationTarget;
			mPrevDistanceToVestibule = UnityEngine.Vector3.Distance(mCharacter.transform.position, navigationTarget);
		}
		else
		{
			// float.MaxValue makes the first distance checked inside the volume always smaller, so
			// that first check enters only within SyncDistance.
			mPrevDistanceToVestibule = float.MaxValue;
		}
		mAIController.AlertState = AIController.AlertStates.Attacking;
		mAIController.WarnOtherAI();
		mWasSnapToMovementPlane = mCharacterAnim.IsSnapToMovementPlane;
		mCharacterAnim.IsSnapToMovementPlane = false;
		mLastVestibuleEnterTime = 0f;
	}

	public override void Update()
	{
		if (mAIController.Target == null)
		{
			mData.AIFiringPattern.StopPattern();
			if (mData.CSVestibule.IsActive())
			{
				mData.CSVestibule.RequestedAction = CSVestibuleBase.Action.Exit;
			}
			// Checked again after requesting Exit, so AIIdle activates only once the vestibule
			// state has actually ended, which may be on a later frame.
			if (!mData.CSVestibule.IsActive())
			{
				State<AIIdle>().Activate();
			}
			return;
		}
		SuppressTargetInOpen();
		// A vestibule owned by another character is released, so this AI stops pursuing it.
		if (mData.CoverVestibule != null && mData.CoverVestibule.Owner != null && mData.CoverVestibule.Owner != mCharacter)
		{
			mData.CoverVestibule = null;
		}
		UnityEngine.Vector3 toTarget = mAIController.Target.transform.position - mCharacter.transform.position;
		Transform syncPoint = null;
		if (mData.CoverVestibule != null)
		{
			// A nonzero CurrentFacing uses FaceRightSync and zero uses FaceLeftSync.
			syncPoint = ((mData.CSVestibule.CurrentFacing != 0) ? mData.CoverVestibule.FaceRightSync : mData.CoverVestibule.FaceLeftSync);
		}
		bool isShooting = mData.AIFiringPattern != null && mData.AIFiringPattern.IsShooting;
		// All of these must hold: manager permission, more than 1 s since the last check, the
		// current vestibule already entered, a positive PickNewVestibuleTime that has passed since
		// entering, and no burst in progress. For example, entering at t=20 with
		// PickNewVestibuleTime 8 allows checks after t=28.
		if (AIManager.Instance.RequestPermissionToCoverAdvance() && Time.time - mLastCoverAdvanceCheckTime > mMinTimeBetweenCoverAdvanceCheck && mLastVestibuleEnterTime != 0f && mAIController.VestibuleConfig.PickNewVestibuleTime > 0f && Time.time - mLastVestibuleEnterTime > mAIController.VestibuleConfig.PickNewVestibuleTime && !isShooting)
		{
			mLastCoverAdvanceCheckTime = Time.time;
			if (SelectNewVestibule())
			{
				AIManager.Instance.ReportCoverAdvance();
				// Resetting to 0 blocks further advance checks until the new vestibule is entered.
				mLastVestibuleEnterTime = 0f;
				if (mData.AIFiringPattern != null)
				{
					mData.AIFiringPattern.StopPattern();
				}
				UnityEngine.Vector3 navigationTarget = mData.CoverVestibule.GetAINavigationTarget(mAIController.Target);
				mAIController.NavigationAgent.Destination = navigationTarget;
				mPrevDistanceToVestibule = UnityEngine.Vector3.Distance(mCharacter.transform.position, navigationTarget);
			}
			else if (mData.CSVestibule.IsActive() && mAIController.NavigationAgent.IsPathReady && !mAIController.NavigationAgent.IsInaccessible && AIManager.Instance.RequestPermissionToAdvance())
			{
				State<AIAdvance>().Requested = true;
			}
		}
		bool atLedge = IsAtLedge();
		if (!isShooting && TryGrenadeThrow())
		{
			return;
		}
		// Outside cover, standing at a ledge or having no vestibule hands control to plain
		// AIShoot.
		if (!mData.CSVestibule.IsActive())
		{
			if (atLedge || mData.CoverVestibule == null)
			{
				State<AIShoot>().Activate();
				return;
			}
		}
		if (mData.CoverVestibule == null)
		{
			if (mData.CSVestibule != null && mData.CSVestibule.IsActive())
			{
				mData.CSVestibule.RequestedAction = CSVestibuleBase.Action.Exit;
			}
			mData.AIFiringPattern.StopPattern();
		}
		else if (!mData.CSVestibule.IsActive() || mData.CSVestibule.VestibuleObject != mData.CoverVestibule)
		{
			UpdateMovingToVestibule();
		}
		else if (mData.CoverVestibule != null && mData.CSVestibule.IsActive() && UnityEngine.Vector3.Dot(syncPoint.forward, toTarget) < 0f)
		{
			if (mData.CSVestibule.CanSwitch)
			{
				mData.CSVestibule.RequestedAction = ((mData.CSVestibule.CurrentFacing == Vestibule.Side.Right) ? CSVestibuleBase.Action.SwitchLeft : CSVestibuleBase.Action.SwitchRight);
			}
			else
			{
				mData.CSVestibule.RequestedAction = CSVestibuleBase.Action.Exit;
				mData.CoverVestibule = null;
				mData.AIFiringPattern.StopPattern();
			}
		}
		else if (mData.CSVestibule.IsActive() && mData.CSVestibule.CurrentPhase == CSVestibuleBase.Phase.Inside && !mData.AIFiringPattern.IsActive)
		{
			mData.AIFiringPattern.StartPattern();
			// Once firing from inside, the navigation destination moves from the vestibule to the
			// target.
			if (mAIController.NavigationAgent.Destination != Target.transform.position)
			{
				mAIController.NavigationAgent.Destination = Target.transform.position;
			}
		}
	}

	/// <summary>
	/// Moves the character toward the chosen vestibule's navigation target and enters it when close
	/// enough.
	/// </summary>
	private void UpdateMovingToVestibule()
	{
		UnityEngine.Vector3 navigationTarget = mData.CoverVestibule.GetAINavigationTarget(mAIController.Target);
		if (mCharacter.InteractionVolumes.Contains(mData.CoverVestibule.GetComponent<InteractionVolume>()))
		{
			float distance = UnityEngine.Vector3.Distance(mCharacter.transform.position, navigationTarget);
			// Inside the vestibule's interaction volume, it enters once the distance stops
			// shrinking (for example 0.8 followed by 0.8) or drops below SyncDistance.
			if (distance >= mPrevDistanceToVestibule || distance < mAIController.VestibuleConfig.SyncDistance)
			{
				mData.CSVestibule.Activate(mData.CoverVestibule);
				mLastVestibuleEnterTime = Time.time;
			}
			mPrevDistanceToVestibule = distance;
		}
		else if (mData.CSVestibule.IsActive())
		{
			// Still in another vestibule: once a path exists it runs toward the new target. If the
			// target is unreachable, the occupied vestibule becomes the chosen one.
			if (mAIController.NavigationAgent.IsPathReady)
			{
				if (mAIController.NavigationAgent.IsInaccessible)
				{
					if (mData.CSVestibule.IsActive())
					{
						mData.CoverVestibule = mData.CSVestibule.VestibuleObject;
					}
					else
					{
						SetComplete();
					}
				}
				else
				{
					mData.CSMovement.Activate();
					mData.CSMovement.MoveType = CSMovement.MoveTypes.Run;
					mData.CSMovement.Destination = navigationTarget;
				}
			}
			else if (mAIController.NavigationAgent.Destination != navigationTarget)
			{
				mAIController.NavigationAgent.Destination = navigationTarget;
			}
		}
		else
		{
			// Out of cover: it runs to the target and completes this state if the path turns out
			// to be inaccessible.
			if (!mData.CSMovement.IsActive())
			{
				mData.CSMovement.Activate();
			}
			mData.CSMovement.MoveType = CSMovement.MoveTypes.Run;
			mData.CSMovement.Destination = navigationTarget;
			if (mAIController.NavigationAgent.IsPathReady && mAIController.NavigationAgent.IsInaccessible)
			{
				SetComplete();
			}
		}
	}

	private bool SelectNewVestibule()
	{
		// With UseCoverChance at 0 or below, no search runs and the choice is cleared. The method
		// returns true only when a different vestibule that is not null was chosen.
		Vestibule newVestibule = ((mAIController.ShootConfig.UseCoverChance > 0f) ? FindVestibule() : null);
		if (newVestibule != mData.CoverVestibule)
		{
			mData.CoverVestibule = newVestibule;
			return mData.CoverVestibule != null;
		}
		return false;
	}

	protected override void Exit(FSM.FSMState NewState)
	{
		base.Exit(NewState);
		// The saved snap setting is not restored while the character is dying.
		if (!mCharacter.State<CSDying>().IsActive())
		{
			mCharacterAnim.IsSnapToMovementPlane = mWasSnapToMovementPlane;
		}
	}
}
