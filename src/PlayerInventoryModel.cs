/*
 * Keeps the player's saved inventory in a PlayerInventoryPersistence that the base PersistentModel
 * saves and loads. It holds money, possessed items, equipped items with their slot indexes, and
 * the selected weapon index. Possessing an item first passes it through OnPossessed, which turns
 * ammo and money pickups into store or balance changes instead of list entries. Equipping relies
 * on EquippedItems and EquippedItemSlotIndexes staying the same length and order, so that position
 * i pairs an item with its slot position. Campaign start, level start and level end reset or prune
 * this state, and until Start fetches the skills model, skill checks are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Welvidex/Player/Player Inventory Model")]
/// <summary>
/// Holds and manages the persistant state of the player's inventory between game loads.
/// </summary>
public class PlayerInventoryModel : PersistentModel
{
    /// <summary>
    /// A full launch plan is 5 documents of 5 pieces each, so 25 uncompleted plan pieces complete
    /// every document.
    /// </summary>
    public const int LAUNCH_PLAN_DOCUMENTS = 5;
    public const int LAUNCH_PLAN_PIECES_PER_DOCUMENT = 5; // each document is worth a certain % of the full plan
    public const int MaxEquipped = 5;

    private AmmoStoreModel mAmmoStoreModel;
    private PlayerSkillsModel mSkillsModel;
    /// <summary>
    /// The PersistenceState setter swaps in another instance, which must be a
    /// PlayerInventoryPersistence or the cast throws.
    /// </summary>
    private PlayerInventoryPersistence mPersistence = new PlayerInventoryPersistence();

    #region Preferences

    public int Money
    {
        get { return mPersistence.Money; }
    }

    public int LastLevelPickupMoney
    {
        get { return mPersistence.LastLevelPickupMoney; }
    }

    public int LastLevelTotalMoney
    {
        get { return mPersistence.LastLevelTotalMoney; }
    }

    public int SelectedWeaponIndex
    {
        get { return mPersistence.SelectedWeaponIndex; }
        set { mPersistence.SelectedWeaponIndex = value; }
    }

    /// <summary>
    /// Not persisted; OnCampaignStart raises the starting money to this value when it is larger.
    /// </summary>
    public int DebugMoney
    {
        get;
        set;
    }
    #endregion

    public override System.Type PersistenceType
    {
        get { return typeof(PlayerInventoryPersistence); }
    }

    public override Persistence PersistenceState
    {
        get { return mPersistence; }
        protected set { mPersistence = (PlayerInventoryPersistence)value; }
    }

    /// <summary>
    /// Read from the global ammo model on each access, so it is null whenever GameStateManager has
    /// no ammo model; callers guard against that directly or through GetAmmoTypeForItem.
    /// </summary>
    AmmoStore mAmmoStore { get { return GameStateManager.ammoStoreModel != null ? (AmmoStore)GameStateManager.ammoStoreModel.PersistenceState : null; } }

    #region Inventory Items

    public bool IsPossessed(InventoryItemDef item)
    {
        if(item != null)
        {
            return mPersistence.PossessedItems.Contains(item);
        }
        return false;
    }

    public int GetPossessedCount()
    {
        return mPersistence.PossessedItems.Count;
    }

    /// <summary>
    /// index must be within 0 to GetPossessedCount() - 1, or the list indexer throws.
    /// </summary>
    public InventoryItemDef GetPossessed(int index)
    {
        return mPersistence.PossessedItems[index];
    }

    public bool IsEquipped(InventoryItemDef item)
    {
        if(item != null)
        {
            return mPersistence.EquippedItems.Contains(item);
        }
        return false;
    }

    public bool IsEquipped(InventoryItemDef item, int index)
    {
        if(item != null)
        {
            // Checks that the item sits at position index within its own slot type, for example
            // weapon position 2, not at position index in the equipped list.
            return GetEquippedInSlot(item.Slot, index) == item;
        }
        return false;
    }

    public int GetEquippedIndex(InventoryItemDef item)
    {
        // Returns the item's position in EquippedItems, or -1 if it is not equipped; the same
        // position indexes EquippedItemSlotIndexes.
        return mPersistence.EquippedItems.IndexOf(item);
    }

    public int GetSlotIndexCount(InventorySlot slot)
    {
        // Slot capacity is four weapon positions, three skill positions and one for every other
        // slot type; GetAvailableSlotIndex sizes its scan from this.
        switch(slot)
        {
            case InventorySlot.Weapon:
                return 4;

            case InventorySlot.Skill:
                return 3;
                
            default:
                return 1;
        }
    }

    public bool IsEquippableInSlot(InventoryItemDef item, InventorySlot slot)
    {
        // True only when the slot type matches the item's own slot.
        return item.Slot == slot;
    }

    public int GetEquippedSlotIndex(InventoryItemDef item)
    {
        int index = GetEquippedIndex(item);
        // The bounds check turns both a not-equipped item (-1) and a slot-index list shorter than
        // the item list into -1.
        if(index >= 0 && index < mPersistence.EquippedItemSlotIndexes.Count)
        {
            return mPersistence.EquippedItemSlotIndexes[index];
        }
        return -1;
    }

    /// <summary>
    /// Returns the lowest free position for the slot type, or -1 when all are taken. For example,
    /// weapons at positions 0 and 2 mark isSlotUsed as [true, false, true, false], so 1 is
    /// returned. A stored slot index outside the capacity makes the array write throw.
    /// </summary>
    public int GetAvailableSlotIndex(InventorySlot slot)
    {
        // evaluate how many slots we have for this type
        bool[] isSlotUsed = new bool[GetSlotIndexCount(slot)];

        // the array is currently empty, so we'll set the slots that are in use
        for(int i = 0; i < mPersistence.EquippedItems.Count; i++)
        {
            if(mPersistence.EquippedItems[i].Slot == slot)
            {
                isSlotUsed[mPersistence.EquippedItemSlotIndexes[i]] = true;
            }
        }

        // iterate over the array to see which slots are available
        for(int j = 0; j < isSlotUsed.Length; j++)
        {
            if(!isSlotUsed[j])
            {
                return j;
            }
        }

        // there are no available slots
        return -1;
    }

    public InventoryItemDef GetEquippedInSlot(InventorySlot slot, int slotIndex)
    {
        // If the lists differ in length their positions no longer pair up, so nothing is reported
        // as equipped.
        if(mPersistence.EquippedItems.Count != mPersistence.EquippedItemSlotIndexes.Count)
        {
            Debug.LogError("The overly-complicated pair of equipment arrays are out of sync!");
            return null;
        }

        for(int i = 0; i < mPersistence.EquippedItems.Count; i++)
        {
            InventoryItemDef item = mPersistence.EquippedItems[i];
            int itemSlotIndex = mPersistence.EquippedItemSlotIndexes[i];
            // Both the slot type and the position must match, since position 0 exists separately
            // for weapons, skills and every other type.
            if(item.Slot == slot && slotIndex == itemSlotIndex)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true with the gun's ammo type for a GunDef, or with the parsed category for a
    /// PickupDef. Other items, or a missing ammo store, return false and leave ammoType at AK47.
    /// </summary>
    public bool GetAmmoTypeForItem(InventoryItemDef item, out AmmoTypes ammoType)
    {
        ammoType = AmmoTypes.AK47;

		if (mAmmoStore != null)
		{
			bool valid = false;

			GunDef gun = item as GunDef;
			if (gun != null)
			{
				ammoType = gun.AmmoType;
				valid = true;
			}
			else
			{
				PickupDef ammo = item as PickupDef;
				if (ammo != null)
				{
					ammoType = ammo.ParseAmmoTypes();
					valid = true;
				}
			}

			return valid;
		}
		return false;
    }

    public PickupDef GetAmmoForItem(InventoryItemDef item)
    {
        AmmoTypes ammoType = AmmoTypes.AK47;

        if(GetAmmoTypeForItem(item, out ammoType))
        {
            int count = mAmmoStore.GetAmmoCount(ammoType);

            // Builds a new PickupDef carrying the store's current count and maximum for that ammo
            // type; nothing here adds it to any list.
            PickupDef ammo = new PickupDef()
            {
                Type = PickupDef.Types.Ammo,
                Slot = InventorySlot.Ammo,
                Quantity = count,
                Category = ammoType.ToString(),
                Max = mAmmoStore.GetAmmoMax(ammoType)
            };

            return ammo;
        }
        return null;
    }

    public CatalogEntryDef GetPurchasableAmmoForItem(InventoryItemDef item)
    {
        AmmoTypes ammoType = AmmoTypes.AK47;

        if(GetAmmoTypeForItem(item, out ammoType))
        {
            CatalogEntryDef[] catalog = DefinitionManager.GetDefinitions<CatalogEntryDef>();
            // Returns the first catalog entry whose primary item is an ammo pickup with a Category
            // equal to the ammo type's name, so catalog order decides between matches; null if
            // none match.
            foreach (CatalogEntryDef entry in catalog)
            {
                PickupDef ammo = entry.GetPrimaryItem() as PickupDef;
                if(ammo != null && ammo.Type == PickupDef.Types.Ammo && ammo.Category == ammoType.ToString())
                {
                    return entry;
                }
            }
        }
        return null;
    }

    public int GetEquippedCount()
    {
        return mPersistence.EquippedItems.Count;
    }

    public int GetEquippedCount(InventorySlot slotType)
    {
        int count = 0;
        foreach(InventoryItemDef item in mPersistence.EquippedItems)
        {
            if(item.Slot == slotType)
            {
                count++;
            }
        }
        return count;
    }

    public InventoryItemDef GetEquipped(int index)
    {
        return mPersistence.EquippedItems[index];
    }

    #endregion

    #region Inventory Interface
    /// <summary>
    /// An entry is purchasable only if it adds something new (an unowned item or a locked skill),
    /// every listed item passes the skill model's usability check, and the price is at most Money.
    /// For example, price 300 with Money 250 fails even when everything else passes. An entry whose
    /// items are all owned and whose skills are all unlocked fails regardless of money.
    /// </summary>
    public bool CanPurchase(CatalogEntryDef entry)
    {
        if(entry != null)
        {
            bool hasNewItems = false;
            bool missingPrereqs = false;

            // Check required items
            if(entry.ItemIds != null)
            {
                foreach (string curItemId in entry.ItemIds)
                {
                    // An unknown id can give a null item; IsPossessed then reports false, so it
                    // counts as new.
                    InventoryItemDef item = InventoryItemDef.Get(curItemId);
                    if (!IsPossessed(item))
                    {
                        hasNewItems = true;
                    }
                    if(mSkillsModel != null && !mSkillsModel.IsUsable(item))
                    {
                        missingPrereqs = true;
                    }
                }
            }

            // Check required skills
            if(mSkillsModel != null && entry.SkillIds != null)
            {
                foreach (string curSkillId in entry.SkillIds)
                {
                    PlayerSkillDef skill = PlayerSkillDef.Get(curSkillId);
                    if (!mSkillsModel.IsUnlocked(skill))
                    {
                        hasNewItems = true;
                    }
                }
            }

            // if we have new items, no missing prereqs and the price isn't too damn high =)
            if(hasNewItems && !missingPrereqs && entry.Price <= Money)
            {
                return true;
            }
        }
        return false;
    }

    public void Purchase(CatalogEntryDef entry)
    {
        // CanPurchase is checked again here, so money is deducted only for an entry that grants
        // something new and is affordable.
        if (entry != null && CanPurchase(entry))
        {
            if(entry.ItemIds != null)
            {
                foreach(string curItemId in entry.ItemIds)
                {
                    Possess(InventoryItemDef.Get(curItemId));
                }
            }
            if (mSkillsModel != null && entry.SkillIds != null)
            {
                foreach(string curSkillId in entry.SkillIds)
                {
                    mSkillsModel.Unlock(PlayerSkillDef.Get(curSkillId));
                }
            }
            // Deducted after granting; since CanPurchase required Price <= Money, a non-negative
            // price leaves the balance at zero or above.
            mPersistence.Money -= entry.Price;
            BroadcastUpdated();
        }
    }

    /// <summary>
    /// Adds an item to the possessed list.
    /// </summary>
    /// <param name="item"></param>
    public void Possess(InventoryItemDef item)
    {
        Possess(item, null);
    }

    /// <summary>
    /// Adds an item to the possessed list.
    /// </summary>
    /// <param name="item"></param>
    public void Possess(InventoryItemDef item, InventoryItem source)
    {
		if (item == null) return;

        // An item that is already owned skips the list but still runs OnPossessed, so owning a gun
        // again still adds its ammo.
        if(!mPersistence.PossessedItems.Contains(item))
        {
            // OnPossessed returns false for ammo and money pickups, which are used up here and
            // never stored; stats events are recorded only for items that are stored.
            if(OnPossessed(item))
            {
                mPersistence.PossessedItems.Add(item);

                // grab stats for collected launch plans
                StatsModel stats = StatsModel.GetStatsModel();
                if (stats != null)
                {
					if (item is CollectableFileDef)
					{
						// source is optional; without one the stats events receive a null object.
						GameObject sourceObject = source != null ? source.gameObject : null;
						// Each collectable file counts once as a collectable and once more under
						// its file type, as either a completed file or a collected piece.
						stats.AddEvent(StatsEventTypes.CollectableCollected, 1, sourceObject);

						CollectableFileDef pickup = item as CollectableFileDef;
						switch (pickup.FileType)
						{
							case CollectableFileTypes.LaunchPlan:
								if (pickup.Type == PickupDef.Types.CompletedFile)
								{
									stats.AddEvent(StatsEventTypes.LaunchDataCompleted, 1, sourceObject);
								}
								else
								{
									stats.AddEvent(StatsEventTypes.LaunchDataCollected, 1, sourceObject);
								}
								break;

							case CollectableFileTypes.Blueprint:
								if (pickup.Type == PickupDef.Types.CompletedFile)
								{
									stats.AddEvent(StatsEventTypes.BlueprintCompleted, 1, sourceObject);
								}
								else
								{
									stats.AddEvent(StatsEventTypes.BlueprintCollected, 1, sourceObject);
								}
								break;

							case CollectableFileTypes.Dossier:
								if (pickup.Type == PickupDef.Types.CompletedFile)
								{
									stats.AddEvent(StatsEventTypes.DossierCompleted, 1, sourceObject);
								}
								else
								{
									stats.AddEvent(StatsEventTypes.DossierCollected, 1, sourceObject);
								}
								break;

							case CollectableFileTypes.Formula:
								if (pickup.Type == PickupDef.Types.CompletedFile)
								{
									stats.AddEvent(StatsEventTypes.FormulaCompleted, 1, sourceObject);
								}
								else
								{
									stats.AddEvent(StatsEventTypes.FormulaCollected, 1, sourceObject);
								}
								break;
						}
                    }
                }
            }
        }
        else
        {
            OnPossessed(item);
        }
    }

    public bool CanEquip(InventoryItemDef item)
    {
        // Requires ownership, IsSelectable, and the skill model's approval when that model exists.
        // IsPossessed(null) is false, so a null item is refused before IsSelectable is read.
        if(IsPossessed(item) && item.IsSelectable)
        {
            if(mSkillsModel == null || mSkillsModel.IsUsable(item))
            {
                if(IsEquippableInSlot(item, item.Slot))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public int Equip(InventoryItemDef item)
    {
        InventoryItemDef previousItem;
        return Equip(item, out previousItem);
    }

    public int Equip(InventoryItemDef item, out InventoryItemDef previousItem)
    {
        previousItem = null;
        // Chooses the lowest free position for the item's slot type. When all positions are full
        // it returns -1 without equipping, so it never displaces an item. item must not be null
        // because item.Slot is read first.
        int slotIndex = GetAvailableSlotIndex(item.Slot);
        if(slotIndex >= 0 && Equip(item, slotIndex, out previousItem))
        {
            return slotIndex;
        }
        return -1;
    }

    public bool Equip(InventoryItemDef item, int slotIndex)
    {
        InventoryItemDef previousItem; //not used
        return Equip(item, slotIndex, out previousItem);
    }

    public bool Equip(InventoryItemDef item, int slotIndex, out InventoryItemDef previousItem)
    {
        previousItem = null;

        if(CanEquip(item))
        {
            if (IsWeapon(item))
            {
                // The selected weapon index is set to the requested slot before the same-slot
                // check, so equipping a weapon again where it already is still selects it.
                mPersistence.SelectedWeaponIndex = slotIndex;
            }
            int existingIndex = GetEquippedIndex(item);
            // Reads the item's current slot position from the paired list; -1 marks an item that
            // is not equipped yet.
            int existingSlotIndex = existingIndex >= 0 ? mPersistence.EquippedItemSlotIndexes[existingIndex] : -1;

            // don't equip an item that's equipped in the same slot
            if (existingSlotIndex == slotIndex)
            {
                return true;
            }

            // unequip whatever is in the slot we're equipping onto
            previousItem = GetEquippedInSlot(item.Slot, slotIndex);
            // The target position is freed first; because the same-slot case has already returned,
            // any item found there is a different one.
            if(previousItem != null)
            {
                Unequip(previousItem);
            }

            // already equipped? update the slot index
            if(existingIndex >= 0)
            {
                mPersistence.EquippedItemSlotIndexes[existingIndex] = slotIndex;
            }
            // new item, just request the new slot
            else
            {
                // Both lists grow together, so position i keeps pairing the item with its slot
                // position.
                mPersistence.EquippedItems.Add(item);
                mPersistence.EquippedItemSlotIndexes.Add(slotIndex);
            }

            return true;
        }
        return false;
    }

    public void Unequip(InventoryItemDef item)
    {
        int index = GetEquippedIndex(item);
        if(index >= 0)
        {
            // Removes the same position from both lists to keep them paired; the separate bounds
            // checks stop a shorter slot-index list from throwing.
            if(index < mPersistence.EquippedItems.Count)
            {
                mPersistence.EquippedItems.RemoveAt(index);
            }
            if(index < mPersistence.EquippedItemSlotIndexes.Count)
            {
                mPersistence.EquippedItemSlotIndexes.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Creates an instance of every equipped definition and adds each resulting InventoryItem to
    /// the player's Inventory in Initial mode; a player object without an Inventory receives
    /// nothing.
    /// </summary>
    public void ApplyToPlayer(GameObject playerObj)
    {
        Inventory inventory = playerObj.GetComponent<Inventory>();
        if(inventory != null)
        {
            foreach(InventoryItemDef item in mPersistence.EquippedItems)
            {
                GameObject instance = item.CreateInstance();
                if(instance != null)
                {
                    InventoryItem inventoryItem = instance.GetComponent<InventoryItem>();
                    if(inventoryItem != null)
                    {
                        inventory.Add(inventoryItem, Inventory.AddModes.Initial);
                    }
                }
            }
        }
    }
    #endregion

    #region Adding / Removing money
    public void AddMoney(int Money)
    {
		// Negative amounts are clamped to zero, so AddMoney never lowers the balance; the amount
		// also counts toward this level's total.
		int moneyToAdd = Mathf.Max(Money, 0);
        mPersistence.Money += moneyToAdd;
	    mPersistence.LastLevelTotalMoney += moneyToAdd;
        BroadcastUpdated();
    }

    public void RemoveMoney(int Money)
    {
        // Clamps both ways: a negative request removes nothing, and removing 500 from 300 leaves 0
        // rather than -200.
        mPersistence.Money = Mathf.Max(0, mPersistence.Money - Mathf.Max(Money, 0));
        BroadcastUpdated();
    }
    #endregion

    #region Save/load

    public override void OnReset(PersistenceDefaults defaults)
    {
        base.OnReset(defaults);

        // Money is zeroed and default items granted only when defaults are given, after the base
        // reset has run.
        if(defaults != null)
        {
            mPersistence.Money = 0;
            AddDefaultItems(defaults);
        }
    }

    public override bool OnLoadGame(Hashtable loaded)
    {
        return base.OnLoadGame(loaded);
    }

	public override void OnPostLoadGame(GameStateResult result)
	{
		base.OnPostLoadGame(result);
	}

    public override void OnCampaignStart(int campaignDifficulty, PersistenceDefaults defaults)
    {
        // Starting money comes from the current economy when one is set, and DebugMoney replaces
        // it if larger; InitialMoney 1000 with DebugMoney 5000 gives 5000.
        if(EconomyDef.currentEconomy != null)
        {
            mPersistence.Money = EconomyDef.currentEconomy.InitialMoney;
        }
        if(DebugMoney > mPersistence.Money)
        {
            mPersistence.Money = DebugMoney;
        }

        // Everything is unequipped, and launch plan pieces and weapons are dropped from
        // possessions, before the default items are granted and equipped again.
        mPersistence.EquippedItems.Clear();
        mPersistence.EquippedItemSlotIndexes.Clear();
        mPersistence.PossessedItems.RemoveAll(ShouldRemoveOnCampaignStart);

        AddDefaultItems(defaults);
        BroadcastUpdated();
    }

    static bool ShouldRemoveOnCampaignStart(InventoryItemDef item)
    {
        return IsLaunchPlan(item) || IsWeapon(item);
    }

    public int GetPossessedLaunchPlanDocumentCount()
    {
        // Counts whole documents only: 12 pieces divided by 5 floors to 2.
        return Mathf.FloorToInt((float) GetPossessedLaunchPlanPieceCount() / LAUNCH_PLAN_PIECES_PER_DOCUMENT);
    }

    public int GetPossessedLaunchPlanPieceCount()
    {
        int count = 0;
        foreach(InventoryItemDef item in mPersistence.PossessedItems)
        {
            if(IsLaunchPlan(item))
            {
                PickupDef collectable = item as PickupDef;
                // Completed-file launch plans are not counted; only individual collected pieces
                // are.
                if(collectable != null && collectable.Type != PickupDef.Types.CompletedFile)
                {
                    count++;
                }
            }
        }

        return count;
    }

    public int GetPossessedLaunchPlanPieceCountForDocument(int document)
    {
        int remainingFileCount = GetPossessedLaunchPlanPieceCount();
        // Pieces held toward the given zero-based document: with 12 pieces, document 0 gets 5,
        // document 2 gets 2 and document 3 gets 0 after clamping.
        remainingFileCount -= document * LAUNCH_PLAN_PIECES_PER_DOCUMENT;
        return Mathf.Clamp(remainingFileCount, 0, LAUNCH_PLAN_PIECES_PER_DOCUMENT);
    }

    public static bool IsLaunchPlan(InventoryItemDef item)
    {
        CollectableFileDef file = item as CollectableFileDef;
        return file != null && file.FileType == CollectableFileTypes.LaunchPlan;
    }

    public static bool IsWeapon(InventoryItemDef item)
    {
        // item must not be null, since its Slot is read directly.
        return item.Slot == InventorySlot.Weapon;
    }

    public int LastLevelGetCollectedLaunchPlanPieceCount()
    {
        // Reads this level's count of LaunchDataCollected events, which Possess records when a
        // launch plan piece is stored.
        return GameStateManager.statsModel.GetCurrentLevel(StatsEventTypes.LaunchDataCollected);
    }

    /// <summary>
    /// Compares the documents finished now with those finished before this level's pieces were
    /// added. With 12 pieces, 4 of them from this level, 12/5 = 2 against 8/5 = 1, so 1 document
    /// was completed.
    /// </summary>
    public int LastLevelDocumentCompletedCount()
    {
        int collectedLaunchPlanCount = LastLevelGetCollectedLaunchPlanPieceCount();
        int possessedLaunchPlanCount = GetPossessedLaunchPlanPieceCount() - collectedLaunchPlanCount;
        int possessedDocCount = GetPossessedLaunchPlanDocumentCount();
        int possessedDocumentsPreviously = Mathf.FloorToInt(possessedLaunchPlanCount / (float) LAUNCH_PLAN_PIECES_PER_DOCUMENT);
        if(possessedDocCount > possessedDocumentsPreviously)
        {
            return possessedDocCount - possessedDocumentsPreviously;
        }
        return 0;
    }

    /// <summary>
    /// Adds the default inventory items to the player on reset for a campaign
    /// </summary>
    /// <param name="defaults"></param>
    private void AddDefaultItems(PersistenceDefaults defaults)
    {
        // defaults itself must not be null, since its Inventory is read directly.
        if(defaults.Inventory != null)
        {
            int weaponSlotIndex = -1;
            foreach(string defaultItem in defaults.Inventory)
            {
                InventoryItemDef item = InventoryItemDef.Get(defaultItem);
                if(item != null)
                {
                    // Locked default items are unlocked in the skill model before they are
                    // possessed and equipped.
                    if(mSkillsModel != null && item.IsLocked)
                    {
                        mSkillsModel.Unlock(item);
                    }
                    if(!IsPossessed(item))
                    {
                        Possess(item);
                    }

                    // used selectable items
                    if(item.IsSelectable)
                    {
                        // Equip picks the lowest free position; a default item that cannot be
                        // equipped returns -1 and stays only possessed.
                        int slotIndex = Equip(item);
                        if(IsWeapon(item) && slotIndex >= 0 && DMString.IsSpecified(defaults.SelectedWeapon) && defaultItem == defaults.SelectedWeapon)
                        {
                            weaponSlotIndex = slotIndex;
                        }
                    }
                }
                else
                {
                    Debug.LogError(string.Format("PlayerInventoryPersistence: failed to find item {0} in defaults.", defaultItem));
                }
            }
            // Written after the loop, so it replaces the index Equip set for each weapon. It ends
            // as the slot of the default SelectedWeapon, or -1 if none is named or that weapon
            // could not be equipped.
            mPersistence.SelectedWeaponIndex = weaponSlotIndex;
        }
    }

    public override void OnLevelStart()
    {
        base.OnLevelStart();
        // The per-level counters are reset so that the values read at level end cover only this
        // level.
        mPersistence.LastLevelPickupMoney = 0;
        mPersistence.LastLevelTotalMoney = 0;
    }

    public override void OnLevelEnd(LevelCompleteType completeType, bool reconcile)
    {
        // The reconcile argument is replaced: every completion type except Abort reconciles.
        reconcile = (completeType != LevelCompleteType.Abort);
        // handle non-persistent items
        InventoryItemDef[] equipped = mPersistence.EquippedItems.ToArray();
        // Iterates a copy because Unequip removes entries from EquippedItems; non-persistent items
        // are unequipped here and then removed from possessions below.
        for(int i = 0; i < equipped.Length; i++)
        {
            if(!equipped[i].IsPersistent)
            {
                Unequip(equipped[i]);
            }
        }
        InventoryItemDef[] possessed = mPersistence.PossessedItems.ToArray();
        for (int j = 0; j < possessed.Length; j++)
        {
            if (!possessed[j].IsPersistent)
            {
                mPersistence.PossessedItems.Remove(possessed[j]);
            }
        }

        base.OnLevelEnd(completeType, reconcile);

        // The success bonus is paid after pruning and goes through AddMoney, so it also counts in
        // this level's total.
        if (LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success)
        {
            AddMoney(EconomyDef.currentEconomy.MissionSuccessMoneyBonus);
        }

        if(reconcile)
        {
            // When reconciling, the first LocalBankModel found in the scene is updated from this
            // model's GameObject.
            LocalBankModel localBankModel = FindObjectOfType(typeof(LocalBankModel)) as LocalBankModel;
            if(localBankModel != null)
            {
                localBankModel.UpdateFromPlayer(gameObject);
            }
        }

    }
    #endregion

    #region Unity Interface

    public void Awake()
    {

    }

	public void Start()
	{
		// Until this runs, mSkillsModel is null and the skill checks in CanPurchase, CanEquip,
		// Purchase and AddDefaultItems are skipped.
		mAmmoStoreModel = GameStateManager.ammoStoreModel;
		mSkillsModel = GameStateManager.playerSkillsModel;

		DMDebug.ValidateObject(mAmmoStoreModel, "PlayerInventoryModel: missing AmmoStoreModel.");
		DMDebug.ValidateObject(mSkillsModel, "PlayerInventoryModel: missing PlayerSkillsModel.");
	}
    #endregion

    #region On Possessed Events
    /// <summary>
    /// Handles when an item is possessed, returning false if the item should not
    /// be added to the possessed collection
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool OnPossessed(InventoryItemDef item)
    {
        // A gun adds the maximum amount of its ammo type and is then stored. Ammo pickups add
        // their rounded quantity, and money pickups add rounded money that also counts as pickup
        // money; both return false so they are not stored. Other listed pickup types are stored
        // with no extra effect, and unlisted types log an error but are still stored.
        if(item is GunDef)
        {
            GunDef gun = item as GunDef;
            if(mAmmoStore != null)
            {
                mAmmoStore.AddAmmo(gun.AmmoType, mAmmoStore.GetAmmoMax(gun.AmmoType));
            }
        }
        else
        if(item is PickupDef)
        {
            PickupDef pickup = item as PickupDef;
            switch(pickup.Type)
            {
                case (PickupDef.Types.Ammo):
                    if(mAmmoStore != null)
                    {
                        mAmmoStore.AddAmmo(pickup.ParseAmmoTypes(), Mathf.RoundToInt(pickup.Quantity));
                    }
                    return false;

                case (PickupDef.Types.Money):
                    // Mathf.RoundToInt rounds halves to the even number, so a Quantity of 24.5
                    // gives 24.
                    int money = Mathf.RoundToInt(pickup.Quantity);
                    AddMoney(money);
                    mPersistence.LastLevelPickupMoney += money;
                    return false;

                case (PickupDef.Types.Undefined):
                case (PickupDef.Types.Collectable):
                case (PickupDef.Types.Health):
                case (PickupDef.Types.LevelTimer):
                case (PickupDef.Types.Oxygen):
                case (PickupDef.Types.SearchDevice):
                case (PickupDef.Types.CollectableFile):
                case (PickupDef.Types.CompletedFile):
                case (PickupDef.Types.Passport):
                case (PickupDef.Types.ThreatReducer):
                case PickupDef.Types.HandGrenade:
                    // do nothing
                    break;

                default:
                    DMDebug.LogError("PlayerInventoryModel: Unrecognized pickup type {0}.", pickup.Type);
                    break;
            }
        }

        return true;
    }
    #endregion

}

/// <summary>
/// Plain saved fields for the inventory; EquippedItems and EquippedItemSlotIndexes are parallel
/// lists that must stay equal in length.
/// </summary>
public class PlayerInventoryPersistence : Persistence
{
    public int Money = 0;
    public int LastLevelPickupMoney = 0;
    public int LastLevelTotalMoney = 0;

    public int SelectedWeaponIndex = 0;

    public List<InventoryItemDef> PossessedItems = new List<InventoryItemDef>();
    public List<InventoryItemDef> EquippedItems = new List<InventoryItemDef>();

    public List<int> EquippedItemSlotIndexes = new List<int>();

    /// <summary>
    /// Replaces the lists with new empty ones and sets the selected weapon back to 0; the defaults
    /// argument is not read.
    /// </summary>
    public override void Reset(PersistenceDefaults defaults)
    {
        Money = 0;
        LastLevelPickupMoney = 0;
        LastLevelTotalMoney = 0;

        PossessedItems = new List<InventoryItemDef>();
        EquippedItems = new List<InventoryItemDef>();
        EquippedItemSlotIndexes = new List<int>();

        SelectedWeaponIndex = 0;
    }
}
