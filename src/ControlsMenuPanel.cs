/*
 * Implements a controls and audio settings panel used by two scene objects, told apart by
 * GameObject name: "ControlsMenuPanel" and the mobile pause version "PauseControlsDialogMobile".
 * On show, it copies the settings model into the checkboxes and sliders. The pause version also
 * disables other UI elements and moves itself in depth. The change handlers write each value
 * straight into the model. On hide, the main panel saves the settings to disk, while the pause
 * version re-enables whatever it disabled. The base class's own save on hide is switched off.
 */
using UnityEngine;

public class ControlsMenuPanel : FrontendPanel
{
	public UICheckbox invertYCheckbox;
	public UICheckbox directAimingCheckbox;

	private SettingsStateModel _settings = null;
	private bool _bRestoreCrawlPopup = false;

	/// <summary>
	/// Fetched from GameStateManager on first use and cached afterwards.
	/// </summary>
	public SettingsStateModel settings
	{
		get
		{
			if (_settings == null)
			{
				_settings = GameStateManager.settingsStateModel;
			}
			return _settings;
		}
	}

	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		if (this.name == "PauseControlsDialogMobile")
		{
			// If the main controls panel exists, the pause dialog is opened over it: that panel is
			// disabled and this one is moved to z 100.
			if (SingletonMonoBehaviour<DMUIManager>.instance.FindPanel("ControlsMenuPanel") != null)
			{
				SingletonMonoBehaviour<DMUIManager>.instance.EnableElement("ControlsMenuPanel", false);

				{
					// move controls forward since we disabled HUD panels
					float depth = 100.0f;
					gameObject.transform.localPosition = new Vector3(-65.0f, -35.0f, depth);
				}
			}
			else
			{
				{
					// move controls back since we disabled the menu panels
					float depth = -100.0f;
					gameObject.transform.localPosition = new Vector3(-65.0f, -35.0f, depth);
					
					// since Controls menu is called from Pause menu
					// we need to disable and re-enable the Pause menu so we don't end up with both loaded 
					SingletonMonoBehaviour<DMUIManager>.instance.EnableElement("PauseDialog", false);
					// PauseDialog and HUDTopPanel are always re-enabled in OnPanelHidden on this
					// path.
					SingletonMonoBehaviour<DMUIManager>.instance.EnableElement("HUDTopPanel", false);

					// also: crawl popup is like a menu but activates based on game state
					_bRestoreCrawlPopup = SingletonMonoBehaviour<DMUIManager>.instance.IsElementEnabled("CrawlPopup");
					// Remembered so OnPanelHidden turns the crawl popup back on only if it was on
					// before.
					if (_bRestoreCrawlPopup)
					{
						SingletonMonoBehaviour<DMUIManager>.instance.EnableElement("CrawlPopup", false);
					}
				}
			}

			if (StringTable.Instance.Language == SystemLanguage.Japanese)
			{
				GameObject label = DMGameObject.FindChildByName(this, "Label Interact");
				// Applied only for Japanese, on the pause version of the panel.
				label.transform.localScale = new Vector3(75.0f, 75.0f, 1.0f);
			}
		}
		
		if (invertYCheckbox)
		{
			invertYCheckbox.isChecked = settings.InvertYAxis;
		}

		if (directAimingCheckbox)
		{
			directAimingCheckbox.isChecked = settings.DirectionalAiming;
		}
		
		GameObject sFXSliderObject = DMGameObject.FindChildByName(this, "SFX Slider");
		if (sFXSliderObject != null)
		{
			UISlider sFXSlider = sFXSliderObject.GetComponent<UISlider>();
			// The slider is set from the model, so reopening the panel shows the stored volume.
			sFXSlider.sliderValue = settings.SoundVolume;
		}
		
		GameObject musicSliderObject = DMGameObject.FindChildByName(this, "Music Slider");
		if (musicSliderObject != null)
		{
			UISlider musicSlider = musicSliderObject.GetComponent<UISlider>();
			musicSlider.sliderValue = settings.MusicVolume;
		}
				
		if (gameObject.name == "ControlsMenuPanel")
		{
			bool deviceIsAdaptable = false;
			GameObject screenSizeObject = DMGameObject.FindChildByName(this, "Screen Size");
			if (screenSizeObject !=null)
			{
				// Screen Size is shown only on PS3 and PS4 targets; if that child is missing,
				// deviceIsAdaptable stays false and the rewiring below still runs.
				deviceIsAdaptable = Configuration.Instance.CurrentBuildTarget == Configuration.BuildTargets.PS3 || Configuration.Instance.CurrentBuildTarget == Configuration.BuildTargets.PS4;
				screenSizeObject.SetActive(deviceIsAdaptable);
			}

			if (!deviceIsAdaptable)
			{
				GameObject musicObject = DMGameObject.FindChildByName(this, "Music");
				GameObject invertYObject = DMGameObject.FindChildByName(this, "Inverted Y");

				FrontendSliderMenuItem musicSlider = musicObject.GetComponent<FrontendSliderMenuItem>();
				// With Screen Size hidden, the action at index 1 of Music and of Inverted Y is
				// pointed at the other item, linking the two directly.
				musicSlider.actions[1].targetObject = invertYObject;
				
				FrontendCheckboxMenuItem invertYCheckbox = invertYObject.GetComponent<FrontendCheckboxMenuItem>();
				invertYCheckbox.actions[1].targetObject = musicObject;
			}
		}

		shouldSaveOnPanelHidden = false;	// prevent FrontendPanel.OnPanelHidden() save because we already save in OnPanelHidden()
	}
	
	private void OnInvertYChanged(UICheckbox checkbox)
	{
		// This writes the model only; the value reaches disk when the main panel's OnPanelHidden
		// saves.
		settings.InvertYAxis = checkbox.isChecked;
	}

	private void OnDirectAimingChanged(UICheckbox checkbox)
	{
		settings.DirectionalAiming = checkbox.isChecked;
	}
	
	private void OnSFXSliderChange(float value)
	{
		settings.SoundVolume = value;
	}
	
	private void OnMusicSliderChange(float value)
	{
		settings.MusicVolume = value;
	}
	
	public override void OnPanelHidden(bool forward)
	{
		if (this.name == "ControlsMenuPanel")
		{
			// Only the main panel saves; changes made in the pause version are not written to disk
			// here.
			GameStateManager.Instance.SaveSettingsToDisk();
		}
		else if (this.name == "PauseControlsDialogMobile")
		{
			if (SingletonMonoBehaviour<DMUIManager>.instance.FindPanel("ControlsMenuPanel") != null)
			{
				SingletonMonoBehaviour<DMUIManager>.instance.EnableElement("ControlsMenuPanel", true);
			}
			else
			{
				// re-enable the Pause menu
				SingletonMonoBehaviour<DMUIManager>.instance.EnableElement("PauseDialog", true);
				SingletonMonoBehaviour<DMUIManager>.instance.EnableElement("HUDTopPanel", true);

				if (_bRestoreCrawlPopup)
				{
					SingletonMonoBehaviour<DMUIManager>.instance.EnableElement("CrawlPopup", true);
				}
			}
		}
		
		// Called last, after the hidden elements have been restored.
		base.OnPanelHidden(forward);
	}
}
