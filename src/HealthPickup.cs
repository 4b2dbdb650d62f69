using UnityEngine;

/// <summary>
/// A inventory item that gives health to the player.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Health Pickup")]
public class HealthPickup : InventoryItem
{
    /// <summary>
    /// How much health the player gets.
    /// </summary>
    public float HealthAmount = 10f;

    /// <summary>
    /// Only pickup this pickup when the player needs the health.
    /// </summary>
    public override bool IsPickupAllowed(Inventory inventory)
    {
        // Without a Health component, or at full health, the pickup is refused.
        Health health = inventory.gameObject.GetComponent<Health>();
        if (health != null)
        {
            if (health.CurrentHealth < health.MaxHealth)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// OnAdd
    /// </summary>
    public override bool OnAdd(Inventory inventory)
    {
        Health health = inventory.gameObject.GetComponent<Health>();
        if (health != null)
        {
            health.Heal(HealthAmount);

            if (HudController.Instance != null && HudController.Instance.AudioSets.GainHealth != null)
            {
                DMUIManager.instance.Play(HudController.Instance.AudioSets.GainHealth);
            }
        }

        // The object is destroyed even when no Health was found. OnAdd returns false here, while
        // the held pickups in these files return true.
        Destroy(gameObject);
        return false;
    }
}
