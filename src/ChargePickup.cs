/*
 * Pickup allowed only when the inventory can take charges; it adds NumCharges and then destroys
 * itself.
 */
using System;
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Pickups/Charge Pickup")]
public class ChargePickup : InventoryItem
{
	public int NumCharges = 1;
	
	public override bool IsPickupAllowed(Inventory inventory)
	{
		return inventory != null && inventory.CanPickUpCharges();
	}
	
	public override bool OnAdd(Inventory inventory)
	{
		// A null inventory skips adding, but the object is still destroyed.
		if(inventory != null)
		{
			inventory.AddCharges(NumCharges);
		}
		
		// Destroy cause we're an item
		Destroy(gameObject);
		return false;
	}
}
