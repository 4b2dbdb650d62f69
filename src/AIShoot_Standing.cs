/*
 * Drives an AI that fires at its target from an open standing or kneeling aim, without cover.
 * Enter turns the aim state toward the target, rolls a random pose, raises the alert to Attacking
 * and points navigation at the target. Update keeps the navigation destination near the target,
 * requests AIAdvance when the manager and a reachable path allow it, and steps through the aim
 * phases, starting or stopping the firing pattern and re-rolling the pose on a timer. When the
 * target is lost or the gun is empty, it leaves through the aim state's Exit phase and hands over
 * to AIIdle or AIShoot once that exit completes and recoil has ended.
 */
using UnityEngine;

public class AIShoot_Standing : AIShootBase
{
	/// <summary>
	/// Time.time after which Update in the Aim phase calls PickPose again to re-roll standing
	/// versus kneeling.
	/// </summary>
	private float mNextPoseTime;

	private CSStandAim mCSStandAim;

	public AIShoot_Standing(AIController.AIFSM fsm, Character Character, AIController Controller, AIShootBase.ShootStateData ShootData)
		: base(fsm, Character, Controller)
	{
		mData = ShootData;
	}

	protected override void Enter(FSM.FSMState PreviousState)
	{
		base.Enter(PreviousState);
		mCSStandAim = mCharacter.State<CSStandAim>();
		mCSStandAim.Activate();
		mCSStandAim.FacingDirection = mAIController.Target.transform.position - mCharacter.transform.position;
		PickPose();
		mAIController.AlertState = AIController.AlertStates.Attacking;
		mAIController.WarnOtherAI();
		mAIController.NavigationAgent.Destination = Target.transform.position;
	}

	protected override void Exit(FSM.FSMState NewState)
	{
		base.Exit(NewState);
		// Leaves the aim state in the standing pose, so a kneeling pose does not remain after this
		// AI state ends.
		mCSStandAim.Pose = CSStandAim.AimPose.Standing;
	}

	private void PickPose()
	{
		// Kneels with probability KneelChance; for example, 0.3 kneels when the draw falls below
		// 0.3.
		bool kneel = UnityEngine.Random.Range(0f, 1f) < ShootConfig.KneelChance;
		mCSStandAim.Pose = ((!kneel) ? CSStandAim.AimPose.Standing : CSStandAim.AimPose.Kneeling);
		mNextPoseTime = Time.time + UnityEngine.Random.Range(ShootConfig.PoseTimeMin, ShootConfig.PoseTimeMax);
	}

	public override void Update()
	{
		if (mAIController.Target == null)
		{
			mCSStandAim.RequestedPhase = CSStandAim.Phase.Exit;
			if (mCSStandAim.IsComplete() && !mCSStandAim.IsRecoiling)
			{
				State<AIIdle>().Activate();
			}
		}
		else
		{
			SuppressTargetInOpen();
			// Rewrites the destination only when the target has moved more than the threshold away
			// from it, not on every small move.
			if (UnityEngine.Vector3.Distance(mAIController.NavigationAgent.Destination, Target.transform.position) > mCharacter.MovementConfig.DestinationChangeThreshold)
			{
				mAIController.NavigationAgent.Destination = Target.transform.position;
			}
			if (AIManager.Instance.RequestPermissionToAdvance() && mAIController.NavigationAgent.IsPathReady && !mAIController.NavigationAgent.IsInaccessible && !mCSStandAim.IsRecoiling)
			{
				State<AIAdvance>().Requested = true;
			}
			switch (mCSStandAim.CurrentPhase)
			{
			case CSStandAim.Phase.Enter:
				break;
			case CSStandAim.Phase.Aim:
			{
				UnityEngine.Vector3 toTarget = mAIController.Target.transform.position - mCharacter.transform.position;
				bool outOfAmmo = mWeaponSet.SelectedGun != null && mWeaponSet.SelectedGun.CurrentAmmo == 0;
				// If the absolute angle to the target is more than 15, this frame requests a Turn
				// toward the current offset instead of handling firing.
				if (UnityEngine.Mathf.Abs(mCharacterAnim.AngleToTarget(toTarget)) > 15f)
				{
					mCSStandAim.RequestedPhase = CSStandAim.Phase.Turn;
					mCSStandAim.FacingDirection = toTarget;
				}
				else if (!mData.AIFiringPattern.IsShooting && !mCSStandAim.IsRecoiling && outOfAmmo)
				{
					mData.AIFiringPattern.StopPattern();
					// An empty gun while standing hands straight to AIShoot; while kneeling it
					// first requests Exit, and the Exit case activates AIShoot once that phase
					// completes.
					if (mCSStandAim.Pose == CSStandAim.AimPose.Standing)
					{
						State<AIShoot>().Activate();
					}
					else
					{
						mCSStandAim.RequestedPhase = CSStandAim.Phase.Exit;
					}
				}
				else if (!mData.AIFiringPattern.IsActive)
				{
					mData.AIFiringPattern.StartPattern();
				}
				if (Time.time > mNextPoseTime)
				{
					PickPose();
				}
				break;
			}
			case CSStandAim.Phase.Turn:
				break;
			case CSStandAim.Phase.Exit:
				if (mCSStandAim.IsComplete() && !mCSStandAim.IsRecoiling)
				{
					State<AIShoot>().Activate();
				}
				break;
			}
		}
	}
}
