using UnityEngine;
using System;

/// <summary>
/// Smart ammo pickup. Gives the the most-needed ammo when picked up.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Smart Ammo Pickup")]
public class SmartAmmoPickup : InventoryItem
{
	/// <summary>
	/// SelectedWeapon gives ammo of the currently selected gun's type, and only if the store can
	/// take more.
	/// </summary>
	public enum GivePolicyType
	{
		None,
		SelectedWeapon,
	}

	/// <summary>
	/// Prioritize the GivePolicyTypes in this array in the order they appear here. First type that yields a non-None ammo type will be selected.
	/// </summary>
	private static readonly GivePolicyType[] PrioritizedGivePolicies = new GivePolicyType[] {
		GivePolicyType.SelectedWeapon,
	};

	/// <summary>
	/// Called by Inventory for validating an item pickup event. 
	/// If you want to do stackable crap or other tricky operations you'd do it here and return false.
	/// Override per item derivation as necessary.
	/// </summary>
	/// <returns><c>true</c>, if add was called, <c>false</c> otherwise.</returns>
	/// <param name="inventory">Inventory.</param>
	public override bool OnAdd(Inventory inventory)
	{
		// The pickup itself never enters the inventory. It adds a separate ammo item, then
		// destroys itself and returns false, even when no ammo could be given.
		Character character = inventory.GetComponent<Character>();
		WeaponSet weaponSet = inventory.GetItemSet<WeaponSet>();
		if (weaponSet != null && character != null && character.AmmoStore != null)
		{
			AmmoTypes ammoType = SelectAmmoTypeToGive(weaponSet, character.AmmoStore);
			if (ammoType != AmmoTypes.None)
			{
				InventoryItem ammoItem = GetAmmoItem(ammoType);
				if (ammoItem != null)
				{
					inventory.Add(ammoItem);
				}
				if (weaponSet.SelectedGun != null)
				{
					// Runs after the ammo is added, so the gun loads from the updated store.
					weaponSet.SelectedGun.LoadInitialAmmo(character.AmmoStore);
				}
			}
		}

		Destroy(gameObject);
		return false;
	}

	/// <summary>
	/// Runs the same selection as OnAdd with no side effects, so it can be checked before a pickup
	/// is attempted.
	/// </summary>
	public static bool CanGiveAmmoTo(Character character, Inventory inv)
	{
		if (character != null && inv != null)
		{
			WeaponSet weaponSet = inv.GetItemSet<WeaponSet>();
			AmmoStore ammoStore = character.AmmoStore;
			if (weaponSet != null && ammoStore != null)
			{
				AmmoTypes ammoType = SelectAmmoTypeToGive(weaponSet, ammoStore);
				return (ammoType != AmmoTypes.None);
			}
		}
		return false;
	}
	
	private static AmmoTypes SelectAmmoTypeToGive(WeaponSet weaponSet, AmmoStore ammoStore)
	{
		AmmoTypes result = AmmoTypes.None;
		// The first policy that yields a type other than None wins. With only SelectedWeapon
		// listed, the result is the selected gun's type or None.
		foreach (GivePolicyType givePolicy in PrioritizedGivePolicies)
		{
			result = SelectAmmoTypeToGive(weaponSet, ammoStore, givePolicy);
			if (result != AmmoTypes.None)
			{
				break;
			}
		}
		return result;
	}

	private static AmmoTypes SelectAmmoTypeToGive(WeaponSet weaponSet, AmmoStore ammoStore, GivePolicyType givePolicy)
	{
		AmmoTypes result = AmmoTypes.None;
		if (weaponSet != null)
		{
			switch (givePolicy)
			{
			case GivePolicyType.SelectedWeapon:
				Gun gun = weaponSet.SelectedGun;
				if (gun != null && ammoStore.CanAddAmmo(gun.AmmoType, gun))
				{
					result = gun.AmmoType;
				}
				break;

			case GivePolicyType.None:
				result = AmmoTypes.None;
				break;
			default:
				// Listing a new policy in PrioritizedGivePolicies without a case here throws at
				// pickup time.
				throw new NotImplementedException("SmartAmmoPickup.SelectAmmoTypeToGive() encountered unsupported GivePolicyType " + givePolicy);
			}
		}
		return result;
	}

	private static InventoryItem GetAmmoItem(AmmoTypes ammoType)
	{
		// The first Ammo definition whose Category exactly equals the enum name is used, so
		// definition order decides between duplicates.
		PickupDef[] pickupDefs = DefinitionManager.GetDefinitions<PickupDef>();
		PickupDef match = null;
		string ammoTypeAsString = ammoType.ToString();
		for (int i = 0; i < pickupDefs.Length; ++i)
		{
			if (pickupDefs[i].Type == PickupDef.Types.Ammo && pickupDefs[i].Category == ammoTypeAsString)
			{
				match = pickupDefs[i];
				break;
			}
		}
		if (match != null)
		{
			GameObject go = match.CreateInstance();
			if (go != null)
			{
				InventoryItem ammoItem = go.GetComponent<InventoryItem>();
				if (ammoItem != null)
				{
					return ammoItem;
				}
				// An instance without an InventoryItem is destroyed so no stray object is left,
				// and null is returned.
				Destroy(go);
			}
		}
		return null;
	}
}
