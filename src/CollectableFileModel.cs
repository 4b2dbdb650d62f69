using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This model manages collectable files/sets.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Collectable File Model")]
public class CollectableFileModel : MonoBehaviour
{
    /// <summary>
    /// Inventory model reference.
    /// </summary>
    private PlayerInventoryModel mInventoryModel;

    /// <summary>
    /// Skills model reference.
    /// </summary>
    private PlayerSkillsModel mSkillsModel;

    /// <summary>
    /// SetData lists. One for each of the CollectableFileTypes.
    /// </summary>
    private List<SetData>[] mSets;

    /// <summary>
    /// Whether or not the model is intialized.
    /// </summary>
    public bool IsInitialized
    {
        // The model counts as initialized once Awake has built the per-type lists. Accessors that
        // index mSets without a null check need Awake to have run first.
        get { return mSets != null; }
    }

    /// <summary>
    /// Get the number of completed set files for the given type.
    /// </summary>
    public int GetCount(CollectableFileTypes type)
    {
        // Returns 0 before Awake, so the loops built on it run zero times instead of indexing a
        // null array.
        return (mSets != null) ? mSets[(int)type].Count : 0;
    }

    /// <summary>
    /// Get the number of completed files we have.
    /// </summary>
    public int GetSetFound(CollectableFileTypes type)
    {
        int found = 0;

        // Sums the found pieces over every set of the type, not the number of finished sets.
        // Example: sets with 2 of 3 and 3 of 3 found give 5.
        for (int i = GetCount(type); i > 0; i--)
            found += GetSetFound(type, i - 1);

        return found;
    }

    /// <summary>
    /// Get the total number of completed set files.
    /// </summary>
    public int GetSetTotal(CollectableFileTypes type)
    {
        int total = 0;

        // Total pieces across all sets of the type.
        List<SetData> sets = mSets[(int)type];
        foreach (SetData set in sets)
            total += set.Pickups.Count;

        return total;
    }

    /// <summary>
    /// Whether we have all the file sets of the given type.
    /// </summary>
    public bool HasAllOfType(CollectableFileTypes type)
    {
        // With no sets of the type this returns true.
        for (int i = GetCount(type), setIndex = 0; setIndex < i; setIndex++)
            if (!IsSetComplete(type, setIndex))
                return false;

        return true;
    }

    /// <summary>
    /// Number of pickups available to find.
    /// </summary>
    public int NumAvailableOfType(CollectableFileTypes type)
    {
        int available = 0;

        // Pieces still missing across the type; 0 before Awake.
        for (int i = GetCount(type), setIndex = 0; setIndex < i; setIndex++)
            available += NumAvailableInSet(type, setIndex);

        return available;
    }

    /// <summary>
    /// Get the set name at the given index.
    /// </summary>
    public string GetSetName(CollectableFileTypes type, int index)
    {
        return mSets[(int)type][index].FileName;
    }

    /// <summary>
    /// Get the index of a set by name.
    /// </summary>
    public int GetSetIndexFromName(CollectableFileTypes type, string name)
    {
        // Matches on the display FileName, not Identifier, and the first match wins. Returns -1
        // when nothing matches or before Awake.
        if (mSets != null)
            for (int i = 0; i < mSets[(int)type].Count; i++)
                if (mSets[(int)type][i].FileName == name)
                    return i;

        return -1;
    }

    /// <summary>
    /// Get set name for the given pickup.
    /// </summary>
    public string GetSetName(CollectableFilePickup pickup)
    {
        // Null when the definition is not a CollectableFileDef or belongs to no loaded set.
        SetData set = GetSetData(pickup.Definition);
        if (set != null)
            return set.FileName;

        return null;
    }

    /// <summary>
    /// Get the identifier for a set.
    /// </summary>
    public string GetSetIdentifier(CollectableFileTypes type, int index)
    {
        return mSets[(int)type][index].Identifier;
    }

    /// <summary>
    /// Get the description for a set.
    /// </summary>
    public string GetSetDescription(CollectableFileTypes type, int index)
    {
        return mSets[(int)type][index].FileDescription;
    }

