/*
 * Shows a help dialog panel with an icon and message, either from raw strings or from a help
 * definition that also picks its vertical position. ShowDialog asks the UI manager for the panel
 * and then calls Show, which may pause DramaTime and make the panel swallow input. Update reveals
 * the continue button once a pausing dialog has been up for inputDelay seconds of real time.
 * OnPanelHidden tells the tutorial and help managers, then undoes the pause.
 */
using UnityEngine;

public class HelpDialog : DMUIPanel
{
    const string PREFAB_PATH = "Mission/HUD/HelpDialog";
    const string PREFAB_PATH_SMALL = "Mission/HUD/HelpDialogTutorial";

	public float inputDelay = 2.0f;
    public DMUIButton continueButton;

	private float _shownAt;
	private bool _pauses;
	private UILabel _continueLabel;

	public HelpDef helpDef 
	{
		get;
		set;
	}
    /// <summary>
    /// Level mode uses the tutorial prefab; any other mode, or no LevelFlow instance, uses the
    /// regular one.
    /// </summary>
    static string PrefabPath
    {
        get
        {
            if (LevelFlow.Instance != null && LevelFlow.Instance.Mode == LevelFlowModes.Level)
                return PREFAB_PATH_SMALL;
            else
                return PREFAB_PATH;
        }
    }

	/// <summary>
	/// Folds the screen shape into a ratio of at least 1 so portrait and landscape give the same
	/// offset. For example, 1080x1920 gives about 1.78 and returns 55, a 1.5 ratio returns 90, and
	/// 4:3 (about 1.33) returns 200.
	/// </summary>
	public static float GetMinYOffset()
	{
		//Hardcoding pixel value based on screen size ewwww

		float aspectRatio = (float)Screen.height/(float)Screen.width;
		if(aspectRatio < 1.0f) // Correct values for portrait mode
		{
			aspectRatio = 1.0f/aspectRatio;
		}

		if (aspectRatio >= 1.59f) // iPhone / iPad
		{
			return 55f;
		}
		else if (aspectRatio > 1.49f) // Nexus 7
		{
			return 90f;
		}
		else // Nexus 10, or other
		{
			return 200f;
		}
	}

    public static void PreloadDialog()
    {
        DMUIManager.instance.InitReference(PrefabPath);
    }

	public static HelpDialog ShowDialog(string icon, string message)
	{
		return ShowDialog(icon, message, true);
	}

	/// <summary>
	/// Show runs after ShowPanel returns, so the panel's own OnPanelShown has already run by the
	/// time icon, message and pausing are applied.
	/// </summary>
	public static HelpDialog ShowDialog(string icon, string message, bool pauses)
    {   
		var helpDialog = DMUIManager.instance.ShowPanel(PrefabPath) as HelpDialog;
		helpDialog.Show(icon, message, pauses);
		return helpDialog;
    }

    public static HelpDialog ShowDialog(HelpDef helpDef)
    {
        var helpDialog = ShowDialog(helpDef.SpriteName, StringTable.GetEntry(helpDef.Message), helpDef.Pauses);
		helpDialog.helpDef = helpDef;
		float yOffset = 55f;
		// A positive override keeps whatever y the panel already has instead of choosing one from
		// DialogPosition.
		if (helpDef.dialogPositionOveride > 0f)
		{
			yOffset = helpDialog.transform.localPosition.y;
		}
		else
		{
			switch (helpDef.DialogPosition)
			{
				case HelpDef.HelpDialogPosition.Default:
				case HelpDef.HelpDialogPosition.Bottom:
					yOffset = GetMinYOffset();
					break;
				case HelpDef.HelpDialogPosition.Top:
					yOffset = 891f;
					break;
				case HelpDef.HelpDialogPosition.Middle:
					yOffset = 500f;
					break;
                case HelpDef.HelpDialogPosition.UpperMiddle:
                    yOffset = 670f;
                    break;
			}
		}

		// Only y is chosen here; x is reset to 0 and z is kept.
		helpDialog.transform.localPosition = new Vector3(
			0, yOffset, helpDialog.transform.localPosition.z);
		return helpDialog;
    }

