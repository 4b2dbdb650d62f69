using UnityEngine;

/// <summary>
/// A inventory item that gives oxygen to the player.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Oxygen Pickup")]
public class OxygenPickup : InventoryItem
{
    /// <summary>
    /// How much oxygen the player gets.
    /// </summary>
    public float OxygenAmount = 10f;

    /// <summary>
    /// OnAdd
    /// </summary>
    public override bool OnAdd(Inventory inventory)
    {
        Health health = inventory.gameObject.GetComponent<Health>();
        if (health != null)
        {
            health.AddOxygen(OxygenAmount);
        }

        // Destroyed and returns false even without Health, so the oxygen is lost in that case.
        Destroy(gameObject);
        return false;
    }
}