    /// <summary>
    /// Get the pickup message for the set the pickup belongs to.
    /// </summary>
    public string GetSetPickupMessage(CollectableFilePickup pickup)
    {
        // Unlike GetSetName, an unknown set yields an empty string instead of null.
        SetData set = GetSetData(pickup.Definition);
        if (set != null)
            return set.PickupMessage;

        return string.Empty;
    }

    /// <summary>
    /// Check if we have the pickup at the given index in the set at the given
    /// index.
    /// </summary>
    public bool IsPickupFound(CollectableFileTypes type, int index, int pickupIndex)
    {
        // Without an inventory model every piece reads as not found.
        return mInventoryModel != null ?
            mInventoryModel.IsPossessed(mSets[(int)type][index].Pickups[pickupIndex]) :
            false;
    }

    /// <summary>
    /// Return the number of completed files we have.
    /// </summary>
    public int GetSetFound(CollectableFileTypes type, int index)
    {
        int found = 0;

        // Without an inventory model the count is 0, so a set with pieces then reads as
        // incomplete.
        if (mInventoryModel != null)
        {
            foreach (CollectableFileDef pickupDef in mSets[(int)type][index].Pickups)
                if (mInventoryModel.IsPossessed(pickupDef))
                    found++;
        }

        return found;
    }

    /// <summary>
    /// Return the number of completed files we have.
    /// </summary>
    public int GetSetFound(CollectableFilePickup pickup)
    {
        SetData set = GetSetData(pickup.Definition);
        int found = 0;
        
        // Same count as the indexed overload, reached through the pickup's set; 0 when the set or
        // the inventory model is missing.
        if (set != null && mInventoryModel != null)
        {
            foreach (CollectableFileDef pickupDef in set.Pickups)
                if (mInventoryModel.IsPossessed(pickupDef))
                    found++;
        }

        return found;
    }

    /// <summary>
    /// Return the total number of completed files we would have.
    /// </summary>
    public int GetSetTotal(CollectableFileTypes type, int index)
    {
        return mSets[(int)type][index].Pickups.Count;
    }

    /// <summary>
    /// Return the total number of completed files we would have
    /// </summary>
    public int GetSetTotal(CollectableFilePickup pickup)
    {
        // Precondition: the pickup must belong to a loaded set.
        SetData set = GetSetData(pickup.Definition);
        return set.Pickups.Count;
    }

    /// <summary>
    /// Return the number of pickups available to find.
    /// </summary>
    public int NumAvailableInSet(CollectableFileTypes type, int index)
    {
        int total = GetSetTotal(type, index);
        int found = GetSetFound(type, index);

        // Example: 5 pieces with 2 found leaves 3.
        return total - found;
    }

    /// <summary>
    /// Return the number of pickups available to find.
    /// </summary>
    public int NumAvailableInSet(CollectableFileTypes type, string name)
    {
        int index = GetSetIndexFromName(type, name);
        // A missing name is logged and read as nothing left to find.
        if (index < 0)
        {
            DMDebug.LogError(
                "Could not find collectable file set {0} to check num available",
                name);

            return 0;
        }

        return NumAvailableInSet(type, index);
    }
	
	/// <summary>
	/// Return true if the set is complete.
	/// Ie. We have all the pieces.
	/// </summary>
	public bool IsSetComplete(CollectableFileTypes type, int index)
	{
		// A set with no pieces counts as complete (0 == 0).
		return (GetSetFound(type, index) == GetSetTotal(type, index));
	}
	
	/// <summary>
	/// Return true if the set is complete.
	/// Ie. We have all the pieces.
	/// </summary>
	public bool IsSetComplete(CollectableFilePickup pickup)
	{
		return (GetSetFound(pickup) == GetSetTotal(pickup));
	}
	
    /// <summary>
    /// Return true if all of the unlocks in the file have been found.
    /// Ie. We have all the pieces.
    /// </summary>
    public bool IsSetResearched(CollectableFileTypes type, int index)
    {
        // Reads the stored flag that GiveRewards and UpdateFileData set; it is not recomputed
        // here.
        SetData set = mSets[(int)type][index];
		return set.IsResearched;
    }
	
