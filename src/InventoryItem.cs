using UnityEngine;

/// <summary>
/// Anything an Inventory can hold: weapons and the pickups derived from this class. A pickup lying
/// in the level is taken when the player walks into its trigger. OnAdd decides what taking it does:
/// true keeps the item in the inventory, false means it was used up on the spot (health, ammo...).
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Inventory Item")]
public class InventoryItem : MonoBehaviour
{
	/// <summary> Definition looked up when none was given by InventoryItemDef.CreateInstance. </summary>
	public string DefaultDefinitionId;

	/// <summary> String id of the name shown for the item. </summary>
	public string StringIdDisplayName;

	/// <summary> Icon sprite shown for the item. </summary>
	public string IconName;

	/// <summary> Animation set the character uses while the item is selected (weapons). </summary>
	public string AnimationSet;

	/// <summary> Selecting the item puts it in the character's hand. </summary>
	public bool IsAttachOnSelect;

	/// <summary> Can be selected in an item set. </summary>
	public bool IsSelectable = true;

	/// <summary> Sound of picking it up, when the HUD has none for its kind. </summary>
	public AudioSet PickupSound;
	public float PickupVolume = 1.0f;

	private InventoryItemDef mDefinition;

	/// <summary> The character whose inventory holds the item, or null. </summary>
	public GameObject Owner { get; set; }

	public InventoryItemDef Definition
	{
		get
		{
			if (mDefinition == null && DMString.IsSpecified(DefaultDefinitionId) && DefinitionManager.Instance != null)
			{
				mDefinition = InventoryItemDef.Get(DefaultDefinitionId);
			}
			return mDefinition;
		}
		set { mDefinition = value; }
	}

	/// <summary>
	/// Called by Inventory.Add. Returns true to be kept in the inventory, false when the item was
	/// used up (it then destroys itself if it should go).
	/// </summary>
	public virtual bool OnAdd(Inventory inventory)
	{
		return true;
	}

	/// <summary>
	/// Whether this inventory may take the item now.
	/// </summary>
	public virtual bool IsPickupAllowed(Inventory inventory)
	{
		return inventory != null;
	}

	/// <summary>
	/// The player walking into a pickup that nobody holds takes it.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if (Owner != null || !other.CompareTag("Player"))
		{
			return;
		}

		Inventory inventory = other.GetComponent<Inventory>();
		if (inventory != null && IsPickupAllowed(inventory))
		{
			inventory.Add(this);
		}
	}

	void OnDestroy()
	{
		OnDestroyImpl();
	}

	/// <summary>
	/// Clean-up when the item is destroyed: it leaves the inventory that holds it.
	/// </summary>
	protected virtual void OnDestroyImpl()
	{
		if (Owner != null)
		{
			Inventory inventory = Owner.GetComponent<Inventory>();
			if (inventory != null)
			{
				inventory.Remove(this);
			}
		}
	}
}
