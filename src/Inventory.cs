using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The items a character or a container (locker, corpse, safe) holds, in the order they came.
/// Held items are children of the inventory's object and inactive until a character puts one in
/// its hand. Item sets (WeaponSet) are typed views over the same items. Searching a container
/// rolls its loot packs into it and transfers everything the searcher may take.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Inventory")]
public class Inventory : MonoBehaviour, IEnumerable<InventoryItem>
{
	public class InventoryEventArgs : EventArgs
	{
		public InventoryItem Item;

		public InventoryEventArgs(InventoryItem item)
		{
			Item = item;
		}
	}

	public delegate void AddEventHandler(object sender, InventoryEventArgs e);
	public delegate void RemoveEventHandler(object sender, InventoryEventArgs e);

	/// <summary>
	/// Normal: a pickup; the item takes effect (OnAdd), the player's model possesses it and the HUD
	/// shows it. Silent: the same without the HUD notice. Initial: gear or loot the inventory
	/// starts with; stored as it is, no effect, no event.
	/// </summary>
	public enum AddModes
	{
		Normal,
		Silent,
		Initial
	}

	public event AddEventHandler AddEvent;
	public event RemoveEventHandler RemoveEvent;

	/// <summary> Prefabs instantiated into the inventory at start. </summary>
	public GameObject[] InitialInventory = new GameObject[0];

	/// <summary> Item definitions instantiated into the inventory at start. </summary>
	public List<string> InitialInventoryIds = new List<string>();

	/// <summary> Loot packs rolled into the inventory when it is searched. </summary>
	public string[] LootPacks = new string[0];

	/// <summary> Loot packs the level adds to the search. </summary>
	public string[] LevelLootPacks = new string[0];

	/// <summary> The first weapon goes in the hand as soon as it is selected. </summary>
	public bool AttachWeaponAtStart;

	/// <summary> Most charges the inventory can carry. </summary>
	public int MaxCharges = 1;

	private List<InventoryItem> mItems = new List<InventoryItem>();
	private Dictionary<Type, object> mItemSets = new Dictionary<Type, object>();
	private bool mAmmoFullWhenSearched;

	/// <summary> Explosive charges carried (for charge locks). </summary>
	public int NumCharges { get; private set; }

	/// <summary> True once after a search found ammo the character could not take. </summary>
	public bool AmmoFullWhenSearched
	{
		get
		{
			bool full = mAmmoFullWhenSearched;
			mAmmoFullWhenSearched = false;
			return full;
		}
	}

	void Start()
	{
		foreach (GameObject prefab in InitialInventory)
		{
			if (prefab != null)
			{
				GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
				Add(instance.GetComponent<InventoryItem>(), AddModes.Initial);
			}
		}
		foreach (string id in InitialInventoryIds)
		{
			InventoryItemDef itemDef = InventoryItemDef.Get(id);
			GameObject instance = itemDef != null ? itemDef.CreateInstance() : null;
			if (instance != null)
			{
				Add(instance.GetComponent<InventoryItem>(), AddModes.Initial);
			}
		}
	}

	/// <summary>
	/// The item set of type T over this inventory, made on first use.
	/// </summary>
	public T GetItemSet<T>() where T : class
	{
		object itemSet;
		if (!mItemSets.TryGetValue(typeof(T), out itemSet))
		{
			itemSet = Activator.CreateInstance(typeof(T), new object[] { this });
			mItemSets[typeof(T)] = itemSet;
		}
		return (T)itemSet;
	}

	public void Add(InventoryItem item)
	{
		Add(item, AddModes.Normal);
	}

	/// <summary>
	/// Gives the item to this inventory (see AddModes). An item OnAdd used up is not kept.
	/// </summary>
	public void Add(InventoryItem item, AddModes mode)
	{
		if (item == null)
		{
			return;
		}

		bool keep = (mode == AddModes.Initial) || item.OnAdd(this);
		if (keep && !mItems.Contains(item))
		{
			mItems.Add(item);
			item.Owner = gameObject;
			item.transform.parent = transform;
			item.transform.localPosition = Vector3.zero;
			item.gameObject.SetActive(false);
		}

		if (mode == AddModes.Initial)
		{
			return;
		}

		if (keep && item.Definition != null && CompareTag("Player"))
		{
			PlayerInventoryModel playerInventoryModel = GameStateManager.playerInventoryModel;
			if (playerInventoryModel != null)
			{
				playerInventoryModel.Possess(item.Definition, item);
			}
		}

		if (mode == AddModes.Normal && EventsMenuController.Instance != null)
		{
			EventsMenuController.Instance.AddPickupEvent(gameObject, item);
		}

		if (AddEvent != null)
		{
			AddEvent(this, new InventoryEventArgs(item));
		}
	}