    /// <summary>
    /// Return true if all of the unlocks in the file have been found.
    /// Ie. We have all the pieces.
    /// </summary>
    public bool IsSetResearched(CollectableFilePickup pickup)
    {
        // Precondition: the pickup must belong to a loaded set.
        SetData set = GetSetData(pickup.Definition);
		return set.IsResearched;
    }
	
    /// <summary>
    /// Return true if the set unlocks are possessed.
    /// </summary>
    public bool IsUnlocksPossessed(CollectableFileTypes type, int index)
    {
        bool possessAll = true;

        SetData set = mSets[(int)type][index];
        // Asks the inventory model, while GiveRewards hands ItemUnlocks to the skills model. An
        // empty unlock list gives true.
        foreach (InventoryItemDef itemDef in set.ItemUnlocks)
        {
            if (!mInventoryModel.IsPossessed(itemDef))
            {
                possessAll = false;
                break;
            }
        }

        return possessAll;
    }

    /// <summary>
    /// Get the item unlocks for the set.
    /// </summary>
    public List<InventoryItemDef> GetSetItemUnlocks(CollectableFileTypes type, int index)
    {
        return mSets[(int)type][index].ItemUnlocks;
    }

    /// <summary>
    /// Return the item region of the set. In blueprint files, the first item
    /// in the list is usually the item that defines the enemy and locations.
    /// </summary>
    public InventoryItemDef.ItemRegion GetSetItemRegion(
        CollectableFileTypes type,
        int index)
    {
        // The first item with a region other than None decides; None when no item has one.
        List<InventoryItemDef> items = GetSetItemUnlocks(type, index);
        foreach (InventoryItemDef item in items)
            if (item.Region != InventoryItemDef.ItemRegion.None)
                return item.Region;

        return InventoryItemDef.ItemRegion.None;
    }

	/// <returns>
	/// The image name of the set. Returns the icon of the first item or skill unlocks.
	/// </returns>
	public string GetSetSpriteName(CollectableFileTypes type, int index)
	{
		// Item sprites are preferred over skill sprites; empty string when none has a sprite.
		List<InventoryItemDef> items = GetSetItemUnlocks(type, index);
		foreach (InventoryItemDef item in items)
			if (!string.IsNullOrEmpty(item.SpriteName))
				return item.SpriteName;
		
		List<PlayerSkillDef> skills = GetSetSkillUnlocks(type, index);
		foreach (PlayerSkillDef skill in skills)
			if (!string.IsNullOrEmpty(skill.SpriteName))
				return skill.SpriteName;

		return string.Empty;
	}
	
	/// <summary>
	/// Gets the blueprint index for the item. Used for bootstrapping the
	/// completion menu data.
	/// </summary>
	public int GetBlueprintIndexForItem(InventoryItemDef item)
	{
		// The result indexes the Blueprint list, matching the (type, index) accessors; -1 when no
		// blueprint set unlocks the item.
		List<SetData> setData = mSets[(int)CollectableFileTypes.Blueprint];
		for (int i = 0; i < setData.Count; i++)
		{
			SetData data = setData[i];
			if (data.ItemUnlocks.Contains(item))
				return i;
		}
		
		return -1;
	}

	/// <summary>
	/// Gets the formula index for the skill.
	/// </summary>
	public int GetFormulaIndexForSkill(PlayerSkillDef skill)
	{
		// Same lookup over Formula sets and their skills; -1 when no set unlocks the skill.
		List<SetData> setData = mSets[(int)CollectableFileTypes.Formula];
		for (int i = 0; i < setData.Count; i++)
		{
			SetData data = setData[i];
			if (data.SkillUnlocks.Contains(skill))
				return i;
		}
		
		return -1;
	}

    /// <summary>
    /// Get the skill unlocks for the set.
    /// </summary>
    public List<PlayerSkillDef> GetSetSkillUnlocks(CollectableFileTypes type, int index)
    {
        return mSets[(int)type][index].SkillUnlocks;
    }

