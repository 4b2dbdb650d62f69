/// <summary>
/// The kind of place an inventory item takes in the player's loadout (InventoryItemDef.Slot).
/// </summary>
public enum InventorySlot
{
	None,
	Weapon,
	Ammo,
	Consumable,
	Skill
}
