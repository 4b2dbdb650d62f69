/*
 * Keeps the shared-state settings (mode, game-state hash, upload flag) in a SharedStatePersistence
 * instance and tracks unsaved changes. Each property setter writes through to that object and sets
 * IsSettingsDirty, and reset and load clear it. After a load during play, it pushes the restored
 * state into the player's inventory object, the collectable files and the player controller.
 */
using System;

using UnityEngine;
using PlayerPrefs = DarkMatter.PlayerPrefsWithCache;

public class SharedStateModel : PersistentModel
{
    public SharedStateModel()
        : base()
    { }

    public SharedStateMode Mode
    {
        get { return mPersistence.Mode; }
        // The dirty flag is set even when the assigned value equals the current one.
        set { mPersistence.Mode = value; IsSettingsDirty = true; }
    }

    public string GameStateHash
    {
        get { return mPersistence.GameStateHash; }
        set { mPersistence.GameStateHash = value; IsSettingsDirty = true; }
    }

    public bool GameStateUploaded
    {
        get { return mPersistence.GameStateUploaded; }
        set { mPersistence.GameStateUploaded = value; IsSettingsDirty = true; }
    }

    public override Type PersistenceType { get { return typeof(SharedStatePersistence); } }
    /// <summary>
    /// Assigning a persistence object of any type other than SharedStatePersistence throws an
    /// InvalidCastException from the cast.
    /// </summary>
    public override Persistence PersistenceState { get { return mPersistence; } protected set { mPersistence = (SharedStatePersistence)value; } }
    private SharedStatePersistence mPersistence = new SharedStatePersistence();

    public bool IsSettingsDirty { get; protected set; }

    public override void OnReset(PersistenceDefaults defaults)
    {
        base.OnReset(defaults);

        IsSettingsDirty = false;
    }
    
    public override void OnPreSaveGame()
    {
        base.OnPreSaveGame();
    }

    public override void OnPostLoadGame(GameStateResult result)
    {
        base.OnPostLoadGame(result);        
        // Freshly loaded values match what was stored, so the dirty flag is cleared after the base
        // load.
        IsSettingsDirty = false;

        // Reapply the loaded state to the running game
        if (Application.isPlaying)
        {
            LocalBankModel localBankStateModel = GameStateManager.localBankStateModel;
            
            PlayerInventoryModel playerInventoryModel = GameStateManager.playerInventoryModel;
            if (playerInventoryModel != null)
            {
                // Bank state is applied to the inventory's game object, and this step is skipped
                // when no inventory model is registered.
                localBankStateModel.ApplyToPlayer(playerInventoryModel.gameObject);
            }

            CollectableFileModel collectableFileModel = GameStateManager.collectableFileModel;
            if (collectableFileModel != null)
            {
                collectableFileModel.UpdateFileData();
            }

            // Searches the scene for a PlayerController; if none exists, this step does nothing.
            PlayerController playerController = FindObjectOfType(typeof(PlayerController)) as PlayerController;
            if (playerController != null)
            {
                playerController.ApplyGameState();
            }
        }
    }
}
