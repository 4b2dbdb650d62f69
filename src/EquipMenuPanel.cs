/*
 * Shows the weapons for the weapon slot in a vertical scrolling grid, along with a detail pane for
 * the selected weapon and an action button that buys, equips or restocks ammo. SetSlot builds
 * _equipment from the catalog and the player's inventory, skills and file models. UpdateGridCell
 * draws one cell per entry, in _equipment order, and UpdateDetails fills the detail pane for
 * draggableGrid.selectedGridIndex. UpdateDetails also caches the ammo catalog entry in
 * _purchaseAmmo, which OnEquipPressed reads, so it must run on each selection before the button is
 * used. After any purchase or equip, the grid is rebuilt and the details are redrawn, keeping the
 * same cell selected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EquipMenuPanel : DraggableGridMenuPanel
{
	public LoadoutImagesGrid	lockedPartsGrid;
	public GameObject[]			LockedGameObjects;
	public GameObject[]			UnlockedGameObjects;
	
	public UILabel				nameLabel;
	public UILabel				descriptionLabel;
	public UILabel				priceLabel;
	public UILabel				priceLabelAmmo;
	public UILabel				priceLabelAmmoAmount;
	
	public FrontendMenuItem		actionButton;
	public FrontendMenuItem		alternateActionButton;
	
	public Material				previewMaterial;
	
	public UITexture			BlueprintImage;
	public Texture2D[]			BlueprintsTextures;
	
	/// <summary>
	/// Per-row state for one catalog entry, worked out once in SetSlot. The locked, purchasable and
	/// unpurchasable flags are exclusive: purchase flags are only set when the item is not locked,
	/// and only one of them is set at a time.
	/// </summary>
	private class EquipMenuItem {
		public InventoryItemDef		inventoryItem = null;
		public CatalogEntryDef		catalogEntry = null;
		public bool 				equippable = false;
		public bool				 	equipped = false;
		public int					equippedIndex;
		public bool					locked = false;
		public bool				 	purchasable = false;
		public bool				 	unpurchasable = false;
	}
	
	/// <summary>
	/// Ammo catalog entry for the selected weapon, or null; UpdateDetails clears and refills it,
	/// and OnEquipPressed uses it to decide between buying ammo and equipping.
	/// </summary>
	private CatalogEntryDef			_purchaseAmmo					= null;
	
	private AmmoStore				_ammoStore						= null;
	
	private List<EquipMenuItem>		_equipment						= new List<EquipMenuItem>();
	
    private PlayerInventoryModel 	inventoryModel 					{ get { return GameStateManager.playerInventoryModel; } }
	private PlayerSkillsModel      	skillsModel    					{ get { return GameStateManager.playerSkillsModel; } }
	private CollectableFileModel 	fileModel 		 				{ get { return GameStateManager.collectableFileModel; } }
	/// <summary>
	/// Lazily cached; if the ammo store model is missing, this returns null and tries again on the
	/// next access.
	/// </summary>
	private AmmoStore 				ammoStore						{ get {
			if (_ammoStore == null)
			{
				var model				= GameStateManager.ammoStoreModel;
				if (model)				_ammoStore					= model.PersistenceState as AmmoStore;
			}
			return _ammoStore;
		} }
	
	protected override void ElementHidden()
	{
		base.ElementHidden();
		
		// Resets to the first cell so the next showing starts at the top of the list, then
		// rebuilds the grid content.
		initialSelectedCellIndex = 0;
		
		draggableGrid.UpdateDialogContent(true);
	}
	
	public override void UpdateGrid(DMUIDraggableGrid grid)
	{
		base.UpdateGrid(grid);
		
		// The panel only ever lists the weapon slot.
		SetSlot(InventorySlot.Weapon);
	}
	
	public override GameObject GetGridCellPrefab()
	{
		return DMUIManager.LoadPrefab("Frontend/GridCells/EquipGridCell");
	}
	
	public override UIGrid.Arrangement GetGridDragDirection()
	{
		return UIGrid.Arrangement.Vertical;
	}
	
	public override UIGrid.Arrangement GetGridCellArrangement()
	{
		return UIGrid.Arrangement.Vertical;
	}
	
	public override int GetGridCellCount()
	{
		return _equipment.Count;
	}
	
	public override void UpdateGridCell(DMUIGridCell cell)
	{
		// cell.order indexes _equipment directly, so the cell count must match _equipment.Count
		// from the last SetSlot.
		var equipItem = _equipment[cell.order];
        var gun = equipItem.inventoryItem as GunDef;
        if (gun == null)
        {
            Debug.LogWarning("Invalid item in equip menu.  Weapons only!  ID: " + equipItem.inventoryItem.Identifier);
            return;
        }

		// Owned, equippable weapons use the "Icon_" sprite set; all others use "Weapon_".
		var spritePrefix = equipItem.equippable ? "Icon_" : "Weapon_";
		cell.SetSprite("Icon", spritePrefix + equipItem.inventoryItem.SpriteName);
		cell.SetSprite("Ammo Icon", "Ammo_" + gun.AmmoType);

        bool bDrawAmmoIcon = false;
        bool bShowAmmoInfinity = false;

        var ammoIndicator = DMGameObject.FindComponentInChildren<UISlider>(cell.gameObject);
        if (equipItem.equippable)
        {
            // A maximum of zero means the weapon has no ammo limit, so an infinity mark is shown
            // instead of a gauge; otherwise the slider shows the fraction left, e.g. 30 of 120
            // gives 0.25.
            var ammoMaxCount = ammoStore.GetAmmoMax(gun.AmmoType);
            if (ammoMaxCount > 0)
            {
                var ammoCount = ammoStore.GetAmmoCount(gun.AmmoType);
                var ammoValue = (float)ammoCount / ammoMaxCount;
                if (ammoIndicator)
                {
                    ammoIndicator.sliderValue = ammoValue;
                }
                bDrawAmmoIcon = true;
            }
            else
            {
                bShowAmmoInfinity = true;
            }
        }

        // The gauge and ammo icons are only shown for equippable weapons; for every other weapon
        // they are hidden.
        if (ammoIndicator)  ammoIndicator.gameObject.SetActive(bDrawAmmoIcon);
        cell.SetChildVisible("Ammo Icon", bDrawAmmoIcon || bShowAmmoInfinity);
        cell.SetChildVisible("Infinity", bShowAmmoInfinity);
        cell.SetChildVisible("Locked Icon", equipItem.locked);
		cell.SetChildVisible("Purchasable Icon", equipItem.purchasable);
		cell.SetChildVisible("Unpurchasable Icon", equipItem.unpurchasable);

		cell.SetChildVisible("Equipped Icon", equipItem.equipped);
		
		if (equipItem.equipped)
		{
			var directionPadObject = cell.GetChild("DirectionPad");
			if (directionPadObject)
			{
				var directionPad = directionPadObject.GetComponent<DirectionPad>();
				if (directionPad)
				{
					directionPad.SetAllButtonStates(DirectionPad.ButtonState.Inactive);
				
					// The equipped slot index lights the matching direction-pad button; a negative
					// index means the inventory reports no valid slot.
					var equippedIndex = equipItem.equippedIndex;
					if (equippedIndex >= 0)		directionPad.SetButtonState(equippedIndex, DirectionPad.ButtonState.Active);
					else						Debug.LogError("Item is equipped in invalid slot index!  " + equipItem.inventoryItem.Name);
				}
			}
		}
		
		if (equipItem.locked)
		{
			var blueprintLabelText = "";
			
			// For locked items, the cell shows blueprint progress built from the found and total
			// counts; when no blueprint set matches, the label is set to an empty string.
			var blueprintIndex = fileModel.GetBlueprintIndexForItem(equipItem.inventoryItem);
			if (blueprintIndex >= 0)
			{
				var blueprintCount = fileModel.GetSetFound(CollectableFileTypes.Blueprint, blueprintIndex);
				var blueprintTotal = fileModel.GetSetTotal(CollectableFileTypes.Blueprint, blueprintIndex);

				var paramTable = new Hashtable() { { "found", blueprintCount.ToString() }, { "total", blueprintTotal.ToString() } };
				blueprintLabelText = DMUIElement.GetUpperString("WEAPON_PROGRESS", paramTable);
			}

			cell.SetLabel("Label Blueprint", blueprintLabelText);
		}
		else
		{
		    cell.GetLabel("Label Blueprint").gameObject.SetActive(false);
		}

		// Set the background & icon colours
		if (equipItem.locked == false)
		{
			var background = GetWidget(cell.GetComponent<DMUIGridCell>(), "Background");
			if (background != null)
			{
				// Unlocked cells get the Primary3 background. Icons of items that don't need
				// buying are tinted Base1 if equippable and Base3 if not.
				background.normalColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary3);
				background.widget.color = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary3);
			}

			if (equipItem.purchasable == false)
			{
				var iconWidget = GetWidget(cell.GetComponent<DMUIGridCell>(), "Icon");
				if (iconWidget != null)
				{
					if (equipItem.purchasable == false && equipItem.equippable == true)
					{
						iconWidget.normalColor				= FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base1);
						iconWidget.widget.color				= FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base1);
						iconWidget.selectedColorPal			= FrontendLayout.LayoutColor.Base1;
						iconWidget.hoverColorPal			= FrontendLayout.LayoutColor.Base1;
						iconWidget.pressedColorPal			= FrontendLayout.LayoutColor.Base1;
						iconWidget.highlightedColorPal		= FrontendLayout.LayoutColor.Base1;
					}
					else if (equipItem.purchasable == false && equipItem.equippable == false)
					{
						iconWidget.normalColor				= FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base3);
						iconWidget.widget.color				= FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base3);
						iconWidget.selectedColorPal			= FrontendLayout.LayoutColor.Base3;
						iconWidget.hoverColorPal			= FrontendLayout.LayoutColor.Base3;
						iconWidget.pressedColorPal			= FrontendLayout.LayoutColor.Base3;
						iconWidget.highlightedColorPal		= FrontendLayout.LayoutColor.Base3;
					}
					else
					{
						iconWidget.normalColor				= FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Secondary1);
						iconWidget.widget.color				= FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Secondary1);
						iconWidget.selectedColorPal			= FrontendLayout.LayoutColor.Base1;
						iconWidget.hoverColorPal			= FrontendLayout.LayoutColor.Base1;
						iconWidget.pressedColorPal			= FrontendLayout.LayoutColor.Base1;
						iconWidget.highlightedColorPal		= FrontendLayout.LayoutColor.Base1;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Finds a button widget by the name of its widget's GameObject using a linear search; logs an
	/// error and returns null on a miss, so callers must null-check.
	/// </summary>
	private DMUIButtonWidget GetWidget(DMUIButton parent, string widgetName)
	{
		foreach(var widget in parent.widgets)
		{
			if (widget.widget.name == widgetName)
				return widget;
		}
		
		Debug.LogError("Couldn't find widget '" + widgetName + "' in '" + parent.name + "'\nAsk Sam about this!");
		
		return null;
	}
	
	public override void GridCellSelected(DMUIGridCell cell)
	{	
		UpdateDetails(cell);
	}

	public void SetSlot(InventorySlot slot)
	{
		// Rebuilds the list from scratch from every catalog entry whose primary item fits the
		// slot; InventorySlot.None leaves it empty.
		_equipment.Clear();

		if (slot != InventorySlot.None)
		{
			var catalogEntryDefinitions = DefinitionManager.GetDefinitions<CatalogEntryDef>();
			foreach(var catalogEntry in catalogEntryDefinitions)
			{
				var catalogItem = catalogEntry.GetPrimaryItem();
				if (catalogItem != null)
				{
					if (inventoryModel.IsEquippableInSlot(catalogItem, slot))
					{
						var equipMenuItem = new EquipMenuItem();
						equipMenuItem.catalogEntry 			= catalogEntry;
						equipMenuItem.inventoryItem			= catalogItem;
						// An item is equippable only if it is owned and the inventory allows
						// equipping it.
						equipMenuItem.equippable 			= inventoryModel.IsPossessed(catalogItem) && inventoryModel.CanEquip(catalogItem);
						equipMenuItem.equipped				= inventoryModel.IsEquipped(catalogItem);
						equipMenuItem.equippedIndex			= inventoryModel.GetEquippedSlotIndex(catalogItem);
						equipMenuItem.locked 				= catalogItem.IsLocked && (!skillsModel.IsUnlocked(catalogItem));
						
						// Purchase flags only apply to unlocked, unowned items, split by
						// affordability: with 500 money and a price of 750, the item is
						// unpurchasable.
						var requiresPurchase 				= (!equipMenuItem.locked && !inventoryModel.IsPossessed(catalogItem));
						var canAffordItem					= (inventoryModel.Money >= catalogEntry.Price);
						equipMenuItem.purchasable 			= (requiresPurchase && canAffordItem);
						equipMenuItem.unpurchasable 		= (requiresPurchase && !canAffordItem);
						
						var add = true;
						
						// On mobile, locked weapons of the West region are left out of the list
						// entirely.
						if(DMPlatformFilter.IsCurrentGameplayPlatform(Configuration.GameplayPlatforms.Mobile) && equipMenuItem.locked && equipMenuItem.inventoryItem is WeaponDef && (equipMenuItem.inventoryItem as WeaponDef).Region == InventoryItemDef.ItemRegion.West)
						{
							add = false;
						}
						
						if(add)
						{
							_equipment.Add(equipMenuItem);
						}
					}
				}
			}
		}
	}
	
	private void UpdateDetails(DMUIGridCell cell = null)
	{	
		_purchaseAmmo = null;
		
		string alternateActionLabel		= null;
		
		int index = draggableGrid.selectedGridIndex;
		if (index >= 0)
		{
			EquipMenuItem equipItem = _equipment[index];
			
			// Clears the Highlight child on every cell; the ammo-refill preview below re-enables
			// it on the selected cell only.
			for (int i = 0; i < gridCellCount; ++i)
			{
				var unSelectedCell = draggableGrid.GetGridCell(i);
				if(unSelectedCell != null)
					unSelectedCell.SetChildVisible("Highlight", false);
			}
			
			if(cell == null)
				cell = selectedGridCell;
			
			// If no blueprint texture matches, the image keeps whatever texture it showed before.
			var blueprintTexture = GetBlueprintTexture("Blueprint_" + equipItem.inventoryItem.SpriteName);
			if(blueprintTexture != null)
				BlueprintImage.mainTexture = blueprintTexture;

			descriptionLabel.text = DMUIElement.GetString(equipItem.inventoryItem.Description);

			foreach(var obj in LockedGameObjects)
			{
				obj.SetActive(equipItem.locked);
			}
			
			foreach(var obj in UnlockedGameObjects)
			{
				obj.SetActive(!equipItem.locked);
			}
			
			if (equipItem.locked)
			{
				nameLabel.text = GetUndiscoveredString();
				
				var blueprintIndex = fileModel.GetBlueprintIndexForItem(equipItem.inventoryItem);
				if (blueprintIndex >= 0)
				{
					var blueprintCount = fileModel.GetSetFound(CollectableFileTypes.Blueprint, blueprintIndex);
					var blueprintTotal = fileModel.GetSetTotal(CollectableFileTypes.Blueprint, blueprintIndex);
					
					// Shows one part per blueprint in the set and reveals the found ones, e.g. 2
					// revealed out of 5. If the item has no blueprint set, the grid's active state
					// is left as it was.
					lockedPartsGrid.gameObject.SetActive(true);
					lockedPartsGrid.UpdateGrid(blueprintTotal);
					lockedPartsGrid.RevealParts(blueprintCount);
				}
				
				actionButton.SetLabel(DMUIElement.GetUpperString("BUTTON_LOCKED"));
				
				SetActionEnabled(false);
			}
			else
			{	
				lockedPartsGrid.gameObject.SetActive(false);
				
				var gun = equipItem.inventoryItem as GunDef;
				// The ammo icon is enlarged by 1.25 on each call, then hidden unless the weapon is
				// equipped or equippable.
				var ammoSprite = SetSprite("Ammo Icon Cell", "Ammo_" + gun.AmmoType);
				ammoSprite.transform.localScale = ammoSprite.transform.localScale*1.25f;
				ammoSprite.gameObject.SetActive(false);
				
				priceLabelAmmo.gameObject.SetActive(false);
				priceLabelAmmoAmount.gameObject.SetActive(false);
				priceLabel.gameObject.SetActive(true);
				
				nameLabel.text = DMUIElement.GetUpperString(equipItem.inventoryItem.Name);
				
				var canPerformAction = true;
				
				if (equipItem.equipped || equipItem.equippable)
				{
					ammoSprite.gameObject.SetActive(true);
					priceLabelAmmo.gameObject.SetActive(true);
					priceLabelAmmoAmount.gameObject.SetActive(true);
					priceLabel.gameObject.SetActive(false);
					
					// Ammo can only be bought for weapons with a finite maximum; unlimited weapons
					// keep _purchaseAmmo null and reach the error branch.
					var ammoMaxCount = ammoStore.GetAmmoMax(gun.AmmoType);
					if (ammoMaxCount > 0)
					{
						_purchaseAmmo = inventoryModel.GetPurchasableAmmoForItem(equipItem.inventoryItem);
					}
					
					if (_purchaseAmmo != null)
					{
						var priceAmmoColorPal = FrontendLayout.LayoutColor.MoneyPurchase;
						if (equipItem.unpurchasable)
						{
							priceAmmoColorPal = FrontendLayout.LayoutColor.Base5;
						}

						// A full ammo store greys the ammo price to Base4 and disables the action,
						// so no ammo is bought beyond the maximum.
						if (ammoStore.GetAmmoCount(gun.AmmoType) >= ammoMaxCount)
						{
							priceAmmoColorPal = FrontendLayout.LayoutColor.Base4;
							canPerformAction = false;
						}

						ammoSprite.gameObject.SetActive(true);

						priceLabelAmmo.color = FrontendLayout.instance.GetColor(priceAmmoColorPal);

						// The ammo price and pack size come from the first item of the ammo
						// catalog entry, which is read as a pickup.
						var ammoPickupDef = InventoryItemDef.Get(_purchaseAmmo.ItemIds[0]) as PickupDef;
						priceLabelAmmo.text       = NumberFormatter.FormatSoftCurrency(_purchaseAmmo.Price);
						priceLabelAmmoAmount.text = "x" + ammoPickupDef.Quantity;
						
						if (equipItem.equipped)
						{
							actionButton.SetLabel(DMUIElement.GetUpperString("BUTTON_PURCHASE_AMMO"));
						}
						else if (equipItem.equippable)
						{
							actionButton.SetLabel(DMUIElement.GetUpperString("BUTTON_EQUIP"));
						}

						if (cell != null)
						{
							var slider = DMGameObject.FindComponentInChildren<UISlider>(cell.gameObject);
							var highlightGO = slider == null ? null : DMGameObject.FindChildByName(slider.gameObject, "Highlight");
							var backgroundGO = slider == null ? null : DMGameObject.FindChildByName(slider.gameObject, "Background");
							
							// Previews the refill on the selected cell's gauge by stretching its
							// Highlight to the level after one pack. Example: 60 of 120 rounds
							// with a pack of 30 gives min(1, 0.5 + 0.25) = 0.75, so with a
							// background x-scale of 200 the highlight becomes 150 wide.
							var ammoMaxCount2 = ammoStore.GetAmmoMax(gun.AmmoType);
							if (ammoMaxCount2 > 0
								&& highlightGO != null
								&& backgroundGO != null)
							{
								var ammoCount = ammoStore.GetAmmoCount(gun.AmmoType);
								var ammoValue = (float)ammoCount / ammoMaxCount2;
								
								highlightGO.SetActive(ammoValue < 1.0f && cell.selected);
								if (ammoValue < 1.0f && cell.selected)
								{
									var ammoValue2 = Mathf.Min(1.0f, ammoValue + ammoPickupDef.Quantity/(float)ammoMaxCount2);
									var ammoScale = highlightGO.transform.localScale;
									ammoScale.x = ammoValue2 * backgroundGO.transform.localScale.x;
									highlightGO.transform.localScale = ammoScale;
								}
							}
						}
					}
					else
					{
						Debug.LogError("Can't find the ammo price for '" + gun.Name + "'");
						
						priceLabelAmmo.text       = "ERROR";
						priceLabelAmmoAmount.text = " ";
						canPerformAction = false;
					}
					
					// The slot-choice button is offered for every row but the first;
					// OnAlternateActionPressed applies the same index > 0 check.
					if (index > 0)
					{
						alternateActionLabel		= DMUIElement.GetUpperString("SELECT_WEAPON_SLOT");
					}
				}
				else if (equipItem.purchasable)
				{
					actionButton.SetLabel(DMUIElement.GetUpperString("BUTTON_PURCHASE"));
				}
				else if (equipItem.unpurchasable)
				{
					actionButton.SetLabel(string.Empty);
					canPerformAction = false;
				}
				
				SetActionEnabled(canPerformAction);
			}
			
			// The item price uses the MoneyPurchase color, or Base5 when the player can't afford
			// it; the label keeps its old text for items that need no purchase.
			UnityEngine.Color priceColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.MoneyPurchase);
			if (equipItem.purchasable || equipItem.unpurchasable)
			{
				priceLabel.text				= NumberFormatter.FormatSoftCurrency(equipItem.catalogEntry.Price);
				
				if (equipItem.unpurchasable)
				{
					priceColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base5);
				}
			}
			
			priceLabel.color = priceColor;
		}
		
		if (!string.IsNullOrEmpty(alternateActionLabel))
		{
			alternateActionButton.SetLabel(alternateActionLabel);
			alternateActionButton.gameObject.SetActive(true);
			
			// Called only when the alternate button has just been turned on, presumably so it
			// joins the panel's button setup.
			InitializeButtons(false);
		}
		else
		{
			alternateActionButton.gameObject.SetActive(false);
		}
		
		// Reports the current count of equipped weapons to the achievement system on every details
		// refresh.
		AchievementManager.WeaponsEquipped(inventoryModel.GetEquippedCount(InventorySlot.Weapon));
		
		GetComponent<UIPanel>().Refresh();
	}
	
	private Texture2D GetBlueprintTexture(string name)
	{
		foreach (var SpritePanel in BlueprintsTextures)
		{
			if (SpritePanel.name == name)
			{
				return SpritePanel;	
			}
		}
		
		Debug.LogError("Couldn't find the corresponding Blueprint Texture for '" + name + "'\nPlease add it to the EquipMenuPanel prefab inspector!\nAsk Sam if not sure!");
		
		return null;
	}
	
	/// <summary>
	/// Turning the action off also blanks its label and makes the button unselectable. Turning it
	/// on makes the button selectable first and then selects it.
	/// </summary>
	private void SetActionEnabled(bool value)
	{
		if (!value)
		{
			actionButton.SetLabel(string.Empty);
		}
		
		actionButton.SetDisabled(!value);
		
		if (value) 
		{
			actionButton.selectable = true;
			actionButton.SetSelected(true);
		}
		else
		{
			actionButton.SetSelected(false);
			actionButton.selectable = false;
		}
	}

	private void OnEquipPressed(GameObject button)
	{
		// Saves the scroll offset before any refresh below rebuilds the grid.
		draggableGrid.StoreScrollPosition();
		
		bool equipped = false;
		bool unequipped = false;
		bool purchased = false;
		
		int index = draggableGrid.selectedGridIndex;
		if (index >= 0)
		{
			EquipMenuItem equipItem = _equipment[index];
			
			CatalogEntryDef purchaseEntry = null;
			
			// Decision order: an equipped weapon with a known ammo entry buys ammo; an equippable
			// weapon equips; an affordable unowned weapon is bought and then equipped.
			if (equipItem.equipped && _purchaseAmmo!=null)
			{
				purchaseEntry = _purchaseAmmo;
			}
			else if (equipItem.equippable)
			{
				equipped = true;
			}
			else if (equipItem.purchasable)
			{
				purchaseEntry = equipItem.catalogEntry;
				equipped = true;
			}
			
			if (purchaseEntry != null)
			{
				if (inventoryModel.CanPurchase(purchaseEntry))
				{
					inventoryModel.Purchase(purchaseEntry);
					purchased = true;
					shouldSaveOnPanelHidden = true;
				}
				else
				{
					// If the purchase can't be made, the more-money dialog is shown and the equip
					// step is cancelled.
					SingletonMonoBehaviour<FrontendManager>.instance.ShowMoreMoneyDialog(OnFundsDialogConfirmed);
					equipped = false;
				}
			}
			if (equipped)
			{
				var gun = equipItem.inventoryItem as GunDef;
				// Weapons without an ammo type go straight into slot 0; all others open the
				// slot-selector popup to pick a slot.
				if (gun.AmmoType == AmmoTypes.None)
				{
					inventoryModel.Equip(equipItem.inventoryItem, 0);
				
					SingletonMonoBehaviour<DMUIManager>.instance.Play(SingletonMonoBehaviour<FrontendManager>.instance.audioSets.equipSound);
				}
				else
				{
					ShowEquipSlotSelector(equipItem);
				}
			}
			
			if (purchased)
			{
				SingletonMonoBehaviour<DMUIManager>.instance.Play(
					SingletonMonoBehaviour<FrontendManager>.instance.audioSets.purchaseWeaponSound, true);
			}
			else if (equipped)
			{
				SingletonMonoBehaviour<DMUIManager>.instance.Play(
					SingletonMonoBehaviour<FrontendManager>.instance.audioSets.equipSound, true);
			}
			else if (unequipped)
			{
				SingletonMonoBehaviour<DMUIManager>.instance.Play(
					SingletonMonoBehaviour<FrontendManager>.instance.audioSets.unequipSound, true);
			}
			else
			{
				SingletonMonoBehaviour<DMUIManager>.instance.Play(
					SingletonMonoBehaviour<FrontendManager>.instance.audioSets.defaultDisabledSound, true);
			}
		}

		var panelNeedsRefresh = purchased || equipped || unequipped;
		if (panelNeedsRefresh)
		{
			// Keeps the same cell selected across the rebuild, then redraws the details for it.
			initialSelectedCellIndex	= this.selectedGridIndex;
			draggableGrid.UpdateDialogContent(true);
		
			UpdateDetails(null);
		}
	}
	
	/// <summary>
	/// Opens the slot-selector popup for the item. When the popup hides, OnEquipPopupFinished
	/// refreshes the grid and details.
	/// </summary>
	private void ShowEquipSlotSelector(EquipMenuItem item)
	{
		var panel = SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup("Frontend/EquipSlotsPanel")
			as WeaponSelectorPanel;
		panel.hidePanelDelegate = OnEquipPopupFinished;
		panel.equippingItem = item.inventoryItem;
	}

	private void OnAlternateActionPressed(GameObject button)
	{
		var index = draggableGrid.selectedGridIndex;
		if (index > 0)
		{
			EquipMenuItem equipItem = _equipment[index];
			if (equipItem.equipped || equipItem.equippable)
			{
				ShowEquipSlotSelector(equipItem);
			}
		}
	}
	
	private void OnFundsDialogConfirmed(ConfirmDialog dialog, GameObject button)
	{
		SingletonMonoBehaviour<DMUIManager>.instance.HidePopup();
	}
	
	private void OnEquipPopupFinished(DMUIPanel panel)
	{
		SingletonMonoBehaviour<DMUIManager>.instance.Play(SingletonMonoBehaviour<FrontendManager>.instance.audioSets.equipSound);
		draggableGrid.UpdateDialogContent(true);
		
		UpdateDetails(null);
	}
	
	private void OnMoreInfoPressed(GameObject button)
	{
		
	}
}