    /// <summary>
    /// Get the pickups for the set.
    /// </summary>
    public List<CollectableFileDef> GetSetPickups(CollectableFileTypes type, int index)
    {
        return mSets[(int)type][index].Pickups;
    }

    /// <summary>
    /// Research the unlocks (skills, items)
    /// </summary>
    public void ResearchSet(CollectableFileTypes type, int index)
    {
        // Uses the stored flags, which CheckComplete, UpdateFileData and CompleteFile refresh;
        // this call does not recount the inventory.
        SetData setData = mSets[(int)type][index];

        // If we have all the pieces and the rewards are not possessed, award them.
        if (setData.IsComplete && !setData.IsResearched)
            GiveRewards(setData);
    }

    /// <summary>
    /// Research the unlocks (skills, items)
    /// </summary>
    public void ResearchSet(CollectableFilePickup pickup)
    {
        // Precondition: the pickup must belong to a loaded set.
        SetData setData = GetSetData(pickup.Definition);

        // If we have all the pieces and the rewards are not possessed, award them.
        if (setData.IsComplete && !setData.IsResearched)
            GiveRewards(setData);
    }

    /// <summary>
    /// This updates the currently completed file with the given itemDef. This
    /// verifies that the set is complete and we have all the pieces, ie. we don't
    /// have pieces from another file.
    /// </summary>
    public void CheckComplete(InventoryItemDef fileDef)
    {
        // If we have proper module references.
        if (mInventoryModel != null && mSkillsModel != null)
        {
            // Retrieve SetData, update if complete, and give any rewards that
            // need to be given.
            SetData setData = GetSetData(fileDef);
            if (setData != null)
            {
                // Recomputed from the inventory each time, so a set can also fall back to
                // incomplete. Rewards follow only when research is not required or every
                // ItemPossesseds entry is already held. GiveRewards checks IsComplete and
                // IsResearched again, so repeated calls reward once.
                setData.IsComplete = IsComplete(setData);

                // Give rewards if we have yet to do so.
                if (!setData.IsResearchRequired || IsResearched(setData))
                    GiveRewards(setData);
            }
        }
    }
    
    /// <returns>
    /// The list of all items possessed via completed files.
    /// </returns>
    public List<InventoryItemDef> GetResearchedItems()
    {
        // Only Blueprint sets are scanned, and only their ItemUnlocks are collected.
        List<InventoryItemDef> itemDefs = new List<InventoryItemDef>();
        
        foreach (SetData data in mSets[(int)CollectableFileTypes.Blueprint])
            if (data.IsResearched)
                itemDefs.AddRange(data.ItemUnlocks);
            
        return itemDefs;
    }

    /// <summary>
    /// Function to call if file definitions have changed. This will recheck
    /// all completed files and rewards given.
    /// </summary>
    public void UpdateFileData()
    {
        // Walks every enum value, so mSets must hold a list for each one.
        foreach (CollectableFileTypes type in System.Enum.GetValues(typeof(CollectableFileTypes)))
        {
            foreach (SetData setData in mSets[(int)type])
            {
                setData.IsComplete = IsComplete(setData);
                // Clearing the flag first makes every complete set whose research condition holds
                // pass its rewards through GiveRewards again. Sets that fail the condition stay
                // unresearched.
                setData.IsResearched = false;

                // Give rewards if we have yet to do so.
                if (!setData.IsResearchRequired || IsResearched(setData))
                    GiveRewards(setData);
            }
        }
    }

