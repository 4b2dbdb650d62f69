/*
 * Runs the mobile campaign's mission-select screen. Each time the panel is shown it clears the
 * current selection and asks LevelFlow for the next campaign level and any available final level.
 * It then draws the DEFCON threat ladder and the row of launch-plan pieces, and preselects the
 * final mission if one exists, otherwise the regular one. The chosen mission lives in
 * FrontendManager, which is the only thing the start action reads before pushing the loadout
 * panel. HelpManager events, subscribed in Awake and removed in OnDestroy, switch help indicators
 * on and off through a small numeric state.
 */
using UnityEngine;
using System;

//======================================================================
/// Additional information provided with mission select entries.
//
public class MobileMissionSelectMenuPanel : FrontendPanel
{
	public GameObject bottomPanel;
	public GameObject launchDataPanel;
	public UILabel PlayerScoreLabel;
	public UILabel RivalScoreLabel;
	public UILabel RivalLabel;
	public FrontendMenuItem startMenuItem;
	public GameObject defconCell;
	public UILabel playerMoneyLabel;
	public GameObject launchDataPrefabSmall;
	public GameObject launchDataPrefab;
	public GameObject launchDataPossiblePrefab;
	public Color finalMissionBackgroundColor;

	public GameObject launchPlansCollectedHelpIndicators;
	public GameObject launchDataHelpIndicators;
	public GameObject eastThreatHelpIndicator;
	public GameObject rewardsHelpIndicators;

	public GameObject debugOptions;

	/// <summary>
	/// Pieces whose index is below the possessed count get this colour, and the remaining plain
	/// pieces get ColorUncollectedPiece.
	/// </summary>
	public FrontendLayout.LayoutColor ColorCollectedPiece = FrontendLayout.LayoutColor.Base2;
	public FrontendLayout.LayoutColor ColorUncollectedPiece = FrontendLayout.LayoutColor.Base4;

	public GameObject LocationsCell;

	/// <summary>
	/// Objects in FinalUnlockedShow are active only while a final level is available, and objects
	/// in FinalUnlockedHide only while none is.
	/// </summary>
	public GameObject[] FinalUnlockedShow;
	public GameObject[] FinalUnlockedHide;

	/// <summary>
	/// Indexed by DEFCON level minus one, so the array needs at least AssumedThreatMax - 1 entries,
	/// as does DefconColorsGray.
	/// </summary>
	public Color[] DefconColorsSelected;
	public Color[] DefconColorsOuterSelected;
	public Color[] DefconColorsGray;

	private LevelDef _nextEastLevel;
	/// <summary>
	/// Null whenever LevelFlow reports no available final level; finalUnlocked is derived from it.
	/// </summary>
	private LevelDef _finalLevel;
	private GameObject _finalEast;
	/// <summary>
	/// Set to Mobile only on the mobile platform; otherwise it keeps the enum's default value, and
	/// the next-level lookup is skipped when that value is None.
	/// </summary>
	private LevelDef.LevelTypes _eastLevelType;

	private bool finalUnlocked { get { return _finalLevel != null; } }

	/// <summary>
	/// Becomes true once a threat-related help dialog has been repositioned; help state 3 uses it
	/// to decide whether to show the east threat arrow.
	/// </summary>
	private bool threatHelpArrowEastActive = false;

	/// <summary>
	/// The "Level i" object that matched the current threat in UpdateDefcon; UpdateGraphics
	/// re-highlights it when a mission is selected.
	/// </summary>
	private GameObject _eastDefconThreatLevel = null;

	//----------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		// Find our operation
		if (Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile)
		{
			// Every other platform only logs an error here, leaving the level type unset.
			_eastLevelType = LevelDef.LevelTypes.Mobile;
		}
		else
		{
			Debug.LogError("MobileMissionSelectMenuPanel should only be seen on Mobile!");
		}

