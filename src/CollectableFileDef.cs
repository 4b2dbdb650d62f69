/*
 * Definition data for a collectable file pickup, fetched by identifier through DefinitionManager.
 * Validation requires a collectable or completed file type and a category.
 */
using System;
using UnityEngine;

[Serializable]
public class CollectableFileDef : PickupDef 
{
	public CollectableFileTypes FileType;
    public string FileName;
    public string FileDescription;
    public bool IsResearchRequired;
    
    /// <summary>
    /// Each string is a definition identifier, and the attribute names the definition type it
    /// refers to.
    /// </summary>
    [DefinitionReference(typeof(InventoryItemDef))]
    public string[] ItemPossesseds;
    [DefinitionReference(typeof(InventoryItemDef))]
    public string[] ItemUnlocks;
    [DefinitionReference(typeof(PlayerSkillDef))]
    public string[] SkillUnlocks;

    public bool PersistAcrossCampaigns = true;

	public static CollectableFileDef Get(string id)
	{
		return DefinitionManager.Get<CollectableFileDef>(id);
	}
    
    public override GameObject CreateInstance()
	{
		GameObject instance = base.CreateInstance();
		
		if(instance != null)
		{
		}
		
		return instance;
	}
	
	public override bool Validate()
	{
		// Validation starts from the base result so that base failures are kept. Each check below
		// can only clear the flag, and every failed check is logged instead of stopping at the
		// first one.
		bool valid = base.Validate();
	
		if(Type != PickupDef.Types.CollectableFile &&
			Type != PickupDef.Types.CompletedFile)
		{
			// ERROR
			Debug.LogError(string.Format("CollectableFileDef: " +
				"Definition {0} Invalid type {1}.",
				Identifier, Type));
			// Error
			valid = false;
		}
		
		if(DMString.IsUnspecified(Category))
		{
			// ERROR
			Debug.LogError(string.Format("CollectableFileDef: " +
				"Missing Category for Definition {0}.",
				Identifier));
			// Error
			valid = false;
		}
	
		return valid;
	}
}