    /// <summary>
    /// Get a random file file piece of the given type.
    /// </summary>
    private CollectableFileDef GetRandomFilePiece(CollectableFileTypes type)
    {
        // Allows six random draws per set. Example: 4 sets allow 24 draws. With no sets the loop
        // never runs, and null also results when every draw lands on a complete set.
        CheckInitialized();
        CollectableFileDef filePickup = null;

        // Try a random file set, if it's not complete, potentially reward it.
        // Repeat a few times until something has been fully completed.
        for (int count = mSets[(int)type].Count * 6; filePickup == null && count > 0; count--)
        {
            // Try a random set.
            int index = Random.Range(0, mSets[(int)type].Count);
            SetData setData = mSets[(int)type][index];

            // If the set is not complete, give a piece.
            if (!IsComplete(setData))
            {
                // Hands out the first missing piece in list order, not a random piece.
                foreach (CollectableFileDef pickupDef in setData.Pickups)
                {
                    if (!mInventoryModel.IsPossessed(pickupDef))
                    {
                        filePickup = pickupDef;
                        break;
                    }
                }
            }
        }
        
        return filePickup;
    }

    /// <summary>
    /// Add a random file file piece of the given type.
    /// </summary>
    public void AddRandomFilePiece(CollectableFileTypes type)
    {
        CollectableFileDef filePickup = GetRandomFilePiece(type);
        if (filePickup != null)
        {
            // With a player Inventory the pickup object is instantiated and added there; without
            // one the definition is possessed directly on the model.
            GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
            Inventory playerInventory = playerGO != null ?
                playerGO.GetComponent<Inventory>() : null;

            // Add to player inventory, if one is not present, add directly to
            // the player inventory model.
            if (playerInventory != null)
            {
                GameObject go = filePickup.CreateInstance();
                playerInventory.Add(go.GetComponent<InventoryItem>());
            }
            else
            {
                mInventoryModel.Possess(filePickup, null);
            }
        }
    }

    /// <summary>
    /// Complete a random file of the given type.
    /// </summary>
    public void CompleteRandomFile(CollectableFileTypes type)
    {
        CheckInitialized();

        // Count number of incomplete sets.
        int countIncomplete = 0;
        // A set counts as open when a piece is missing or its ItemPossesseds requirement is unmet.
        // The private IsResearched checks that requirement, not the stored flag.
        foreach (SetData setData in mSets[(int)type])
            if (!IsComplete(setData) || !IsResearched(setData))
                countIncomplete++;

        // Seek to a random incomplete set.
        SetData completeSet = null;
        if (countIncomplete > 0)
        {
            // Selects the randIndex-th open set in list order. Example: with 3 open sets,
            // randIndex 2 selects the third.
            int randIndex = Random.Range(0, countIncomplete);
            int randCount = 0;
            foreach (SetData setData in mSets[(int)type])
            {
                if (!IsComplete(setData) || !IsResearched(setData))
                {
                    if (randCount == randIndex)
                    {
                        completeSet = setData;
                        break;
                    }
                    else
                        randCount++;
                }
            }
        }

        // Complete the set.
        if (completeSet != null)
        {
            CompleteFile(completeSet);
            VerifySharedInventory();
        }
    }

    /// <summary>
    /// Complete all files of the given type.
    /// </summary>
    public void CompleteAllFiles(CollectableFileTypes type)
    {
        CheckInitialized();

        foreach (SetData setData in mSets[(int)type])
            CompleteFile(setData);

        VerifySharedInventory();
    }

    /// <summary>
    /// Complete the next launch plan piece using LootPack.
    /// </summary>
    public void AddNextLaunchPlanPiece()
    {
        CheckInitialized();

        LootPack.AddToInventory(new string[] { "LOOT_LAUNCHPLANS_ALL" }, null, mInventoryModel);
    }

    /// <summary>
    /// Complete all launch plans.
    /// </summary>
    public void AddAllLaunchPlans()
    {
        CheckInitialized();

        // Unlike CompleteAllFiles, this does not call VerifySharedInventory afterwards.
        foreach (SetData setData in mSets[(int)CollectableFileTypes.LaunchPlan])
            CompleteFile(setData);
    }

