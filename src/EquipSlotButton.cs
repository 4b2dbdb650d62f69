using System;
using UnityEngine;

/// <summary>
/// The button of one equipment slot: it shows what is in the slot (its name and icon, or the
/// empty look), and tells the slot's index when pressed. Weapon slots follow the direction pad:
/// Up, Right, Down, Left are slots 0 to 3.
/// </summary>
public class EquipSlotButton : DMUIButton
{
	private static readonly string[] SlotLabels = { "Up", "Right", "Down", "Left" };

	public int slotIndex;

	/// <summary>
	/// The slot index of a slot label, -1 for a label that names no slot.
	/// </summary>
	public static int GetSlotIndex(string label)
	{
		return Array.IndexOf(SlotLabels, label);
	}

	/// <summary>
	/// An empty slot shows the "Empty" child and hides the label and icon.
	/// </summary>
	public void SetContents(string nameId, string spriteName)
	{
		bool empty = string.IsNullOrEmpty(nameId);
		SetChildVisible("Empty", empty);
		UILabel nameLabel = GetLabel();
		if (nameLabel != null)
		{
			nameLabel.gameObject.SetActive(!empty);
			nameLabel.text = empty ? string.Empty : GetUpperString(nameId);
		}
		UISprite icon = GetSprite();
		if (icon != null)
		{
			icon.gameObject.SetActive(!empty);
			if (!empty)
			{
				icon.spriteName = spriteName;
			}
		}
	}
}
