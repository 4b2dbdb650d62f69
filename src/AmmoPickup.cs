using System;
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Pickups/Ammo Pickup")]
public class AmmoPickup : InventoryItem
{
	public AmmoTypes AmmoType;
	public int AmmoAmount;
	
	public override bool OnAdd(Inventory inventory)
	{
		Character character = inventory.GetComponent<Character>();
		WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
		AmmoStore ammoStore = character != null ? character.AmmoStore : null;
		
		// With no selected gun or ammo store, nothing is added, yet the pickup is still destroyed.
		// With room for 5, a pickup of 12 adds 5 and the other 7 are lost.
		if(weaponSet.SelectedGun != null && ammoStore != null)
		{
			// Get the amount we can fit (e.g. capped alt-ammo)
			int max = ammoStore.GetAddAmmoMax(AmmoType, weaponSet.SelectedGun);
			// Take minimum of what we can add and what the pickup amount is
			int add = Mathf.Min(max, AmmoAmount);
		
			// Add to ammo store and reload the weapon from it.
			ammoStore.AddAmmo(AmmoType, add);
			weaponSet.SelectedGun.LoadInitialAmmo(ammoStore);
		}
		
		// Destroy cause we're an item
		Destroy(gameObject);
		return false;
	}
}
