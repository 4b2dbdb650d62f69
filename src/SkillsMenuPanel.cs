/*
 * Runs the skills screen: a vertical grid lists every skill from the skills model, and selecting a
 * cell fills the detail area with icon, name, formula image, cost and a purchase button whose
 * label and state depend on whether the skill is unlocked, purchased and affordable and whether
 * slots remain. Pressing the button buys, refunds or shows a dialog saying why not, then refreshes
 * cells, details and equip slots and plays a matching sound. For a locked skill the details show
 * found formula parts, and the alternate action opens that formula's panel.
 */
using UnityEngine;

public class SkillsMenuPanel : DraggableGridMenuPanel
{
	//----------------------------------------------------------------------------------------------------------

	public LoadoutImagesGrid lockedPartsGrid;

	public GameObject[]				LockedGameObjects;
	public GameObject[]				UnlockedGameObjects;
	public UITexture				FormulaImage;
	public Texture2D[]				FormulasTextures;
	public UILabel					nameLabel;
	public UILabel					descriptionLabel;
	public UILabel					costLabel;
	public GameObject				lockedIcon;
	public FrontendMenuItem			purchaseButton;

	/// <summary>
	/// Set only by SelectSkill; UpdateSkillDetails reads it without a check, while the purchase and
	/// alternate handlers check it first.
	/// </summary>
	private PlayerSkillDef			_selectedSkill;

	//----------------------------------------------------------------------------------------------------------

	private PlayerInventoryModel	inventoryModel
	{
		get
		{
			return GameStateManager.playerInventoryModel;
		}
	}

	private PlayerSkillsModel		skillsModel
	{
		get
		{
			return GameStateManager.playerSkillsModel;
		}
	}
	
	private CollectableFileModel	fileModel
	{
		get
		{
			return GameStateManager.collectableFileModel;
		}
	}
	
	/// <summary>
	/// Read from the model on every access and compared with availableSkillSlots.
	/// </summary>
	public int						purchasedSkillCount
	{
		get
		{
			return skillsModel.GetPurchasedSkillCount();
		}
	}

	/// <summary>
	/// Fixed at three: with 3 skills bought, an unlocked unpurchased skill gets the full-slots
	/// dialog instead of a purchase.
	/// </summary>
	public int						availableSkillSlots
	{
		get
		{
			return 3;
		}
	}

	//----------------------------------------------------------------------------------------------------------

