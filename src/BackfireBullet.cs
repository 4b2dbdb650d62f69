/*
 * Marks the selected gun of a struck target as backfiring, then continues with the base bullet
 * impact. Impact walks from the target's Inventory to its WeaponSet to the selected Gun, and
 * Backfire runs only if all three exist.
 */
using System;
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Projectiles/Backfire Bullet")]
public class BackfireBullet : Bullet
{
    public GameObject ActivateEffect = null;

    protected override void Impact(GameObject target, Vector3 hitPos, Vector3 hitNormal)
    {
        Inventory inventory = target.GetComponent<Inventory>();
        if (inventory)
        {
            WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
            if (weaponSet != null)
            {
                Gun gun = weaponSet.SelectedGun;
                if(gun != null)
                {
                    // Apply backfire effect
                    Backfire(gun);
                }
            }             
        }

        // Runs whether or not a gun was found, so the base detonate-on-impact rules still decide
        // the bullet's fate.
        base.Impact(target, hitPos, hitNormal);
    }

    void Backfire(Gun gun)
    {
        gun.Backfire = true;

        if(ActivateEffect)
        {
            var spawnedEffect = Instantiate(ActivateEffect, gun.transform.position, gun.transform.rotation * ActivateEffect.transform.rotation) as GameObject;
            if(spawnedEffect != null)
            {
                // Parenting makes the effect follow the gun as it moves.
                spawnedEffect.transform.parent = gun.transform;
            }
        }
    }    
}
