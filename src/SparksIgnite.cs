using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes an explosive (a stuck gel bullet) go off when a spark (a shot or a bullet impact, see
/// Sparks) lands inside its collider. Only listens while enabled.
/// </summary>
[AddComponentMenu("Welvidex/Object/Projectiles/Sparks Ignite")]
public class SparksIgnite : MonoBehaviour
{
	private static List<SparksIgnite> sActive = new List<SparksIgnite>();

	public static SparksIgnite[] Active
	{
		get { return sActive.ToArray(); }
	}

	public void OnEnable()
	{
		sActive.Add(this);
	}

	public void OnDisable()
	{
		sActive.Remove(this);
	}

	/// <summary>True when a spark at this position reaches the explosive.</summary>
	public bool IsInRange(Vector3 position)
	{
		return collider != null && collider.bounds.Contains(position);
	}

	/// <summary>
	/// Sets the explosive off. The spark's owner becomes its instigator when it has none, so the
	/// kill is credited.
	/// </summary>
	public void Ignite(GameObject owner)
	{
		enabled = false;

		Bullet bullet = GetComponent<Bullet>();
		if (bullet != null)
		{
			if (bullet.Instigator == null)
			{
				bullet.Instigator = owner;
			}
			bullet.Detonate();
		}
	}
}
