/*
 * Defines loot packs. Each pack has a level range, required item ids and weighted entries, and
 * each entry names an item, another loot pack or nothing. Validate runs the base checks first,
 * then checks every entry. It logs each problem rather than stopping at the first, and returns
 * false if any check failed. A LootPackId that points at the pack itself is cleared in place
 * during validation. LootPackDefTable holds the serialized array and serves enumeration, the
 * definition type and lookup by identifier through its DefinitionTable base.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class LootPackDef : Definition
{
    public int MinLevel;
    public int MaxLevel;
    [DefinitionReference(typeof(InventoryItemDef))]
    public string[] RequiredItemIds;
    public Entry[] Entries;

    public LootPackDef() { }

    public static LootPackDef Get(string id)
    {
        return DefinitionManager.Get<LootPackDef>(id);
    }
    
    public override bool Validate()
    {
        bool isValid = base.Validate();

        if (Entries != null)
        {
            for (int entryIndex = 0; entryIndex < Entries.Length; entryIndex++)
            {
                Entry entry = Entries[entryIndex];
                // Group zero is allowed; only negative groups are rejected.
                if (entry.Group < 0)
                {
                    Debug.LogError(string.Format("LootPackDef: Negative Group for entry {0} from Definition {1}.", entryIndex, Identifier));
                    isValid = false;
                }

                // Points of zero are rejected as well as negatives.
                if (entry.Points <= 0)
                {
                    Debug.LogError(string.Format("LootPackDef: Points must be > 0 for entry {0} from Definition {1}.", entryIndex, Identifier));
                    isValid = false;
                }

                // An entry may name one target or none, but not both; an entry with neither is
                // valid and shows as "Nothing" in Description.
                if (DMString.IsSpecified(entry.ItemId) && DMString.IsSpecified(entry.LootPackId))
                {
                    Debug.LogError(string.Format("LootPackDef: Cannot have both ItemId and LootPackId for entry {0} from Definition {1}.", entryIndex, Identifier));
                    isValid = false;
                }

                // Only a pack naming itself directly is caught here. The reference is nulled on
                // the entry object, so later reads of this definition no longer see it, while
                // isValid still reports the error.
                if (DMString.IsSpecified(Identifier) && entry.LootPackId == Identifier)
                {
                    Debug.LogError(string.Format("LootPackDef: Cannot refer to the parent LootPackDef in a LootPackId for entry {0} from Definition {1}.", entryIndex, Identifier));
                    entry.LootPackId = null;
                    isValid = false;
                }
            }
        }
        
        return isValid;
    }


    [Serializable]
    public class Entry
    {
        public int Group;
        public int Points;
        public int LevelModifier;
        public bool AllowDuplicates;
        [DefinitionReference(typeof(InventoryItemDef))]
        public string ItemId;
        [DefinitionReference(typeof(LootPackDef))]
        public string LootPackId;

        public Entry() { }
        
        public string Description
        {
            get
            {
                // ItemId wins over LootPackId in the text. For example, Group 1, Points 5 and
                // ItemId "X" gives "Group 1 Points 5 Item X".
                return string.Format("Group {0} Points {1} {2}", Group, Points, DMString.IsSpecified(ItemId) ? "Item " + ItemId : (DMString.IsSpecified(LootPackId) ? "Pack " + LootPackId : "Nothing"));
            }
        }
    }
}


public class LootPackDefTable : DefinitionTable
{
    public LootPackDef[] Definitions;

    public LootPackDefTable() { }

    public override IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }

    public override Type GetDefinitionType()
    {
        return typeof(LootPackDef);
    }

    public LootPackDef LookupDefinition(string identifier)    
    {
        return LookupDefinition<LootPackDef>(Definitions, identifier);
    }
}
