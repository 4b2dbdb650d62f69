using UnityEngine;

/// <summary>
/// Weapon pickup.  This affects the PickupDef for a weapon replacement, updating either the
/// weapon named in the WeaponDefId on the WeaponPickup prefab or the PickupDef.Category DefName.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Weapon Pickup")]
public class WeaponPickup : InventoryItem
{
	/// <summary>
	/// A direct reference to the weapon def that we want to add.
	/// </summary>
	public string WeaponDefId;

	/// <summary>
	/// Weapon pickups are always allowed.
	/// </summary>
	/// <param name="inventory">Inventory.</param>
	public override bool IsPickupAllowed(Inventory inventory)
	{
		return true;
	}

	/// <summary>
	/// Called by Inventory for validating an item pickup event. 
	/// If you want to do stackable crap or other tricky operations you'd do it here and return false.
	/// Override per item derivation as necessary.
	/// </summary>
	/// <returns><c>true</c>, if add was called, <c>false</c> otherwise.</returns>
	/// <param name="inventory">Inventory.</param>
	public override bool OnAdd(Inventory inventory)
	{
		//Get weapon and verify it's usable.
		if (DMString.IsSpecified(WeaponDefId))
		{
			// Resolved on every pickup rather than cached, so the id must match a loaded
			// definition.
			WeaponDef newDef = WeaponDef.Get(WeaponDefId);
	        
			//we might be null if there was a typo in the xml file.
			DMDebug.ValidateObject(newDef, "WeaponPickup({0}): Failed to find weapon def '{1}'", this.name, WeaponDefId);

			//If the newly found def exists try to update the gun's ammo count (if there's the same gun there)
			//otherwise attempt to replace the old weapon
			if (newDef != null && !TryRefillAmmo(inventory, newDef as GunDef))
			{
				// A refill is tried first. Replacing first could remove the same gun and then add
				// an identical one.
				ReplaceOldWeapon(inventory, newDef);
			}
		}

		// Destroyed on every path, including an unspecified or unknown id. Returning false keeps
		// this pickup object itself out of the inventory.
		Destroy(gameObject);

		//By default, items not recycled.
		return false;
	}

	/// <summary>
	/// Determine whether we have a slot we can use to replace a weapon.
	/// </summary>
	/// <returns><c>true</c>, if weapon was canReplaced, <c>false</c> otherwise.</returns>
	/// <param name="inventory">Inventory.</param>
	private bool CanReplaceWeapon(Inventory inventory)
	{
		// Starts true, so a set with no secondary guns counts as having a free slot. Any secondary
		// gun with stored ammo makes it false.
		bool		hasFreeSlot = true;
		
		// Scan for free 'secondary' weapon slots.
		WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
		Character character = inventory.GetComponent<Character>();
		if ((weaponSet != null) && (character != null))
		{
			int count = weaponSet.GetCount();
			for (int index = 0; index < count; index++)
			{
				Gun gun = weaponSet.GetItem(index) as Gun;
				if (gun != null)
				{
					InventoryItem invItem = gun.GetComponent<InventoryItem>();
					GunDef gunDef = invItem.Definition as GunDef;
					if ((gunDef != null) && !gunDef.IsPrimaryGun)
					{
						// found a secondary weapon.  Can we use it?
						if (character.AmmoStore.GetAmmoCount(gun.AmmoType) > 0)
						{
							//This weapon still has ammo left, so there's no free slot.
							hasFreeSlot = false;
							break;
						}
					}
				}
			}
		}

		return hasFreeSlot;
	}

	/// <summary>
	/// Replaces an old weapon with a new one.  This should be called after we've validated
	/// that the new weapon isn't the same as an existing one!  Otherwise we'll destroy this
	/// weapon then try to add an identical one...
	/// </summary>
	/// <param name="inventory">player's inventory</param>
	/// <param name="newDef">the def for the new weapon</param>
	private void ReplaceOldWeapon(Inventory inventory, WeaponDef newDef)
	{
		GameObject newWeaponObj = newDef.CreateInstance();
		InventoryItem newWeapon = newWeaponObj.GetComponent<InventoryItem>();
		DMDebug.ValidateObject(newWeapon, "WeaponPickup({0}): No InventoryItem component on weapon def '{1}'", this.name, WeaponDefId);
		if (newWeapon != null)
		{
			// see which weapon we're replacing
			Weapon oldWeapon = GetReplacedWeapon(inventory);
			// If no secondary gun is out of ammo, nothing is removed and the new weapon is added
			// alongside the rest.
			if (oldWeapon != null)
			{
				// remove it from the gun inventory and delete its game object
				inventory.Remove(oldWeapon.GetComponent<InventoryItem>());
				Destroy(oldWeapon.gameObject);
			}
	
	        inventory.Add(newWeapon, Inventory.AddModes.Silent);
		}
	}

