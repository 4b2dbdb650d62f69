using System;

/// <summary>
/// One kind of damage a weapon, bullet, trap or move deals: its type, amount, the force it pushes
/// ragdolls with and the radius it reaches (0 for a direct hit).
/// </summary>
[Serializable]
public class DamageInfo
{
	public enum DamageTypes
	{
		Default,
		Bullet,
		BulletArmorPiercing,
		Explosion,
		Melee,
		Tranquilizer
	}

	public DamageTypes DamType = DamageTypes.Default;

	public float DamAmount;

	public float DamForce;

	public float DamRadius;

	/// <summary> A bullet's damage falls off over DamRadius from the hit point instead of being dealt whole. </summary>
	public bool UseRadiusForBulletFalloff;

	public DamageInfo()
	{
	}

	public DamageInfo(DamageInfo copy)
	{
		DamType = copy.DamType;
		DamAmount = copy.DamAmount;
		DamForce = copy.DamForce;
		DamRadius = copy.DamRadius;
		UseRadiusForBulletFalloff = copy.UseRadiusForBulletFalloff;
	}

	public DamageInfo(DamageTypes type, float amount)
	{
		DamType = type;
		DamAmount = amount;
	}

	public DamageInfo(DamageTypes type, float amount, float force, float radius)
	{
		DamType = type;
		DamAmount = amount;
		DamForce = force;
		DamRadius = radius;
	}
}
