/*
 * Drives the campaign mission-select screen: it offers the next east and west campaign levels and,
 * once available, a final level, and passes the chosen LevelDef to FrontendManager for the loadout
 * panel that follows. UpdateStateAndResetSelection is the central refresh. It reads LevelFlow,
 * rebuilds the threat dials, reward intel and launch-plan piece rows, and clears any selection.
 * Each OnSelect method then highlights its side and updates the same widgets. A rival score
 * request runs while the panel is showing, and WaitingForRival holds the start button in whatever
 * state it has until the request and any rival banner finish. HelpManager callbacks hide and show
 * parts of the panel for each tutorial dialog, and a HelpDialogShown flag delays the rival banner
 * until no dialog is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionSelectMenuPanel : FrontendPanel
{

	// Links to other panels
	public GameObject middleIntelPanel;
	public GameObject bottomPanel;

	public GameObject launchDataPanel;

	// Final mission
	public GameObject finalMissionLocked;
	public GameObject finalMissionUnlocked;

	public FrontendMenuItem startMenuItem;

	// Missions
	public FrontendMenuItem eastMissionButton;
	public FrontendMenuItem westMissionButton;
	public FrontendMenuItem finalMissionButton;

	public UILabel playerMoneyLabel;

	// Prefabs
	public GameObject launchDataPrefabSmall;
	public GameObject launchDataPrefab;
	public GameObject launchDataPossiblePrefab;

	// Colors!
	public Color finalMissionBackgroundColor;

	// Helping
	public GameObject launchPlansCollectedHelpIndicators;
	public GameObject launchDataHelpIndicators;
	public GameObject westThreatHelpIndicator;
	public GameObject eastThreatHelpIndicator;
	public GameObject rewardsHelpIndicators;

	public GameObject debugOptions;

	public GameObject[] EastActivate;
	public GameObject[] WestActivate;

	public GameObject EastHighlightCell;
	public GameObject WestHighlightCell;
	public GameObject EastUnselectedCell;
	public GameObject WestUnselectedCell;

	public UISprite UpArrow;
	public UISprite LeftArrow;
	public UISprite RightArrow;

	public GameObject IntelTitleGroup;

	public GameObject[] FinalUnlockedShow;
	public GameObject[] FinalUnlockedHide;

	/// <summary>
	/// Indexed by dial number minus one in UpdateMissionButton, so each array needs at least
	/// HudThreatTimer.AssumedThreatMax - 1 entries.
	/// </summary>
	public Color[] DefconColorsSelected;
	public Color[] DefconColorsOuterSelected;
	public Color[] DefconColorsGray;

	public Camera AACamera;

	/// <summary>
	/// Next campaign level per side and the available final level, refreshed in
	/// UpdateStateAndResetSelection; a null side level makes its OnSelect method do nothing.
	/// </summary>
	private LevelDef _nextWestLevel = null;
	private LevelDef _nextEastLevel = null;
	private LevelDef _finalLevel = null;
	private GameObject _finalEast;
	private GameObject _finalWest;
	/// <summary>
	/// Set once in Awake; on mobile the west type is Undefined, so the west level is never fetched
	/// and stays null.
	/// </summary>
	private LevelDef.LevelTypes _eastLevelType;
	private LevelDef.LevelTypes _westLevelType;
	/// <summary>
	/// East or West when a side is chosen; Undefined both when nothing is chosen and when the final
	/// mission is chosen.
	/// </summary>
	private LevelDef.LevelTypes _selectedMission;
	/// <summary>
	/// Set in OnHelpDialogShown for the threat dialogs and read by UpdateMissionStatusHelp state 3
	/// to show one threat arrow.
	/// </summary>
	private bool threatHelpArrowEastActive = false;
	private bool threatHelpArrowWestActive = false;
	/// <summary>
	/// The dial object that matches each side's current threat, cached by UpdateMissionButton so
	/// UpdateGraphics can light its glow and tween when that side is selected.
	/// </summary>
	private GameObject _westDefconThreatLevel;
	private GameObject _eastDefconThreatLevel;

	/// <summary>
	/// The final mission counts as unlocked exactly when LevelFlow returned a final level in the
	/// last UpdateStateAndResetSelection.
	/// </summary>
	private bool finalUnlocked {
		get {
			return _finalLevel != null;
		}
	}

	/// <summary>
	/// While true, SetActionButtonEnabled returns without touching the start button; it covers both
	/// a pending rival request and a displayed rival banner.
	/// </summary>
	private bool WaitingForRival = false;

	// True if a help dialog is being displayed right now.
	private bool HelpDialogShown;

	/// ///////////////////////////////////////////////////
	/// Unity Methods

	protected override void Awake()
	{
		base.Awake();
		
		// Mobile play has one campaign track, kept in the east slot, so only the east side ever
		// gets a level on mobile.
		if( Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile )
		{
			_westLevelType = LevelDef.LevelTypes.Undefined;
			_eastLevelType = LevelDef.LevelTypes.Mobile;
		}
		else
		{
			_westLevelType = LevelDef.LevelTypes.West;
			_eastLevelType = LevelDef.LevelTypes.East;
		}

		// These subscriptions are removed in OnDestroy; without that, HelpManager would keep
		// calling into a destroyed panel.
		SingletonMonoBehaviour<HelpManager>.instance.helpDialogShownDelegate += OnHelpDialogShown;
		SingletonMonoBehaviour<HelpManager>.instance.helpDialogHiddenDelegate += OnHelpDialogHidden;

		// Make sure the camera has the same ortho size
		if( AACamera != null )
		{
			// The anti-aliasing camera copies the projection of the nearest parent camera so both
			// render the panel at the same scale.
			Camera m = DMGameObject.FindComponentInParents<Camera>( gameObject );

			if( m != null )
			{
				AACamera.orthographicSize = m.orthographicSize;
				AACamera.fieldOfView = m.fieldOfView;
			}

			AACamera.transparencySortMode = TransparencySortMode.Orthographic;
			AACamera.enabled = true;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Only unsubscribes when HelpManager still exists, so that tearing down during shutdown
		// does not create a new singleton.
		if( SingletonMonoBehaviour<HelpManager>.initialized )
		{
			SingletonMonoBehaviour<HelpManager>.instance.helpDialogShownDelegate -= OnHelpDialogShown;
			SingletonMonoBehaviour<HelpManager>.instance.helpDialogHiddenDelegate -= OnHelpDialogHidden;
		}
	}

	public override void ElementShowing()
	{
		// The entry sound is looked up lazily and only once, and it is assigned before
		// base.ElementShowing runs.
		if( showAudio == null && SingletonMonoBehaviour<FrontendManager>.initialized ) showAudio = SingletonMonoBehaviour<FrontendManager>.instance.audioSets.missionSelectMenuEntrySound;

		// The rival request starts before the base show logic, so the spinner and the button lock
		// take effect as the panel appears.
		UpdateRival();

		base.ElementShowing();
	}

	public override void ElementHiding()
	{
		// Cancelling also runs OnRivalResponse(null), which hides the spinner and clears
		// WaitingForRival, so a hidden panel never stays locked.
		CancelRivalRequest();

		base.ElementHiding();
	}

	/// Panel has been pushed/popped into view.  Button references may not be valid until this point
	public override void OnPanelShown( bool reset )
	{
		// Super
		base.OnPanelShown( reset );

		// Do the basic update without any animations
		UpdateGraphics( false, false, false );

		debugOptions.SetActive( Configuration.IsEnabled( Configuration.Features.DebugMenu ) );

		// Show back button if we're not in presentation mode.
		SetBackButtonActive( !Configuration.IsEnabled(Configuration.Features.PresentationMode) );

		// Runs after the initial UpdateGraphics pass so that the level data and the final-mission
		// auto-select decide the visible state.
		UpdateStateAndResetSelection();

		// Help events are queued last, after the widgets they point at have been reset.
		ShowHelpEvents();
	}

	private void UpdateRival()
	{
		// If our currentScore is >= stored rival score, dont bother calling the server.
		if( GameStateManager.scoreModel == null 
		   || GameStateManager.scoreModel.RivalCorpseInNextLevel() ) {
			return;
		}

		// WaitingForRival is set before SetActionButtonEnabled(false), so that call returns early
		// and the button keeps the state it already had.
		WaitingForRival = true;
		SetActionButtonEnabled( false );

		// Show spinner
		SingletonMonoBehaviour<DMUIManager>.instance.Show( "LoadingIndicator" );

		// Never show a rival less than the first threshold
		int score = Mathf.Max ( GameStateManager.scoreModel.GetHighScore(0), GameStateManager.scoreModel.CurrentCampaignScore );
		SingletonMonoBehaviour<RivalManager>.instance.TryUpdateRival( score, OnRivalResponse );
	}
	private void CancelRivalRequest()
	{
		// The manager's request is cancelled first, then the response handler runs directly with
		// null so the UI is restored right away.
		SingletonMonoBehaviour<RivalManager>.instance.CancelRivalRequest();
		OnRivalResponse( null );
	}
	private void OnRivalResponse( RivalManager.RivalData rivalData )
	{
		// The flag is cleared before SetActionButtonEnabled(true) so that call is not blocked by
		// its own guard.
		WaitingForRival = false;
		SingletonMonoBehaviour<DMUIManager>.instance.Hide("LoadingIndicator");
		SetActionButtonEnabled( true );

		// Null is an error
		if( rivalData != null ) {
			// Only a new rival or one with a higher score is saved and announced; any other
			// response just unlocks the button.
			if( rivalData.isNew || rivalData.hasHigherScore ) {
				// Update rival and persist
				GameStateManager.scoreModel.UpdateRival(rivalData);

				// Show a banner.
				TriggerNewRivalBanner(rivalData);
				// The lock is set again so later selection changes cannot alter the start button
				// until OnRivalBannerEnd clears it.
				WaitingForRival = true;
			}
		}
	}

	// Description: OnRivalResponse was received with a rival that is good to be displayed to the player. 
	// Display a banner informing them of a new rival, and don't display the next level available until its dismissed. 
	private void TriggerNewRivalBanner(RivalManager.RivalData rivalData)
	{
		// Runs as a coroutine so it can wait for help dialogs to close.
		this.StartCoroutine(CR_ShowRivalBanner(rivalData));
	}

	private IEnumerator CR_ShowRivalBanner( RivalManager.RivalData rivalData ) {
		// Polls every 0.1 seconds; HelpDialogShown clears 0.55 seconds after a dialog hides, so
		// the banner appears shortly after the last dialog.
		while (HelpDialogShown) {
			yield return new WaitForSeconds(0.1f);
		}

		string bannerText = DMUIElement.GetUpperString("RIVAL_NOTIFICATION_NEW_RIVAL");
		string rivalNameAndScore = rivalData.displayName + "      " + NumberFormatter.FormatNumber (rivalData.score);

		// A score increase takes priority over the new-rival heading; the name and score line is
		// the same in both cases.
		if( rivalData.hasHigherScore ) {
			bannerText = DMUIElement.GetUpperString("RIVAL_NOTIFICATION_RIVAL_SCORE_INCREASED");
		}

		// OnRivalBannerEnd runs when the banner finishes and releases the start-button lock.
		BannerPanel baner = BannerPanel.ShowBanner( "Frontend/NewRivalBannerPanel", bannerText, OnRivalBannerEnd );

		baner.SetLabel( "Label Rival", rivalNameAndScore );
	}

	private void OnRivalBannerEnd() {
		// Ends the lock set in OnRivalResponse. The start button is not changed here, so it keeps
		// its state until the next selection call.
		WaitingForRival = false;
	}

	private void UpdateStateAndResetSelection()
	{
		// Clears the chosen mission in FrontendManager and in the UI, so OnMissionSelect does
		// nothing until a new selection is made.
		SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(null);
		UICamera.selectedObject = null;
		_selectedMission = LevelDef.LevelTypes.Undefined;

		// Each side is only queried when its type is defined, which skips west on mobile.
		if (_eastLevelType != LevelDef.LevelTypes.Undefined)
		{
			// Grab the latest data.
			_nextEastLevel = LevelFlow.Instance.GetNextCampaignLevel( _eastLevelType );
			LevelFlow.Instance.SetLevelName( _nextEastLevel );
		}
		
		if (_westLevelType != LevelDef.LevelTypes.Undefined)
		{
			_nextWestLevel = LevelFlow.Instance.GetNextCampaignLevel( _westLevelType );
			LevelFlow.Instance.SetLevelName( _nextWestLevel );
		}

		// A null result leaves finalUnlocked false for the rest of this refresh and for later key
		// handling.
		_finalLevel = LevelFlow.Instance.GetAvailableFinalCampaignLevel();

		UpdateMissionButtons();
		// Passing null shows the "choose next mission" title and hides the rewards group.
		UpdateMissionRewards( null );
		UpdateCampaignProgress();

		// Disable START button.
		SetActionButtonEnabled( false );

		// Deselect sides, update details.
		UpdateWest( false );
		UpdateEast( false );
		UpdateFinal( false );

		// Select final mission if it's unlocked.
		if (finalUnlocked) {
			OnSelectFinalMission();
			// Placement of the mission title panel.
			if (IntelTitleGroup != null) {
				IntelTitleGroup.transform.position = Vector3.zero;
			}
		}

		// FINAL UNLOCKED
		// Toggle side/cap objects for final unlocked or not.
		foreach( GameObject obj in FinalUnlockedShow ) {
			obj.SetActive( finalUnlocked );
		}
		foreach( GameObject obj in FinalUnlockedHide ) {
			obj.SetActive( !finalUnlocked );
		}

		// Names must be written before UpdateLocation runs, because UpdateLocation picks the map
		// marker from the label text.
		UpdateLevelNameLabel(WestHighlightCell, "Base Name", _nextWestLevel);
		UpdateLevelNameLabel(EastHighlightCell, "Base Name", _nextEastLevel);
		UpdateLocation(WestHighlightCell);
		UpdateLocation(EastHighlightCell);
		// Runs after UpdateLocation so the swapped unselected markers copy the positions just
		// chosen.
		UpdateUnselectedLocations();
	}

	/// ///////////////////////////////////////////////////
	/// Updates

	private void UpdateWest( bool highlighted )
	{
		westMissionButton.SetHighlighted( highlighted );
	}
	
	private void UpdateEast( bool highlighted )
	{
		eastMissionButton.SetHighlighted( highlighted );
	}

	/// <summary>
	/// Resolves the level's display name through LevelFlow, then writes it with the string
	/// overload.
	/// </summary>
	private void UpdateLevelNameLabel( GameObject root, string labelName, LevelDef level)
	{
		string text = LevelFlow.Instance.GetLevelName( level );
		UpdateLevelNameLabel( root, labelName, text );
	}

	private void UpdateLevelNameLabel( GameObject root, string labelName, string text)
	{
		// Missing children or labels are skipped without error.
		GameObject levelNameLabel = DMGameObject.FindChildByName( root, labelName );
		if (levelNameLabel != null && levelNameLabel.GetComponent<UILabel>() != null)
		{
			levelNameLabel.GetComponent<UILabel>().text = text;
		}
	}

	private void UpdateUnselectedLocations()
	{
		// Each side's unselected marker copies the other side's highlighted target position: west
		// unselected takes east's position and east unselected takes west's.
		GameObject westUnselectedTargetLocation = DMGameObject.FindChildByName( WestUnselectedCell, "Target Unselected" );
		GameObject eastUnselectedTargetLocation = DMGameObject.FindChildByName( EastUnselectedCell, "Target Unselected" );

		GameObject eastTargetLocation = DMGameObject.FindChildByName( EastHighlightCell, "Target Location" );
		GameObject westTargetLocation = DMGameObject.FindChildByName( WestHighlightCell, "Target Location" );

		if (westUnselectedTargetLocation != null && eastUnselectedTargetLocation != null && 
		    eastTargetLocation != null && westTargetLocation != null )
		{
			westUnselectedTargetLocation.transform.localPosition = eastTargetLocation.transform.localPosition;
			eastUnselectedTargetLocation.transform.localPosition = westTargetLocation.transform.localPosition;
		}
	}

	/// <summary>
	/// Chooses which of the four target markers and which final launch-site markers are visible for
	/// the current selection.
	/// </summary>
	private void HighlightLocations( bool isEast, bool isWest, bool finalUnlocked, bool isFinal )
	{
		GameObject westUnselectedTargetLocation = DMGameObject.FindChildByName( WestUnselectedCell, "Target Unselected" );
		GameObject eastUnselectedTargetLocation = DMGameObject.FindChildByName( EastUnselectedCell, "Target Unselected" );

		GameObject eastTargetLocation = DMGameObject.FindChildByName( EastHighlightCell, "Target Location" );
		GameObject westTargetLocation = DMGameObject.FindChildByName( WestHighlightCell, "Target Location" );

		if (westUnselectedTargetLocation != null && eastUnselectedTargetLocation != null && 
		    eastTargetLocation != null && westTargetLocation != null)
		{
			// With east selected and not final, the west unselected marker hides and the east
			// target shows; in final mode both unselected markers show and both targets hide.
			westUnselectedTargetLocation.SetActive( !isEast || (isEast && isFinal) );
			eastTargetLocation.SetActive( isEast && !isFinal ); 

			eastUnselectedTargetLocation.SetActive( !isWest || (isWest && isFinal) );
			westTargetLocation.SetActive( isWest && !isFinal );
		}

		// The caller passes the class property here, and the parameter hides that property inside
		// this method.
		if (finalUnlocked)
		{
			// Any final type other than East uses the west cells.
			bool finalInEast = _finalLevel.LevelType == LevelDef.LevelTypes.East;

			// The position of final determines which UI cell is modified.
			GameObject finalIsNotSelectedCell = DMGameObject.FindChildByName( finalInEast ? EastUnselectedCell : WestUnselectedCell, "Launch Site Unselected" );
			GameObject finalIsSelectedCell = DMGameObject.FindChildByName( finalInEast ? EastHighlightCell : WestHighlightCell, "Launch Site Location" );

			if( finalIsNotSelectedCell != null && finalIsSelectedCell != null)
			{
				// Swaps the launch site between its unselected and selected versions depending on
				// whether the final mission is the current choice.
				finalIsNotSelectedCell.SetActive( !isFinal );
				finalIsSelectedCell.SetActive( isFinal );
			}
		}
	}

	/// <summary>
	/// Places the cell's target marker on one of the "Random Locations" children, chosen from the
	/// base name so the same name always gets the same spot.
	/// </summary>
	private void UpdateLocation( GameObject root )
	{
		GameObject targets = DMGameObject.FindChildByName(root, "Random Locations");
		GameObject outputTarget = DMGameObject.FindChildByName(root, "Target Location");
		// The "Base Name" child is required here, because GetComponent is called on it before any
		// null check.
		UILabel targetNameLabel = DMGameObject.FindChildByName(root, "Base Name").GetComponent<UILabel>();

		if (targets != null &&  outputTarget != null && targets.transform.childCount > 0)
		{
			int sum = 0;

			// Adds the character codes of the name; for example, "AB" gives 65 + 66 = 131, and
			// with 4 location children 131 % 4 picks child 3.
			foreach (char i in targetNameLabel.text)
			{
				sum += (int)i;
			}

			// The modulo keeps the index inside the child range; the childCount > 0 check above
			// prevents dividing by zero.
			sum %= targets.transform.childCount;

			Vector3 vecPosition = targets.transform.GetChild(sum).localPosition;
		
			outputTarget.transform.localPosition = vecPosition;
		}
	}

	/// Updates the UI State of the launch code/perma locked/etc.
	private void UpdateFinal( bool highlighted )
	{
		// Shows the final button and unlocked art, or the locked art, based only on finalUnlocked.
		finalMissionButton.gameObject.SetActive( finalUnlocked );
		finalMissionLocked.gameObject.SetActive( !finalUnlocked );
		finalMissionUnlocked.gameObject.SetActive( finalUnlocked );
	}

	/// <summary>
	/// Applies the visual state for one selection: east, west, final with its side flag, or all
	/// false for nothing chosen.
	/// </summary>
	private void UpdateGraphics( bool isEast, bool isWest, bool isFinal )
	{
		// Update the mission named labels.
		if (isWest && !isFinal && WestHighlightCell != null)
		{
			UpdateLevelNameLabel(WestHighlightCell, "Base Name", _nextWestLevel);
		}
		if (isEast && !isFinal && EastHighlightCell != null)
		{
			UpdateLevelNameLabel(EastHighlightCell, "Base Name", _nextEastLevel);
		}

		if (isFinal)
		{
			// Common string to display in cells for final location.
			string finalLaunchSiteString = DMUIElement.GetString("MISSION_FINAL_LOCATION");
			if (isWest && WestHighlightCell != null)
			{
				UpdateLevelNameLabel(WestHighlightCell, "Final Base Name", finalLaunchSiteString);
			}
			if (isEast && EastHighlightCell != null)
			{
				UpdateLevelNameLabel(EastHighlightCell, "Final Base Name", finalLaunchSiteString);
			}

			// Update title for final mission.
			UILabel intelTitleLabel = middleIntelPanel.FindChildComponentByName<UILabel>("Title Label");
			intelTitleLabel.text = DMUIElement.GetUpperString("MISSION_FINAL_LOCATION");
		}

		HighlightLocations(isEast, isWest, finalUnlocked, isFinal);

		ToggleEastGameObjects( isEast );
		ToggleWestGameObjects( isWest );

		// In final mode the up arrow takes the final side's color; left and right use their side
		// color only for a normal selection. For example, with the final in the east, up is
		// View4ColorEast and both side arrows are View1Accent.
		UpArrow.color = FrontendLayout.instance.GetColor(isFinal ? (isEast ? FrontendLayout.LayoutColor.View4ColorEast : FrontendLayout.LayoutColor.View4ColorWest) : FrontendLayout.LayoutColor.View1Accent);
		LeftArrow.color = FrontendLayout.instance.GetColor(isWest && !isFinal ? FrontendLayout.LayoutColor.View4ColorWest : FrontendLayout.LayoutColor.View1Accent);
		RightArrow.color = FrontendLayout.instance.GetColor(isEast && !isFinal ? FrontendLayout.LayoutColor.View4ColorEast : FrontendLayout.LayoutColor.View1Accent);

		// With nothing selected, all three arrows fall back to Base1 and override the accent
		// colors set above.
		if (!isEast && !isWest && !isFinal)
		{
			UpArrow.color = FrontendLayout.instance.GetColor( FrontendLayout.LayoutColor.Base1 );
			LeftArrow.color = FrontendLayout.instance.GetColor( FrontendLayout.LayoutColor.Base1 );
			RightArrow.color = FrontendLayout.instance.GetColor( FrontendLayout.LayoutColor.Base1 );
		}

		// DEFCON colors!
		if (_westDefconThreatLevel != null)
		{
			// Only the selected side's cached dial glows and tweens; the other side's tween stops.
			GameObject innerGlowO = _westDefconThreatLevel.FindChildByName( "Inner Circle Glow" );
			GameObject innerCircleO = _westDefconThreatLevel.FindChildByName( "Inner Circle" );
			
			innerGlowO.SetActive( isWest );
			
			UIWidget innerCircleW = innerCircleO.GetComponent<UIWidget>();
			TweenColor tweener = innerCircleO.GetComponent<TweenColor>();
			
			tweener.enabled = isWest;
			
			// The circle snaps to the tween's end color, so an enabled tween is still drawn in its
			// end color at this moment.
			innerCircleW.color = tweener.to;
		}

		if (_eastDefconThreatLevel != null)
		{
			GameObject innerGlowO = _eastDefconThreatLevel.FindChildByName( "Inner Circle Glow" );
			GameObject innerCircleO = _eastDefconThreatLevel.FindChildByName( "Inner Circle" );

			innerGlowO.SetActive( isEast );
			
			UIWidget innerCircleW = innerCircleO.GetComponent<UIWidget>();
			TweenColor tweener = innerCircleO.GetComponent<TweenColor>();

			tweener.enabled = isEast;
			
			innerCircleW.color = tweener.to;
		}

		// These repeat the target-marker rule from HighlightLocations and require both "Target
		// Location" children to exist.
		DMGameObject.FindChildByName( EastHighlightCell, "Target Location" ).SetActive( isEast && !isFinal );
		DMGameObject.FindChildByName( WestHighlightCell, "Target Location" ).SetActive( isWest && !isFinal );
		
		// When east is not selected, the west cell's launch site is used; with nothing selected
		// this hides the west launch site.
		DMGameObject.FindChildByName( isEast ? EastHighlightCell : WestHighlightCell, "Launch Site Location" ).SetActive( isFinal );

		// The rocket lines are searched in the whole panel and are shown only for the final
		// mission's side.
		GameObject eastRocketLines = DMGameObject.FindChildByName( base.gameObject, "SOV_RocketLines" );
		GameObject westRocketLines = DMGameObject.FindChildByName( base.gameObject, "US_RocketLines" );

		eastRocketLines.SetActive( isEast && isFinal );
		westRocketLines.SetActive( isWest && isFinal );
	}

	/// <summary>
	/// Enables the start button and gives it UI focus, or disables, deselects and hides it; nothing
	/// changes while WaitingForRival is true.
	/// </summary>
	private void SetActionButtonEnabled( bool value )
	{
		if( WaitingForRival ) {
			return;
		}

		startMenuItem.SetDisabled( !value );

		if( value ) {
			startMenuItem.selectable = true;
			UICamera.selectedObject = startMenuItem.gameObject;
		} else {
			startMenuItem.SetSelected( false );
			startMenuItem.selectable = false;
		}
		
		startMenuItem.SetVisible( value );
	}

	/// ///////////////////////////////////////////////////
	/// Callbacks

	public override bool OnVirtualKey( global::InputVirtualButtons key, global::InputButtonStates state )
	{
		// Only active if... active
		if( state == InputButtonStates.Pressed )
		{
			// Left and right select a side only if it isn't already selected, which avoids
			// replaying the select sound and refreshing.
			switch( key )
			{
				case InputVirtualButtons.MenuLeft:
				{
					if (_selectedMission != LevelDef.LevelTypes.West)
					{
						OnSelectWest();
					}
					break;
				}
				
				case InputVirtualButtons.MenuRight:
				{
					if (_selectedMission != LevelDef.LevelTypes.East)
					{
						OnSelectEast();
					}
					break;
				}
				
				case InputVirtualButtons.MenuUp:
				{
					// Up only works when the final is unlocked and a side is currently chosen;
					// because choosing the final sets Undefined, pressing up again does nothing.
					if (finalUnlocked && _selectedMission != LevelDef.LevelTypes.Undefined)
					{
						OnSelectFinalMission();
					}
					break;
				}
			}
		}
		// The base handler still receives every key, including the ones handled above.
		return base.OnVirtualKey(key, state);
	}

	// ///////////////////////////////////////////////////
	// Mission Selection State
	
	private void OnSelectWest()
	{
		// A null next level ignores the selection, which always happens for west on mobile.
		if (_nextWestLevel != null)
		{
			SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(_nextWestLevel);
			// The side is recorded before UpdateMissionRewards, because the parameterless overload
			// chooses the status from _selectedMission.
			_selectedMission = LevelDef.LevelTypes.West;

			UpdateWest( true );
			UpdateEast( false );
			UpdateFinal( false );
			UpdateGraphics( false, true, false );
			UpdateMissionRewards( );

			SetActionButtonEnabled( true );
			SingletonMonoBehaviour<DMUIManager>.instance.Play(SingletonMonoBehaviour<FrontendManager>.instance.audioSets.selectWestMissionSound, true);
		}
	}

	private void OnSelectEast()
	{
		if (_nextEastLevel != null)
		{
			SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(_nextEastLevel);
			_selectedMission = LevelDef.LevelTypes.East;

			UpdateWest( false );
			UpdateEast( true );
			UpdateFinal( false );
			UpdateGraphics( true, false, false );
			UpdateMissionRewards( );

			SetActionButtonEnabled( true );
			SingletonMonoBehaviour<DMUIManager>.instance.Play(SingletonMonoBehaviour<FrontendManager>.instance.audioSets.selectEastMissionSound, true);
		}
	}

	private void OnSelectFinalMission()
	{
		if (finalUnlocked)
		{
			// The final mission records Undefined as its side, so UpdateMissionRewards shows the
			// "choose next mission" view and UpdateGraphics then sets the final title.
			SingletonMonoBehaviour<FrontendManager>.instance.SetSelectedMission(_finalLevel);
			_selectedMission = LevelDef.LevelTypes.Undefined;
			UpdateWest( false );
			UpdateEast( false );
			UpdateFinal( true );
			UpdateMissionRewards();
			
			bool finalInEast = _finalLevel.LevelType == LevelDef.LevelTypes.East;
			// The final level's type decides which side is drawn; any type other than East is
			// drawn as west.
			UpdateGraphics( finalInEast, !finalInEast, true );
			SetActionButtonEnabled( true );
			// The final selection plays the same sound as the east selection.
			SingletonMonoBehaviour<DMUIManager>.instance.Play(SingletonMonoBehaviour<FrontendManager>.instance.audioSets.selectEastMissionSound, true);
		}
	}

	private void OnMissionSelect()
	{
		// Moves on to the loadout panel only when some mission has been chosen.
		if( SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission() != null )
		{
			PushFrontendPanel( "Frontend/LoadoutMenuPanel", FrontendPanelTransition.Right );
		}
	}

	/// ///////////////////////////////////////////////////
	/// UI Update

	private void UpdateMissionButtons()
	{
		if(null != LevelFlow.Instance)
		{
			// Each side's threat dial is rebuilt only when both the button and LevelFlow's status
			// for that type exist.
			LevelOperation eastStatus = LevelFlow.Instance.GetOperationStatusForType( _eastLevelType );
			if(eastMissionButton != null && eastStatus != null)
			{
				UpdateMissionButton( eastStatus, eastMissionButton );
			}

			LevelOperation westStatus = LevelFlow.Instance.GetOperationStatusForType( _westLevelType );
			if(westMissionButton != null && westStatus != null)
			{
				UpdateMissionButton( westStatus, westMissionButton );
			}
		}
	}

	private void UpdateMissionRewards()
	{
		if (LevelFlow.Instance != null && LevelFlow.Instance != null)
		{
			// Picks the operation status that matches the selected side; final and no selection
			// both go to the null branch.
			switch( _selectedMission )
			{
				case LevelDef.LevelTypes.East:
					LevelOperation eastStatus = LevelFlow.Instance.GetOperationStatusForType( _eastLevelType );
					if(eastMissionButton != null && eastStatus != null)
					{
						UpdateMissionRewards( eastStatus );
					}
					break;
				case LevelDef.LevelTypes.West:
					LevelOperation westStatus = LevelFlow.Instance.GetOperationStatusForType( _westLevelType );
					if(westMissionButton != null && westStatus != null)
					{
						UpdateMissionRewards( westStatus );
					}
					break;
				default:
					// The cast picks the LevelOperation overload, which treats null as the "choose
					// next mission" state.
					UpdateMissionRewards( (LevelOperation)null);
					break;
			}
		}

	}

	// Updates the mission intel with the next reward percentages and backup stats
	private void UpdateMissionRewards( LevelOperation values )
	{
		GameObject backUpStats = DMGameObject.FindChildByName(middleIntelPanel, "Rewards Group");

		if (values == null)
		{
			// Player's choice, friend.
			backUpStats.SetActive( false );
			UILabel intelTitleLabel = middleIntelPanel.FindChildComponentByName<UILabel>( "Title Label" );
			intelTitleLabel.text = DMUIElement.GetUpperString("MISSION_CHOOSE_NEXT_MISSION");
		}
		else
		{
			backUpStats.SetActive(true);

			LevelDef.LevelTypes levelType = values.LevelType;

			UILabel intelTitleLabel = middleIntelPanel.FindChildComponentByName<UILabel>( "Title Label" );

			UISprite logoSprite = middleIntelPanel.FindChildComponentByName<UISprite>( "Logo" );
			
			// Only East and West change the title and logo; other types keep the title and logo
			// from before.
			switch (levelType)
			{
				case LevelDef.LevelTypes.East:
					intelTitleLabel.text = DMUIElement.GetUpperString("MISSION_INTEL_EAST");
					logoSprite.spriteName = "Logo_SOV_Outline";
					logoSprite.MakePixelPerfect();
					break;
				
				case LevelDef.LevelTypes.West:
					intelTitleLabel.text = DMUIElement.GetUpperString("MISSION_INTEL_WEST");
					logoSprite.spriteName = "Logo_US_Outline";
					logoSprite.MakePixelPerfect();
					break;
				
				default:
					break;
			}
			

			// Launch Code data
			UILabel launchPlanStatsLabel = middleIntelPanel.FindChildComponentByName<UILabel>( "Launch Plans Heading" );

			// The heading switches to the bonus wording once the final is unlocked.
			if (finalUnlocked)
			{
				launchPlanStatsLabel.text = DMUIElement.GetUpperString("MISSION_PLANS_BONUS");
			}
			else
			{
				launchPlanStatsLabel.text = DMUIElement.GetUpperString("MISSION_PLAN_PIECES" );
			}

			// Reward
			UILabel backupProdLabel = middleIntelPanel.FindChildComponentByName<UILabel>( "Reward Label" );
			
			// Null would mean they've beaten FINAL.
			string Reward = values.NextReward != null ? DMUIElement.GetUpperString( values.NextReward.Description ) : GetUndiscoveredString();
			backupProdLabel.text = Reward;

			// Threat Level Bonus.
			UILabel bonusLabel = middleIntelPanel.FindChildComponentByName<UILabel>( "Reward Label Bonus" );
			if ( values.NextReward == null || values.NextReward.NumThreatReducers <= 0 )
			{
				bonusLabel.gameObject.SetActive( false );
			}
			else {
				bonusLabel.gameObject.SetActive( true );

				// The threat reducer count is passed as a replacement value for the localized
				// bonus string.
				Hashtable replacements = new Hashtable() 
				{ 
					{ "NumThreatReducers", values.NextReward.NumThreatReducers.ToString() } };

					bonusLabel.text = DMUIElement.GetUpperString("MISSION_BONUS_REWARD", replacements );
			}

			// Update global amount of pieces available.
			PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
			int availableCount = inventory.GetPossessedLaunchPlanPieceCount();
			// For example, 12 pieces held and a reward of 3 pieces lights slots 0 to 11, shows
			// slots 12 to 14 as possible, and dims slots 15 to 24 of the 25.
			int possibleCount = values.NextReward != null ? values.NextReward.NumLaunchData : 0;

			// Show in big area
			UpdatePieces( launchDataPanel, launchDataPrefab, launchDataPossiblePrefab, true, availableCount, 25, possibleCount );
			
			// And also small area in the Next HQ section
			UpdatePieces( middleIntelPanel, launchDataPrefabSmall, null, false, possibleCount );
		}
	}

	/// <summary>
	/// Redraws one side's threat dial. It resets every level to gray, then colors the level
	/// matching the threat and caches that level for UpdateGraphics.
	/// </summary>
	private void UpdateMissionButton( LevelOperation values, FrontendMenuItem button )
	{
		int defconThreat = values.Threat;

		GameObject defconPanel = DMGameObject.FindChildByName( button.gameObject, "Defcon" );

		if( defconPanel != null )
		{
			// Dial levels are numbered from 1 to AssumedThreatMax - 1 and looked up by the child
			// name "Level n".
			for( int i = 1; i <= HudThreatTimer.AssumedThreatMax - 1; ++i )
			{
				GameObject defconLevel = DMGameObject.FindChildByName( defconPanel, "Level " + i );

				if( defconLevel != null )
				{
					// GetComponent is called on each child directly, so a missing "Inner Circle",
					// "Outer Circle" or "Digit" child fails before the null check below.
					UIWidget innerCircle = DMGameObject.FindChildByName( defconLevel, "Inner Circle" ).GetComponent<UIWidget>();
					UIWidget outerCircle = DMGameObject.FindChildByName( defconLevel, "Outer Circle" ).GetComponent<UIWidget>();
					UIWidget textWidget  = DMGameObject.FindChildByName( defconLevel, "Digit" ).GetComponent<UIWidget>();
					// Stop highlight glow.
					GameObject innerGlowObject = DMGameObject.FindChildByName( defconLevel, "Inner Circle Glow" );

					if( innerCircle != null && outerCircle != null && textWidget != null && innerGlowObject != null)
					{
						//check if this is the defconThreat.
						bool isDefconLevel = (i == (HudThreatTimer.AssumedThreatMax - defconThreat));

						// Cache this for tweening to
						TweenColor tweener = innerCircle.GetComponent<TweenColor>();
						// Each tween is stopped here; UpdateGraphics turns on only the selected
						// side's tween later.
						tweener.enabled = false;

						innerCircle.color = isDefconLevel ? DefconColorsSelected[i - 1] : DefconColorsGray[i - 1];
						// Unselected outer circles and digits use Base3 scaled by 0.3, which also
						// scales their alpha.
						outerCircle.color = FrontendLayout.instance.GetColor( FrontendLayout.LayoutColor.Base3 ) * (isDefconLevel ? 1f : 0.3f);
						textWidget.color = FrontendLayout.instance.GetColor( FrontendLayout.LayoutColor.Base3 ) * (isDefconLevel ? 1f : 0.3f);

						// Stop highlight glow.
						innerGlowObject.SetActive( false );

						// Mark the current threat level.
						if (isDefconLevel)
						{
							// Any type other than East writes the west cache and moves the west
							// help arrow.
							if (values.LevelType == LevelDef.LevelTypes.East)
							{
								_eastDefconThreatLevel = defconLevel;

								Vector3 helpIndicatorPosition = eastThreatHelpIndicator.transform.localPosition;
								// The help arrow keeps its x and z and moves to the selected
								// level's height.
								helpIndicatorPosition.y = defconLevel.transform.localPosition.y;
								eastThreatHelpIndicator.transform.localPosition = helpIndicatorPosition;
							}
							else
							{
								_westDefconThreatLevel = defconLevel;

								Vector3 helpIndicatorPosition = westThreatHelpIndicator.transform.localPosition;
								helpIndicatorPosition.y = defconLevel.transform.localPosition.y;
								westThreatHelpIndicator.transform.localPosition = helpIndicatorPosition;
							}
						}
					}
					else
					{
						Debug.LogWarning("Couldn't get DEFCON widgets!\nAsk Sam about this.");
					}
				}
			}
		}
	}

	/* Calls on UpdatePieces with (possible) set to 0 */
	private void UpdatePieces( GameObject root, GameObject piecePrefab, GameObject possiblePiecePrefab, bool separateIntoGroups, int availableCount )
	{
		// Uses availableCount as the total, so every slot is an owned piece and none are possible.
		UpdatePieces( root, piecePrefab, possiblePiecePrefab, separateIntoGroups, availableCount, availableCount );
	}

	/* Calls on UpdatePieces with (possible) set to 0 */
	private void UpdatePieces( GameObject root, GameObject piecePrefab, GameObject possiblePiecePrefab, bool separateIntoGroups, int availableCount, int totalCount )
	{
		// Passes a possibleCount of 0, so only owned and empty slots are created.
		UpdatePieces( root, piecePrefab, possiblePiecePrefab, separateIntoGroups, availableCount, totalCount, 0);
	}

	/// <summary>
	/// Rebuilds a row of piece widgets under root's "Pieces" child, which has owned, possible and
	/// empty slots in that order.
	/// </summary>
	private void UpdatePieces( GameObject root, GameObject piecePrefab, GameObject possiblePiecePrefab, bool separateIntoGroups, int availableCount, int totalCount, int possibleCount )
	{
		GameObject panel = DMGameObject.FindChildByName( root, "Pieces" );

		// An inactive panel is left alone and keeps its old children until it is refreshed while
		// active.
		if( panel == null || !panel.activeInHierarchy ) {
			return;
		}
		
		// Old pieces are removed first so repeated refreshes don't stack widgets.
		DMGameObject.RemoveAllChildren( panel );
		UISprite piece;

		for( int i = 0; i < totalCount; ++i )
		{
			GameObject instance;

			// Slots from availableCount up to availableCount + possibleCount use the possible
			// prefab; all other slots use the normal prefab.
			if(i >= availableCount && i < possibleCount + availableCount)
			{
				instance = DMGameObject.Instantiate( panel, possiblePiecePrefab, true );
				piece = instance.GetComponentInChildren<UISprite>();
				piece.depth = 2;
			}
			else
			{
				instance = DMGameObject.Instantiate( panel, piecePrefab, true );
				piece = instance.GetComponentInChildren<UISprite>();
				piece.depth = 2;

				if(i < availableCount)
				{
					piece.color = FrontendLayout.instance.GetColor( FrontendLayout.LayoutColor.Base1 );
				}
				else
				{
					piece.color = FrontendLayout.instance.GetColor( FrontendLayout.LayoutColor.Base4 );
				}
			}

			// Spacing is the sprite's x scale plus 5; the 20 fallback applies only when no sprite
			// is found.
			float width = piece != null ? piece.transform.localScale.x : 20;
			width += 5;

			float groupWidth = 30;
			
			int groupIndex = Mathf.FloorToInt((float)i/5f);
			
			if( separateIntoGroups )
			{
				// Grouped rows add a 30-unit gap after every 5 pieces; for example, slot 7 with
				// width 25 sits at 7 * 25 + 1 * 30 = 205.
				instance.transform.localPosition = new Vector3( (float)i * width + (float)groupIndex * groupWidth, 0, 0 );
			}
			else
			{
				instance.transform.localPosition = new Vector3( (float)i * width, 0, 0 );
			}
		}
	}

	/// <summary>
	/// Draws the 25-slot campaign row with owned pieces only and no possible slots.
	/// </summary>
	private void UpdateCampaignProgress()
	{
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		int availableCount = inventory.GetPossessedLaunchPlanPieceCount();
		UpdatePieces( launchDataPanel, launchDataPrefab, launchDataPossiblePrefab, true, availableCount, 25, 0 );
	}

	/// <summary>
	/// Restores panel parts that a help state may have hidden, then queues help events for the
	/// current level index, final unlock, readiness and threat.
	/// </summary>
	private void ShowHelpEvents()
	{
		// Turn off ALL UI element - on indicators
		launchPlansCollectedHelpIndicators.SetActive( false );
		westThreatHelpIndicator.SetActive( false );
		eastThreatHelpIndicator.SetActive( false );
		launchDataHelpIndicators.SetActive( false );
		rewardsHelpIndicators.SetActive( false );

		// Necessary for indicators to work and display UI elements
		GameObject textPanelEast = eastMissionButton.GetChild("Defcon");
		GameObject textPanelWest = westMissionButton.GetChild("Defcon");
		
		GameObject midSelectIndicators = DMGameObject.FindChildByName( middleIntelPanel, "Arrows" );
		
		GameObject midRewards = DMGameObject.FindChildByName( middleIntelPanel, "Rewards" );
		
		GameObject selectIndicator = DMGameObject.FindChildByName( bottomPanel, "Select Indicator" );
		
		GameObject launchPlans = DMGameObject.FindChildByName( middleIntelPanel, "Launch Plans" );
		
		GameObject titleLabel = DMGameObject.FindChildByName( middleIntelPanel, "Title Label" );
		
		textPanelEast.SetActive(true);
		textPanelWest.SetActive(true);
		playerMoneyLabel.gameObject.SetActive(true);
		midSelectIndicators.SetActive(true);
		midRewards.SetActive(true);
		selectIndicator.SetActive(true);
		launchPlans.SetActive(true);
		titleLabel.SetActive(true);

		int levelIndex = LevelFlow.Instance.LevelIndex;
		// Level indexes 0 to 2 each queue their tutorial help; later indexes queue nothing here.
		switch (levelIndex)
		{
			case 0:
				HelpEventsModel.Show( HelpEvents.MissionSelectMenuLaunchPlans );
				HelpEventsModel.Show( HelpEvents.MissionSelectMenuLaunchData );
				break;
			case 1:
				HelpEventsModel.Show( HelpEvents.MissionSelectMenuThreatLevel );
				break;
			case 2:
				HelpEventsModel.Show( HelpEvents.MissionSelectMenuRewards );
				break;
		}

		// If final is unlocked, show help for that help data.
		if (finalUnlocked)
		{
			HelpEventsModel.Show(HelpEvents.MissionSelectMenuFinalUnlockedPt1);
			HelpEventsModel.Show(HelpEvents.MissionSelectMenuFinalUnlockedPt2);
		}

		// Both statuses are dereferenced without null checks, so each side type needs an operation
		// status, including Undefined on mobile.
		LevelOperation missionStatusEast = LevelFlow.Instance.GetOperationStatusForType(_eastLevelType);
		LevelOperation missionStatusWest = LevelFlow.Instance.GetOperationStatusForType(_westLevelType);
		
		int readinessValueEast = missionStatusEast.Readiness;
		int readinessValueWest = missionStatusWest.Readiness;
		
		// Put more emphasis on levels with higher readiness.
		if (readinessValueEast >= LevelOperation.MaxReadiness) {
			HelpEventsModel.Show( HelpEvents.LaunchReadinessMaxEast );
		}
		else if (readinessValueWest >= LevelOperation.MaxReadiness) {
			HelpEventsModel.Show( HelpEvents.LaunchReadinessMaxWest );
		}
		else if (readinessValueEast >= 75 && readinessValueEast >= readinessValueWest) {
			HelpEventsModel.Show( HelpEvents.LaunchReadinessHighEast );
		}
		else if (readinessValueWest >= 75 && readinessValueWest >= readinessValueEast) {
			HelpEventsModel.Show( HelpEvents.LaunchReadinessHighWest );
		}
		else if (readinessValueEast - 30 > readinessValueWest) {
			HelpEventsModel.Show( HelpEvents.LaunchReadinessGreaterEast );
		}
		else if (readinessValueWest - 30 > readinessValueEast) {
			HelpEventsModel.Show( HelpEvents.LaunchReadinessGreaterWest );
		}	
		
		// Is there a threat level that is highest?  If so, display help string.
		int threatEast = missionStatusEast.Threat;
		int threatWest = missionStatusWest.Threat;
		
		// East is checked first, so when both threats are at the maximum only the east hint
		// appears.
		if (threatEast >= LevelOperation.MaxThreat) {
			HelpEventsModel.Show( HelpEvents.ThreatLevelMaxEast );
		}
		else if (threatWest >= LevelOperation.MaxThreat) {
			HelpEventsModel.Show( HelpEvents.ThreatLevelMaxWest );
		}
	}

	private void OnHelpDialogShown(HelpDef helpDef)
	{
		// Flag the dialog shown.
		HelpDialogShown = true;

		// Don't let a rival banner show while a help dialog is being displayed.
		CancelInvoke( "HelpDialogDismissed" );

		// Each dialog identifier maps to a help state for UpdateMissionStatusHelp; other
		// identifiers only set the flag.
		switch (helpDef.Identifier)
		{
			
		case "HELP_DIALOG_MENU_MISSION_01":
			UpdateMissionStatusHelp( 1 );
			break;
		case "HELP_DIALOG_MENU_MISSION_02":
			UpdateMissionStatusHelp( 2 );
			break;
		case "HELP_DIALOG_MENU_MISSION_MOB_03":
		case "HELP_DIALOG_MENU_FINALMISSION_06":
		case "HELP_DIALOG_MENU_FINALMISSION_07":
			
			// Figure out which Threat level is highest, then highlight
			LevelOperation missionStatusEast = LevelFlow.Instance.GetOperationStatusForType(_eastLevelType);
			LevelOperation missionStatusWest = LevelFlow.Instance.GetOperationStatusForType(_westLevelType);
			
			int threatLevelEast = missionStatusEast.Threat;
			int threatLevelWest = missionStatusWest.Threat;

			var highestThreatLevel = 0;
			// Ties go to the east side.
			if (threatLevelEast >= threatLevelWest) {
				highestThreatLevel = threatLevelEast;
				threatHelpArrowEastActive = true;
				threatHelpArrowWestActive = false;
			}
			else {
				highestThreatLevel = threatLevelWest;
				threatHelpArrowWestActive = true;
				threatHelpArrowEastActive = false;
			}

			// Fix arrow placement for given Threat #.
			// Do it here so the arrow can reset itself.
			switch (highestThreatLevel) {
			case 5:
				helpDef.dialogPositionOveride = 250f;
				break;
			case 4:
				helpDef.dialogPositionOveride = 920f;
				break;
			default:
				helpDef.dialogPositionOveride = 780f;
				break;
			}

			UpdateMissionStatusHelp( 3 );
			break;
		case "HELP_DIALOG_MENU_MISSION_04":
			UpdateMissionStatusHelp( 4 );
			break;
		}
	}

	private void OnHelpDialogHidden(HelpDef helpDef)
	{
		// The flag clears after a delay; OnHelpDialogShown cancels this call, so a dialog shown
		// right after keeps the flag set.
		Invoke ("HelpDialogDismissed", 0.55f); // protected against race condition btw hide help dialog and become visible

		// State 0 turns off all help indicators and does not reactivate the panel parts a help
		// state hid.
		UpdateMissionStatusHelp( 0 );

		// Closing the rewards dialog undoes the west selection that help state 4 made.
		if (helpDef != null && helpDef.Identifier == "HELP_DIALOG_MENU_MISSION_04") {
			// Show west/launch site state.
			UpdateStateAndResetSelection();
		}
	}

	private void HelpDialogDismissed() {
		// Flag the dialog shown.
		HelpDialogShown = false;
	}

	/// <summary>
	/// Applies the help state through both mission buttons, so each state's changes run twice.
	/// </summary>
	private void UpdateMissionStatusHelp(int state)
	{
		UpdateMissionStatusHelp( eastMissionButton, state );
		UpdateMissionStatusHelp( westMissionButton, state );
	}

	private void UpdateMissionStatusHelp(DMUIButton button, int state)
	{
		// Necessary for indicators to work and display UI elements
		GameObject textPanelEast = eastMissionButton.GetChild("Defcon");
		GameObject textPanelWest = westMissionButton.GetChild("Defcon");

		GameObject midSelectIndicators = DMGameObject.FindChildByName( middleIntelPanel, "Arrows" );
		
		GameObject midRewards = DMGameObject.FindChildByName( middleIntelPanel, "Rewards" );
		
		GameObject launchPlans = DMGameObject.FindChildByName( middleIntelPanel, "Launch Plans" );
		
		GameObject titleLabel = DMGameObject.FindChildByName( middleIntelPanel, "Title Label" );
		
		GameObject selectIndicator = DMGameObject.FindChildByName( bottomPanel, "Select Indicator" );
		
		// Launch help panel pops onto left panel
		if (state == 1) { 
			textPanelEast.SetActive(false);
			textPanelWest.SetActive(false);
			playerMoneyLabel.gameObject.SetActive(false);
			selectIndicator.SetActive(false);

			// Turn on help indicator
			launchPlansCollectedHelpIndicators.SetActive(true);
		}
		else {
			launchPlansCollectedHelpIndicators.SetActive(false);
		}

		// Launch code and threat level indicator
		if (state == 2) {
			textPanelEast.SetActive(false);
			textPanelWest.SetActive(false);
			midSelectIndicators.SetActive(false);
			midRewards.SetActive(false);
			playerMoneyLabel.gameObject.SetActive(false);
			selectIndicator.SetActive(false);
			
			// Turn on help indicator
			launchDataHelpIndicators.SetActive(true);
			
			OnSelectEast();
		}
		else {
			launchDataHelpIndicators.SetActive(false);
		}

		// Visual guide to Threat level
		if (state == 3) {
			textPanelEast.SetActive(true);
			textPanelWest.SetActive(true);
			playerMoneyLabel.gameObject.SetActive(false);
			selectIndicator.SetActive(false);
			
			eastThreatHelpIndicator.SetActive(threatHelpArrowEastActive);
			westThreatHelpIndicator.SetActive(threatHelpArrowWestActive);
			
		}	else {
			westThreatHelpIndicator.SetActive(false);
			eastThreatHelpIndicator.SetActive(false);
		}

		// Highlight rewards panel
		if (state == 4) {
			textPanelEast.SetActive(false);
			textPanelWest.SetActive(false);
			playerMoneyLabel.gameObject.SetActive(false);
			selectIndicator.SetActive(false);		
			
			midSelectIndicators.SetActive(false);
			launchPlans.SetActive(false);
			titleLabel.SetActive(false);
			
			// Turn on help indicator
			rewardsHelpIndicators.SetActive(true);
			
			OnSelectWest();
		}
		else {
			rewardsHelpIndicators.SetActive(false);
		}
	}

	private void ToggleEastGameObjects( bool state )
	{
		// SetActive is called only when activeInHierarchy differs, so an object under an inactive
		// parent is still set active.
		foreach( GameObject go in EastActivate )
		{
			if( go.activeInHierarchy != state )
			{
				go.SetActive( state );
			}
		}
	}

	private void ToggleWestGameObjects( bool state )
	{
		foreach( GameObject go in WestActivate )
		{
			if( go.activeInHierarchy != state )
			{
				go.SetActive( state );
			}
		}
	}

	private void OnDebugWinPressed( GameObject button )
	{
		OnSkipLevel( true );
	}

	private void OnDebugLosePressed( GameObject button )
	{
		OnSkipLevel( false );
	}

	/// <summary>
	/// Debug shortcut that ends the selected mission as a win or loss without playing it, restarts
	/// the campaign at 0 if it is complete, then refreshes the screen.
	/// </summary>
	private void OnSkipLevel( bool success )
	{
		LevelDef selectedMission = SingletonMonoBehaviour<FrontendManager>.instance.GetSelectedMission();
		if (selectedMission != null)
		{
			LevelFlow.Instance.DebugCompleteLevel( selectedMission, success );

		// If they're complete, restart.
			if( LevelFlow.Instance.CampaignState == LevelFlowCampaignStates.Complete )
			{
				LevelFlow.Instance.DebugStartCampaign( 0 );
			}

			UpdateStateAndResetSelection();
		}
	}

}