    /// <summary>
    /// This makes sure the shared player inventory is up to date with all the
    /// currently completed files. This is done to avoid issues where using
    /// the completion screen causes the levels and save data to differ. This
    /// function ensures that inventory data from the model hasn't changed
    /// due to something using the completion screen out of level.
    /// </summary>
    private void VerifySharedInventory()
    {
        // Syncs only outside play mode, with no LevelFlow, or when LevelFlow is not in Level mode.
        // During a level the shared bank is left alone.
        if (!Application.isPlaying || LevelFlow.Instance == null || LevelFlow.Instance.Mode != LevelFlowModes.Level)
        {
            LocalBankModel sharedInventory = GameStateManager.localBankStateModel;

            // Update UI if inventory changed.
            if (sharedInventory != null && mInventoryModel != null)
                sharedInventory.UpdateFromPlayer(mInventoryModel.gameObject);
        }
    }

    /// <summary>
    /// Awake
    /// </summary>
    public void Awake()
    {
        // Both models come from GameStateManager and must exist before this Awake. ValidateObject
        // reports a missing one, and later code still checks for null.
        mInventoryModel = GameStateManager.playerInventoryModel;
        mSkillsModel = GameStateManager.playerSkillsModel;

        // Validate
        DMDebug.ValidateObject(
            mInventoryModel,
            "CollectableFileModel: Can't find PlayerInventoryModel component.");

        DMDebug.ValidateObject(
            mSkillsModel,
            "CollectableFileModel: Can't find PlayerSkillsModel component.");

        // Initialize lists.
        mSets = new List<SetData>[System.Enum.GetValues(
            typeof(CollectableFileTypes)).Length];

        // One list per CollectableFileTypes value, indexed by (int)type, so the enum values must
        // run from 0 to Length-1. The lists must exist before CreateSetData fills them.
        for (int i = 0; i < mSets.Length; i++)
            mSets[i] = new List<SetData>();

        // Create data.
        CreateSetData();
    }

    /// <summary>
    /// Start
    /// </summary>
    public void Start()
    {
        if (LevelFlow.Instance != null)
            LevelFlow.Instance.RegisterLevelStartEvent(OnLevelStart, true);
    }

    /// <summary>
    /// Called when we're destroyed.
    /// </summary>
    public void OnDestroy()
    {
        if (LevelFlow.Instance != null)
            LevelFlow.Instance.DeRegisterLevelStartEvent(OnLevelStart);
    }
    
    /// <summary>
    /// Called when the level has begun.
    /// </summary>
    public void OnLevelStart(object sender, LevelFlowEventArgs args)
    {
        // Subscribes only when a Level-mode start finds a Player-tagged object with an Inventory.
        if (args.CurrentMode == LevelFlowModes.Level)
        {
            GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
            if (playerGO != null)
            {
                Inventory playerInventory = playerGO.GetComponent<Inventory>();
                if (playerInventory != null)
                    playerInventory.AddEvent += OnInventoryAdd;
            }
        }
    }

    /// <summary>
    /// Called when an item is added to player inventory.
    /// </summary>
    private void OnInventoryAdd(object sender, Inventory.InventoryEventArgs e)
    {
        CollectableFilePickup pickup = e.Item.GetComponent<CollectableFilePickup>();
        if (pickup != null && mInventoryModel != null && mSkillsModel != null)
        {
            SetData setData = GetSetData(pickup.Definition);
            // setData.IsComplete still holds its value from before this piece, so comparing it
            // with the fresh result catches the moment of completion. CheckComplete must run after
            // this, or the notice would never fire.
            if (setData != null)
            {
                // Is the set entirely complete now?
                bool isComplete = IsComplete(setData);

                // Are we notifying that the file is completed?
                bool notifyComplete =
                    !setData.IsComplete &&
                    isComplete &&
                    EventsMenuController.Instance != null &&
                    LevelFlow.Instance != null &&
                    LevelFlow.Instance.IsModeInitialized;

                // if this completes the set, notify.
                if (notifyComplete)
                {
                    // The notice needs the events UI and an initialized LevelFlow; completion data
                    // is updated either way.
                    GameObject playerGameObject = GameObject.FindGameObjectWithTag(
                        "Player");

                    // Notify event UI.
                    EventsMenuController.Instance.AddCollectableFileEvent(
                        playerGameObject,
                        pickup);
                }

                // Update File Data state.
                CheckComplete(pickup.Definition);
            }
        }
    }

