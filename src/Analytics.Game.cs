using System.Collections;
using UnityEngine;

/// <summary>
/// The gameplay events of Analytics, and the start of the Google Analytics service.
/// </summary>
public partial class Analytics
{
	/// <summary>
	/// Google Analytics starts with the tracking id set on its object, when there is one.
	/// </summary>
	partial void StartServices()
	{
		if (GoogleAnalytics.Instance != null)
		{
			GoogleAnalytics.Instance.Initiate(GoogleAnalytics.Instance.trackingID);
		}
	}

	public static void OnGunFired(Gun gun)
	{
		Hashtable fields = new Hashtable();
		fields["weapon"] = gun.name;
		Record("gameplay", "GunFired", gun.transform.position, fields);
	}

	public static void OnPlayerDeath(Health.DamageEventArgs e)
	{
		Hashtable fields = new Hashtable();
		fields["value"] = e.Amount;
		fields["killer"] = e.Instigator != null ? e.Instigator.name : string.Empty;
		fields["headshot"] = e.HeadShot;
		Record("gameplay", "PlayerDeath", e.Position, fields);
	}

	/// <summary>
	/// The damage a weapon did to the player over its life.
	/// </summary>
	public static void PlayerDamageEvent(Weapon weapon, float damage)
	{
		Hashtable fields = new Hashtable();
		fields["weapon"] = weapon.name;
		fields["value"] = damage;
		Record("gameplay", "WeaponPlayerDamage", weapon.transform.position, fields);
	}
}
