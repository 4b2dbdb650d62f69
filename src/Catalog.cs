using System;

[Serializable]
public class CatalogEntryDef : Definition
{
	/// <summary>
	/// Item id entries to unlock when this is purchased.
	/// </summary>
	[DefinitionReference(typeof(InventoryItemDef))]
	public string[] ItemIds;

	/// <summary>
	/// Skill id entries to unlock when this is purchased.
	/// </summary>
	[DefinitionReference(typeof(PlayerSkillDef))]
	public string[] SkillIds;

	/// <summary>
	/// Display name of the entry.
	/// This will override any named item or skill.
	/// </summary>
	public string Name=string.Empty;

	/// <summary>
	/// Display description of the entry.
	/// This will override any named item or skill.
	/// </summary>
	public string Description=string.Empty;

	/// <summary>
	/// Amount of rupees this entry costs.
	/// </summary>
	public int Price=0;

	/// <summary>
	/// The entry is valid only if base validation passes and at least one item or skill id is set.
	/// </summary>
	public override bool Validate()
	{
		bool result=base.Validate();

		int count=0;

		if(ItemIds!=null)
		{
			foreach(string item in ItemIds)
			{
				// Ids that fail DMString.IsSpecified are not counted, so an array holding only
				// such ids still fails validation.
				if(DMString.IsSpecified(item))
				{
					++count;
				}
			}
		}

		if(SkillIds!=null)
		{
			foreach(string item in SkillIds)
			{
				if(DMString.IsSpecified(item))
				{
					++count;
				}
			}
		}

		if(count==0)
		{
			UnityEngine.Debug.LogError(string.Format("CatalogEntryDef: Entry {0} doesn't specify any items.",Identifier));
			result=false;
		}

		return result;
	}

	/// <summary>
	/// Returns the first item specified in the entry.
	/// </summary>
	public InventoryItemDef GetPrimaryItem()
	{
		// Only index 0 is looked up, even when a later id is the one that is set.
		return ItemIds!=null && ItemIds.Length > 0?InventoryItemDef.Get(ItemIds[0]):null;
	}

	/// <summary>
	/// Returns the first skill specified in the entry.
	/// </summary>
	public PlayerSkillDef GetPrimarySkill()
	{
		return SkillIds!=null && SkillIds.Length > 0?PlayerSkillDef.Get(SkillIds[0]):null;
	}
}

public class CatalogEntryDefTable : DefinitionTable
{
	public CatalogEntryDef[] Definitions;

	public override System.Collections.IEnumerator GetEnumerator()
	{
		// Definitions must be non-null before this table is enumerated.
		return Definitions.GetEnumerator();
	}

	public override Type GetDefinitionType()
	{
		return typeof(CatalogEntryDef);
	}

	public CatalogEntryDef LookupDefinition(string identifier)
	{
		return LookupDefinition<CatalogEntryDef>(Definitions,identifier);
	}
}