		// Subscribe to help events.
		SingletonMonoBehaviour<HelpManager>.instance.helpDialogShownDelegate += OnHelpDialogShown;
		// These handlers are removed in OnDestroy, so the two subscriptions must stay paired.
		SingletonMonoBehaviour<HelpManager>.instance.helpDialogHiddenDelegate += OnHelpDialogHidden;
	}
	//----------------------------------------------------------------------
	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Unsubscribe to help events.
		if (SingletonMonoBehaviour<HelpManager>.initialized)
		{
			SingletonMonoBehaviour<HelpManager>.instance.helpDialogShownDelegate -= OnHelpDialogShown;
			SingletonMonoBehaviour<HelpManager>.instance.helpDialogHiddenDelegate -= OnHelpDialogHidden;
		}
	}
	//----------------------------------------------------------------------
	public override void ElementShowing()
	{
		// Fills showAudio lazily before calling the base, so the base showing logic already has
		// the entry sound, but only when FrontendManager exists.
		if (showAudio == null &&
		    SingletonMonoBehaviour<FrontendManager>.initialized)
		{
			showAudio = SingletonMonoBehaviour<FrontendManager>.instance
				.audioSets.missionSelectMenuEntrySound;
		}

		base.ElementShowing();
	}
	//----------------------------------------------------------------------
	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		debugOptions.SetActive(
			Configuration.IsEnabled(Configuration.Features.DebugMenu));

		// Presentation mode hides the back button.
		SetBackButtonActive(!Configuration.IsEnabled(Configuration.Features.PresentationMode));

		// Must run before ShowHelpEvents, because the help choice reads finalUnlocked, and that
		// depends on _finalLevel being refreshed here.
		UpdateStateAndResetSelection();

		ShowHelpEvents();
	}
	//----------------------------------------------------------------------
	// This function asks the various subsystems for the relevant states so
	// that everything is up to date and outline selection can also be
	// properly reset.
	//----------------------------------------------------------------------
	private void UpdateStateAndResetSelection()
	{
		// No mission selected by default.
		SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(null);

		// No UI element selected by default.
		UICamera.selectedObject = null;

		// Find out whats up since we could have
		// just come back from a victory or a defeat.
		if (_eastLevelType != LevelDef.LevelTypes.None)
		{
			// This will be the first thing that we will play since
			// this is the Continue of the campaign.
			_nextEastLevel = LevelFlow.Instance
				.GetNextCampaignLevel(_eastLevelType);
			
			// Asking the LevelFlow since this is the current memory
			// of whats good or not for the current configuration.
			LevelFlow.Instance.SetLevelName(_nextEastLevel);
		}

		// Refreshed on every call, so a null result turns finalUnlocked off again.
		_finalLevel = LevelFlow.Instance.GetAvailableFinalCampaignLevel();

		// Make missions stand out that weren't played this campaign.
		UpdateMissionButtons();

		// Runs after UpdateMissionButtons has drawn the DEFCON ladder and stored
		// _eastDefconThreatLevel, which UpdateGraphics uses during the selection below.
		UpdateCampaignProgress();

		// Disable action buttons that need a mission selected.
		SetActionButtonEnabled(false);

		// The start button was disabled just above, and only a successful selection re-enables it;
		// if neither a final level nor a next level exists, it stays disabled.
		if (finalUnlocked)
		{
			OnSelectFinalMission();
		}
		else
		{
			OnSelectRegularMission();
		}

		// Initial visibility for show or hide optional elements.
		foreach (GameObject go in FinalUnlockedShow)
		{
			go.SetActive(finalUnlocked);
		}

		foreach (GameObject go in FinalUnlockedHide)
		{
			go.SetActive(!finalUnlocked);
		}

		// The "Base Name" label must hold the new level name before UpdateLocation, because the
		// marker position is derived from that text.
		UpdateLevelNameLabel(LocationsCell, "Base Name", _nextEastLevel);

		UpdateLocation(LocationsCell);

		PlayerScoreLabel.text = NumberFormatter.FormatNumber(
			GameStateManager.scoreModel.CurrentCampaignScore);
		// Without a rival, both rival labels are blanked rather than hidden.
		if (GameStateManager.scoreModel.HasRival)
		{
			RivalScoreLabel.text = NumberFormatter.FormatNumber(
				GameStateManager.scoreModel.Rival.score);
			RivalLabel.text = DMUIElement.GetUpperString("STAT_RIVAL");
		}
		else
		{
			RivalScoreLabel.text = String.Empty;
			RivalLabel.text = String.Empty;
		}
	}
	//----------------------------------------------------------------------
	private void UpdateLevelNameLabel(GameObject root,
	                                  string labelName, LevelDef level)
	{
		// Looks up the display name through LevelFlow, then passes it to the string overload.
		string levelName = LevelFlow.Instance.GetLevelName(level);

		UpdateLevelNameLabel(root, labelName, levelName);
	}
	//----------------------------------------------------------------------
	private void UpdateLevelNameLabel(GameObject root,
	                                  string labelName, string text)
	{
		// Does nothing if the named child or its UILabel is missing.
		GameObject labelObj = DMGameObject.FindChildByName(root, labelName);
		if (labelObj != null && labelObj.GetComponent<UILabel>() != null)
		{
			labelObj.GetComponent<UILabel>().text = text;
		}
	}
	//----------------------------------------------------------------------
	private void HighlightLocations(bool isEast, bool finalUnlocked, bool isFinal)
	{
		GameObject east = DMGameObject.FindChildByName(LocationsCell, "Target Location");
		GameObject eastLabel = DMGameObject.FindChildByName(LocationsCell, "Launch Site Location");

		if (east != null && eastLabel != null)
		{
			var eastSelected = east.transform.Find("Selected").gameObject;
			var eastUnselected = east.transform.Find("Unselected").gameObject;

			var eastLabelSelected = eastLabel.transform.Find("Selected").gameObject;
			var eastLabelUnselected = eastLabel.transform.Find("Unselected").gameObject;

			if (eastSelected != null && eastUnselected != null
			    && eastLabelSelected != null && eastLabelUnselected != null)
			{
				// With isEast passed as !isFinal, selecting the final lights the selected label
				// and the unselected marker. Selecting the regular mission lights the selected
				// marker, and lights the unselected label only when a final level is unlocked.
				eastLabelSelected.SetActive(finalUnlocked && isFinal);
				eastLabelUnselected.SetActive(finalUnlocked && !isFinal);

				eastSelected.SetActive(isEast && !isFinal);
				eastUnselected.SetActive(!isEast && isFinal);
			}
		}
	}
	//----------------------------------------------------------------------
	private void UpdateLocation(GameObject root)
	{
		// Picks a marker position from the level name. For example, the name "AB" sums to 65 + 66
		// = 131, and with 4 candidate locations 131 % 4 = 3 selects child 3, so the same name
		// always lands in the same place.
		GameObject locations = DMGameObject.FindChildByName(root, "Random Locations");
		GameObject east = DMGameObject.FindChildByName(root, "Target Location");
		UILabel labelName = DMGameObject.FindChildByName(root, "Base Name").GetComponent<UILabel>();

		if (locations != null && east != null && locations.transform.childCount > 0)
		{
			int hash = 0;

			foreach (char c in labelName.text)
			{
				hash += c;
			}

			// Character codes are non-negative, so the modulo always gives a valid child index.
			hash %= locations.transform.childCount;

			Vector3 newEastPosition = locations.transform.GetChild(hash).localPosition;
			east.transform.localPosition = newEastPosition;
		}
	}
	//----------------------------------------------------------------------
	private void UpdateGraphics(bool isFinal)
	{
		// Select graphics, etc.
		
		if (!isFinal && LocationsCell != null)
		{
			// The regular mission's label is refreshed on each regular selection; the final label
			// only gets the localized final-location text.
			UpdateLevelNameLabel(LocationsCell,
			                     "Base Name",
			                     _nextEastLevel);
		}

		if (isFinal)
		{
			string finalLocation = DMUIElement.GetUpperString("MISSION_FINAL_LOCATION");

			if (LocationsCell != null)
			{
				UpdateLevelNameLabel(LocationsCell, "Final Base Name", finalLocation);
			}
		}

		HighlightLocations(!isFinal, finalUnlocked, isFinal);

		// Change circle-thingie colours
		if (_eastDefconThreatLevel != null)
		{
			// UpdateDefcon turned the glow and colour tween off on every level, so the selected
			// level gets them back here. The colour is set to the tween's end value.
			var glow = DMGameObject.FindChildByName(_eastDefconThreatLevel, "Inner Circle Glow");
			glow.SetActive(true);

			var innerCircle = DMGameObject.FindChildByName(_eastDefconThreatLevel, "Inner Circle").GetComponent<UIWidget>();
			var colorTweenerForInnerCircle = innerCircle.GetComponent<TweenColor>();
			colorTweenerForInnerCircle.enabled = true;

			innerCircle.color = colorTweenerForInnerCircle.to;
		}
	}
	//----------------------------------------------------------------------
	private void ActivateStartMenuItem(string text)
	{
		SetActionButtonEnabled(true);
	}
	//----------------------------------------------------------------------
	private void SetActionButtonEnabled(bool value)
	{
		// Disabling also deselects the start button and makes it unselectable, so focus cannot
		// remain on a hidden button.
		startMenuItem.SetDisabled(!value);

		if (value)
		{
			startMenuItem.selectable = true;
			// Moves UI focus to the start button, so it can be triggered without first navigating
			// to it.
			UICamera.selectedObject = startMenuItem.gameObject;
		}
		else
		{
			startMenuItem.SetSelected(false);
			startMenuItem.selectable = false;
		}

		startMenuItem.SetVisible(value);
	}
	//----------------------------------------------------------------------
	private void OnToggleMission()
	{
		LevelDef currentSelection = SingletonMonoBehaviour<FrontendManager>
			.instance.GetSelectedMission();

		// When the regular mission is selected this switches to the final one, otherwise to the
		// regular one. OnSelectFinalMission does nothing without an unlocked final.
		if (currentSelection == _nextEastLevel)
		{
			OnSelectFinalMission();
		}
		else
		{
			OnSelectRegularMission();
		}
	}
	private void OnSelectRegularMission()
	{
		// Without a next campaign level, nothing is selected and the start button stays as it was.
		if (_nextEastLevel != null)
		{
			SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(_nextEastLevel);
			UpdateGraphics(false);
			ActivateStartMenuItem(DMUIElement.GetUpperString("BUTTON_SELECT_EAST_MISSION"));
			
			// Sound on select of regular mission.
			SingletonMonoBehaviour<DMUIManager>.instance
				.Play(SingletonMonoBehaviour<FrontendManager>.instance
					.audioSets
					.selectEastMissionSound, true);
		}
	}
	private void OnSelectFinalMission()
	{
		if (finalUnlocked)
		{
			// Selection goes through FrontendManager, which OnMissionSelect and the debug skip
			// handlers read back.
			SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(_finalLevel);
			UpdateGraphics(true);
			ActivateStartMenuItem(DMUIElement.GetUpperString("BUTTON_SELECT_FINAL_MISSION"));
			
			// Sound on select of final mission.
			SingletonMonoBehaviour<DMUIManager>.instance
				.Play(SingletonMonoBehaviour<FrontendManager>.instance
					.audioSets
					.selectEastMissionSound, true);
		}
	}
	//----------------------------------------------------------------------
	private void OnMissionSelect()
	{
		// The loadout panel is pushed only when a mission has been selected.
		if (SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission() != null)
		{
			FrontendPanel.PushFrontendPanel("Frontend/LoadoutMenuPanel",
			                                FrontendPanelTransition.Right);
		}
	}
	//----------------------------------------------------------------------
	private void UpdateMissionButtons()
	{
		if (LevelFlow.Instance != null)
		{
			// Find out if missions have been completed or not.
			LevelOperation values = LevelFlow.Instance
				.GetOperationStatusForType(_eastLevelType);

			// No operation status for this level type means the ladder is left as last drawn.
			if (values != null)
			{
				UpdateDefcon(values, defconCell);
			}
		}
	}
	//----------------------------------------------------------------------
	private void UpdateDefcon(LevelOperation values, GameObject root)
	{
		int threatLevel = values.Threat;

		GameObject defconRoot = DMGameObject.FindChildByName(root, "Defcon");
		if (defconRoot != null)
		{
			// Draws levels 1 to AssumedThreatMax - 1 and selects the one where i =
			// AssumedThreatMax - threat. If AssumedThreatMax were 6, a threat of 2 would select
			// Level 4. A threat of 0 selects nothing, leaving _eastDefconThreatLevel at its
			// previous value.
			for (int i = 1; i <= HudThreatTimer.AssumedThreatMax - 1; ++i)
			{
				GameObject level = DMGameObject.FindChildByName(defconRoot, "Level " + i);
				if (level != null)
				{
					// Insert new graphic element for graphics in selected state.
					UIWidget innerCircle = DMGameObject.FindChildByName(level, "Inner Circle").GetComponent<UIWidget>();
					UIWidget outerCircle = DMGameObject.FindChildByName(level, "Outer Circle").GetComponent<UIWidget>();
					UIWidget digit = DMGameObject.FindChildByName(level, "Digit").GetComponent<UIWidget>();
					GameObject glow = DMGameObject.FindChildByName(level, "Inner Circle Glow");
					if (innerCircle != null && outerCircle != null && digit != null && glow != null)
					{
						bool levelIsSelected = (( i == (int)HudThreatTimer.AssumedThreatMax - threatLevel ));

						TweenColor colorTweenerForInnerCircle = innerCircle.GetComponent<TweenColor>();
						// The tween is switched off so the static colour below sticks;
						// UpdateGraphics restarts it only on the selected level.
						colorTweenerForInnerCircle.enabled = false;
						innerCircle.color = levelIsSelected ? DefconColorsSelected[i - 1] : DefconColorsGray[i - 1];
						// Multiplying a Unity Color scales all four channels, alpha included, so
						// unselected outer circles and digits are both darkened and faded to 30%.
						outerCircle.color = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base3) * (levelIsSelected ? 1.0f : 0.3f);
						digit.color = FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base3) * (levelIsSelected ? 1.0f : 0.3f);
						glow.SetActive(false); // enable this to test if a highlight image is overlayed correctly

						if (levelIsSelected)
						{
							// Aligns the threat help arrow vertically with the selected level.
							_eastDefconThreatLevel = level;

							Vector3 pos = eastThreatHelpIndicator.transform.localPosition;
							pos.y = level.transform.localPosition.y;
							eastThreatHelpIndicator.transform.localPosition = pos;
						}
					}
					else
					{
						Debug.LogWarning("Couldn't get DEFCON widgets!\nAsk Robin about this.");
					}
				}
			}
		}
	}
	//----------------------------------------------------------------------
	private void UpdatePieces(GameObject root, GameObject piecePrefab, GameObject possiblePiecePrefab, bool separateIntoGroups, int availableCount)
	{
		// Defaults the total to the available count and the possible count to 0, so every piece is
		// drawn as collected.
		UpdatePieces(root, piecePrefab, possiblePiecePrefab, separateIntoGroups, availableCount, availableCount, 0);
	}
	//----------------------------------------------------------------------
	private void UpdatePieces(GameObject root, GameObject piecePrefab, GameObject possiblePiecePrefab, bool separateIntoGroups, int availableCount, int totalCount)
	{
		UpdatePieces(root, piecePrefab, possiblePiecePrefab, separateIntoGroups, availableCount, totalCount, 0);
	}
	//----------------------------------------------------------------------
	private void UpdatePieces(GameObject root, GameObject piecePrefab, GameObject possiblePiecePrefab, bool separateIntoGroups, int availableCount, int totalCount, int possibleCount)
	{
		GameObject parent = DMGameObject.FindChildByName(root, "Pieces");
		// A missing or inactive "Pieces" container is left untouched, including its old children.
		if (parent == null || !parent.activeInHierarchy)
		{
			return;
		}

		// Clears the old pieces so repeated shows rebuild the row instead of adding to it.
		DMGameObject.RemoveAllChildren(parent);
		
		for (int i = 0; i < totalCount; ++i)
		{
			GameObject piece;
			UISprite sprite;

			// Indexes fall into three bands. With available 7, possible 3 and total 25, pieces 0–6
			// are collected, 7–9 use the possible prefab, and 10–24 are uncollected.
			if (i >= availableCount && i < possibleCount + availableCount)
			{
				piece = DMGameObject.Instantiate(parent, possiblePiecePrefab, true);
				sprite = piece.GetComponentInChildren<UISprite>();
				sprite.depth = 2;
			}
			else
			{
				piece = DMGameObject.Instantiate(parent, piecePrefab, true);
				sprite = piece.GetComponentInChildren<UISprite>();
				sprite.depth = 2;

				if(i < availableCount)
				{
					sprite.color = FrontendLayout.instance.GetColor(ColorCollectedPiece);
				}
				else
				{
					sprite.color = FrontendLayout.instance.GetColor(ColorUncollectedPiece);
				}
			}

			// Each piece steps right by the sprite's x scale plus 5; without a sprite the base is
			// 20, giving a step of 25.
			float scaleFactor = sprite != null ? sprite.transform.localScale.x : 20.0f; //originally 30.0f; but greatly reduced so that it doesn't overlap on smaller screen sizes (e.g. iPhone4s)
			scaleFactor += 5.0f;
			float spacer = 30.0f;

			// Pieces are grouped in fives, and each group adds a 30-unit gap. With a step of 25,
			// piece 7 is in group 1 and sits at 7 × 25 + 30 = 205.
			int group = Mathf.FloorToInt((float)i / 5.0f);
			if (separateIntoGroups)
			{
				piece.transform.localPosition = new Vector3((i * scaleFactor) + (group * spacer), 0, 0);
			}
			else
			{
				piece.transform.localPosition = new Vector3((i * scaleFactor), 0, 0);
			}
		}
	}
	//----------------------------------------------------------------------
	private void UpdateCampaignProgress()
	{
		PlayerInventoryModel playerInventoryModel = GameStateManager.playerInventoryModel;

		int possessed = playerInventoryModel.GetPossessedLaunchPlanPieceCount();

		// Draws 25 slots, grouped, with no possible pieces, coloured by how many pieces the player
		// owns.
		UpdatePieces(launchDataPanel, launchDataPrefab, launchDataPossiblePrefab, true, possessed, 25, 0);
	}
	//----------------------------------------------------------------------
	private void ShowHelpEvents()
	{
		// Hide all our help indicators.
		launchPlansCollectedHelpIndicators.SetActive(false);
		// Hides every indicator and re-shows the DEFCON ladder and money label, undoing any help
		// state from before.
		eastThreatHelpIndicator.SetActive(false);
		launchDataHelpIndicators.SetActive(false);
		rewardsHelpIndicators.SetActive(false);

		// Unhide game stat modules.
		GameObject defcon = defconCell.transform.FindChild("Defcon").gameObject;
		defcon.SetActive(true);
		playerMoneyLabel.gameObject.SetActive(true);

		// Show something relevant based on which mission we have played.
		// Based on the last mission we played, we'll show the next mission, but
		// in this case we are also shown based on the missions played.
		switch (LevelFlow.Instance.LevelIndex)
		{
			// Which help event is queued depends on LevelIndex: 0 queues launch plans, 1 queues
			// threat level, and any other value queues nothing.
			case 0:
			{
				HelpEventsModel.Show(HelpEvents.MissionSelectMenuLaunchPlans);
			} break;

			case 1:
			{
				HelpEventsModel.Show(HelpEvents.MissionSelectMenuThreatLevel);
			} break;
			
			case 2:
			{
					
			} break;
		}

		if (finalUnlocked)
		{
			// Both parts are queued whenever a final level is available, after any index-based
			// event above.
			HelpEventsModel.Show(HelpEvents.MissionSelectMenuFinalUnlockedPt1);
			HelpEventsModel.Show(HelpEvents.MissionSelectMenuFinalUnlockedPt2);
		}
	}
	//----------------------------------------------------------------------
	private void OnHelpDialogShown(HelpDef helpDef)
	{
		// Maps each help dialog identifier to an indicator state for UpdateMissionStatusHelp;
		// unknown identifiers change nothing.
		switch (helpDef.Identifier)
		{
			case "HELP_DIALOG_MENU_MISSION_01":
			{
				UpdateMissionStatusHelp(1);
			}
			break;
			
			case "HELP_DIALOG_MENU_MISSION_02":
			{
				UpdateMissionStatusHelp(2);
			}
			break;

			case "HELP_DIALOG_MENU_MISSION_MOB_03":
			case "HELP_DIALOG_MENU_FINALMISSION_06":
			case "HELP_DIALOG_MENU_FINALMISSION_07":
			{
				// The dialog is repositioned only when the def being handled is the one
				// HelpManager is currently showing.
				if (SingletonMonoBehaviour<HelpManager>.instance.CurrentHelpDialog != null
				    && SingletonMonoBehaviour<HelpManager>.instance.CurrentHelpDialog.helpDef == helpDef)
				{
					LevelOperation values = LevelFlow.Instance.GetOperationStatusForType(_eastLevelType);
					int threatLevel = values.Threat;

					threatHelpArrowEastActive = true;
					Vector3 newPos = SingletonMonoBehaviour<HelpManager>.instance.CurrentHelpDialog.transform.localPosition;

					// Vertical placement depends on the threat level. Threats 1–2 go to 660,
					// threat 3 uses HelpDialog.GetMinYOffset(), and anything else goes to 290.
					switch (threatLevel)
					{
						case 1:
						case 2:
							newPos.y = 660.0f;
							break;
						case 3:
							newPos.y = HelpDialog.GetMinYOffset();
							break;
						case 4:
						case 5:
							newPos.y = 290.0f;
							break;
						default:
							newPos.y = 290.0f;
							break;
					}

					SingletonMonoBehaviour<HelpManager>.instance
						.CurrentHelpDialog.transform.localPosition = newPos;
				}

				// State 3 is applied even when the dialog was not repositioned; the arrow then
				// depends on the flag from an earlier dialog.
				UpdateMissionStatusHelp(3);
			}
			break;

			case "HELP_DIALOG_MENU_MISSION_04":
			{
				UpdateMissionStatusHelp(4);
			}
			break;
		}
	}
	//----------------------------------------------------------------------
	//
	private void OnHelpDialogHidden(HelpDef helpDef)
	{
		// State 0 hides the four indicators but does not re-show the DEFCON ladder or the money
		// label.
		UpdateMissionStatusHelp(0);

		// Hack to make sure input buttons come alive.
		if (helpDef != null &&
		    helpDef.Identifier == "HELP_DIALOG_MENU_MISSION_04")
		{
			// After the rewards help closes, the full refresh restores selection and the start
			// button.
			UpdateStateAndResetSelection();
		}
	}
	//----------------------------------------------------------------------
	private void UpdateMissionStatusHelp(int state)
	{
		GameObject defcon = defconCell.transform.FindChild("Defcon").gameObject;

		// Each state turns on one indicator and forces the others off; 0 or any unlisted value
		// hides them all.
		if (state == 1)
		{
			defcon.SetActive(false);
			playerMoneyLabel.gameObject.SetActive(false);
			launchPlansCollectedHelpIndicators.SetActive(true);
		}
		else
		{
			launchPlansCollectedHelpIndicators.SetActive(false);
		}

		if (state == 2)
		{
			defcon.SetActive(false);
			playerMoneyLabel.gameObject.SetActive(false);
			launchDataHelpIndicators.SetActive(true);
			// Selects the regular mission while the launch-data help is up, which also plays the
			// selection sound and enables start.
			OnSelectRegularMission();
		}
		else
		{
			launchDataHelpIndicators.SetActive(false);
		}

		if (state == 3)
		{
			playerMoneyLabel.gameObject.SetActive(false);
			eastThreatHelpIndicator.SetActive(threatHelpArrowEastActive);
		}
		else
		{
			eastThreatHelpIndicator.SetActive(false);
		}

		if (state == 4)
		{
			defcon.SetActive(false);
			playerMoneyLabel.gameObject.SetActive(false);
			rewardsHelpIndicators.SetActive(true);
		}
		else
		{
			rewardsHelpIndicators.SetActive(false);
		}
	}

	//----------------------------------------------------------------------
	// DEBUG FUNCTIONS
	//----------------------------------------------------------------------
	private void OnDebugWinPressed(GameObject button)
	{
		// Debug-only: completes the selected mission as a win, while OnDebugLosePressed completes
		// it as a loss.
		OnSkipLevel(true);
	}
	//----------------------------------------------------------------------
	private void OnDebugLosePressed(GameObject button)
	{
		OnSkipLevel(false);
	}
	//----------------------------------------------------------------------
	private void OnSkipLevel(bool success)
	{
		LevelDef nextLevelToPlay = SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission();
		if (nextLevelToPlay != null)
		{
			// If this completes the campaign, it is restarted at index 0 so the refresh below can
			// find a next level.
			LevelFlow.Instance.DebugCompleteLevel(nextLevelToPlay, success);

			if (LevelFlow.Instance.CampaignState == LevelFlowCampaignStates.Complete)
			{
				LevelFlow.Instance.DebugStartCampaign(0);
			}

			UpdateStateAndResetSelection();
		}
	}
}