	/// <summary>
	/// Takes the item out (it stays alive, no longer owned).
	/// </summary>
	public void Remove(InventoryItem item)
	{
		if (item != null && mItems.Remove(item))
		{
			item.Owner = null;
			item.transform.parent = null;
			if (RemoveEvent != null)
			{
				RemoveEvent(this, new InventoryEventArgs(item));
			}
		}
	}

	/// <summary>
	/// Destroys every item and the charges (before the saved inventory is applied again).
	/// </summary>
	public void Reset()
	{
		InventoryItem[] items = mItems.ToArray();
		mItems.Clear();
		foreach (InventoryItem item in items)
		{
			if (item != null)
			{
				item.Owner = null;
				Destroy(item.gameObject);
			}
		}
		NumCharges = 0;
	}

	/// <summary>
	/// First held item whose object has this name (an instance made from a prefab of that name
	/// counts too).
	/// </summary>
	public InventoryItem GetItem(string itemName)
	{
		foreach (InventoryItem item in this)
		{
			if (item.name == itemName || item.name == itemName + "(Clone)")
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// True when an item of this definition is held.
	/// </summary>
	public bool HasItem(string definitionId)
	{
		foreach (InventoryItem item in this)
		{
			if (item.Definition != null && item.Definition.Identifier == definitionId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when the item is among what the inventory starts with or could roll from its loot
	/// packs (nested packs included).
	/// </summary>
	public bool HasItemInLoot(string definitionId)
	{
		if (InitialInventoryIds.Contains(definitionId))
		{
			return true;
		}
		foreach (GameObject prefab in InitialInventory)
		{
			InventoryItem item = prefab != null ? prefab.GetComponent<InventoryItem>() : null;
			if (item != null && item.DefaultDefinitionId == definitionId)
			{
				return true;
			}
		}
		List<string> seen = new List<string>();
		return IsInPacks(LootPacks, definitionId, seen) || IsInPacks(LevelLootPacks, definitionId, seen);
	}

	private static bool IsInPacks(string[] packIds, string definitionId, List<string> seen)
	{
		if (packIds == null)
		{
			return false;
		}
		foreach (string packId in packIds)
		{
			if (DMString.IsUnspecified(packId) || seen.Contains(packId))
			{
				continue;
			}
			seen.Add(packId);
			LootPackDef pack = LootPackDef.Get(packId);
			if (pack == null || pack.Entries == null)
			{
				continue;
			}
			foreach (LootPackDef.Entry entry in pack.Entries)
			{
				if (entry.ItemId == definitionId || IsInPacks(new string[] { entry.LootPackId }, definitionId, seen))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Rolls the loot packs (and the level's) into this inventory, for the character searching it.
	/// </summary>
	public void AddLootPack(GameObject character)
	{
		PlayerInventoryModel playerInventoryModel = GameStateManager.playerInventoryModel;
		LootPack.AddToInventory(LootPacks, this, playerInventoryModel);
		LootPack.AddToInventory(LevelLootPacks, this, playerInventoryModel);
	}

	/// <summary>
	/// Takes every item of source that this inventory may pick up now; the rest stays in source.
	/// </summary>
	public void Transfer(Inventory source)
	{
		foreach (InventoryItem item in source.mItems.ToArray())
		{
			if (item != null && item.IsPickupAllowed(this))
			{
				source.Remove(item);
				Add(item);
			}
		}
	}

	/// <summary>
	/// A surrendering character hands over the items meant to be given on surrender.
	/// </summary>
	public void SurrenderTo(Inventory target)
	{
		foreach (InventoryItem item in mItems.ToArray())
		{
			if (item != null && item.Definition != null && item.Definition.IsGiveOnSurrender)
			{
				Remove(item);
				target.Add(item);
			}
		}
	}

	public bool CanPickUpCharges()
	{
		return NumCharges < MaxCharges;
	}

	public void AddCharges(int count)
	{
		NumCharges = Mathf.Min(NumCharges + count, MaxCharges);
	}

	public void UseCharges(int count)
	{
		NumCharges = Mathf.Max(NumCharges - count, 0);
	}

	/// <summary>
	/// A search found ammo the character could not take; the HUD shows that ammo is full.
	/// </summary>
	public void CantGetAmmo()
	{
		mAmmoFullWhenSearched = true;
	}

	/// <summary>
	/// The held items that still exist, in the order they were added.
	/// </summary>
	public IEnumerator<InventoryItem> GetEnumerator()
	{
		foreach (InventoryItem item in mItems.ToArray())
		{
			if (item != null)
			{
				yield return item;
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
