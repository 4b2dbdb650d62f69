using UnityEngine;
using System;

/// <summary>
/// Data definition for one pickup. Type decides which component CreateInstance fills from Quantity
/// and Category, and which component Validate requires on PrefabTemplate.
/// </summary>
[System.Serializable] // to get Unity serialization goodness
public class PickupDef : InventoryItemDef
{
	public enum Types
	{
		Undefined			//Definition type undefined

		, Ammo				//Instant, finite ammo type
		, Collectable 		//Inventory item object, one per level
		, Health			//Instant health pick-up
		, Money				//One per level inventory item, e.g. reward folder
		, LevelTimer		//Adds time to the Bomb Countdown Timer, set to -1 for delayed timer activation.
		, Oxygen			//Instant buoyant air (O2) pickup
		, SearchDevice		//Equippable inventory item object.
		, CollectableFile	//One per level equippable inventory item, e.g. document folder
		, CompletedFile		//A CollectableFile with its access code available.
		, Passport			//A special item that can be collected (equipped?) up to three times in a single level.
		, Weapon			//Weapon pickup item (for non-starting weapons)
		, Charge			//Charge pickup that can be placed in the ChargeSockets and detonated via the timer
		, ThreatReducer		//Pickup which decreases the threat.
		, HandGrenade		//Hand grenade pickup (pool of)
		, SmartAmmo			//Smart ammo pickup (ammo or burden)
	}
	public Types		Type;		//Data that should be saved (serialized) for this type.
									// Taken care of by ObjectDefinition. KEEP AT END OF SERIALIZED DATA!!
	public float		Quantity;	//Data that should be saved (serialized) for this type.

	/// <summary>
	/// Its meaning depends on Type: an AmmoTypes name for Ammo, a SearchableTypes name for
	/// SearchDevice, a WeaponDef id for Weapon, and a category for Collectable and Money.
	/// </summary>
	public string		Category = string.Empty;		//Additional string property

	public int Max { get; set; }							//Most useful as an override return or computed value

	/// <summary>
	/// Hides the base Get so that callers get the lookup typed as PickupDef.
	/// </summary>
	public static new PickupDef Get(string id)
	{
		return DefinitionManager.Get<PickupDef>(id);
	}

	/// /Converts the category string into a enumerated AmmoType enum value.
	public AmmoTypes ParseAmmoTypes()
	{
		// Pistol is the fallback when Category is not an AmmoTypes member name (case-sensitive).
		// The error is logged, but the caller still gets a usable value.
		AmmoTypes type = AmmoTypes.Pistol;
		try {
			type = (AmmoTypes)Enum.Parse(typeof(AmmoTypes), this.Category);
		} catch  {
			Debug.LogError(string.Format("PickupDef: Unrecognized AmmoType {0} for Definition {1}.", Category, Identifier));
		}
		return type;
	}

	/// /Converts the category string into a enumerated SearchableTypes enum value.
	public SearchableTypes ParseSearchableTypes()
	{
		// Computer is the fallback for an unparsable Category, as in ParseAmmoTypes.
		SearchableTypes type = SearchableTypes.Computer;
		try {
			type = (SearchableTypes)Enum.Parse(typeof(SearchableTypes), this.Category);
		} catch  {
			Debug.LogError(string.Format("PickupDef: Unrecognized SearchableTypes {0} for Definition {1}.", Category, Identifier));
		}
		return type;
	}

