/*
 * Jams the selected gun of a struck target for JamTime and spawns ActivateEffect at the gun, then
 * falls through to the base impact, which may detonate the bullet.
 */
using System;
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Projectiles/Jammer Bullet")]
public class JammerBullet : Bullet
{
	public GameObject ActivateEffect = null;
	public float JamTime = 0;
	
	protected override void Impact(GameObject target, Vector3 hitPos, Vector3 hitNormal)
	{
		Inventory inventory = target.GetComponent<Inventory>();
		if (inventory)
		{
			WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
			if(weaponSet != null)
			{
				Gun gun = weaponSet.SelectedGun;
				if(gun != null)
				{
					// Jam the selected gun
					Jam(gun);
				}
			}
		}
		
		base.Impact(target, hitPos, hitNormal);
	}
	
	void Jam(Gun gun)
	{
		gun.Jam(JamTime);
		
		if(ActivateEffect)
		{
			// Not parented to the gun, so the effect stays where the gun was.
			Instantiate(ActivateEffect, gun.transform.position, gun.transform.rotation * ActivateEffect.transform.rotation);
		}
	}
}
