using UnityEngine;

/// <summary>
/// A item pickup that provides collectible sets via file sets.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Collectable File Pickup")]
public class CollectableFilePickup : InventoryItem
{
    public override bool OnAdd(Inventory inventory)
    {
        if (Definition is CollectableFileDef)
        {
            // IsSetComplete counts the inventory, while ResearchSet checks the stored IsComplete
            // and IsResearched flags, so rewards come only when both agree.
            CollectableFileModel collectableFileModel = GameStateManager.collectableFileModel;

            // If the set is researchable/done, give the unlocks.
            if (collectableFileModel.IsSetComplete(this))
            {
                // Research the set, unlock rewards.
                collectableFileModel.ResearchSet(this);
            }
        }

        return true;
    }
}