    /// <summary>
    /// Whether a given set is complete.
    /// </summary>
    private bool IsComplete(SetData data)
    {
        // A set with no pickups counts as complete.
        bool complete = false;
        int foundTotal = 0;
        foreach (CollectableFileDef pickupDef in data.Pickups)
            if (mInventoryModel.IsPossessed(pickupDef))
                foundTotal++;

        if (foundTotal == data.Pickups.Count)
            complete = true;

        return complete;
    }

    /// <summary>
    /// Check if the item possessed requirements are satisfied.
    /// </summary>
    private bool IsResearched(SetData data)
    {
        // An empty ItemPossesseds list counts as met, so sets without requirements research as
        // soon as they are complete.
        bool foundAll = false;
        int foundTotal = 0;
        foreach (InventoryItemDef itemDef in data.ItemPossesseds)
            if (mInventoryModel.IsPossessed(itemDef))
                foundTotal++;

        if (foundTotal == data.ItemPossesseds.Count)
            foundAll = true;

        return foundAll;
    }

    /// <summary>
    /// Give out any rewards owed to the player.
    /// </summary>
    private void GiveRewards(SetData data)
    {
        // Give rewards if we have yet to do so.
        if (data.IsComplete && !data.IsResearched)
        {
            // Both flags are checked, so calling this twice grants once. IsResearched is set only
            // after every grant.
            foreach (InventoryItemDef itemDef in data.ItemPossesseds)
                mInventoryModel.Possess(itemDef, null);

            // ItemUnlocks are unlocked through the skills model, not possessed.
            foreach (InventoryItemDef itemDef in data.ItemUnlocks)
                mSkillsModel.Unlock(itemDef);

            foreach (PlayerSkillDef skillDef in data.SkillUnlocks)
                mSkillsModel.Unlock(skillDef);

            data.IsResearched = true;
        }
    }

    /// <summary>
    /// Create data of each file set.
    /// </summary>
    private void CreateSetData()
    {
        // Find all file pickup definitions of the given level type
        // and create a SetData object out of them.
        foreach (CollectableFileDef fileDef in
            DefinitionManager.GetDefinitions<CollectableFileDef>())
        {
            // Ignore categories with no set name.
            if (DMString.IsUnspecified(fileDef.Category))
                continue;

            // Find existing set data.
            List<SetData> setDataList = mSets[(int)fileDef.FileType];
            // Sets are keyed by Category within one file type; the same Category under two types
            // makes two separate sets.
            SetData setData = null;

            foreach (SetData data in setDataList)
            {
                if (data.Identifier == fileDef.Category)
                {
                    setData = data;
                    break;
                }
            }

            // Only a CompletedFile definition creates a set and supplies its texts and rewards,
            // and it is not added to Pickups. Any other definition seen before its set exists is
            // logged and dropped, so the order from DefinitionManager matters.
            if (setData == null && fileDef.Type == PickupDef.Types.CompletedFile)
            {
                // Create new set data with info from the completed file def.
                setData = new SetData();
                // IsResearched starts true, so no rewards flow until UpdateFileData at the end of
                // this method clears it.
                setData.Identifier = fileDef.Category;
                setData.FileName = fileDef.FileName;
                setData.FileDescription = fileDef.FileDescription;
                setData.PickupMessage = fileDef.PickupMessage;
                setData.IsResearchRequired = fileDef.IsResearchRequired;
                setData.ItemPossesseds = GetInventoryItemDefs(fileDef.ItemPossesseds);
                setData.ItemUnlocks = GetInventoryItemDefs(fileDef.ItemUnlocks);
                setData.SkillUnlocks = GetSkillDefs(fileDef.SkillUnlocks);
                setData.Pickups = new List<CollectableFileDef>();
                setDataList.Add(setData);
            }
            else if (setData == null)
            {
                DMDebug.LogError(
                    "CollectableFileModel: Definition {0} has an invalid Type: {1}",
                    fileDef,
                    fileDef.Type);
            }
            else
            {
                // Piece definitions fill Pickups in the order DefinitionManager returns them.
                setData.Pickups.Add(fileDef);
            }
        }

        // Check completion and rewards of the new sets.
        UpdateFileData();
    }