	/// <summary>
	/// Generates the GameObject based on Definition.Type, filling in an appropriate component.
	/// Stamps out a GameObejctInstance from a PrefabTemplate.
	/// Typically used by spawners at a location in the game.
	/// </summary>
	public override GameObject CreateInstance()
	{
		// If the base returns null, null is passed back and no component is touched.
		GameObject game = base.CreateInstance();

		if (game != null)
		{
			// Passport and SmartAmmo have no case here, so their prefab components keep whatever
			// values were authored on them.
			switch (Type)
			{
			case Types.Undefined:
				break;

			case Types.Ammo:
				AmmoPickup ammoPickup = game.GetComponent<AmmoPickup>();
				if (ammoPickup != null)
				{
					// RoundToInt rounds halves to even, e.g. Quantity 2.5 gives 2 and 3.5 gives 4.
					ammoPickup.AmmoAmount = Mathf.RoundToInt(this.Quantity);
					ammoPickup.AmmoType = ParseAmmoTypes();
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing AmmoPickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;
			case Types.Collectable:
				CollectablePickup collectablePickup = game.GetComponent<CollectablePickup>();
				if (collectablePickup != null)
				{
					collectablePickup.SetCollectableCategory(Category);
					collectablePickup.SetCollectableCount(Mathf.RoundToInt(this.Quantity));
					collectablePickup.StringIdDisplayName = Name;
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing CollectablePickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;
			case Types.Health:
				HealthPickup healthPickup = game.GetComponent<HealthPickup>();
				if (healthPickup)
				{
					healthPickup.HealthAmount = this.Quantity;
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing HealthPickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;
			case Types.Money:
				MoneyPickup moneyPickup = game.GetComponent<MoneyPickup>();
				if (moneyPickup)
				{
					moneyPickup.SetCollectableCategory(Category);
					moneyPickup.SetCollectableCount(Mathf.RoundToInt(this.Quantity));
					moneyPickup.StringIdDisplayName = Name;
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing MoneyPickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;
			case Types.LevelTimer:
				LevelTimerPickup timerPickup = game.GetComponent<LevelTimerPickup>();
				if (timerPickup)
				{
					timerPickup.TimerChange = this.Quantity;
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing LevelTimerPickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;
			case Types.Oxygen:
				OxygenPickup oxygenPickup = game.GetComponent<OxygenPickup>();
				if (oxygenPickup)
				{
					oxygenPickup.OxygenAmount = this.Quantity;
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing OxygenPickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;
			case Types.SearchDevice:
				SearchDevicePickup searchPickup = game.GetComponent<SearchDevicePickup>();
				if (searchPickup)
				{
					searchPickup.SearchRate = this.Quantity;
					searchPickup.SearchType = ParseSearchableTypes();
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing SearchDevicePickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;
			case Types.CollectableFile:
			case Types.CompletedFile:
				CollectableFilePickup filePickup = game.GetComponent<CollectableFilePickup>();
				if (filePickup)
				{
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing CollectableFilePickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;

			case Types.Weapon:
				WeaponPickup weaponPickup = game.GetComponent<WeaponPickup>();
				if (weaponPickup)
				{
					weaponPickup.WeaponDefId = Category;
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing WeaponPickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;

			case Types.Charge:
				ChargePickup chargePickup = game.GetComponent<ChargePickup>();
				if (chargePickup)
				{
					// The cast truncates, unlike the RoundToInt used for other types, e.g. 2.9
					// gives 2 charges.
					chargePickup.NumCharges = (int)Quantity;
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing ChargePickup component in PrefabTemplate for Definition {0}.", Identifier));					
				}
				break;

			case Types.ThreatReducer:
				ThreatReducerPickup treatPickup = game.GetComponent<ThreatReducerPickup>();
				if (treatPickup)
				{
					// Quantity is authored as a positive amount and negated here, e.g. 3 becomes a
					// ThreatChange of -3.
					treatPickup.ThreatChange = (-1.0f * Quantity);
				}
				else
				{
					Debug.LogError(string.Format("PickupDef: Missing ThreatReducerPickup component in PrefabTemplate for Definition {0}.", Identifier));
				}
				break;

			case Types.HandGrenade:
				// Handled obviously in prefab per pickup.
				break;
			}
		} // ... if game != null
		return game;
	}

	/// <summary>
	/// Could be used to set data up, handle an import event, etc. on the object.
	/// </summary>
	public override void OnImported()
	{
		// Base import runs first. Only Ammo, Charge and ThreatReducer then override Slot; other
		// types keep the slot the base left.
		base.OnImported();

		// By default assign the inv slot by overriding the def Type.
		switch(Type)
		{
		case Types.Ammo:
			Slot = InventorySlot.Ammo;
			break;
		case Types.Charge:
			Slot = InventorySlot.Consumable;
			break;
		case Types.ThreatReducer:
			Slot = InventorySlot.Consumable;
			break;
		}
	}

	/// <summary>
	/// Used by primary definition validation (promotes inventory folder/KeyringPanel functionality).
	/// Currently validates Max (which should be a slot limit), intangible, inventory limit, etc.
	/// </summary>
	/// <returns><c>true</c>, if this instance is copacetic, <c>false</c> otherwise.</returns>
	public override bool Validate()
	{
		// Each check only clears the flag and logs, so one run reports every problem instead of
		// stopping at the first.
		bool valid = base.Validate();

		// Negative quantities are rejected for all types, except -1 for LevelTimer (delayed
		// timer activation). Money additionally requires a value above zero.
		if (Quantity < 0 && !(Type == Types.LevelTimer && Quantity == -1))
		{
			Debug.LogError(string.Format("PickupDef: Negative Quantity for Definition {0}.", Identifier));
			valid = false;
		}

		switch (this.Type)
		{
		case Types.SmartAmmo:
			// Component checks only run when PrefabTemplate is set; a definition without a
			// template passes these checks.
			if (PrefabTemplate != null)
			{
				SmartAmmoPickup comp = PrefabTemplate.GetComponent<SmartAmmoPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing SmartAmmoPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;

		case Types.Ammo:
			if (!ValidateAmmoType())
			{
				valid = false;
			}
			if (PrefabTemplate != null)
			{
				AmmoPickup comp = PrefabTemplate.GetComponent<AmmoPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing AmmoPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;
		case Types.Collectable:
			if (DMString.IsUnspecified(Category))
			{
				Debug.LogError(string.Format("PickupDef: Unspecified Category for Definition {0}.", Identifier));
				valid = false;
			}
			if (PrefabTemplate != null)
			{
				CollectablePickup comp = PrefabTemplate.GetComponent<CollectablePickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing CollectablePickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;
		case Types.Health:
			if (PrefabTemplate != null)
			{
				HealthPickup comp = PrefabTemplate.GetComponent<HealthPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing HealthPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;
		case Types.Money:
			if (DMString.IsUnspecified(Category))
			{
				Debug.LogError(string.Format("PickupDef: Unspecified Category for Definition {0}.", Identifier));
				valid = false;
			}
			if (Quantity <= 0)
			{
				Debug.LogError(string.Format("PickupDef: Invalid Quantity in Money Pickup Definition {0}. Quantity must be > 0.", Identifier));
				valid = false;
			}
			if (PrefabTemplate != null)
			{
				MoneyPickup comp = PrefabTemplate.GetComponent<MoneyPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing MoneyPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;
		case Types.LevelTimer:
			if (PrefabTemplate != null)
			{
				LevelTimerPickup comp = PrefabTemplate.GetComponent<LevelTimerPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing LevelTimerPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;
		case Types.Oxygen:
			if (PrefabTemplate != null)
			{
				OxygenPickup comp = PrefabTemplate.GetComponent<OxygenPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing OxygenPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;
		case Types.SearchDevice:
			if(!ValidateSearchableType())
			{
				valid = false;
			}
			if (PrefabTemplate != null)
			{
				SearchDevicePickup comp = PrefabTemplate.GetComponent<SearchDevicePickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing SearchDevicePickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;
		case Types.CollectableFile:
		case Types.CompletedFile:
			if (PrefabTemplate != null)
			{
				CollectableFilePickup comp = PrefabTemplate.GetComponent<CollectableFilePickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing CollectableFilePickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;
		case Types.Passport:
			if (PrefabTemplate != null)
			{
				PassportPickup comp = PrefabTemplate.GetComponent<PassportPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing PassportPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;

		case Types.Weapon:
			if (DMString.IsUnspecified(Category))
			{
				Debug.LogError(string.Format("PickupDef: Definition {0} doesn't specify a weapon definition.", Identifier));
				valid = false;
			}
			else if (WeaponDef.Get(Category) == null)
			{
				Debug.LogError(string.Format("PickupDef: Definition {0} doesn't have a valid weapon definition: '{1}'.", Identifier, Category));
				valid = false;
			}
			if (PrefabTemplate != null)
			{
				WeaponPickup comp = PrefabTemplate.GetComponent<WeaponPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing WeaponPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;

		case Types.Charge:
			if (PrefabTemplate != null)
			{
				ChargePickup comp = PrefabTemplate.GetComponent<ChargePickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing ChargePickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;

		case Types.ThreatReducer:
			if (PrefabTemplate != null)
			{
				ThreatReducerPickup comp = PrefabTemplate.GetComponent<ThreatReducerPickup>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing ThreatReducerPickup component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;

		case Types.HandGrenade:
			if (PrefabTemplate != null)
			{
				Throwable comp = PrefabTemplate.GetComponent<Throwable>();
				if (comp == null)
				{
					Debug.LogError(string.Format("PickupDef: Missing Throwable component on PrefabTemplate for Definition {0}.", Identifier));
					valid = false;
				}
			}
			break;

		case Types.Undefined:
			Debug.LogError(string.Format("PickupDef: Undefined pickup type for Definition {0}.", Identifier));
			break;
		default:
			Debug.LogError(string.Format("PickupDef: Unknown pickup type {1} for Definition {0}.", Identifier, Type));
			break;
		}
		return valid;
	}

	/// <summary>
	/// Same parse as ParseAmmoTypes, but it reports the failure instead of falling back to a
	/// default.
	/// </summary>
	private bool ValidateAmmoType()
	{
		try {
			Enum.Parse(typeof(AmmoTypes), this.Category);
		} catch  {
			Debug.LogError(string.Format("PickupDef: Unrecognized AmmoType {0} for Definition {1}.", Category, Identifier));
			return false;
		}
		return true;
	}

	private bool ValidateSearchableType()
	{
		try {
			Enum.Parse(typeof(SearchableTypes), this.Category);
		} catch  {
			Debug.LogError(string.Format("PickupDef: Unrecognized SearchableTypes {0} for Definition {1}.", Category, Identifier));
			return false;
		}
		return true;
	}
}
