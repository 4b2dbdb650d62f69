using System;
using System.Text;
using UnityEngine;


public class NarrativeDialog : DMUIPanel
{
	[Serializable]
	public class DialogFormatEntry
	{
		public HelpDef.HelpDialogFormat	dialogFormat;
		public GameObject				root;
	}

	const string	PREFAB_PATH = "Mission/NarrativePanel";
	
		
	/// <summary>
	/// Seconds to wait before the buttons are enabled again, checked in Update.
	/// </summary>
	public float inputDelay;
	public DMUIButton continueButton;
	public DMUIButton skipButton;
	public DialogFormatEntry[]		dialogFormats;

	public HelpDef _helpDef { get; set; }

	private float	_shownAt		= 0.0f;
	private bool    mbMissionBriefingPanelWasActive = false;

	
//----------------------------------------------------------------------	
public override void ElementShowing()
{
	if (showAudio == null &&
	    SingletonMonoBehaviour<FrontendManager>.initialized)
	{
		showAudio = SingletonMonoBehaviour<FrontendManager>.instance
			.audioSets.narrativeDialogEntrySound;
	}
	
	base.ElementShowing();
}

//----------------------------------------------------------------------
	public static NarrativeDialog ShowDialog(string icon, string message, HelpDef.HelpDialogFormat dialogFormat)
	{
		// The result of the "as" cast is used without a null check, so the prefab at PREFAB_PATH
		// must hold a NarrativeDialog.
		NarrativeDialog panel = SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel(PREFAB_PATH) as NarrativeDialog;
		panel.Show(icon, message, dialogFormat);

		return panel;
	}

	public static NarrativeDialog ShowDialog(HelpDef helpDefParam)
	{
		NarrativeDialog dialog = ShowDialog(helpDefParam.SpriteName, StringTable.GetEntry(helpDefParam.Message), helpDefParam.DialogFormat);
			
		// _helpDef must be set before SetBackButtonVisibility, because the back button choice
		// depends on it.
		dialog._helpDef = helpDefParam;
		
		dialog.SetBackButtonVisibility();
		
		return( dialog );
	}

	public void SetBackButtonVisibility()
	{
		GameObject backButtonObject = DMGameObject.FindChildByName(gameObject, "BackButton");

		// Only show back button for certain dialogs, as designated below
		backButtonObject.SetActive( ShouldShowBackButton() );
	}
	
