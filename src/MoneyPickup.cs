using UnityEngine;

/// <summary>
/// A inventory item that gives money to the player.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Money Pickup")]
public class MoneyPickup : CollectablePickup
{
    public override bool OnAdd(Inventory inventory)
    {
        StatsModel statsModel = GameStateManager.statsModel;
        if (statsModel != null)
        {
            // CollectableCount is the money amount. Without a stats model nothing is recorded, but
            // OnAdd still returns true.
            statsModel.AddEvent(StatsEventTypes.MoneyCollected, CollectableCount, gameObject);
        }

        return true;
    }
}
