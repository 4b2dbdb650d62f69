/*
 * Keeps a static running total of CollectableCount for each category across every live
 * CollectablePickup, and counts how many collectables of a category an inventory holds. Awake adds
 * an instance's count to its category's total and OnDestroyImpl subtracts it. The two setters
 * shift or adjust that amount so the total stays in step with the instance's fields. The first
 * Awake creates the shared dictionary, so it must run before either setter or OnDestroyImpl is
 * called.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A collectable inventory item.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Collectable Pickup")]
public class CollectablePickup : InventoryItem
{
    /// <summary>
    /// Shared by all instances. Keys are category names and values are the summed CollectableCount
    /// of live pickups in that category.
    /// </summary>
    public static Dictionary<string, int> CollectableMaxCounts { get; private set; }
    
    public string CollectableCategory;

    /// <summary>
    /// How many items this pickup represents. Most likely will always be 1, but
    /// since multiple Collectables of the same category can be added to an
    /// inventory, this makes it easier for other users of the pickup.
    /// </summary>
    public int CollectableCount = 1;
    
    /// <summary>
    /// Get the number of collectables that exist of the given type in the given inventory.
    /// </summary>
    public static int InventoryCount(Inventory inventory, string category)
    {
        int count = 0;
        
        // Sums CollectableCount rather than the number of items: two "coin" pickups with counts 1
        // and 5 give 6. Items of other types or categories are skipped.
        foreach (InventoryItem item in inventory)
        {
            if (item is CollectablePickup)
            {
                CollectablePickup collectablePickup = (CollectablePickup)item;
                if (collectablePickup.CollectableCategory == category)
                {
                    count += collectablePickup.CollectableCount;
                }
            }
        }
        
        return count;
    }

    /// <summary>
    /// OnAdd
    /// </summary>
    public override bool OnAdd(Inventory inventory)
    {
        return true;
    }

    public void SetCollectableCategory(string category)
    {
        if (category != CollectableCategory)
        {
            // Takes this pickup's amount off the old category before switching. With count 3,
            // moving from "A" to "B" lowers A by 3 and then raises B by 3.
            if (DMString.IsSpecified(CollectableCategory))
                CollectableMaxCounts[CollectableCategory] -= CollectableCount;

            CollectableCategory = category;

            if (DMString.IsSpecified(CollectableCategory))
            {
                if (CollectableMaxCounts.ContainsKey(CollectableCategory))
                {
                    int count = CollectableMaxCounts[CollectableCategory];
                    CollectableMaxCounts[CollectableCategory] = count + CollectableCount;
                }
                else
                {
                    CollectableMaxCounts[CollectableCategory] = CollectableCount;
                }
            }
        }
    }

    public void SetCollectableCount(int count)
    {
        if (count != CollectableCount)
        {
            // Only the difference is applied: changing the count from 1 to 4 adds 3 to the
            // category total.
            int delta = count - CollectableCount;
            if (DMString.IsSpecified(CollectableCategory))
            {
                CollectableMaxCounts[CollectableCategory] += delta;
            }

            CollectableCount = count;
        }
    }

    /// <summary>
    /// Awake
    /// </summary>
    public void Awake()
    {
        if (CollectableMaxCounts == null)
        {
            CollectableMaxCounts = new Dictionary<string, int>();
        }

        if (DMString.IsSpecified(CollectableCategory))
        {
            if (CollectableMaxCounts.ContainsKey(CollectableCategory))
            {
                int count = CollectableMaxCounts[CollectableCategory];
                CollectableMaxCounts[CollectableCategory] = count + CollectableCount;
            }
            else
            {
                CollectableMaxCounts[CollectableCategory] = CollectableCount;
            }
        }

        StringTable.ValidateIdentifier(StringIdDisplayName, this);
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    protected override void OnDestroyImpl()
    {
        base.OnDestroyImpl();

        if (DMString.IsSpecified(CollectableCategory))
        {
            int count = CollectableMaxCounts[CollectableCategory];

            // Subtracts only while the stored total is positive. Otherwise the total is left
            // unchanged and an error is logged.
            if (count > 0)
            {
                CollectableMaxCounts[CollectableCategory] = count - CollectableCount;
            }
            else
            {
                Debug.LogError("Invalid collectable count for category: " + CollectableCategory);
            }
        }
    }
}
