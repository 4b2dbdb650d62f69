using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game-wide systems that several kinds of objects share.
/// </summary>
public static class GameSys
{
	/// <summary>
	/// Hands damage to Health components: one target hit directly, or everything in a blast.
	/// </summary>
	public static class Damage
	{
		/// <summary>
		/// Applies every damage entry to target's Health (on target or a parent) and returns the
		/// total the Health took, passing the hit target on to it; damageModifier scales each
		/// entry. An entry with UseRadiusForBulletFalloff loses strength linearly with the
		/// distance from origin to the hit, down to nothing at DamRadius. The instigator is the
		/// character behind source: a bullet's Instigator, a weapon's Owner, else source itself.
		/// </summary>
		public static float ApplyToTarget(GameObject target, DamageInfo[] damage, float damageModifier, GameObject source,
			Vector3 origin, Vector3 hitPosition, DamageTargets.TargetData hitTarget)
		{
			if (target == null || damage == null)
			{
				return 0f;
			}
			Health health = DMGameObject.FindComponentInParents<Health>(target);
			if (health == null)
			{
				return 0f;
			}

			GameObject instigator = GetInstigator(source);
			float total = 0f;
			foreach (DamageInfo entry in damage)
			{
				float scale = damageModifier;
				if (entry.UseRadiusForBulletFalloff && entry.DamRadius > 0f)
				{
					scale *= Mathf.Clamp01(1f - Vector3.Distance(origin, hitPosition) / entry.DamRadius);
				}
				total += health.ReceiveDamage(entry, instigator, source, origin, hitPosition, hitTarget, scale);
			}
			return total;
		}

		/// <summary>
		/// Applies every blast entry (DamRadius above zero and no bullet falloff) around position:
		/// each Health with a collider inside the radius takes the entry scaled linearly from full
		/// at the centre to nothing at the edge, and rigidbodies in range are pushed away with
		/// DamForce. Entries without a radius do nothing here.
		/// </summary>
		public static void ApplyInArea(DamageInfo[] damage, GameObject instigator, Vector3 position)
		{
			if (damage == null)
			{
				return;
			}
			foreach (DamageInfo entry in damage)
			{
				if (entry.DamRadius <= 0f || entry.UseRadiusForBulletFalloff)
				{
					continue;
				}

				List<Health> damaged = new List<Health>();
				List<Rigidbody> pushed = new List<Rigidbody>();
				foreach (Collider collider in Physics.OverlapSphere(position, entry.DamRadius))
				{
					Rigidbody body = collider.rigidbody;
					if (body != null && entry.DamForce > 0f && !pushed.Contains(body))
					{
						pushed.Add(body);
						body.AddExplosionForce(entry.DamForce, position, entry.DamRadius);
					}

					Health health = DMGameObject.FindComponentInParents<Health>(collider.gameObject);
					if (health == null || damaged.Contains(health))
					{
						continue;
					}
					damaged.Add(health);

					Vector3 hitPosition = collider.bounds.ClosestPoint(position);
					float scale = Mathf.Clamp01(1f - Vector3.Distance(position, hitPosition) / entry.DamRadius);
					health.ReceiveDamage(entry, instigator, instigator, position, hitPosition, null, scale);
				}
			}
		}

		private static GameObject GetInstigator(GameObject source)
		{
			if (source == null)
			{
				return null;
			}
			Bullet bullet = source.GetComponent<Bullet>();
			if (bullet != null && bullet.Instigator != null)
			{
				return bullet.Instigator;
			}
			Weapon weapon = source.GetComponent<Weapon>();
			if (weapon != null && weapon.Owner != null)
			{
				return weapon.Owner;
			}
			return source;
		}
	}
}
