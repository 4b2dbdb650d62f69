/*
 * Holds the local bank's collected files. Reset rebuilds the list from the default inventory names
 * and keeps only the names that resolve to collectable files flagged PersistAcrossCampaigns.
 */
using System.Collections.Generic;

using UnityEngine;


public class LocalBankPersistence : Persistence
{
    public List<CollectableFileDef> CollectableFileItems = new List<CollectableFileDef>();
    
    public override void Reset(PersistenceDefaults defaults)
    {
        CollectableFileItems = new List<CollectableFileDef>();

        if (defaults != null && defaults.Inventory != null)
        {
            foreach (string itemName in defaults.Inventory)
            {
                // A name that doesn't resolve, or resolves to a non-collectable item, gives null
                // here and is skipped.
                CollectableFileDef collectable = InventoryItemDef.Get(itemName) as CollectableFileDef;
                if (collectable != null && collectable.PersistAcrossCampaigns == true)
                {
                    CollectableFileItems.Add(collectable);
                }
            }
        }
    }
}