    /// <summary>
    /// Get set data for the given item def.
    /// </summary>
    private SetData GetSetData(InventoryItemDef itemDef)
    {
        SetData setData = null;

        // Non-file definitions give null. When sets share an Identifier the last one would be
        // returned, but CreateSetData keeps identifiers unique per type.
        CollectableFileDef fileDef = itemDef as CollectableFileDef;
        if (fileDef != null)
        {
            foreach (SetData data in mSets[(int)fileDef.FileType])
            {
                if (data.Identifier == fileDef.Category)
                {
                    setData = data;
                }
            }
        }

        return setData;
    }

    /// <summary>
    /// Get collectable file reward item defs.
    /// </summary>
    private List<InventoryItemDef> GetInventoryItemDefs(string[] ids)
    {
        List<InventoryItemDef> itemDefs = new List<InventoryItemDef>();

        if (ids != null)
        {
            foreach (string id in ids)
            {
                // Ids that resolve to no definition are skipped without a log, so they only
                // shorten the reward list.
                InventoryItemDef itemDef = DefinitionManager.Get<InventoryItemDef>(id);

                if (itemDef != null)
                    itemDefs.Add(itemDef);
            }
        }

        return itemDefs;
    }

    /// <summary>
    /// Get collectable file reward skills.
    /// </summary>
    private List<PlayerSkillDef> GetSkillDefs(string[] ids)
    {
        List<PlayerSkillDef> skillDefs = new List<PlayerSkillDef>();

        if (ids != null)
        {
            foreach (string id in ids)
            {
                PlayerSkillDef skillDef = DefinitionManager.Get<PlayerSkillDef>(id);

                if (skillDef != null)
                    skillDefs.Add(skillDef);
            }
        }

        return skillDefs;
    }

    /// <summary>
    /// Complete the given file. Parameter should exist in mSets.
    /// </summary>
    private void CompleteFile(SetData data)
    {
        // Without the inventory model nothing is possessed and the set is left unchanged.
        if (mInventoryModel != null)
        {
            foreach (CollectableFileDef pickupDef in data.Pickups)
                mInventoryModel.Possess(pickupDef);

            data.IsComplete = true;

            // Give rewards.
            GiveRewards(data);
        }
    }

    /// <summary>
    /// Initialization check. Performs no work.
    /// </summary>
    private void CheckInitialized()
    {
    }

    /// <summary>
    /// Structure to define categories of collectable file pickups.
    /// </summary>
    public class SetData
    {
        /// <summary>
        /// Identifier for the category of files.
        /// </summary>
        public string Identifier;

        /// <summary>
        /// Categorical file name.
        /// </summary>
        public string FileName;

        /// <summary>
        /// Categorical description.
        /// </summary>
        public string FileDescription;

        /// <summary>
        /// Message to display when a pickup is consumed.
        /// </summary>
        public string PickupMessage;

        /// <summary>
        /// Whether research is required for the reward unlocks.
        /// </summary>
        public bool IsResearchRequired;

        /// <summary>
        /// Items that need to be possessed for research to take place.
        /// </summary>
        public List<InventoryItemDef> ItemPossesseds;

        /// <summary>
        /// The items that this file unlocks if complete.
        /// </summary>
        public List<InventoryItemDef> ItemUnlocks;

        /// <summary>
        /// The skills that this file unlocks if complete.
        /// </summary>
        public List<PlayerSkillDef> SkillUnlocks;

        /// <summary>
        /// The pickups that create the file.
        /// </summary>
        public List<CollectableFileDef> Pickups;

        /// <summary>
        /// Whether this set is complete.
        /// </summary>
        public bool IsComplete;

        /// <summary>
        /// Whether this set rewards are given.
        /// </summary>
        public bool IsResearched = true;
    }
}
