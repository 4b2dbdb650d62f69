using System;
using UnityEngine;

/// <summary>
/// Health and armour of a character or a destructible object. Damage goes through ReceiveDamage
/// (weapons, bullets, blasts, moves), which raises DamageEvent for every hit it accepts and
/// DeathEvent for the hit that takes health to zero. Die kills outright.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Damage/Health")]
public class Health : MonoBehaviour
{
	/// <summary>
	/// One hit, as the listeners of DamageEvent and DeathEvent see it.
	/// </summary>
	public class DamageEventArgs : EventArgs
	{
		/// <summary> Health the hit took (after modifiers and armour). </summary>
		public float Amount;
		/// <summary> The damage dealt; never null. </summary>
		public DamageInfo Damage;
		/// <summary> The body region hit, or null. </summary>
		public DamageTargets.TargetData DamageTarget;
		public bool HeadShot;
		/// <summary> True for the hit that takes health to zero. </summary>
		public bool WillKill;
		/// <summary> The character behind the hit. </summary>
		public GameObject Instigator;
		/// <summary> The weapon, bullet or object that dealt it. </summary>
		public GameObject Source;
		public Vector3 Origin;
		public Vector3 Position;
	}

	public delegate void DamageEventHandler(object sender, DamageEventArgs e);
	public delegate void DeathEventHandler(object sender, DamageEventArgs e);

	/// <summary>
	/// How much of one damage type gets through (1 = all, 0 = none, e.g. an armoured camera
	/// against bullets).
	/// </summary>
	[Serializable]
	public class ArmorMultiplier
	{
		public DamageInfo.DamageTypes DamType;
		public float Multiplier = 1.0f;
	}

	public event DamageEventHandler DamageEvent;
	public event DeathEventHandler DeathEvent;

	/// <summary> Health at creation; 0 or less starts at MaxHealth. </summary>
	public float InitialHealth = 100.0f;
	public float MaxHealth = 100.0f;

	/// <summary> Armour at creation. Armour soaks up damage before health, except armour-piercing bullets. </summary>
	public float InitialArmor = 0.0f;
	public float MaxArmor = 0.0f;

	/// <summary> Number of bars the HUD splits the health into (0: one continuous bar). </summary>
	public int HealthBars = 0;

	/// <summary> Damage types this object resists; types not listed get through whole. </summary>
	public ArmorMultiplier[] ArmorMultipliers;

	private float mArmor;
	private float mDamageMultiplier = 1.0f;
	private float mOxygen;
	private bool mGainedHealth;
	private bool mFullHealthWhenSearched;

	public float CurrentHealth { get; private set; }

	/// <summary> Damage taken since creation (for the death animation). </summary>
	public float AccumulatedDamage { get; private set; }

	/// <summary> The last hit accepted, or null. </summary>
	public DamageEventArgs LastDamageEvent { get; private set; }

	/// <summary> Time of the last hit that took health, 0 if none. </summary>
	public float LastDamageTime { get; private set; }

	public bool IsInvulnerable { get; private set; }

	/// <summary> Explosions the flak jacket skill still absorbs whole. </summary>
	public int FlakJacketCount { get; set; }

	public float CurrentHealthPercent
	{
		get { return MaxHealth > 0.0f ? Mathf.Clamp01(CurrentHealth / MaxHealth) : 0.0f; }
	}

	/// <summary> Bars that are full. Example: 3 bars of 100 health at 50 gives 1. </summary>
	public int CurrentFullHealthBars
	{
		get
		{
			if (HealthBars <= 0)
			{
				return 0;
			}
			return Mathf.Min(Mathf.FloorToInt(CurrentHealthPercent * HealthBars), HealthBars);
		}
	}

	/// <summary> How full the first bar that is not full is. Example: 3 bars at 50% gives 0.5. </summary>
	public float CurrentHealthBarPercent
	{
		get
		{
			if (HealthBars <= 0)
			{
				return CurrentHealthPercent;
			}
			float bars = CurrentHealthPercent * HealthBars;
			return bars - Mathf.Floor(bars);
		}
	}