	public void Show(string icon, string message, HelpDef.HelpDialogFormat dialogFormat)
	{
		GameObject formatRoot = null;
		// The entry whose format matches is shown and every other one is hidden. If none matches,
		// widgets are searched for under the whole panel.
		foreach (DialogFormatEntry entry in dialogFormats)
		{
			if (entry.dialogFormat == dialogFormat)
			{
				formatRoot = entry.root;
				SingletonMonoBehaviour<DMUIManager>.instance.SetVisible(entry.root, true);
			}
			else
			{
				SingletonMonoBehaviour<DMUIManager>.instance.SetVisible(entry.root, false);
			}
		}

		if (formatRoot == null)
		{
			formatRoot = gameObject;
		}

		UISprite spriteNode = DMGameObject.FindChildComponentByName<UISprite>(formatRoot, "Sprite");
		if (spriteNode)
		{
			if (string.IsNullOrEmpty(icon))
			{
				SingletonMonoBehaviour<DMUIManager>.instance.SetVisible(spriteNode.gameObject, false);
			}
			else
			{
                // Icon names may contain "$PLATFORM", which is replaced with the name of the
                // initial gameplay platform.
                icon = icon.Replace("$PLATFORM", Configuration.Instance.InitialState.GameplayPlatform.ToString());
				spriteNode.spriteName = icon;
				spriteNode.MakePixelPerfect();
				SingletonMonoBehaviour<DMUIManager>.instance.SetVisible(spriteNode.gameObject, true);
			}
		}

		UILabel labelNode = DMGameObject.FindChildComponentByName<UILabel>(formatRoot, "Narrative Label");
		if( labelNode )
		{
			if (string.IsNullOrEmpty(message))
			{
                SingletonMonoBehaviour<DMUIManager>.instance.SetVisible(labelNode.gameObject, false);
			}
			else
			{
				labelNode.text = message;
                SingletonMonoBehaviour<DMUIManager>.instance.SetVisible(labelNode.gameObject, true);
			}
		}

		// DramaTime stays paused while the dialog is open. OnPanelHidden unpauses it.
		SingletonMonoBehaviour<DramaTime>.instance.Pause();
		catchAllInput = true;
	}

	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);
		GameObject siblingObject = DMGameObject.GetSiblingByName(gameObject, "MissionBriefingMenuPanel");
		if (siblingObject != null)
		{
			// The briefing panel's visibility is remembered so OnPanelHidden can restore it.
			mbMissionBriefingPanelWasActive = siblingObject.activeSelf;
			siblingObject.SetActive(false);
		}

		// Update re-enables input only while _shownAt is positive. Zero means the continue button
		// is shown right away below.
		_shownAt = 0.0f;

		SingletonMonoBehaviour<DMUIManager>.instance.Show(continueButton);
		InitializeButtons();
	}
	
	public override void OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);
		GameObject siblingObject = DMGameObject.GetSiblingByName(gameObject, "MissionBriefingMenuPanel");
		if (siblingObject != null)
		{
			siblingObject.SetActive(mbMissionBriefingPanelWasActive);
		}
		SingletonMonoBehaviour<DramaTime>.instance.Unpause();
	}
	
	protected override void Update()
	{
		base.Update();

		if (!showing) return;

		// Enable buttons after time, if it hasn't yet been enabled
		if ( _shownAt > 0 && Time.realtimeSinceStartup - _shownAt > inputDelay) {
			_shownAt = 0;
			SingletonMonoBehaviour<DMUIManager>.instance.Show(continueButton);
			InitializeButtons();
		}
	}
	
	/// <summary>
	/// Only the last character of the identifier moves. For example, "..._01B" goes forward to
	/// "..._01C" and back to "..._01A". A null result is treated by HandleContinue as the end of
	/// the sequence.
	/// </summary>
	private static HelpDef GetNextAlphabeticalHelpDef(HelpDef curHelpDef, bool bGoForward = true)
	{
		StringBuilder curHelpDefSb = new StringBuilder(curHelpDef.Identifier);
		char lastChar = curHelpDefSb[curHelpDefSb.Length-1];

		// If going backwards, and this is the first one, return null immediately
		if (!bGoForward && lastChar == 'A')
		{
			return null;
		}
		
		// Assume ONLY the last char needs to change to next alpha char
		
		// If last char is an alphabetic-type
		if( lastChar >= 'A' && lastChar < 'Z' )
		{
			if (bGoForward)
			{
				// increment to get next one
				lastChar++;
			}
			else
			{
				// decrement to get previous one
				lastChar--;
			}
			curHelpDefSb[curHelpDefSb.Length - 1] = lastChar;

			// Now it should be the next HelpDef identifier in the alphabetic sequence, like HELP_DIALOG_INTRO_01B, etc
			return DefinitionManager.Get<HelpDef>(curHelpDefSb.ToString());
		}
		
		return null;
	}

	private bool ShouldShowBackButton()
	{
		if ( _helpDef == null )
		{
			return false;
		}

		// Back is shown on every dialog after the first step of a sequence. On the first step it
		// is shown only for the tutorial start.
		if ( AtBeginningOfNarrativeSequence() )
		{
			// Show for the very first intro dialog at the beginning of the game
			if ( _helpDef.Identifier.Contains( "_TUTORIAL_START_" ) )
			{
				return true;
			}

			// Never show for these types of narrative dialogs
			if ( _helpDef.Identifier.Contains( "_POST_TUTORIAL" ) )
			{
				return false;
			}
			if ( _helpDef.Identifier.Contains( "_NARRATIVE_LAUNCH_DATA_SET_" ) )
			{
				return false;
			}
		}
		else
		{
			// If not at beginning of a sequence, always show it ( can still go back in the sequence)
			return true;
		}

		return false;
	}

	private bool AtBeginningOfNarrativeSequence()
	{
		// Returns whether pressing back would put you to the beginning of the sequence
		// In our asset naming system, it is always "A", for example: HELP_DIALOG_TUTORIAL_START_01A
		return  _helpDef == null ||  _helpDef.Identifier[_helpDef.Identifier.Length-1] == 'A';
	}

	private void OnContinuePressed( GameObject button )
	{
		HandleContinue( false, true );
	}

	private void OnSkipPressed( GameObject button )
	{
		HandleContinue( true, true );
	}
	      
	private void OnBackButtonPressed( GameObject button )
    {
		bool bDoSkipToEnd = false;
		bool bGoForward = false;
		if ( AtBeginningOfNarrativeSequence() )
		{
			// At the first step, back leaves the sequence. The tutorial start goes to the main
			// menu, and any other sequence pops this dialog and the panel that opened it.
			if ( _helpDef.Identifier.Contains( "_TUTORIAL_START_" ) )
			{
				// If first dialog at beginning of game, pressing back goes back to Main menu
				MainMenuPanel mainMenuPanel = FrontendPanel.ShowFrontendPanel("Frontend/MainMenuPanel", FrontendPanelTransition.Left) as MainMenuPanel;
			}
			else
			{
				// Must be XXX_1 dialog, so we want to pop the XXX_1 part of the sequence and then the dialog intro previous panel (this could be campaign or attract mode dialog panel)
				SingletonMonoBehaviour<DMUIManager>.instance.PopPanel();
				SingletonMonoBehaviour<DMUIManager>.instance.PopPanel();
			}
		}
		else
		{
			// Just go back one step in the narrative, aka read the previous dialog_panel
			HandleContinue( bDoSkipToEnd, bGoForward );
		}
    }

	private void HandleContinue(bool bDoSkipToEnd = false, bool bGoForward = true)
	{
		SingletonMonoBehaviour<DMUIManager>.instance.Play(SingletonMonoBehaviour<FrontendManager>.instance.audioSets.defaultSelectionSound, true);
		// Always close current NarrativeDialog - either a new NarrativeDialog will show if there is more of the sequence, or 
		//   the handling of the sequence is complete and next step is to show menu
		SingletonMonoBehaviour<DMUIManager>.instance.PopPanel();
		if ( !bDoSkipToEnd )
		{
			HelpDef helpDef = GetNextAlphabeticalHelpDef(_helpDef, bGoForward);
			if (helpDef != null)
			{
				// Show next NarrativeDialog in HelpDef alphabetic sequence
				_helpDef = helpDef;
				ShowDialog(helpDef);
				return;
			}
		}


		// We are at the end of the NarrativeDialog sequence, handle the remaining work that needs to happen as part of the sequence
		// Handle end of the intro dialog
		if ( _helpDef.Identifier.Contains( "_TUTORIAL_START_" ) )
		{
			SingletonMonoBehaviour<FrontendManager>.instance.LoadSelectedMission();

		}
		// Handle end of post mission narrative
		else if ( _helpDef.Identifier.Contains( "_POST_TUTORIAL" ) )
		{
			ShowNextMenu();
		}
		// Handle end of post mission narrative
		else if ( _helpDef.Identifier.Contains( "_NARRATIVE_LAUNCH_DATA_SET_" ) )
		{
			ShowNextMenu();
		}
		else
		{
			// Unknown dialog sequence
		}
    }
	
	public static void ShowNextMenu()
	{
		// If we just played a tutorial mission, don't show leaderboards.
		bool isTutorialLevel = false;
		LevelDef lastLevelDef = LevelFlow.Instance.PreviousLevel;
		if (lastLevelDef != null)
		{
			isTutorialLevel = lastLevelDef.LevelType == LevelDef.LevelTypes.Tutorial;
		}

		// Always goes to the main menu
		MainMenuPanel mainMenuPanel = SingletonMonoBehaviour<FrontendManager>.instance.ShowMainMenu();
		// Leaderboards appear only after a non-tutorial level once the campaign is complete, and
		// they are shown in place of the main menu.
		if (!isTutorialLevel && LevelFlow.Instance.CampaignState == LevelFlowCampaignStates.Complete)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Hide(mainMenuPanel, false);
			MissionCompleteNewMenuPanel.ShowLeaderboards();
		}
    }
}
