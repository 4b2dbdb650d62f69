using System;
using UnityEngine;

/// <summary>
/// Definition of anything that can sit in an inventory: weapons (WeaponDef, GunDef) and pickups
/// (PickupDef, CollectableFileDef). CreateInstance stamps out its PrefabTemplate with the
/// definition's data applied and the InventoryItem pointing back at it.
/// </summary>
[Serializable]
public class InventoryItemDef : Definition
{
	/// <summary>
	/// Where an item can be had (the campaign regions).
	/// </summary>
	public enum ItemRegion
	{
		None,
		West,
		East
	}

	/// <summary> String id of the display name. </summary>
	public string Name;

	/// <summary> String id of the description. </summary>
	public string Description;

	/// <summary> Name of the icon sprite (menus add their prefixes). </summary>
	public string SpriteName;

	/// <summary> String id of the message shown when it is picked up. </summary>
	public string PickupMessage;

	/// <summary> The prefab an instance is made from. </summary>
	public GameObject PrefabTemplate;

	/// <summary> The loadout slot the item goes in. </summary>
	public InventorySlot Slot = InventorySlot.None;

	public ItemRegion Region = ItemRegion.None;

	/// <summary> Needs a skill to unlock it before it can be used. </summary>
	public bool IsLocked;

	/// <summary> Kept in the player's inventory after the level ends. </summary>
	public bool IsPersistent = true;

	/// <summary> Can be equipped in a loadout slot. </summary>
	public bool IsSelectable;

	/// <summary> Dropped by a character that dies carrying it. </summary>
	public bool IsDropOnDeath;

	/// <summary> Handed to the player by a character that surrenders. </summary>
	public bool IsGiveOnSurrender;

	/// <summary> Picking it up shows no notice on the HUD. </summary>
	public bool SuppressPickupEvent;

	public static InventoryItemDef Get(string id)
	{
		return DefinitionManager.Get<InventoryItemDef>(id);
	}

	/// <summary>
	/// Instantiates PrefabTemplate, applies this definition to it and names it after the
	/// definition. Null when there is no template.
	/// </summary>
	public virtual GameObject CreateInstance()
	{
		if (PrefabTemplate == null)
		{
			Debug.LogError(string.Format("InventoryItemDef: Missing PrefabTemplate for Definition {0}.", Identifier));
			return null;
		}

		GameObject instance = UnityEngine.Object.Instantiate(PrefabTemplate) as GameObject;
		instance.name = Identifier;
		InitInstance(instance);
		return instance;
	}

	/// <summary>
	/// Points the instance's InventoryItem at this definition. Subclasses push their own data.
	/// </summary>
	public virtual void InitInstance(GameObject instance)
	{
		if (instance != null)
		{
			InventoryItem item = instance.GetComponent<InventoryItem>();
			if (item != null)
			{
				item.Definition = this;
			}
		}
	}
}
