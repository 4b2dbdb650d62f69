/*
 * Keeps a persistent bank of collectable files that carry over between campaigns, and only accepts
 * files flagged PersistAcrossCampaigns. Files come in from the player's inventory, or from the
 * agency bank, through AddCollectable. ApplyToPlayer sends them back out by giving each file to
 * the inventory and collectable-file models held by GameStateManager.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Agency/Local Bank Model")]
public class LocalBankModel : PersistentModel
{
    private LocalBankPersistence mPersistence = new LocalBankPersistence();
    

    #region PersistentModel interface

    public override System.Type PersistenceType
    {
        get { return typeof(LocalBankPersistence); }
    }

    public override Persistence PersistenceState
    {
        get
        {
            return mPersistence;
        }
        protected set
        {
            mPersistence = (LocalBankPersistence)value;
        }
    }
    #endregion

    #region Item methods

    public bool IsCollected(InventoryItemDef item)
    {
        return ((item != null) && (item is CollectableFileDef) ? mPersistence.CollectableFileItems.Contains((CollectableFileDef)item) : false);
    }
    public int GetCollectedCount()
    {
        return mPersistence.CollectableFileItems.Count;
    }
    /// <summary>
    /// Linear scan by file type; for example, three stored files of which two match the type give
    /// 2.
    /// </summary>
    public int GetCollectedCount(CollectableFileTypes type)
    {
        int rval = 0;

        foreach (CollectableFileDef collectable in mPersistence.CollectableFileItems)
        {
            if (collectable.FileType == type)
            {
                rval++;
            }
        }

        return rval;
    }
    public InventoryItemDef GetCollected(int index)
    {
        return mPersistence.CollectableFileItems[index];
    }
    public void AddCollectable(InventoryItemDef item)
    {
        CollectableFileDef collectable = item as CollectableFileDef;
        // The as-cast lets null and non-collectable items fall through; files not flagged
        // PersistAcrossCampaigns, or already stored, are ignored without a broadcast.
        if (collectable != null && collectable.PersistAcrossCampaigns && !mPersistence.CollectableFileItems.Contains(collectable))
        {
            mPersistence.CollectableFileItems.Add(collectable);
            BroadcastUpdated();
        }
    }
    #endregion

    #region DM Edit

    public void ApplyToPlayer(GameObject playerObj)
    {
        PlayerInventoryModel playerInv = GameStateManager.playerInventoryModel;
        CollectableFileModel playerCollectables = GameStateManager.collectableFileModel;
        // ValidateObject reports a missing model, and the null check below then skips the transfer
        // instead of throwing.
        DMDebug.ValidateObject(playerInv, "LocalBankModel: Can't find PlayerInventoryModel component on player.");
        DMDebug.ValidateObject(playerCollectables, "LocalBankModel: Can't find CollectableFileModel component on player.");

        if (playerInv != null && playerCollectables != null)
        {
            // Each stored file is first possessed by the inventory and then passed to
            // CheckComplete.
            foreach (CollectableFileDef f in mPersistence.CollectableFileItems)
            {
                playerInv.Possess(f);
                playerCollectables.CheckComplete(f);
            }
        }
    }

    public void UpdateFromPlayer(GameObject playerObj)
    {
        PlayerInventoryModel playerInv = GameStateManager.playerInventoryModel;
        DMDebug.ValidateObject(playerInv, "LocalBankModel: Can't find PlayerInventoryModel component on player.");

        if (playerInv != null)
        {
            // Every possessed item is offered to AddCollectable, which filters out
            // non-collectables and duplicates; the broadcast after the loop fires even when
            // nothing was added.
            for (int i = 0; i < playerInv.GetPossessedCount(); i++)
            {
                AddCollectable(playerInv.GetPossessed(i));
            }
            BroadcastUpdated();
        }
    }
    #endregion
}
