/*
 * Keeps an AmmoStore as this model's persisted state and connects it to a Character set through
 * SetCharacter. Reset and campaign start reset the store from the given defaults, and after a load
 * the store is handed to the character. At level end, every Gun in the character's weapon set is
 * emptied against the character's store before the base handling runs. Without a character, both
 * steps that use it are skipped.
 */
using System;
using System.Collections;
using UnityEngine;

public class AmmoStoreModel : PersistentModel
{
    #region Members
    private Character mCharacter;
    private AmmoStore mPersistence = new AmmoStore();
    #endregion

    #region Properties
    public override System.Type PersistenceType { get { return typeof(AmmoStore); } }
    public override Persistence PersistenceState
    {
        get { return mPersistence; }
        // The cast throws if the assigned state is not an AmmoStore, matching PersistenceType.
        protected set { mPersistence = (AmmoStore)value; }
    }
    #endregion

    public void SetCharacter(Character character)
    {
        mCharacter = character;
    }

    #region Internal
    public override void OnReset(PersistenceDefaults defaults)
    {
        base.OnReset(defaults);
        mPersistence.Reset(defaults);
    }

    public override bool OnLoadGame(Hashtable loaded)
    {
        return base.OnLoadGame(loaded);
    }

    public override void OnPostLoadGame(GameStateResult result)
    {
        base.OnPostLoadGame(result);
        if (mCharacter != null)
        {
            // The character then shares this exact store object, so its ammo changes are what this
            // model persists.
            mCharacter.AmmoStore = mPersistence;
        }
    }

    public override void OnCampaignStart(int campaignDifficulty, PersistenceDefaults defaults)
    {
        // Unlike OnReset, the base class is not called here.
        mPersistence.Reset(defaults);
    }

    public override void OnLevelEnd(LevelCompleteType completeType, bool reconcile)
    {
        if (mCharacter != null)
        {
            Inventory inventory = mCharacter.GetComponent<Inventory>();
            WeaponSet weapons = inventory.GetItemSet<WeaponSet>();
            for (int i = 0; i < weapons.Count; i++)
            {
                // Items that are not Gun are skipped.
                Gun gunItem = weapons.GetItem(i) as Gun;
                if (gunItem != null)
                {
                    gunItem.Empty(mCharacter.AmmoStore);
                }
            }
        }
        base.OnLevelEnd(completeType, reconcile);
    }

    #endregion

    #region Unity Functions
    public void Awake()
    {
    }

    public void Update()
    {

    }
    #endregion
}
