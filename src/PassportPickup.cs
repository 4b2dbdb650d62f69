using UnityEngine;

/// <summary>
/// A inventory item that represents the passport.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Passport Pickup")]
public class PassportPickup : InventoryItem
{
    /// <summary>
    /// OnAdd
    /// </summary>
    public override bool OnAdd(Inventory inventory)
    {
        // No effect on add; returns true like the other held pickups.
        return true;
    }
}
