/*
 * A debug menu panel that builds a fixed list of control definitions once, shows them as button,
 * toggle and slider cells in a three-column grid, and applies each cheat by matching the cell's
 * label text. When the panel is shown it pauses game time and shows the UI. The grid asks back
 * through the overridden callbacks for each cell's prefab, count and layout, and UpdateGridCell
 * fills a cell from the definition at its order. Toggle and slider cells report changes back
 * through SendMessage to DebugControlToggled and DebugControlSlid here, which use the same label
 * strings as the Init methods, so a renamed control must be renamed in every switch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DebugPanel : DraggableGridMenuPanel
{
	private enum ControlType
	{
		Button,
		Toggle,
		Slider,
		DebugElementToggle
	}

	/// <summary>
	/// One grid entry: a plain labelled control, a feature toggle named after its enum value, or a
	/// gun button whose label is the gun's localized name.
	/// </summary>
	private struct ControlDefinition
	{
		public ControlType type;

		public string name;

		public Configuration.Features feature;

		public GunDef gun;

		public ControlDefinition(ControlType type, string name)
		{
			this.type = type;
			this.name = name;
			feature = Configuration.Features.Invalid;
			gun = null;
		}

		public ControlDefinition(Configuration.Features feature)
		{
			type = ControlType.Toggle;
			name = feature.ToString();
			this.feature = feature;
			gun = null;
		}

		public ControlDefinition(GunDef gun)
		{
			type = ControlType.Button;
			name = StringTable.GetEntry(gun.Name);
			feature = Configuration.Features.Invalid;
			this.gun = gun;
		}
	}

	public GameObject closeButton;

	public GameObject basicPage;

	public DMUIDraggableGrid basicControlsGrid;

	public GameObject advancedPage;

	public GameObject submitButton;

	public GameObject modeButton;

	public UITextList consoleTextList;

	public UIInput commandInput;

	public DMUIDraggableGrid advancedControlsGrid;

	/// <summary>
	/// Entries of the basic grid, indexed by each cell's order; padded to a multiple of the cells
	/// per line.
	/// </summary>
	private List<ControlDefinition> _basicControls = new List<ControlDefinition>();

	private List<ControlDefinition> _advancedControls = new List<ControlDefinition>();

	/// <summary>
	/// Set on the first DefineControls call so the lists are built only once for the panel's
	/// lifetime.
	/// </summary>
	private bool _controlsDefined;

	private bool _advancedMode;

	private PlayerController _player;

	/// <summary>
	/// Remembered from the Hide HUD toggle so closing the panel can hide the UI instead of leaving
	/// it shown.
	/// </summary>
	private bool _hideUI;

	private string[] _debugElementLabels;

	/// <summary>
	/// Outfit index, kept in 0..3 by the Outfit button.
	/// </summary>
	private int mTextureIndex;

	protected override void Start()
	{
		base.Start();
		consoleTextList.Clear();
		// Looks the player up once; controls that need the player skip their work while this is
		// null.
		_player = (GameObject.FindGameObjectWithTag("Player") ? GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>() : null);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		_basicControls.Clear();
		_advancedControls.Clear();
		_player = null;
		closeButton = null;
		basicPage = null;
		basicControlsGrid = null;
		advancedPage = null;
		submitButton = null;
		modeButton = null;
		consoleTextList = null;
		commandInput = null;
		advancedControlsGrid = null;
	}

	/// <summary>
	/// Appends the fixed controls in display order, then a toggle for each non-zero feature value,
	/// a toggle for each debug-manager label and a button for each gun flagged for the debug menu.
	/// </summary>
	private void DefineControls()
	{
		if (!_controlsDefined)
		{
			_controlsDefined = true;
			_basicControls.Clear();
			_advancedControls.Clear();
			_basicControls.Add(new ControlDefinition(ControlType.Toggle, "Fly Mode"));
			_basicControls.Add(new ControlDefinition(ControlType.Toggle, "Invincible"));
			_basicControls.Add(new ControlDefinition(ControlType.Toggle, "Infinite Ammo"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Win"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Lose"));
			_basicControls.Add(new ControlDefinition(ControlType.Toggle, "Hide HUD"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Outfit"));
			_basicControls.Add(new ControlDefinition(ControlType.Toggle, "Touch Input Tuning"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Die in 3 Seconds"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "5000 points"));
			_basicControls.Add(new ControlDefinition(ControlType.Toggle, "Player Volume Activation"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Activate All"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Deactivate AI"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Deactivate Meshes"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Deactivate Particles"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Deactivate Interactables"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Deactivate SecurityCamera"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Deactivate Animation"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Deactivate AudioEmitter"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "SOV Blueprint from Safe"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "US Blueprint from Safe"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "SOV Locker Loot"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "US Locker Loot"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Ammo Locker Loot"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Health Locker Loot"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "SOV Money Safe"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "US Money Safe"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Random Formula Piece"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Random LaunchData Piece"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Get Passport"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Zero Threat"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Max Threat"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Threat Up"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Threat Down"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Pause Timer 10"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Pause Timer 99999"));
			_basicControls.Add(new ControlDefinition(ControlType.Button, "Help in 5 sec"));
			_basicControls.Add(new ControlDefinition(ControlType.Toggle, "Fake Sign Out"));
			Configuration.Features[] array = (Configuration.Features[])Enum.GetValues(typeof(Configuration.Features));
			foreach (Configuration.Features feature in array)
			{
				// The zero feature value is skipped; the toggle's feature setter also treats zero
				// as no feature.
				if (feature != 0)
				{
					_basicControls.Add(new ControlDefinition(feature));
				}
			}
			_debugElementLabels = DMUIDebugManager.instance.labels;
			foreach (string name in _debugElementLabels)
			{
				_basicControls.Add(new ControlDefinition(ControlType.DebugElementToggle, name));
			}
			GunDef[] definitions = DefinitionManager.GetDefinitions<GunDef>();
			foreach (GunDef gunDef in definitions)
			{
				if (gunDef.DebugMenu)
				{
					_basicControls.Add(new ControlDefinition(gunDef));
				}
			}
			// Needs draggableGrid to be the basic grid, which OnPanelShown sets first; otherwise
			// the cells-per-line count is 0 and the modulo below divides by zero.
			int maxGridCellsPerLine = GetMaxGridCellsPerLine();
			// Pads with inert "(null)" buttons so the last row is full; e.g. 43 entries with 3 per
			// line gets two pads, giving 45.
			while (_basicControls.Count % maxGridCellsPerLine != 0)
			{
				// No case in DebugButtonPressed matches this label, so pressing a pad does
				// nothing.
				_basicControls.Add(new ControlDefinition(ControlType.Button, "(null)"));
			}
		}
	}

	/// <summary>
	/// Pauses game time and shows the UI for as long as the panel is open; OnPanelHidden undoes
	/// both.
	/// </summary>
	public override void OnPanelShown(bool reset)
	{
		basicControlsGrid.updateGridOnStart = false;
		advancedControlsGrid.updateGridOnStart = false;
		// Must come before DefineControls and the base call, since both query the grid callbacks,
		// which branch on the basic grid.
		draggableGrid = basicControlsGrid;
		DefineControls();
		base.OnPanelShown(reset);
		// Passes false for updateGrid, so no second grid refresh is requested here.
		SetMode(false, false);
		DramaTime.instance.Pause();
		DMUIManager.instance.SetUIShowing(true);
	}

	public override void OnPanelHidden(bool forward)
	{
		DramaTime.instance.Unpause();
		if (_hideUI)
		{
			DMUIManager.instance.SetUIShowing(false);
		}
		base.OnPanelHidden(forward);
		// Removes the built cells so the next show rebuilds them from the current game state.
		DMGameObject.RemoveAllChildren(basicControlsGrid.grid);
		DMGameObject.RemoveAllChildren(advancedControlsGrid.grid);
		GC.Collect();
	}

	private void OnSubmitPressed(GameObject button)
	{
		ProcessCommand();
	}

	private void OnModePressed(GameObject button)
	{
		SetMode(!_advancedMode, true);
	}

	private void OnSubmit()
	{
		ProcessCommand();
	}

	public override void GridUpdated(DMUIDraggableGrid grid)
	{
		base.GridUpdated(grid);
		// After the base update, restores draggableGrid to the grid of the current mode.
		if (_advancedMode)
		{
			draggableGrid = advancedControlsGrid;
		}
		else
		{
			draggableGrid = basicControlsGrid;
		}
	}

	public override bool HasDynamicGridCellPrefabs()
	{
		return true;
	}

	/// <summary>
	/// Basic cells get a prefab matching their control type, with both toggle kinds sharing one
	/// prefab; every advanced cell uses the feature toggle prefab.
	/// </summary>
	public override GameObject GetGridCellPrefab(int index)
	{
		if (draggableGrid == basicControlsGrid)
		{
			switch (_basicControls[index].type)
			{
			case ControlType.Button:
			default:
				return DMUIManager.LoadPrefab("Debug/DebugBasicButtonControlGridCell");
			case ControlType.Toggle:
			case ControlType.DebugElementToggle:
				return DMUIManager.LoadPrefab("Debug/DebugBasicToggleControlGridCell");
			case ControlType.Slider:
				return DMUIManager.LoadPrefab("Debug/DebugBasicSliderControlGridCell");
			}
		}
		return DMUIManager.LoadPrefab("Debug/DebugFeatureToggleControlGridCell");
	}

	public override int GetGridCellCount()
	{
		if (draggableGrid == basicControlsGrid)
		{
			return _basicControls.Count;
		}
		return _advancedControls.Count;
	}

	public override UIGrid.Arrangement GetGridCellArrangement()
	{
		if (draggableGrid == basicControlsGrid)
		{
			return UIGrid.Arrangement.Horizontal;
		}
		return UIGrid.Arrangement.Vertical;
	}

	/// <summary>
	/// Three columns for the basic grid; DefineControls pads its list to this count, so it must not
	/// return 0 while the basic grid is active.
	/// </summary>
	public override int GetMaxGridCellsPerLine()
	{
		if (draggableGrid == basicControlsGrid)
		{
			return 3;
		}
		return 0;
	}

	public override bool GetAllowScrollWrap()
	{
		return true;
	}

	public override void UpdateGridCell(DMUIGridCell cell)
	{
		base.UpdateGridCell(cell);
		if (draggableGrid == basicControlsGrid)
		{
			// cell.order indexes the definition list, so cells and entries match one to one in
			// list order.
			ControlDefinition controlDefinition = _basicControls[cell.order];
			switch (controlDefinition.type)
			{
			case ControlType.Button:
			default:
			{
				DebugButtonControl button = cell.GetComponent<DebugButtonControl>();
				button.gun = controlDefinition.gun;
				button.label.text = controlDefinition.name;
				break;
			}
			case ControlType.Toggle:
			{
				DebugToggleControl toggle = cell.GetComponent<DebugToggleControl>();
				toggle.label.text = controlDefinition.name;
				// The label is set before the state, and the Init call at the end reads the state
				// back from the game by matching that label.
				toggle.selected = false;
				toggle.target = base.gameObject;
				// For a non-zero feature the setter replaces the label with the feature name and
				// loads the selected state from Configuration.
				toggle.feature = controlDefinition.feature;
				InitToggleControl(toggle);
				break;
			}
			case ControlType.DebugElementToggle:
			{
				DebugToggleControl debugToggle = cell.GetComponent<DebugToggleControl>();
				// The label gets a "Debug " prefix, while debugElementLabel keeps the bare name
				// the debug manager knows.
				debugToggle.label.text = "Debug " + controlDefinition.name;
				debugToggle.debugElementLabel = controlDefinition.name;
				debugToggle.target = base.gameObject;
				InitDebugToggleControl(debugToggle);
				break;
			}
			case ControlType.Slider:
			{
				DebugSliderControl component = cell.GetComponent<DebugSliderControl>();
				component.label.text = controlDefinition.name;
				component.target = base.gameObject;
				InitSliderControl(component);
				break;
			}
			}
		}
		else
		{
		}
	}

	public override bool GridCellPressed(DMUIGridCell cell)
	{
		base.UpdateGridCell(cell);
		if (draggableGrid == basicControlsGrid)
		{
			ControlDefinition controlDefinition = _basicControls[cell.order];
			switch (controlDefinition.type)
			{
			case ControlType.Button:
			default:
			{
				DebugButtonControl button = cell.GetComponent<DebugButtonControl>();
				DebugButtonPressed(button);
				break;
			}
			case ControlType.Toggle:
			case ControlType.DebugElementToggle:
			{
				DebugToggleControl toggle = cell.GetComponent<DebugToggleControl>();
				// Toggle flips the state and then calls DebugControlToggled on this panel through
				// SendMessage, which applies the effect.
				toggle.Toggle();
				break;
			}
			}
		}
		else
		{
		}
		return true;
	}

	private void ProcessCommand()
	{
	}

	/// <summary>
	/// Sets each toggle to the current game state for its label, reading from the player's
	/// components where needed and leaving the toggle off when the player or component is missing.
	/// </summary>
	private void InitToggleControl(DebugToggleControl toggle)
	{
		switch (toggle.label.text)
		{
		case "Fly Mode":
			if (_player != null && _player.State<PCDebugFly>() != null)
			{
				toggle.selected = _player.State<PCDebugFly>().IsActive();
			}
			break;
		case "Invincible":
			if (_player != null && _player.GetComponent<Health>() != null)
			{
				toggle.selected = _player.GetComponent<Health>().IsInvulnerable;
			}
			break;
		case "Infinite Ammo":
			if (_player != null && _player.GetComponent<Character>() != null)
			{
				toggle.selected = _player.GetComponent<Character>().AmmoStore.IsInfinite;
			}
			break;
		case "Player Volume Activation":
			toggle.selected = ActivationVolume.EnablePlayerActivation;
			break;
		case "Hide HUD":
			toggle.selected = _hideUI;
			break;
		case "Touch Input Tuning":
			toggle.selected = TouchInputTuning.instance.enabled;
			break;
		case "Fake Sign Out":
			// Shows as on only when the PSN service is initialized and its fake sign-in flag is
			// set.
			toggle.selected = SocialServicePSN.initialized && SocialServicePSN.instance.fakeSignInState;
			break;
		}
	}

	private void InitDebugToggleControl(DebugToggleControl toggle)
	{
		// Uses SetToggle, not the selected setter, so loading the state does not call show or hide
		// on the debug manager.
		toggle.SetToggle(DMUIDebugManager.instance.IsShowingDebugElement(toggle.debugElementLabel));
	}

	/// <summary>
	/// Gun buttons are handled first because their labels are localized gun names; every other
	/// button is matched by its label text.
	/// </summary>
	private void DebugButtonPressed(DebugButtonControl button)
	{
		if (button.gun != null)
		{
			CollectableFileModel collectableFileModel = DMGameObject.FindComponent<CollectableFileModel>();
			if (collectableFileModel != null)
			{
				// Completes all blueprint files before the gun is given.
				collectableFileModel.CompleteAllFiles(CollectableFileTypes.Blueprint);
			}
			AddGunToInventory(button.gun);
			DMUIManager.instance.HidePopup();
			return;
		}
		switch (button.label.text)
		{
		case "Win":
			LevelFlow.Instance.SetLevelSuccess(LevelCompleteType.Success);
			DMUIManager.instance.HidePopup();
			break;
		case "Lose":
			LevelFlow.Instance.SetLevelSuccess(LevelCompleteType.Failure);
			DMUIManager.instance.HidePopup();
			break;
		case "Outfit":
			// Cycles 0,1,2,3,0; e.g. from 3 it becomes (3+1)%4 = 0, which loads "Spy Texture 01".
			mTextureIndex = (mTextureIndex + 1) % 4;
			UpdatePlayerTexture();
			break;
		case "5000 points":
			GameStateManager.scoreModel.DebugAddScore(5000);
			break;
		case "Die in 3 Seconds":
			// Invoke calls KillPlayer by name, so the method name must stay in step with this
			// string.
			Invoke("KillPlayer", 3f);
			DMUIManager.instance.HidePopup();
			break;
		case "Activate All":
			ActivationVolume.DEBUG_ActivateAll();
			break;
		case "Deactivate AI":
			ActivationVolume.DEBUG_DisableStaticObjectByType(typeof(AIController));
			break;
		case "Deactivate Meshes":
			ActivationVolume.DEBUG_DisableStaticObjectByType(typeof(MeshRenderer));
			break;
		case "Deactivate Particles":
			ActivationVolume.DEBUG_DisableStaticObjectByType(typeof(ParticleSystem));
			break;
		case "Deactivate Interactables":
			ActivationVolume.DEBUG_DisableStaticObjectByType(typeof(Interactable));
			break;
		case "Deactivate SecurityCamera":
			ActivationVolume.DEBUG_DisableStaticObjectByType(typeof(SecurityCamera));
			break;
		case "Deactivate Animation":
			ActivationVolume.DEBUG_DisableStaticObjectByType(typeof(Animation));
			break;
		case "Deactivate AudioEmitter":
			ActivationVolume.DEBUG_DisableStaticObjectByType(typeof(AudioEmitter));
			break;
		case "SOV Blueprint from Safe":
			AddToInventory("LOOT_SAFE_SOV_BLUEPRINTS");
			break;
		case "US Blueprint from Safe":
			AddToInventory("LOOT_SAFE_US_BLUEPRINTS");
			break;
		case "Random Blueprint Piece":
			AddRandomFilePiece(CollectableFileTypes.Blueprint);
			break;
		case "SOV Money Safe":
			AddToInventory("LOOT_SAFE_SOV_MONEY");
			break;
		case "US Money Safe":
			AddToInventory("LOOT_SAFE_US_MONEY");
			break;
		case "Random Formula Piece":
			AddRandomFilePiece(CollectableFileTypes.Formula);
			break;
		case "Random LaunchData Piece":
			AddToInventory("LOOT_LAUNCHPLANS_ALL");
			break;
		case "Get Passport":
			AddToInventory("PASSPORT_PICKUP_01");
			break;
		case "Free Charges":
			FreeCharges();
			break;
		case "Zero Threat":
			ModifyThreat(-999f);
			break;
		case "Max Threat":
			ModifyThreat(999f);
			break;
		case "Threat Up":
			ModifyThreat(1f);
			break;
		case "Threat Down":
			ModifyThreat(-1f);
			break;
		case "Pause Timer 10":
			PauseTimer(10f);
			break;
		case "Pause Timer 99999":
			PauseTimer(99999f);
			break;
		case "Help in 5 sec":
			Invoke("DisplayHelp", 5f);
			break;
		}
	}

	/// <summary>
	/// Looks the player up by tag again when the delayed call fires, and kills it with its own
	/// object as the argument.
	/// </summary>
	private void KillPlayer()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("Player");
		if (gameObject != null)
		{
			Health component = gameObject.GetComponent<Health>();
			component.Die(gameObject);
		}
	}

	private void DisplayHelp()
	{
		// Marks this help event as not shown first so Show will display it again.
		HelpEvents helpEvents = HelpEvents.EliteTryToMelee;
		HelpEventsModel.DEBUG_SetAsNotShown(helpEvents);
		HelpEventsModel.Show(helpEvents);
	}

	private void AddRandomFilePiece(CollectableFileTypes type)
	{
		CollectableFileModel collectableFileModel = GameStateManager.collectableFileModel;
		collectableFileModel.AddRandomFilePiece(type);
	}

	private void CompleteRandomFile(CollectableFileTypes type)
	{
		CollectableFileModel collectableFileModel = GameStateManager.collectableFileModel;
		collectableFileModel.CompleteRandomFile(type);
	}

	/// <summary>
	/// Looks up the id as an inventory item first and adds one new instance; failing that, it
	/// treats the id as a loot pack.
	/// </summary>
	private void AddToInventory(string defId)
	{
		Inventory component = _player.GetComponent<Inventory>();
		if (!(component != null))
		{
			return;
		}
		InventoryItemDef inventoryItemDef = InventoryItemDef.Get(defId);
		if (inventoryItemDef != null)
		{
			GameObject gameObject = inventoryItemDef.CreateInstance();
			if (gameObject != null)
			{
				component.Add(gameObject.GetComponent<InventoryItem>());
			}
			return;
		}
		LootPackDef lootPackDef = LootPackDef.Get(defId);
		if (lootPackDef != null)
		{
			// The loot pack is rolled into a temporary inventory holding only this pack, its
			// contents are moved into the player's inventory, and the temporary object is then
			// destroyed.
			GameObject tempInventoryObject = new GameObject("dummy inventory");
			Inventory inventory = tempInventoryObject.AddComponent<Inventory>();
			inventory.LootPacks = new string[1] { defId };
			inventory.AddLootPack(component.gameObject);
			component.Transfer(inventory);
			UnityEngine.Object.Destroy(tempInventoryObject);
		}
	}

	/// <summary>
	/// Gives the player the gun silently if they lack it, equips it unless already equipped, asks
	/// the player to switch to its slot, then adds the gun's purchase ammo to the persisted ammo
	/// store.
	/// </summary>
	private void AddGunToInventory(InventoryItemDef itemDef)
	{
		if (itemDef == null)
		{
			return;
		}
		PlayerInventoryModel playerInventoryModel = GameStateManager.playerInventoryModel;
		if (playerInventoryModel != null && _player != null)
		{
			Inventory inventory = _player.GetComponent<Inventory>();
			if (inventory != null && !inventory.HasItem(itemDef.Identifier))
			{
				GameObject gameObject = itemDef.CreateInstance();
				InventoryItem item = gameObject.GetComponent<InventoryItem>();
				inventory.Add(item, Inventory.AddModes.Silent);
			}
			// Keeps an existing equipped slot; otherwise takes a free slot for the item's slot
			// type, falling back to slot 1 when none is free.
			int slotIndex = playerInventoryModel.GetEquippedSlotIndex(itemDef);
			if (slotIndex < 0)
			{
				slotIndex = playerInventoryModel.GetAvailableSlotIndex(itemDef.Slot);
				if (slotIndex < 0)
				{
					slotIndex = 1;
				}
				playerInventoryModel.Equip(itemDef, slotIndex);
			}
			if (_player != null)
			{
				_player.ChangeWeaponRequested = true;
				_player.ChangeWeaponRequestedIndex = slotIndex;
			}
		}
		GunDef gunDef = itemDef as GunDef;
		AmmoStoreModel ammoStoreModel = GameStateManager.ammoStoreModel;
		if (gunDef != null && ammoStoreModel != null && ammoStoreModel.PersistenceState != null)
		{
			AmmoStore ammoStore = ammoStoreModel.PersistenceState as AmmoStore;
			ammoStore.AddAmmo(gunDef.AmmoType, gunDef.PurchaseAmmo);
		}
	}

	/// <summary>
	/// Applies a toggle's new state by its label; called through SendMessage from
	/// DebugToggleControl.Toggle, whose selected value is already flipped.
	/// </summary>
	private void DebugControlToggled(DebugToggleControl toggle)
	{
		switch (toggle.label.text)
		{
		case "Fly Mode":
			if (_player != null)
			{
				_player.IsDebugFlyMode = toggle.selected;
			}
			break;
		case "Invincible":
			if (_player != null && _player.GetComponent<Health>() != null)
			{
				_player.GetComponent<Health>().SetInvulnerable(toggle.selected);
			}
			break;
		case "Infinite Ammo":
			if (_player != null && _player.GetComponent<Character>() != null)
			{
				_player.GetComponent<Character>().AmmoStore.SetInfiniteOverride(toggle.selected);
			}
			break;
		case "Player Volume Activation":
			ActivationVolume.EnablePlayerActivation = toggle.selected;
			break;
		case "Hide HUD":
			_hideUI = toggle.selected;
			// Only records the choice; the UI is hidden when the panel closes.
			DMUIManager.instance.HidePopup();
			break;
		case "Touch Input Tuning":
			TouchInputTuning.instance.enabled = toggle.selected;
			break;
		case "Fake Sign Out":
			ToggleFakePSNStatus();
			break;
		}
	}

	private void InitSliderControl(DebugSliderControl slider)
	{
		switch (slider.label.text)
		{
		case "Aim Touch Rate":
			if ((bool)_player)
			{
				// Maps the rate range 0 to 200 onto slider values 0 to 1; e.g. a rate of 50 gives
				// 0.25.
				slider.slider.sliderValue = _player.CurrentAimAdjustSettings.AimTouchRate / 200f;
			}
			break;
		case "Camera Size":
			// Maps camera sizes 1 to 20 onto 0 to 1; e.g. size 10 gives 9/19, about 0.47.
			slider.slider.sliderValue = (Camera.main.orthographicSize - 1f) / 19f;
			break;
		}
	}

	private void DebugControlSlid(DebugSliderControl slider)
	{
		switch (slider.label.text)
		{
		case "Aim Touch Rate":
			if ((bool)_player)
			{
				// Writes the same rate to both cover and side-view aim settings.
				_player.AimConfig.CoverAimSettings.AimTouchRate = slider.slider.sliderValue * 200f;
				_player.AimConfig.SideViewAimSettings.AimTouchRate = slider.slider.sliderValue * 200f;
			}
			break;
		case "Camera Size":
			// The inverse of the mapping in InitSliderControl: 0 gives size 1 and 1 gives size 20.
			Camera.main.orthographicSize = slider.slider.sliderValue * 19f + 1f;
			break;
		}
	}

	private void UpdatePlayerTexture()
	{
		if ((bool)_player)
		{
			SkinnedMeshRenderer componentInChildren = _player.GetComponentInChildren<SkinnedMeshRenderer>();
			if ((bool)componentInChildren)
			{
				// The resource name counts from 1, so index 0 loads "Spy Texture 01" and index 3
				// loads "Spy Texture 04".
				Texture2D mainTexture = Resources.Load("Player Textures/Spy Texture 0" + (mTextureIndex + 1)) as Texture2D;
				componentInChildren.sharedMaterial.mainTexture = mainTexture;
			}
		}
	}

	private void ModifyThreat(float amount)
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("Player");
		if (gameObject != null)
		{
			ThreatMeter component = gameObject.GetComponent<ThreatMeter>();
			// Clamps to between 1 and the maximum, so -999 and 999 jump straight to those bounds
			// while 1 and -1 step by one.
			component.CurrentThreatValue = Mathf.Clamp(component.CurrentThreatValue + amount, 1f, component.MaxThreatValue);
		}
	}

	private void PauseTimer(float seconds)
	{
		LevelTimer levelTimer = UnityEngine.Object.FindObjectOfType(typeof(LevelTimer)) as LevelTimer;
		if (levelTimer != null)
		{
			levelTimer.Delay(seconds, false);
		}
	}

	private void FreeCharges()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("Player");
		if (gameObject != null)
		{
			Inventory component = gameObject.GetComponent<Inventory>();
			component.AddCharges(10);
		}
	}

	private void ToggleFakePSNStatus()
	{
		if (SocialServicePSN.initialized)
		{
			SocialServicePSN.instance.fakeSignInState = !SocialServicePSN.instance.fakeSignInState;
		}
	}

	/// <summary>
	/// Records the mode, switches which page is active and which grid the grid callbacks serve, and
	/// refreshes the grid only when asked.
	/// </summary>
	private void SetMode(bool advanced, bool updateGrid)
	{
		_advancedMode = advanced;
		if ((bool)modeButton)
		{
			UILabel componentInChildren = modeButton.GetComponentInChildren<UILabel>();
			if ((bool)componentInChildren)
			{
				// The mode button names the mode it switches to, so it reads "[ADVANCED]" while in
				// basic mode.
				componentInChildren.text = ((!_advancedMode) ? "[ADVANCED]" : "[BASIC]");
			}
		}
		basicPage.SetActive(!_advancedMode);
		advancedPage.SetActive(_advancedMode);
		if (_advancedMode)
		{
			draggableGrid = advancedControlsGrid;
		}
		else
		{
			draggableGrid = basicControlsGrid;
		}
		if (updateGrid)
		{
			draggableGrid.UpdateDialogContent();
		}
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		consoleTextList.Add(logString);
		// Adds the stack trace only for errors, exceptions and asserts; other messages show just
		// their text.
		if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
		{
			consoleTextList.Add(stackTrace);
		}
	}
}
