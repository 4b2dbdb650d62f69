/*
 * Decides when an AI throws a grenade and starts the throw. ShouldActivate requires grenade
 * permission and ammo, enough time spent attacking, an expired cooldown, the manager's approval, a
 * target that has sat in cover long enough, a throwable item in the inventory and a distance
 * outside every blast radius. Enter spends one grenade, moves the item out of the inventory,
 * activates it and pushes CSThrow at the target's position. Update completes the state once
 * CSThrow ends, and damage taken during the throw triggers a hit reaction.
 */
using System;
using UnityEngine;

public class AIThrowProjectile : AIController.AIFSM.AIState
{
	[Serializable]
	public class Config
	{
		public float TargetCoverDelayTillThrowMin = 10f;

		public float TargetCoverDelayTillThrowMax = 15f;

		public float DelayTillNextThrowMin = 10f;

		public float DelayTillNextThrowMax = 10f;
	}

	private Config mConfig;

	/// <summary>
	/// Starts at -1000 so the first throw is never blocked by the cooldown.
	/// </summary>
	private float lastThrowTime = -1000f;

	private float TargetCoverDelayTillThrow;

	private float DelayTillNextThrow;

	private float MinAttackingTime;

	public AIThrowProjectile(AIController.AIFSM fsm, Character Character, AIController Controller, Config config)
		: base(fsm, Character, Controller)
	{
		if (config == null)
		{
			throw new ArgumentNullException("config");
		}
		mConfig = config;
		Health health = Character.GetComponent<Health>();
		if (health != null)
		{
			health.DamageEvent += DamageEventHandler;
		}
		// Delays are rolled once per instance, and MinAttackingTime reuses the cover delay. With
		// 12 s, the target must have been in cover for 12 s and the AI attacking for 12 s.
		TargetCoverDelayTillThrow = UnityEngine.Random.Range(mConfig.TargetCoverDelayTillThrowMin, mConfig.TargetCoverDelayTillThrowMax);
		MinAttackingTime = TargetCoverDelayTillThrow;
		DelayTillNextThrow = UnityEngine.Random.Range(mConfig.DelayTillNextThrowMin, mConfig.DelayTillNextThrowMax);
	}

	public override bool ShouldActivate()
	{
		if (IsActive())
		{
			// While active, this state stays active for as long as CSThrow is active.
			return mCharacter.State<CSThrow>().IsActive();
		}
		if (!mAIController.CanThrowGrenades)
		{
			return false;
		}
		if (mCharacter.AmmoStore.GetAmmoCount(AmmoTypes.Grenade) == 0)
		{
			return false;
		}
		if (mAIController.AlertState != AIController.AlertStates.Attacking || Time.time - mAIController.LastAlertStateChangedTime < MinAttackingTime)
		{
			return false;
		}
		if (lastThrowTime + DelayTillNextThrow > Time.time)
		{
			return false;
		}
		// With no AIManager instance, no permission is needed.
		if (AIManager.Instance != null && !AIManager.Instance.RequestPermissionToThrowGrenade())
		{
			return false;
		}
		if (mAIController.Target == null)
		{
			return false;
		}
		Character targetCharacter = ((!(mAIController.Target != null)) ? null : mAIController.Target.GetComponent<Character>());
		// A target without a Character component skips the cover checks.
		if (targetCharacter != null)
		{
			CSVestibule targetCover = targetCharacter.State<CSVestibule>();
			if (!targetCover.IsActive())
			{
				return false;
			}
			// Example: the target entered cover at t=50 with a 12 s delay, so throws are allowed
			// from t=62.
			if (targetCover.LastCoverEnterTime > Time.time - TargetCoverDelayTillThrow)
			{
				return false;
			}
		}
		InventoryItem throwable = GetFirstThrowable();
		if (throwable == null)
		{
			return false;
		}
		Bullet bullet = throwable.GetComponent<Bullet>();
		if (bullet != null)
		{
			float distance = mAIController.DistanceToTarget;
			foreach (DamageInfo item in bullet.Damage)
			{
				// Any damage entry whose radius is larger than the current distance blocks the
				// throw; for example, distance 4 against radius 6.
				if (distance < item.DamRadius)
				{
					return false;
				}
			}
		}
		return true;
	}

	protected override void Enter(FSM.FSMState PreviousState)
	{
		InventoryItem throwable = GetFirstThrowable();
		Vector3 targetPosition = mAIController.Target.transform.position;
		// The throw happens only if exactly one grenade was actually removed from the ammo store.
		if (throwable != null && mCharacter.AmmoStore.RemoveAmmo(AmmoTypes.Grenade, 1) == 1)
		{
			GameObject throwableObject = throwable.gameObject;
			Inventory inventory = mCharacter.GetComponent<Inventory>();
			if (inventory != null && throwableObject != null)
			{
				inventory.Remove(throwable);
			}
			throwableObject.SetActive(true);
			mCharacter.State<CSThrow>().Push(throwableObject, targetPosition);
			lastThrowTime = Time.time;
			if (AIManager.Instance != null)
			{
				AIManager.Instance.ReportGrenadeThrow();
			}
			HelpEventsModel.Show(HelpEvents.EnemyGrenade);
		}
	}

	private void DamageEventHandler(object sender, Health.DamageEventArgs e)
	{
		if (IsActive())
		{
			mCharacter.State<CSHitReaction>().Activate();
		}
	}

	private bool HasThrowable()
	{
		return GetFirstThrowable() != null;
	}

	/// <summary>
	/// Returns the first inventory item that has a Throwable component, or null.
	/// </summary>
	private InventoryItem GetFirstThrowable()
	{
		Inventory inventory = mCharacter.GetComponent<Inventory>();
		if (inventory != null)
		{
			foreach (InventoryItem item in inventory)
			{
				if (item != null)
				{
					Throwable throwableComponent = item.gameObject.GetComponent<Throwable>();
					if (throwableComponent != null)
					{
						return item;
					}
				}
			}
		}
		return null;
	}

	public override void Update()
	{
		if (!mCharacter.State<CSThrow>().IsActive())
		{
			SetComplete();
		}
	}
}
