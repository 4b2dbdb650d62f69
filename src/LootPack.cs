/*
 * Fills an inventory from loot-pack definitions by weighted random choice. Each public overload
 * ends in CheckPackRequirements and then AddPackToInventory. That method sums entry points per
 * group over the entries whose requirements pass, then makes one weighted pick in each group. A
 * picked entry may create an item and may also recurse into a nested pack. When a scene Inventory
 * is given, items are instantiated into it. Otherwise they are marked possessed in the
 * PlayerInventoryModel. Points and level limits depend on the current level's loot level and on
 * the player's skills.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

// LootPacks are used to choose one to many loot entries to populate a loot crate.
// Entries are chosen randomly using the cumlative system, where each entry can
// contribute points to the overall weight. Eg. if one entry has a point value of
// 2 and another has 8, the odds of choosing the first is 20% and the second is
// 80%.
public class LootPack
{
    /// <summary>
    /// Returns 0 when there is no LevelFlow instance or no current level.
    /// </summary>
    static public int CurrentLootLevel
    {
        get { return (LevelFlow.Instance != null && 
                      LevelFlow.Instance.CurrentLevel != null ? 
                      LevelFlow.Instance.CurrentLevel.LootLevel : 0); }
    }
    
    static public void AddToInventory(LootPackDef pack, Inventory inventory, PlayerInventoryModel playerInventory)
    {
        if (CheckPackRequirements(pack, inventory, playerInventory))
            AddPackToInventory(pack, inventory, playerInventory);
    }
    
    static public void AddToInventory(LootPackDef[] packs, Inventory inventory, PlayerInventoryModel playerInventory)
    {
        if (packs != null && inventory != null)
        {
            foreach (LootPackDef pack in packs)
                AddToInventory(pack, inventory, playerInventory);
        }
    }
    
    /// <summary>
    /// Empty ids are skipped silently; an id that is set but has no definition is logged as an
    /// error and skipped.
    /// </summary>
    static public void AddToInventory(string[] packIds, Inventory inventory, PlayerInventoryModel playerInventory)
    {
        if (packIds != null)
        {
            foreach (string packId in packIds)
            {
                LootPackDef lootPack = LootPackDef.Get(packId);
                if (DMString.IsSpecified(packId) && lootPack == null)
                    Debug.LogError(string.Format("{0}: Failed to find Loot Pack '{1}' for Inventory.", 
                                                 inventory.name, packId));
                else if (lootPack != null) 
                    AddToInventory(lootPack, inventory, playerInventory);
            }
        }
    }
    
    static void AddPackToInventory(LootPackDef pack, Inventory inventory, PlayerInventoryModel playerInventory)
    {
        // These are parallel lists, with groups in first-seen order and points holding the
        // matching group totals.
        List<int> groups = new List<int>(pack.Entries.Length);
        List<int> points = new List<int>(pack.Entries.Length);
        
        for (int i = 0; i < pack.Entries.Length; ++i)
        {
            LootPackDef.Entry entry = pack.Entries[i];
            
            // pre-check requirements
            if (!CheckEntryRequirements(entry, pack, inventory, playerInventory))
                continue;
            
            int groupIndex = groups.IndexOf(entry.Group);
            if (groupIndex < 0)
            {
                groups.Add(entry.Group);
                points.Add(0);
                groupIndex = groups.Count - 1;
            }
            
            int entryPoints = GetEntryPoints(entry, pack, playerInventory);
            points[groupIndex] += entryPoints;
        }
        
        for (int i = 0; i < groups.Count; ++i)
        {
            // Random.Range with ints excludes the maximum, giving 0 to total - 1. With weights 2
            // and 8 (total 10), values 0 and 1 pick the first entry (20%). Otherwise 2 is
            // subtracted and the second entry always wins. A group totalling 0 yields 0, which no
            // zero-point entry exceeds, so nothing is picked.
            int randomPoint = UnityEngine.Random.Range(0, points[i]);
            
            foreach (LootPackDef.Entry entry in pack.Entries)
            {
                if (entry.Group != groups[i]) continue;
                
                // check requirements again
                if (!CheckEntryRequirements(entry, pack, inventory, playerInventory))
                    continue;
                
                if (GetEntryPoints(entry, pack, playerInventory) > randomPoint)
                {
                    if (DMString.IsSpecified(entry.ItemId))
                    {
                        InventoryItemDef itemDef = InventoryItemDef.Get(entry.ItemId);
                        if (itemDef != null)
                        {
                            // Unity's implicit bool is false for a destroyed Inventory as well as
                            // null, so such a case falls to the player model.
                            if (inventory)
                            {
                                GameObject newItem = itemDef.CreateInstance();
                                if (newItem != null)
                                {
                                    InventoryItem newInventoryItem = newItem.GetComponent<InventoryItem>();
                                    if (newInventoryItem != null)
                                        inventory.Add(newInventoryItem, Inventory.AddModes.Initial);
                                }
                            }
                            else
                                playerInventory.Possess(itemDef);
                        }
                    }
                    
                    // An entry may grant both an item and a nested pack, and the nested pack gets
                    // its own full requirement check and roll.
                    if (DMString.IsSpecified(entry.LootPackId))
                    {
                        LootPackDef packDef = LootPackDef.Get(entry.LootPackId);
                        if (packDef != null && CheckPackRequirements(packDef, inventory, playerInventory))
                            AddToInventory(packDef, inventory, playerInventory);
                    }
                    
                    // At most one entry is granted per group per pack roll.
                    break;
                }
                else 
                    randomPoint -= GetEntryPoints(entry, pack, playerInventory);
            }
        }
    }

    /// <summary>
    /// A pack passes only if the loot level fits, every known required item is possessed or in the
    /// inventory, and at least one entry passes its own check. A null or empty Entries array fails.
    /// </summary>
    static bool CheckPackRequirements(LootPackDef pack, Inventory inventory, PlayerInventoryModel playerInventory)
    {
        if (pack == null)
            return false;
        
        // Level Check:
        if (CurrentLootLevel < pack.MinLevel ||
            (pack.MaxLevel > 0 && pack.MaxLevel >= pack.MinLevel && CurrentLootLevel > pack.MaxLevel))
            return false;
        
        if (pack.RequiredItemIds != null && pack.RequiredItemIds.Length > 0)
        {
            if (playerInventory != null)
            {
                foreach (string itemId in pack.RequiredItemIds)
                {
                    InventoryItemDef itemDef = InventoryItemDef.Get(itemId);
                    // Required ids with no definition are ignored rather than failing the pack.
                    if (itemDef == null) continue;
                    
                    bool satisfiedRequirement = false;
                    
                    if (playerInventory.IsPossessed(itemDef))
                        satisfiedRequirement = true;
                    
                    if (!satisfiedRequirement && inventory != null && 
                        inventory.HasItem(itemId))
                        satisfiedRequirement = true;
                    
                    if (!satisfiedRequirement)
                        return false;
                }
            }
            else
                return false;
        }

       // Check Entries
        bool atLeastOneSelectableEntry = false;
        if (pack.Entries != null)
        {
            foreach (LootPackDef.Entry entry in pack.Entries)
            {
                if (CheckEntryRequirements(entry, pack, inventory, playerInventory))
                {
                    atLeastOneSelectableEntry = true;
                    break;
                }
            }
        }
        
        return atLeastOneSelectableEntry;
    }

    /// <summary>
    /// An entry that has only a nested pack id inherits that pack's requirements. An entry whose
    /// known item must not be duplicated fails when there is no player model, when the inventory
    /// already has it, or when the player already possesses it.
    /// </summary>
    private static bool CheckEntryRequirements(LootPackDef.Entry entry, LootPackDef pack, Inventory inventory, PlayerInventoryModel playerInventory)
    {
        // Check sub pack for item requirements
        if (DMString.IsSpecified(entry.LootPackId) && !DMString.IsSpecified(entry.ItemId)) // Hack, we can nest better, but this prevents us from having to 
        {                                                                                  // check if our nested pack can generate only a single item, or many items.
            if (!CheckPackRequirements(LootPackDef.Get(entry.LootPackId), inventory, playerInventory))
                return false;
        }
        
        if (!entry.AllowDuplicates && DMString.IsSpecified(entry.ItemId))
        {
            InventoryItemDef itemDef = InventoryItemDef.Get(entry.ItemId);
            if (itemDef != null)
            {
                if (playerInventory == null)
                    return false;
                
                if (inventory != null && inventory.HasItem(entry.ItemId))
                    return false;
                
                if (playerInventory.IsPossessed(itemDef))
                    return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Base points plus the level bonus are clamped at 0, and the skill modifier is then added on
    /// top. For example, Points 2, loot level 3, MinLevel 1 and LevelModifier 1 give 4; a modifier
    /// of 0.05 adds 5, for 9.
    /// </summary>
    static int GetEntryPoints(LootPackDef.Entry entry, LootPackDef pack, PlayerInventoryModel playerInventory)
    {
        int pts = entry.Points;
        pts += (CurrentLootLevel - pack.MinLevel) * entry.LevelModifier;
        pts = Mathf.Max(pts, 0);
        
        PlayerSkillsModel psm = GameStateManager.playerSkillsModel;
        if (psm != null)
        {
            PickupDef pickupDef = DefinitionManager.Get<PickupDef>(entry.ItemId);
            pts = pts + (int)(psm.GetLootDropModifier(pickupDef) * 100.0f); //The idea is that the 1-(int)(modifier) - e.g. 5 percent would mean a loot 
        }                                                                   //drop chance with 2 base points would be roughly 20% to get an item
        return pts;
    }
}
