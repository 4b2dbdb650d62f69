/*
 * Lets the player pick a weapon slot in one of two modes. When equipping is set, choosing slot 1
 * to 3 equips equippingItem there; otherwise the choice switches to the weapon already in that
 * slot through HudController. Choices come from virtual keys, touch directions, the direction pad
 * and slot button presses, and each schedules Hide by name via Invoke. Slot buttons are built from
 * child EquipSlotAnchors in Awake and refreshed from the inventory model each time the panel is
 * shown.
 */
using UnityEngine;

public class WeaponSelectorPanel : DMUIPanel
{
	public bool equipping = false;
	public InventoryItemDef equippingItem { get; set; }
	
	public UILabel nameLabel;
	public DirectionPad directionPad;

	private EquipSlotAnchor[] _slotAnchors;
	private EquipSlotButton[] _equipSlotButtons;
	private PlayerInventoryModel inventoryModel { get { return GameStateManager.playerInventoryModel; } }

	// Touch Version
	private bool mWasTouchWeaponSelection = false;
	private AmmoStore _ammoStore;

	private AmmoStore ammoStore
	{
		get
		{
			if(_ammoStore == null)
			{
				AmmoStoreModel ammoModel = GameStateManager.ammoStoreModel;
				if(ammoModel)
				{
					// Stays null if the model's persistence state is not an AmmoStore, and is
					// looked up again on the next access.
					_ammoStore = ammoModel.PersistenceState as AmmoStore;
				}
			}
			return _ammoStore;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		InitEquipment();
	}

	public override void OnPanelShown (bool reset)
	{
		base.OnPanelShown (reset);

		// A reset show cancels any auto-hide pending from an earlier showing.
		if(reset)
			CancelInvoke("Hide");

		if(equipping)
		{
			if(nameLabel)
				nameLabel.text = GetUpperString("SELECT_WEAPON_SLOT");
		}
		else
		{
			if(nameLabel)
				nameLabel.text = GetUpperString("SELECT_WEAPON");
			
			// auto hide unless under touch controls
			if(!TouchInput.Instance || !TouchInput.Instance.IsWeaponSelection())
				Invoke("Hide", 1.5f);
		}

		UpdateEquipment();
	}

	public void UpdateWeaponSelectionControls()
	{
		TouchInput.Directions direction;
		if(TouchInput.Instance.GetWeaponSelectionDir(out direction))
		{
			mWasTouchWeaponSelection = true;

			if(!showing)
        		SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel(HudTopPanel.WeaponPanelPath);

			// Touch directions map clockwise from Up to slots 0 to 3.
			switch(direction)
			{
			case TouchInput.Directions.Up:
				SelectSlot(0);
				break;
			case TouchInput.Directions.Right:
				SelectSlot(1);
				break;
			case TouchInput.Directions.Down:
				SelectSlot(2);
				break;
			case TouchInput.Directions.Left:
				SelectSlot(3);
				break;
			}
		}
	}

	protected override void Update()
	{
		base.Update();

		if(showing)
		{
			if(TouchInput.Instance && TouchInput.Instance.IsWeaponSelection())
			{
				mWasTouchWeaponSelection = true;
			}
			else if(mWasTouchWeaponSelection) // Wait for the "weapon selection" to rollout
			{
				mWasTouchWeaponSelection = false;
				CancelInvoke("Hide");
				Invoke("Hide", 1.0f);
			}
		}
	}
	public void SelectWeapon(DirectionPad.ButtonDirection direction)
	{
		// Relies on the ButtonDirection ordinal matching the slot index.
		int index = (int)direction;
		SelectSlot(index);
	}

	public void SelectWeaponAndHide(DirectionPad.ButtonDirection direction)
	{
		SelectWeapon(direction);
		CancelInvoke("Hide");
		Invoke("Hide", 1.0f);
	}

	void OnPress(bool press)
	{
	}

	public override bool OnVirtualKey (InputVirtualButtons key, InputButtonStates state)
	{
		// Only presses are handled. Right, Down and Left map to slots 1 to 3 and return true to
		// consume the key; no key here reaches slot 0, which SelectSlot ignores while equipping.
		if(equipping && state ==InputButtonStates.Pressed)
		{
			switch(key)
			{
			case InputVirtualButtons.MenuRight:
				SelectSlotAndHide(1);
				return true;
			case InputVirtualButtons.MenuDown:
				SelectSlotAndHide(2);
				return true;
			case InputVirtualButtons.MenuLeft:
				SelectSlotAndHide(3);
				return true;
			}
		}

		return base.OnVirtualKey (key, state);
	}

	protected override void VirtualKeyReselectHack(InputVirtualButtons key)
	{
	}

	void Hide()
	{
		SingletonMonoBehaviour<DMUIManager>.instance.HidePanel(this);
	}

	#region Equipment

	void InitEquipment()
	{
		_slotAnchors = GetComponentsInChildren<EquipSlotAnchor>();
		_equipSlotButtons = new EquipSlotButton[_slotAnchors.Length];

		for(int i = 0; i < _slotAnchors.Length; i++)
		{
			EquipSlotAnchor anchor = _slotAnchors[i];
			// Buttons are stored by the slot index of each anchor's label, not by child order, so
			// each label must map to a distinct index below the anchor count.
			_equipSlotButtons[EquipSlotButton.GetSlotIndex(anchor.slotLabel)] = anchor.InitEquipment();
		}
	}

	private void HighlightSlot(EquipSlotButton slotButton)
	{
		foreach(EquipSlotButton button in _equipSlotButtons)
		{
			button.SetHighlighted(slotButton == button);
		}
	}

	private void HighlightSlot(int index)
	{
		// An out-of-range index leaves slotButton null, which clears every highlight.
		EquipSlotButton slotButton = null;
		if(index >= 0 && index < _equipSlotButtons.Length)
		{
			slotButton = _equipSlotButtons[index];
		}
		HighlightSlot(slotButton);
	}

	#region Inventory

	void UpdateEquipment()
	{
		// All pad buttons are disabled first, then those holding an equipped weapon are made
		// active; weapons in slots 0 and 2 light buttons 0 and 2.
		if(directionPad)
			directionPad.SetAllButtonStates(DirectionPad.ButtonState.Disabled);

		int equippedWeaponCount = inventoryModel.GetEquippedCount(InventorySlot.Weapon);
		for(int i = 0; i < equippedWeaponCount; i++)
		{
			InventoryItemDef item = inventoryModel.GetEquipped(i);
			if(directionPad) // hack
			{
				int slotIndex = inventoryModel.GetEquippedSlotIndex(item);
				directionPad.SetButtonState(slotIndex, DirectionPad.ButtonState.Active);
			}
		}

		for(int i = 0; i < _slotAnchors.Length; i++)
		{
			EquipSlotAnchor slotAnchors = _slotAnchors[i];
			slotAnchors.UpdateEquipment();
		}
	}
	
	void OnEquipmentPressed(GameObject button)
	{
		EquipSlotButton slotButton = button.GetComponent<EquipSlotButton>();
		if(slotButton)
		{
			SelectSlotAndHide(slotButton.slotIndex);
		}
	}
	
	void SelectSlot(int index)
	{
		if(equipping)
		{
			// Slot 0 is never assigned while equipping.
			if(index > 0)
			{
				if(equippingItem != null)
				{
					inventoryModel.Equip(equippingItem, index);
				}
				HighlightSlot(index);
				if(directionPad)
				{
					directionPad.SetButtonState(index, DirectionPad.ButtonState.Active);
				}
				if(nameLabel && equippingItem != null)
				{
					nameLabel.text = GetUpperString(equippingItem.Name);
				}
			}
		}
		else
		{
			InventoryItemDef item = inventoryModel.GetEquippedInSlot(InventorySlot.Weapon, index);
			// An empty slot changes nothing.
			if(item != null)
			{
				HighlightSlot(index);
				if(directionPad)
				{
					directionPad.SetButtonState(index, DirectionPad.ButtonState.Active);
				}
				if(nameLabel)
				{
					nameLabel.text = GetUpperString(item.Name);
				}
				HudController.Instance.OnWeaponSwitchPressed(index);
			}
		}
	}

	void SelectSlotAndHide(int index)
	{
		SelectSlot(index);
		CancelInvoke("Hide");
		// The panel closes 0.25 s after a choice while equipping, and 1 s after one otherwise.
		Invoke("Hide", equipping ? 0.25f : 1f);
	}

	#endregion

	#endregion
}