	/// <summary> True once after health went up (read by the HUD, which then animates the rise). </summary>
	public bool GainedHealth
	{
		get
		{
			bool gained = mGainedHealth;
			mGainedHealth = false;
			return gained;
		}
	}

	/// <summary> True once after a search found health the character could not take (already full). </summary>
	public bool FullHealthWhenSearched
	{
		get
		{
			bool full = mFullHealthWhenSearched;
			mFullHealthWhenSearched = false;
			return full;
		}
	}

	void Awake()
	{
		OnCreated();
	}

	void Start()
	{
		// Spawners set InitialHealth after Awake; an object not yet hit starts from those values.
		if (AccumulatedDamage == 0.0f && LastDamageEvent == null)
		{
			OnCreated();
		}
	}

	void OnSpawned()
	{
		OnCreated();
	}

	/// <summary>
	/// Back to the initial health and armour, with no damage taken.
	/// </summary>
	public void OnCreated()
	{
		CurrentHealth = InitialHealth > 0.0f ? Mathf.Min(InitialHealth, MaxHealth) : MaxHealth;
		mArmor = Mathf.Max(InitialArmor, 0.0f);
		AccumulatedDamage = 0.0f;
		LastDamageEvent = null;
		LastDamageTime = 0.0f;
		mGainedHealth = false;
		mFullHealthWhenSearched = false;
	}

	/// <summary>
	/// Share of a damage type that gets through this object's resistances.
	/// </summary>
	public float GetArmorMult(DamageInfo.DamageTypes type)
	{
		if (ArmorMultipliers != null)
		{
			foreach (ArmorMultiplier armor in ArmorMultipliers)
			{
				if (armor.DamType == type)
				{
					return armor.Multiplier;
				}
			}
		}
		return 1.0f;
	}

	public float ReceiveDamage(DamageInfo damage, GameObject instigator)
	{
		Vector3 origin = instigator != null ? instigator.transform.position : transform.position;
		return ReceiveDamage(damage, instigator, instigator, origin, transform.position, null, 1.0f);
	}

	/// <summary>
	/// Applies one damage entry: scaled by damageModifier, the region's modifier, the resistance
	/// to its type and the damage multiplier; armour soaks up what it can (not against
	/// armour-piercing bullets), the rest comes off health. Raises DamageEvent, and DeathEvent when
	/// health reaches zero. Nothing happens to an invulnerable or dead object.
	/// </summary>
	/// <returns>Health taken.</returns>
	public float ReceiveDamage(DamageInfo damage, GameObject instigator, GameObject source, Vector3 origin, Vector3 position,
		DamageTargets.TargetData target, float damageModifier)
	{
		if (damage == null || IsInvulnerable || CurrentHealth <= 0.0f)
		{
			return 0.0f;
		}

		float amount = damage.DamAmount * damageModifier;
		bool headShot = false;
		if (target != null)
		{
			amount *= target.DamageModifier;
			headShot = target.IsHeadShot && (!target.IsProtectedByHelmet || damage.DamType == DamageInfo.DamageTypes.BulletArmorPiercing);
		}
		amount *= GetArmorMult(damage.DamType) * mDamageMultiplier;

		if (damage.DamType == DamageInfo.DamageTypes.Explosion && FlakJacketCount > 0 && amount > 0.0f)
		{
			FlakJacketCount--;
			amount = 0.0f;
		}

		if (mArmor > 0.0f && amount > 0.0f && damage.DamType != DamageInfo.DamageTypes.BulletArmorPiercing)
		{
			float absorbed = Mathf.Min(mArmor, amount);
			mArmor -= absorbed;
			amount -= absorbed;
		}

		amount = Mathf.Clamp(amount, 0.0f, CurrentHealth);
		bool willKill = amount > 0.0f && CurrentHealth - amount <= 0.0f;

		DamageEventArgs args = new DamageEventArgs();
		args.Amount = amount;
		args.Damage = damage;
		args.DamageTarget = target;
		args.HeadShot = headShot;
		args.WillKill = willKill;
		args.Instigator = instigator;
		args.Source = source;
		args.Origin = origin;
		args.Position = position;

		LastDamageEvent = args;
		if (amount > 0.0f)
		{
			LastDamageTime = Time.time;
		}
		AccumulatedDamage += amount;
		CurrentHealth = willKill ? 0.0f : CurrentHealth - amount;

		if (DamageEvent != null)
		{
			DamageEvent(this, args);
		}
		if (willKill && DeathEvent != null)
		{
			DeathEvent(this, args);
		}
		return amount;
	}

