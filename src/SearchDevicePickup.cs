using UnityEngine;

/// <summary>
/// Pickup device that can possibly be equipped and used with KeyRingPanel data searching mechanism.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Search Device Pickup")]
public class SearchDevicePickup : InventoryItem
{
	/// <summary>
	/// Filled from PickupDef.Category by PickupDef.CreateInstance.
	/// </summary>
	public SearchableTypes SearchType;			//What this devices searches in the target.
	public float SearchRate = 1.0f;				//Seconds per tabulation base value.

	/// <summary>
	/// Called by Inventory for validating an item pickup event. 
	/// If you want to do stackable crap or other tricky operations you'd do it here and return false.
	/// Override per item derivation as necessary.
	/// </summary>
	/// <returns><c>true</c>, if add was called, <c>false</c> otherwise.</returns>
	/// <param name="inventory">Inventory.</param>
	public override bool OnAdd(Inventory inventory)
	{
		// Returning true lets the inventory take the item unchanged; no stacking or merging is
		// done.
		return true;
	}
}
