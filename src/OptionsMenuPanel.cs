/*
 * Drives the options menu: when shown it enables the abort-campaign button only for an active
 * campaign, sets the version label and debug button from the debug-menu feature flag, and hides
 * the language button. Each frame it moves selection off a disabled button and lets a button
 * chord, a double tap or the V key toggle the version label. Save and abort each open a
 * confirmation dialog whose callback does the work; aborting also saves to disk and shows a second
 * message whose callback calls InitializeButtons.
 */
using UnityEngine;

public class OptionsMenuPanel : FrontendPanel
{
	public FrontendMenuItem		abortCampaignButton;
	public UILabel              versionLabel;
	public GameObject           debugButton;

    /// <summary>
    /// Starts true but is overwritten from the debug-menu flag on every OnPanelShown, so the label
    /// begins visible only in builds with that feature.
    /// </summary>
    private bool _showVersionLabel = true;

	public override void	OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		abortCampaignButton.SetDisabled((LevelFlow.Instance.CampaignState != LevelFlowCampaignStates.Active));

        _showVersionLabel = Configuration.IsEnabled(Configuration.Features.DebugMenu);
        ShowVersionLabel();

        // With this false, the language button (if the panel has one) is deactivated; the branch
        // below, which points action 2 of the Credits and Online Account items at it, runs only
        // when the flag is true.
        bool showLanguage = false;
		GameObject langButt = DMGameObject.FindChildByName(this, "Language");
		if (langButt != null)
		{
			langButt.SetActive(showLanguage);
			if (showLanguage)
			{
				langButt.SetActive(true);
				
				GameObject creditsButt = DMGameObject.FindChildByName(this, "Credits");
				GameObject onlineAccount = DMGameObject.FindChildByName(this, "Online Account");
				
				FrontendMenuItem onlineAccountMenuItem = onlineAccount.GetComponent<FrontendMenuItem>();
				onlineAccountMenuItem.actions[2].targetObject = langButt;
				
				FrontendMenuItem creditsMenuItem = creditsButt.GetComponent<FrontendMenuItem>();
				creditsMenuItem.actions[2].targetObject = langButt;
			}
		}