	/// <summary>
	/// Determine whether we have a gun with a def that matches the one we're trying to add and a need for ammo.
	/// </summary>
	/// <returns><c>true</c>, if weapon was canreplaced, <c>false</c> otherwise.</returns>
	/// <param name="inventory">Inventory.</param>
	private bool CanRefillWeapon(Inventory inventory)
	{
		// Scan for free 'secondary' weapon slots.
		WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
		Character character = inventory.GetComponent<Character>();
		GunDef gunDef = (WeaponDef.Get(WeaponDefId) as GunDef);
		if ((gunDef != null) && (weaponSet != null) && (character != null))
		{
			int count = weaponSet.GetCount();
			for (int index = 0; index < count; index++)
			{
				Gun gun = weaponSet.GetItem(index) as Gun;
				if (gun != null)
				{
					InventoryItem invItem = gun.GetComponent<InventoryItem>();
					GunDef itemDef = invItem.Definition as GunDef;
					if ((itemDef != null) && !itemDef.IsPrimaryGun && itemDef == gunDef)
					{
						if (character.AmmoStore.CanAddAmmo(gun.AmmoType))
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Tries to refill the extra ammo on a matching gun.  This should be evaluated before
	/// attempting to replace a weapon or the player might lose a gun they needed just because
	/// they found *another* gun of the same type they already had.
	/// </summary>
	/// <returns><c>true</c>, if refill_ammo was tryed, <c>false</c> otherwise.</returns>
	/// <param name="inventory">player's inventory</param>
	/// <param name="newGunDef">the gun def for the contained weapon</param>
	private bool TryRefillAmmo(Inventory inventory, GunDef newGunDef)
	{
		WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
		if ((newGunDef != null) && (weaponSet != null))
		{
			int count = weaponSet.GetCount();
			for (int index = 0; index < count; index++)
			{
				Gun gun = weaponSet.GetItem(index) as Gun;
				if (gun != null)
				{
					InventoryItem invItem = gun.GetComponent<InventoryItem>();
					GunDef gunDef = invItem.Definition as GunDef;
					// Matches any gun with the same definition, primary guns included. A non-gun
					// WeaponDef arrives here as null and always goes to replacement.
					if (newGunDef == gunDef)
					{
						Character character = inventory.GetComponent<Character>();
						if (character != null)
						{
							// Adds the definition's PurchaseAmmo to the shared store for that ammo
							// type, not to the one gun.
							character.AmmoStore.AddAmmo(gun.AmmoType, newGunDef.PurchaseAmmo);
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Gets a weapon we should replace. to be eligible for replacement, the weapon
	/// must have 0 ammo in its secondary clip.  If we don't have _any_ weapons that
	/// can be replaced then return a null reference
	/// </summary>
	/// <returns>The weapon to replace, or a null reference</returns>
	/// <param name="inventory">player's inventory</param>
	private Weapon GetReplacedWeapon(Inventory inventory)
	{
		Weapon replacedWeapon = null;

		// Scan for free 'secondary' weapon slots.
		WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
		Character character = inventory.GetComponent<Character>();
		if ((weaponSet != null) && (character != null))
		{
			int count = weaponSet.GetCount();
			for (int index = 0; index < count; index++)
			{
				Gun gun = weaponSet.GetItem(index) as Gun;
				if (gun != null)
				{
					InventoryItem invItem = gun.GetComponent<InventoryItem>();
					GunDef gunDef = invItem.Definition as GunDef;
					if ((gunDef != null) && !gunDef.IsPrimaryGun)
					{
						// found a secondary weapon.  Can we use it?
						if (character.AmmoStore.GetAmmoCount(gun.AmmoType) <= 0)
						{
							//We can replace this weapon, it has no ammo left!
							replacedWeapon = gun;
							break;
						}
					}
				}
			}
		}

		return replacedWeapon;
	}
}
