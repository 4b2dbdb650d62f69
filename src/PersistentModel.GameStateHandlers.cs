/*
 * Ties a model's Persistence state to game-state events. Reset fills the state from defaults, save
 * serializes it, and load deserializes it; OnPostLoadGame then notifies OnUpdated listeners. For a
 * level, OnLevelStart backs up the current state with GameStateManager and the model works on a
 * clone. OnLevelEnd must follow for the same PersistenceType: it restores the backup and, when
 * reconcile is true, first copies the level's changes into it.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract partial class PersistentModel : MonoBehaviour
{
    public PersistentModelUpdateHandler OnUpdated;

    public bool IsPersistenceLoaded {
        get;
        protected set;
    }

    public abstract System.Type PersistenceType { get; }
    public abstract Persistence PersistenceState { get; protected set; }

    protected void BroadcastUpdated () {
        if(OnUpdated != null) {
            OnUpdated(this);
        }
    }

    public virtual void OnReset (PersistenceDefaults defaults) {
        PersistenceState.Reset(defaults);
        IsPersistenceLoaded = true;
    }

    public virtual void OnCampaignStart(int campaignDifficulty, PersistenceDefaults defaults)
    {

    }

    public virtual void OnCampaignEnd(PersistenceDefaults defaults)
    {

    }

    public virtual void OnPreSaveGame() {

    }

    public virtual Hashtable OnSaveGame () {
        return PersistenceState.Serialize();
    }

    public virtual bool OnLoadGame (Hashtable loaded) {
        // The loaded flag is set before deserializing, so it is true even when Deserialize returns
        // false.
        IsPersistenceLoaded = true;
        return PersistenceState.Deserialize(loaded);
    }

    public virtual void OnMissingStateData (PersistenceDefaults defaults) {
        // Unlike OnReset, this leaves IsPersistenceLoaded unchanged.
        PersistenceState.Reset(defaults);
    }

    public virtual void OnPostLoadGame (GameStateResult result) {
        BroadcastUpdated();
    }

    public virtual void OnLevelStart () {
        // Backup the parent persistence state before our model overwrites it.
        GameStateManager.Instance.BackupState(PersistenceType, PersistenceState);

        // Clone the persistence state for our model.
        PersistenceState = PersistenceState.Clone();
    }

    public virtual void OnLevelEnd (LevelCompleteType completeType, bool reconcile) {
        // Restore the parent persistence state.
        var parentState = GameStateManager.Instance.RestoreState(PersistenceType);

        // Reconcile any changes altered in the child state back into the parent state.
        if(reconcile) {
            parentState.CopyFrom(PersistenceState);
        }

        PersistenceState = parentState;
    }
}