        // The debug button is optional; when assigned it is active only where the debug-menu
        // feature is enabled.
        if (debugButton != null)
        {
            debugButton.SetActive(Configuration.IsEnabled(Configuration.Features.DebugMenu));
        }
    }

    protected override void Update()
	{
		base.Update();

        // unselect disabled buttons by forcing the entire panel to be selectable again and making a selection to switch off the unselectable button
        if (UICamera.selectedObject != null && UICamera.selectedObject.GetComponent<DMUIButton>() != null)
        {
            DMUIButton selectedButton = UICamera.selectedObject.GetComponent<DMUIButton>();
            if (selectedButton.disabled)
            {
                // The button is briefly re-enabled so it will handle the MenuDown press that moves
                // selection away from it, then disabled again, so a disabled button does not stay
                // selected.
                selectedButton.SetDisabled(false);
                selectedButton.HandleVirtualKey(InputVirtualButtons.MenuDown, InputButtonStates.Pressed, true);
                selectedButton.SetDisabled(true);
            }
        }

        // toggle version label
        if ((Input.GetKey(KeyCode.JoystickButton4) && Input.GetKeyDown(KeyCode.JoystickButton5))
            || (Input.GetKeyDown(KeyCode.JoystickButton4) && Input.GetKey(KeyCode.JoystickButton5))
            || (Input.GetKeyDown(KeyCode.JoystickButton4) && Input.GetKeyDown(KeyCode.JoystickButton5))
            || (TouchInput.Instance != null && TouchInput.Instance.IsDoubleTap()) // on device
            || Input.GetKeyDown(KeyCode.V))
        {
            // The chord fires once whichever of joystick buttons 4 and 5 goes down first, or both
            // in one frame, because at least one must be a fresh press; holding both does not
            // repeat the toggle.
            _showVersionLabel = !_showVersionLabel;
            ShowVersionLabel();
        }
    }

    private void ShowVersionLabel()
    {
        // When hidden, the empty string is written so the label is cleared rather than left stale.
        // When shown in a debug build the text is three lines: territory, "Server: " plus the API
        // URL, then the build identifier; other builds omit the territory line.
        string versionString = string.Empty;
        if (_showVersionLabel)
        {
            // use territory for debug builds only as it is not normally important and may look more professional without this information
            if (Configuration.IsEnabled(Configuration.Features.DebugMenu))
            {
                versionString += ConfigurationTerritory.Territory.ToString() + "\n";
            }
            versionString += string.Format("Server: {0}\n", Configuration.Instance.InitialState.ApiUrl);
            versionString += Configuration.Instance.InitialState.BuildIdentifier;
        }

        if (versionLabel != null)
        {
            versionLabel.text = versionString;
        }
    }

	private void	OnSavePressed(GameObject button)
	{
		SingletonMonoBehaviour<FrontendManager>.instance.ShowDialog
		(
			DMUIElement.GetUpperString("MENU_SAVE"),
			DMUIElement.GetUpperString("SAVE_MESSAGE"),
		    OnSaveConfirmed
		);
	}

	private void	OnSaveConfirmed(ConfirmDialog dialog, GameObject button)
	{
		GameStateManager.Instance.Save();
		SingletonMonoBehaviour<DMUIManager>.instance.HidePopup();
	}

	private void OnAbortCampaignPressed(GameObject button)
	{
		// Rechecked here as well as in OnPanelShown, so the dialog opens only while the campaign
		// is still active.
		if (LevelFlow.Instance.CampaignState == LevelFlowCampaignStates.Active)
		{
			SingletonMonoBehaviour<FrontendManager>.instance.ShowDialog
			(
				DMUIElement.GetString("MENU_ABORT_CAMPAIGN"),
				DMUIElement.GetString("RESTART_CAMPAIGN_MESSAGE"),
				OnConfirmAbortCampaign
			);
		}
	}

	private void	OnConfirmAbortCampaign(ConfirmDialog dialog, GameObject button)
	{
		// The confirm dialog is closed first, then the campaign is aborted and the state written
		// to disk at once, and only then is the outcome message shown.
		SingletonMonoBehaviour<FrontendManager>.instance.HideDialog();
		LevelFlow.Instance.AbortCampaign();
		GameStateManager.Instance.SaveToDisk();
		SingletonMonoBehaviour<FrontendManager>.instance.ShowDialog
		(
			DMUIElement.GetString("CAMPAIGN_ABORTED"),
			DMUIElement.GetString("CAMPAIGN_ABORTED_MESSAGE"),
		    OnMessageAbortCampaign
		);
	}
	
	private void	OnMessageAbortCampaign(ConfirmDialog dialog, GameObject button)
	{
		SingletonMonoBehaviour<FrontendManager>.instance.HideDialog();
		InitializeButtons();
	}

	private void OnLicense()
	{
		// Only Android and iOS builds open the external terms page; on any other target the press
		// does nothing.
		if (Configuration.Instance.CurrentBuildTarget == Configuration.BuildTargets.Android ||
		    Configuration.Instance.CurrentBuildTarget == Configuration.BuildTargets.iOS)
		{
			Application.OpenURL("http://us.playstation.com/support/terms/mobile.htm");
		}
	}

	private void OnPrivacyPolicy()
	{
		// Same platform rule as OnLicense, for the privacy page.
		if (Configuration.Instance.CurrentBuildTarget == Configuration.BuildTargets.Android ||
		    Configuration.Instance.CurrentBuildTarget == Configuration.BuildTargets.iOS)
		{
			Application.OpenURL("http://us.playstation.com/support/privacypolicy/mobile.htm");
		}
	}
}