	public void Show(string icon, string message, bool pauses)
	{
		// A null or empty icon falls back to a fixed sprite name.
		if(string.IsNullOrEmpty(icon))
		{
			SetSprite("HUD_CounterEyeIcon");
		}
		else
		{
			SetSprite(icon);
		}

		if(string.IsNullOrEmpty(message))
		{
			SetChildVisible("Label", false);
		}
		else
		{
			SetLabel(message);
			SetChildVisible("Label", true);
		}

		_pauses = pauses;
        if (_pauses)
        {
			DramaTime.instance.Pause();
		}

		// Only a pausing dialog catches all input; a non-pausing one lets touches reach what lies
		// beneath.
		catchAllInput = _pauses;
		// OnPanelShown ran inside ShowPanel before _pauses was set, so the collider follows it here.
		DMGameObject.FindComponentInChildren<BoxCollider>(gameObject).enabled = _pauses;
	}
	
    public override void OnPanelShown(bool reset)
    {
		base.OnPanelShown(reset);

		if(continueButton != null)
		{
			_continueLabel = continueButton.GetComponentInChildren<UILabel>();
		}

		// Real time is used because it keeps advancing under Time.timeScale, so the continue delay
		// still counts down while the game is paused.
		_shownAt = Time.realtimeSinceStartup;
		SetProperContinueButton();
        // Covers a dialog shown again while _pauses is still set, without pausing DramaTime a
        // second time.
        if (_pauses && !DramaTime.instance.IsPaused)
        {
            DramaTime.instance.Pause();
        }

		DMGameObject.FindComponentInChildren<BoxCollider>(gameObject).enabled = _pauses;
    }
	
    public override void OnPanelHidden(bool forward)
    {
		base.OnPanelHidden(forward);
		SetChildVisible("Label", false);
		DMUIManager.instance.Hide(continueButton, false);

		TutorialManager.instance.HelpDialogHidden(this);
		HelpManager.instance.HelpDialogHidden(this);

		// Unpauses only when this dialog did the pausing. _pauses is then cleared so a later
		// OnPanelShown does not re-pause on a stale value.
		if (_pauses)
		{
			DramaTime.instance.Unpause();
		}
		_pauses = false;
    }
	
	protected override void Update()
	{
		base.Update();

		// The label is fetched here too, in case the button was not assigned when OnPanelShown
		// ran.
		if(_continueLabel == null && continueButton != null)
		{
			_continueLabel = continueButton.GetComponentInChildren<UILabel>();
		}
		if(_continueLabel != null)
		{
			// The continue label is only drawn while this dialog is the top panel, so a panel
			// stacked above it hides the prompt.
			var panel = DMUIManager.instance.GetCurrentTopPanel();
			bool isOnTop = (panel == this);
			_continueLabel.enabled = isOnTop;
		}

		if(!showing)
		{
			return;
		}

        // Zeroing _shownAt makes this fire once per showing. With the default 2 s delay, a pausing
        // dialog reveals its continue button just over 2 s after OnPanelShown.
        if (_pauses && _shownAt > 0 && Time.realtimeSinceStartup - _shownAt > inputDelay)
        {
            _shownAt = 0f;
            DMUIManager.instance.Show(continueButton);
			InitializeButtons();
        }
    }

	private void OnHelpDismissed()
	{
		// The panel to hide is found through the parent chain rather than assumed to be this
		// object.
		var panel = DMGameObject.FindComponentInParents<DMUIPanel>(gameObject);
		DMUIManager.instance.HidePanel(panel);
		var continueElement = continueButton.GetComponent<DMUIElement>();
		DMUIManager.instance.Hide(continueElement, false);
    }

	private void SetProperContinueButton()
	{
		// When the feature is on, the continue button's PS3Button mapping is set to Circle.
		if(Configuration.IsEnabled(Configuration.Features.SwapMenuAdvanceButton))
		{
			//swap PS3 buttons for Help Dialogs
			if(continueButton != null)
			{
				var ps3Button = DMGameObject.FindComponentInChildren<PS3Button>(continueButton.gameObject);
				if(ps3Button != null)
				{
					ps3Button.button = InputPS3Buttons.Circle;
				}
			}
		}
	}
}
