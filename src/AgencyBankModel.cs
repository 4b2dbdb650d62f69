/*
 * Keeps a persistent agency-level bank of money and collectable files, and copies collectables to
 * and from a LocalBankModel. The add methods only ever grow this state, and each one calls
 * BroadcastUpdated after a change. The state lives in an AgencyBankPersistence that can be swapped
 * through PersistenceState.
 */
using UnityEngine;
using System;

[AddComponentMenu("Welvidex/Agency/Agency Bank Model")]
public class AgencyBankModel : PersistentModel
{
    /// <summary>
    /// Replaced wholesale by the PersistenceState setter, so any reference to the old object or its
    /// list stops reflecting this model after that.
    /// </summary>
    private AgencyBankPersistence mPersistence = new AgencyBankPersistence();

    public bool IsAvailable
    {
        get
        {
            // Always available
            return true;
        }
    }

    public int Money
    {
        get { return mPersistence.Money; }
    }

    #region PersistentModel interface

    public override System.Type PersistenceType
    {
        get { return typeof(AgencyBankPersistence); }
    }

    public override Persistence PersistenceState
    {
        get
        {
            return mPersistence;
        }
        protected set
        {
            // A non-null value of any other Persistence type throws InvalidCastException here.
            mPersistence = (AgencyBankPersistence)value;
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
    public InventoryItemDef GetCollected(int index)
    {
        // No bounds check: index must be in 0..GetCollectedCount()-1, or the list throws
        // ArgumentOutOfRangeException.
        return mPersistence.CollectableFileItems[index];
    }
    public void AddCollectable(InventoryItemDef item)
    {
        // Null, non-collectable and already-held items are ignored, and no broadcast happens for
        // them.
        if (IsAvailable && (item != null) && (item is CollectableFileDef) && !mPersistence.CollectableFileItems.Contains((CollectableFileDef)item))
        {
            SaveRollback();
            mPersistence.CollectableFileItems.Add((CollectableFileDef)item);
            BroadcastUpdated();
        }
    }
    public void AddMoney(int Money)
    {
        if (IsAvailable)
        {
            SaveRollback();
            // Negative amounts are clamped to zero, so this can only raise the balance;
            // AddMoney(-50) leaves it unchanged but still broadcasts.
            mPersistence.Money = mPersistence.Money + Mathf.Max(Money, 0);
            BroadcastUpdated();
        }
    }
    #endregion

    #region DM Edit

    public void UpdateToServer()
    {
        GameStateManager.Instance.SaveToServer();
    }

    public void ApplyToLocalBank(LocalBankModel localBankModel)
    {
        // LocalBankModel.AddCollectable keeps only files flagged PersistAcrossCampaigns that it
        // doesn't already hold.
        foreach (CollectableFileDef f in mPersistence.CollectableFileItems)
        {
            localBankModel.AddCollectable(f);
        }
    }

    public void UpdateFromLocalBank(LocalBankModel localBankModel)
    {
        if (IsAvailable)
        {
            // Going through AddCollectable skips duplicates, and each new file triggers its own
            // broadcast.
            for (int i = 0; i < localBankModel.GetCollectedCount(); i++)
            {
                AddCollectable(localBankModel.GetCollected(i));
            }
        }
    }

    private void SaveRollback()
    {
    }
    #endregion
}