	public void Die(GameObject instigator)
	{
		Die(instigator, DamageInfo.DamageTypes.Default);
	}

	/// <summary>
	/// Kills outright (invulnerability does not stop it) and raises DeathEvent with a hit of the
	/// given type worth the health that was left.
	/// </summary>
	public void Die(GameObject instigator, DamageInfo.DamageTypes type)
	{
		if (CurrentHealth <= 0.0f)
		{
			return;
		}

		DamageEventArgs args = new DamageEventArgs();
		args.Amount = CurrentHealth;
		args.Damage = new DamageInfo(type, CurrentHealth);
		args.WillKill = true;
		args.Instigator = instigator;
		args.Source = instigator;
		args.Origin = instigator != null ? instigator.transform.position : transform.position;
		args.Position = transform.position;

		LastDamageEvent = args;
		LastDamageTime = Time.time;
		AccumulatedDamage += CurrentHealth;
		CurrentHealth = 0.0f;

		if (DeathEvent != null)
		{
			DeathEvent(this, args);
		}
	}

	/// <summary>
	/// Adds health, up to MaxHealth (a negative amount takes it away, down to zero).
	/// </summary>
	public void Heal(float amount)
	{
		float before = CurrentHealth;
		CurrentHealth = Mathf.Clamp(CurrentHealth + amount, 0.0f, MaxHealth);
		if (CurrentHealth > before)
		{
			mGainedHealth = true;
		}
	}

	/// <summary>
	/// A search found health the character could not take; the HUD shows that health is full.
	/// </summary>
	public void CantHeal()
	{
		mFullHealthWhenSearched = true;
	}

	public void AddOxygen(float amount)
	{
		mOxygen += amount;
	}

	public void SetInvulnerable(bool invulnerable)
	{
		IsInvulnerable = invulnerable;
	}

	/// <summary>
	/// Scales maximum and current health (and the initial health a respawn starts from).
	/// </summary>
	public void ModifyHealth(float multiplier)
	{
		InitialHealth *= multiplier;
		MaxHealth *= multiplier;
		CurrentHealth *= multiplier;
	}

	/// <summary>
	/// Adds armour (to the initial a respawn starts from, the maximum and the current amount).
	/// </summary>
	public void ModifyArmor(float change)
	{
		InitialArmor = Mathf.Max(InitialArmor + change, 0.0f);
		MaxArmor = Mathf.Max(MaxArmor + change, 0.0f);
		mArmor = Mathf.Max(mArmor + change, 0.0f);
	}

	/// <summary>
	/// Scales the damage this object takes from now on.
	/// </summary>
	public void ModifyDamageMultiplier(float multiplier)
	{
		mDamageMultiplier *= multiplier;
	}

	/// <summary>
	/// True when every Health under root (root included) is dead.
	/// </summary>
	public static bool AreAllChildrenDead(GameObject root)
	{
		foreach (Health health in root.GetComponentsInChildren<Health>())
		{
			if (health.CurrentHealth > 0.0f)
			{
				return false;
			}
		}
		return true;
	}
}