	public override void			OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);
		UpdateSkills();
	}

	//----------------------------------------------------------------------------------------------------------

	private void					UpdateSkills()
	{
		// Asks each equip slot anchor below this panel to refresh its equipment.
		EquipSlotAnchor[] slots = GetComponentsInChildren<EquipSlotAnchor>();
		foreach (EquipSlotAnchor slot in slots)
		{
			slot.UpdateEquipment();
		}
	}

	//----------------------------------------------------------------------------------------------------------

	private void					ToggleSkill(PlayerSkillDef skill)
	{
		bool						updateUI				= false;
		
		bool						playedPurchaseSound		= false;
		bool						playedRefundSound		= false;

		// Purchased skills are refunded; unpurchased ones with a free slot are bought, or the
		// more-money dialog shows if Purchase fails; with no free slot the full dialog shows;
		// locked skills get the locked dialog. The UI refreshes only when the model call
		// succeeded.
		if (skillsModel.IsUnlocked(skill))
		{
			if (skillsModel.IsPurchased(skill))
			{
				updateUI		= skillsModel.Refund(skill);
				// The refund sound is chosen whenever a refund is attempted, even if Refund
				// returns false.
				playedRefundSound = true;
			}
			else if (purchasedSkillCount < availableSkillSlots)
			{
				if (skillsModel.Purchase(skill))
				{
					updateUI			= true;
					playedPurchaseSound	= true;
				}
				else
				{
					SingletonMonoBehaviour<FrontendManager>.instance.ShowMoreMoneyDialog();
				}
			}
			else
			{
				SingletonMonoBehaviour<FrontendManager>.instance.ShowDialog
				(
					DMUIElement.GetString("SKILLS_FULL"),
					DMUIElement.GetString("SKILLS_FULL_MESSAGE")
				);
			}
		}
		else
		{
			SingletonMonoBehaviour<FrontendManager>.instance.ShowDialog
			(
				DMUIElement.GetString("SKILLS_LOCKED"),
				DMUIElement.GetString("SKILLS_LOCKED_MESSAGE")
			);
		}

		if (updateUI)
		{
			UpdateGridCells();
			UpdateSkillDetails();
			UpdateSkills();
		}

		// Exactly one sound plays: purchase on a successful buy, payout on a refund, otherwise the
		// disabled sound, including after any dialog.
		if (playedPurchaseSound)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Play
			(
				SingletonMonoBehaviour<FrontendManager>.instance.audioSets.purchaseSkillSound,
				true
			);
		}
		else if (playedRefundSound)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Play
			(
				SingletonMonoBehaviour<FrontendManager>.instance.audioSets.moneyPayoutSound,
				true
			);
		}
		else
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Play
			(
				SingletonMonoBehaviour<FrontendManager>.instance.audioSets.defaultDisabledSound,
				true
			);
		}
	}

	//----------------------------------------------------------------------------------------------------------

	private PlayerSkillDef			GetSkillForCell(int order)
	{
		PlayerSkillDef[]			skills	= skillsModel.GetSkills();
		// An order past the end of the skills array gives null, which SelectSkill treats as no
		// selection.
		if (order < skills.Length)
		{
			return skills[ order ];
		}
		
		return null;
	}

	public bool						SelectSkillCell(int index)
	{
		if (SelectSkill(index))
		{
			// The cell becomes the UI selection only after its skill loaded, so an order with no
			// skill leaves selection unchanged.
			UICamera.selectedObject = draggableGrid.GetGridCell(index).gameObject;
			return true;
		}
		
		return false;
	}

	private bool					SelectSkill(int index)
	{
		PlayerSkillDef				skill	= GetSkillForCell(index);
		if (skill != null)
		{
			_selectedSkill = skill;
			UpdateSkillDetails();
			return true;
		}

		return false;
	}

	private void					UpdateSkillDetails()
	{
		bool						unlocked		= skillsModel.IsUnlocked(_selectedSkill);
		bool						purchased		= skillsModel.IsPurchased(_selectedSkill);

		// icon image
		SetSprite("Image", "Icon_Skill_" + _selectedSkill.SpriteName);
		// Locked skills draw their icon at half opacity.
		GetSprite("Image").alpha = unlocked ? 1.0f : 0.5f;
		
		// name label
		nameLabel.text = DMUIElement.GetUpperString(_selectedSkill.Name);

		// sync locked/unlocked game objects
		foreach (GameObject lockedGameObject in LockedGameObjects)
		{
			lockedGameObject.SetActive(!unlocked);
		}

		foreach (GameObject unlockedGameObject in UnlockedGameObjects)
		{
			unlockedGameObject.SetActive(unlocked);
		}
		
		// load formula image
        Texture2D formulaTexture = GetFormulaTexture("Formula_" + _selectedSkill.SpriteName);
		// When no texture matches, GetFormulaTexture logs an error and the formula image keeps
		// whatever texture it last had.
		if (formulaTexture != null)
        {
            FormulaImage.mainTexture = formulaTexture;
        }

		if (unlocked)
		{
			// description label
			descriptionLabel.text = DMUIElement.GetString(_selectedSkill.Description);
			
			// locked icon
			lockedIcon.SetActive(false);
			
			// purchase
			Color	color	= FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.MoneyPurchase);
			bool	enabled	= true;
			
			if (purchased)			// can only refund from purchasedSkill
			{
				purchaseButton.SetLabel(DMUIElement.GetUpperString("BUTTON_REFUND"));
				color = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base4);
			}
			else					// can only purchase from available skills
			{
				string purchaseText	= DMUIElement.GetUpperString("BUTTON_PURCHASE");
				
				// With a free slot and enough money the button reads Purchase in the money colour;
				// too little money leaves it blank, in Base5 and disabled; with no free slot it is
				// blank and disabled but keeps the money colour. Purchased skills show Refund in
				// Base4 and stay enabled.
				if (purchasedSkillCount < availableSkillSlots)
				{
					bool	canAfford	= inventoryModel.Money >= _selectedSkill.Cost;
					if (!canAfford)
					{
						purchaseText	= string.Empty;
						color			= FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base5);
						enabled			= false;
					}
				}
				else
				{
					purchaseText	= string.Empty;
					enabled			= false;
				}
				
				purchaseButton.SetLabel(purchaseText);
			}
			
			// cost
			costLabel.text			= (purchased ? "-" : string.Empty) + NumberFormatter.FormatSoftCurrency(_selectedSkill.Cost);
			// A purchased skill's cost is prefixed with "-", the amount a refund returns.
			costLabel.enabled		= true;
			costLabel.color			= color;
			
			SetActionEnabled(enabled);

			// make sure locked part parent is not shown
			lockedPartsGrid.gameObject.SetActive(false);
		}
		else
		{
            // find associated formula and retrieve its info to display how many parts have been found and how many remain
            costLabel.enabled = false;
            lockedIcon.SetActive(true);
            purchaseButton.SetLabel(DMUIElement.GetUpperString("BUTTON_LOCKED"));

            // A negative index means no formula is linked to the skill, and the parts grid is then
            // left untouched.
            int formulaIndex = fileModel.GetFormulaIndexForSkill(_selectedSkill);
            if (formulaIndex >= 0)
            {
                int foundParts = fileModel.GetSetFound(CollectableFileTypes.Formula, formulaIndex);
                int totalParts = fileModel.GetSetTotal(CollectableFileTypes.Formula, formulaIndex);

                lockedPartsGrid.gameObject.SetActive(true);
                // Sizes the grid for every part and reveals the found ones, e.g. 2 shown of 5.
                lockedPartsGrid.UpdateGrid(totalParts);
                lockedPartsGrid.RevealParts(foundParts);
            }

            // disable purchase button
            SetActionEnabled(false);
		}
	}

    private Texture2D GetFormulaTexture(string name)
    {
        foreach (Texture2D texture in FormulasTextures)
        {
            if (texture.name == name)
            {
                return texture;
            }
        }

        Debug.LogError("Couldn't find the corresponding Formula Texture for '" + name + "'\nPlease add it to the SkillsMenuPanel prefab inspector!\nAsk Riley if not sure!");
        return null;
    }

	private void					SetActionEnabled(bool value)
	{
		// selectable is turned on before selecting and turned off only after deselecting, so the
		// button is never selected while unselectable.
		purchaseButton.SetDisabled(!value);
		if (value)
		{
			purchaseButton.selectable = true;
			purchaseButton.SetSelected(true);
		}
		else
		{
			purchaseButton.SetSelected(false);
			purchaseButton.selectable = false;
		}
	}

	private void					OnPurchasePressed(GameObject button)
	{
		if (_selectedSkill != null)
		{
			ToggleSkill(_selectedSkill);
		}
	}

	private void					OnAlternateActionPressed(GameObject button)
	{
		// Only a locked skill with a linked formula opens the formula panel; SetCollectableIndex
		// runs after the push so the new panel draws that formula.
		if (_selectedSkill != null && !skillsModel.IsUnlocked(_selectedSkill))
		{
			int formulaIndex = GameStateManager.collectableFileModel.GetFormulaIndexForSkill(_selectedSkill);
			if (formulaIndex >= 0)
			{
				ShowCollectableProgressMenuPanel panel = FrontendPanel.PushFrontendPanel("Frontend/ShowFormulaMenuPanel", FrontendPanelTransition.Right) as ShowCollectableProgressMenuPanel;
				panel.SetCollectableIndex(formulaIndex);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------------

	public override GameObject		GetGridCellPrefab()
	{
		return DMUIManager.LoadPrefab("Frontend/GridCells/SkillGridCell");
	}
	
	public override UIGrid.Arrangement	GetGridDragDirection()
	{
		return UIGrid.Arrangement.Vertical;
	}
	
	public override UIGrid.Arrangement	GetGridCellArrangement()
	{
		return UIGrid.Arrangement.Vertical;
	}
	
	/// <summary>
	/// One cell per skill, in the same order GetSkillForCell indexes.
	/// </summary>
	public override int 			GetGridCellCount()
	{
		return skillsModel.GetSkills().Length;
	}

	private void					UpdateGridCell(int index)
	{
		DMUIGridCell			cell	= draggableGrid.GetGridCell(index);
		// A missing cell logs a warning instead of throwing.
		if (cell)
		{
			UpdateGridCell(cell);
		}
		else
		{
			Debug.LogWarning("Couldn't find grid cell for index: " + index);
		}
	}
	
	public override void			UpdateGridCell(DMUIGridCell cell)
	{
		int				order	= cell.order;
		PlayerSkillDef	skill	= GetSkillForCell(order);
		if (skill != null)
		{
			bool		unlocked	= skillsModel.IsUnlocked(skill);
			bool		purchased	= skillsModel.IsPurchased(skill);
			bool		canPurchase	= skillsModel.CanPurchase(skill);

			cell.SetChildVisible("Icon", true);
			if (!skillsModel.IsUnlocked(skill))
			{
				cell.SetChildVisible("Locked Icon", true);
			}
			else
			{
				cell.SetChildVisible("Locked Icon", false);
			}

			// update icon
            cell.GetSprite("Icon").alpha = unlocked ? 1.0f : 0.4f;
            cell.SetSprite("Icon", "Icon_Skill_" + skill.SpriteName);
			
			// update label
            cell.SetLabel("Name Label", DMUIElement.GetUpperString(skill.Name));
			
			// only show lock if skill is locked
			cell.SetChildVisible("Locked Icon", !unlocked);
			cell.SetChildVisible("Icon", unlocked);
			
			// colors
			DMUIButtonWidget bgWidget = GetWidget(cell.GetComponent<DMUIGridCell>(), "Background");
			DMUIButtonWidget IconWidget = GetWidget(cell.GetComponent<DMUIGridCell>(), "Icon");
			// Locked cells keep their colours. Unlocked cells get the Primary3 background; the
			// icon widget turns Secondary1 in every state when the skill is neither purchased nor
			// purchasable, becomes fully transparent once purchased, and turns Base1 when it can
			// be bought.
			if (unlocked)
			{
				if (bgWidget != null)
				{
					bgWidget.normalColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary3);
					bgWidget.widget.color = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary3);
				}

				if (IconWidget != null)
				{
					if (purchased == false && canPurchase == false)
					{
						IconWidget.normalColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Secondary1);
						IconWidget.widget.color = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Secondary1);
						IconWidget.selectedColorPal = FrontendLayout.LayoutColor.Secondary1;
						IconWidget.hoverColorPal = FrontendLayout.LayoutColor.Secondary1;
						IconWidget.pressedColorPal = FrontendLayout.LayoutColor.Secondary1;
						IconWidget.highlightedColorPal = FrontendLayout.LayoutColor.Secondary1;
					}
					else if (purchased == true)
					{
						IconWidget.widget.alpha = 0;
					}
					else if (purchased == false && canPurchase == true)
					{
						IconWidget.normalColor = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base1);
						IconWidget.widget.color = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base1);
						IconWidget.selectedColorPal = FrontendLayout.LayoutColor.Base1;
						IconWidget.hoverColorPal = FrontendLayout.LayoutColor.Base1;
						IconWidget.pressedColorPal = FrontendLayout.LayoutColor.Base1;
						IconWidget.highlightedColorPal = FrontendLayout.LayoutColor.Base1;
					}
				}
			}
		}
	}

	private DMUIButtonWidget GetWidget(DMUIButton parent, string widgetName)
	{
		// Matches on the widget's object name and returns the first hit; a miss logs an error and
		// yields null, which both callers check.
		foreach (DMUIButtonWidget widget in parent.widgets)
		{
			if (widget.widget.name == widgetName)
			{
				return widget;
			}
		}
		Debug.LogError("Couldn't find widget '" + widgetName + "' in '" + parent.name + "'\nAsk Riley about this!");
		return null;
	}

	public override void			GridCellSelected(DMUIGridCell cell)
	{
		// Base handling runs first, then the skill at the cell's order becomes the selection.
		base.GridCellSelected(cell);
		SelectSkillCell(cell.order);
	}

	//----------------------------------------------------------------------------------------------------------
}
//==============================================================================================================
