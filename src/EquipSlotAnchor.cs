using UnityEngine;

/// <summary>
/// Where one equipment slot's button goes on a panel (the weapon wheel, the pause dialog, the
/// skills screen). It makes the button from its prefab, or uses the button already under it, and
/// keeps it showing what the player has in the slot.
/// </summary>
public class EquipSlotAnchor : MonoBehaviour
{
	/// <summary>
	/// The slot's name, e.g. "Up" for weapon slot 0 (see EquipSlotButton.GetSlotIndex).
	/// </summary>
	public string slotLabel;

	/// <summary>
	/// Weapon slots show the equipped weapon; skill slots the purchased skill of that index.
	/// </summary>
	public InventorySlot slot = InventorySlot.Weapon;

	/// <summary>
	/// Skill slots have no direction; their index is set here.
	/// </summary>
	public int skillIndex;

	public GameObject buttonPrefab;

	private EquipSlotButton _button;

	public EquipSlotButton InitEquipment()
	{
		if (_button == null)
		{
			_button = GetComponentInChildren<EquipSlotButton>();
			if (_button == null)
			{
				GameObject buttonObject = DMGameObject.Instantiate(gameObject, buttonPrefab, true);
				_button = buttonObject.GetComponent<EquipSlotButton>();
			}
			_button.slotIndex = slot == InventorySlot.Skill ? skillIndex : EquipSlotButton.GetSlotIndex(slotLabel);
		}
		return _button;
	}

	public void UpdateEquipment()
	{
		EquipSlotButton button = InitEquipment();
		if (slot == InventorySlot.Skill)
		{
			PlayerSkillsModel skills = GameStateManager.playerSkillsModel;
			PlayerSkillDef skill = button.slotIndex < skills.GetPurchasedSkillCount() ? skills.GetPurchasedSkill(button.slotIndex) : null;
			button.SetContents(skill != null ? skill.Name : null, skill != null ? skill.Identifier : null);
		}
		else
		{
			InventoryItemDef item = GameStateManager.playerInventoryModel.GetEquippedInSlot(slot, button.slotIndex);
			button.SetContents(item != null ? item.Name : null, item != null ? item.SpriteName : null);
		}
	}
}
