/*
 * Shows a modal popup with a title, an optional subtitle, a message and up to three buttons. The
 * short Show overloads all funnel into one of two full versions: a nine-argument one for OK/Cancel
 * and a ten-argument one that adds a third button. Each full version clears the static HACK flags
 * and stamps the display time. It then stores the callbacks, fills the labels and falls back to
 * localized default button texts. The press handlers can ignore input for the first few seconds,
 * then call the stored callback or simply hide the popup. The static mbActive flag reports whether
 * any instance is currently shown.
 */
using UnityEngine;

public class ConfirmDialog : FrontendPanel
{
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UILabel messageLabel;

	/// <summary>
	/// A null callback means pressing that button only hides the popup.
	/// </summary>
	private ConfirmDialogDelegate _okButtonCallback = null;
	private ConfirmDialogDelegate _cancelButtonCallback = null;
	private ConfirmDialogDelegate _button3ButtonCallback = null;
	/// <summary>
	/// Uses real time, which ignores Time.timeScale, so the input delay still runs out while the
	/// game is paused.
	/// </summary>
	private float _mInitialDisplayTime = 0.0f;
	/// <summary>
	/// Static, so it is shared by every ConfirmDialog instance.
	/// </summary>
	private static bool mbActive = false;
	private bool mbDelayInputHandling = false;		// should be set with Show()
	/// <summary>
	/// For example, with Show at 10.0 s, a press at 12.5 s is ignored and a press at 13.0 s goes
	/// through.
	/// </summary>
	private float mInputHandlingDelaySecs = 3.0f;

	public static bool IsActive()
	{
		return mbActive;
	}

	/// <summary>
	/// Static and readable without an instance; only HACK_MarkAsLevelQuitDialog sets it, and every
	/// full Show clears it.
	/// </summary>
	public static bool HACK_IsLevelQuitDialog
	{
		get; private set;
	}
	
	/// <summary>
	/// While true, OnCancelPressed ignores cancel presses completely; it is set by
	/// HACK_DisableCancel and cleared by the next Show.
	/// </summary>
	public static bool HACK_IsCancelDisabled
	{
		get; private set;
	}

	public void Show(string title, string message)
	{
		Show(title, null, message, null, null, null, null, false);
	}

	public void Show(string title, string message, ConfirmDialogDelegate okButtonCallback)
	{
		Show(title, null, message, null, okButtonCallback, null, null, false);
	}

	/// <summary>
	/// The short overloads pass showCancel as true only when they take a cancel callback; the
	/// others hide the cancel button.
	/// </summary>
	public void Show(string title, string message, ConfirmDialogDelegate okButtonCallback, ConfirmDialogDelegate cancelButtonCallback)
	{
		Show(title, null, message, null, okButtonCallback, null, cancelButtonCallback, true);
	}

	public void Show(string title, string subtitle, string message)
	{
		Show(title, subtitle, message, null, null, null, null, false);
	}

	public void Show(string title, string subtitle, string message, ConfirmDialogDelegate okButtonCallback)
	{
		Show(title, subtitle, message, null, okButtonCallback, null, null, false);
	}

	public void Show(string title, string subtitle, string message, string okButtonText, ConfirmDialogDelegate okButtonCallback)
	{
		Show(title, subtitle, message, okButtonText, okButtonCallback, null, null, false);
	}

	public void Show(string title, string subtitle, string message, ConfirmDialogDelegate okButtonCallback, ConfirmDialogDelegate cancelButtonCallback)
	{
		Show(title, subtitle, message, null, okButtonCallback, null, cancelButtonCallback, true);
	}

	public void Show(string title, string subtitle, string message, string okButtonText, ConfirmDialogDelegate okButtonCallback, string cancelButtonText, ConfirmDialogDelegate cancelButtonCallback)
	{
		Show(title, subtitle, message, okButtonText, okButtonCallback, cancelButtonText, cancelButtonCallback, true);
	}

	public void Show(string title, string subtitle, string message, string okButtonText, ConfirmDialogDelegate okButtonCallback, string cancelButtonText, ConfirmDialogDelegate cancelButtonCallback, bool showCancel)
	{
		Show(title, subtitle, message, okButtonText, okButtonCallback, cancelButtonText, cancelButtonCallback, showCancel, false);
	}
	
	public void Show(string title, string subtitle, string message, string okButtonText, ConfirmDialogDelegate okButtonCallback, string cancelButtonText, ConfirmDialogDelegate cancelButtonCallback, bool showCancel, bool bDelayInputHandling)
	{
		HACK_IsLevelQuitDialog = false;
		HACK_IsCancelDisabled = false;
		// The delay setting applies per Show call, so an earlier delayed dialog doesn't carry it
		// over.
		mbDelayInputHandling = bDelayInputHandling;
		_mInitialDisplayTime = Time.realtimeSinceStartup;

		titleLabel.text = string.IsNullOrEmpty(title) ? string.Empty : title;
		if (subtitleLabel)
		{
			subtitleLabel.text = string.IsNullOrEmpty(subtitle) ? string.Empty : subtitle;
		}
		messageLabel.text = string.IsNullOrEmpty(message) ? string.Empty : message;
		_okButtonCallback = okButtonCallback;
		_cancelButtonCallback = cancelButtonCallback;

		// Buttons are found by child name, and a dialog prefab without one of them simply skips
		// that part.
		FrontendMenuItem okButton = GetChild<FrontendMenuItem>("Confirm Button");
		if (okButton)
		{
			if (okButtonText == null)
			{
				okButtonText = DMUIElement.GetUpperString("BUTTON_OK");
			}
			okButton.SetLabel(okButtonText);
		}

		FrontendMenuItem cancelButton = GetChild<FrontendMenuItem>("Cancel Button");
		if (cancelButton)
		{
			if (cancelButtonText == null)
			{
				cancelButtonText = DMUIElement.GetUpperString("BUTTON_CANCEL");
			}
			cancelButton.SetLabel(cancelButtonText);
			// The cancel button's visibility is set here only; the three-button Show leaves it in
			// whatever state it was in before.
			cancelButton.gameObject.SetActive(showCancel);
		}

		InitializeButtons(true);
	}

	/// <summary>
	/// The three-button variant also clears the flags and stamps the time, but takes no showCancel
	/// argument, and a null third text becomes the localized reset label.
	/// </summary>
	public void Show(string title, string subtitle, string message, string okButtonText, ConfirmDialogDelegate okButtonCallback, string cancelButtonText, ConfirmDialogDelegate cancelButtonCallback, string button3ButtonText, ConfirmDialogDelegate button3ButtonCallback, bool bDelayInputHandling)
	{
		HACK_IsLevelQuitDialog = false;
		HACK_IsCancelDisabled = false;
		mbDelayInputHandling = bDelayInputHandling;
		_mInitialDisplayTime = Time.realtimeSinceStartup;
		
		titleLabel.text = string.IsNullOrEmpty(title) ? string.Empty : title;
		if (subtitleLabel)
		{
			subtitleLabel.text = string.IsNullOrEmpty(subtitle) ? string.Empty : subtitle;
		}
		messageLabel.text = string.IsNullOrEmpty(message) ? string.Empty : message;
		_okButtonCallback = okButtonCallback;
		_cancelButtonCallback = cancelButtonCallback;
		// Only this overload assigns the third callback.
		_button3ButtonCallback = button3ButtonCallback;
		
		FrontendMenuItem okButton = GetChild<FrontendMenuItem>("Confirm Button");
		if (okButton)
		{
			if (okButtonText == null)
			{
				okButtonText = DMUIElement.GetUpperString("BUTTON_OK");
			}
			okButton.SetLabel(okButtonText);
		}
		
		FrontendMenuItem cancelButton = GetChild<FrontendMenuItem>("Cancel Button");
		if (cancelButton)
		{
			if (cancelButtonText == null)
			{
				cancelButtonText = DMUIElement.GetUpperString("BUTTON_CANCEL");
			}
			cancelButton.SetLabel(cancelButtonText);
		}
		FrontendMenuItem button3 = GetChild<FrontendMenuItem>("Button3");
		if (button3)
		{
			if (button3ButtonText == null)
			{
				button3ButtonText = DMUIElement.GetUpperString("BUTTON_RESET");
			}
			button3.SetLabel(button3ButtonText);
		}
		InitializeButtons(true);
	}
	
	private void OnConfirmPressed(GameObject button)
	{
		if (mbDelayInputHandling)
		{
			// For example, with a display time of 10.0 and a press at 11.2, dt is 1.2, which is
			// under 3, so the press is dropped.
			float dt = Time.realtimeSinceStartup - _mInitialDisplayTime;
			if (dt < mInputHandlingDelaySecs)
			{
				return;
			}
		}

		if (_okButtonCallback != null)
		{
			_okButtonCallback(this, button);
		}
		else
		{
			// When a callback is given, the dialog does not hide itself here and leaves that to
			// the callback.
			DMUIManager.instance.HidePopup();
		}
	}

	private void OnCancelPressed(GameObject button)
	{
		// The disable flag is checked before the delay, so a disabled cancel never reaches the
		// callback however long the dialog has been open.
		if (HACK_IsCancelDisabled == false)
		{
			if (mbDelayInputHandling)
			{
				float dt = Time.realtimeSinceStartup - _mInitialDisplayTime;
				if (dt < mInputHandlingDelaySecs)
				{
					return;
				}
			}

			if (_cancelButtonCallback != null)
			{
				_cancelButtonCallback(this, button);
			}
			else
			{
				DMUIManager.instance.HidePopup();
			}
		}
	}

	public void DisableButtons()
	{
		FrontendMenuItem okButton = GetChild<FrontendMenuItem>("Confirm Button");
		if (okButton)
		{
			okButton.SetDisabled(true);
		}
		
		FrontendMenuItem cancelButton = GetChild<FrontendMenuItem>("Cancel Button");
		// The cancel button is touched only while it is active in the hierarchy, so a hidden
		// cancel button keeps its current disabled state.
		if (cancelButton && cancelButton.gameObject.activeInHierarchy)
		{
			cancelButton.SetDisabled(true);
		}
	}
	
	public void EnableButtons()
	{
		FrontendMenuItem okButton = GetChild<FrontendMenuItem>("Confirm Button");
		if (okButton)
		{
			okButton.SetDisabled(false);
		}
		
		FrontendMenuItem cancelButton = GetChild<FrontendMenuItem>("Cancel Button");
		if (cancelButton && cancelButton.gameObject.activeInHierarchy)
		{
			cancelButton.SetDisabled(false);
		}
	}

	private void OnButton3Pressed(GameObject button)
	{
		if (mbDelayInputHandling)
		{
			float dt = Time.realtimeSinceStartup - _mInitialDisplayTime;
			if (dt < mInputHandlingDelaySecs)
			{
				return;
			}
		}
		
		if (_button3ButtonCallback != null)
		{
			_button3ButtonCallback(this, button);
		}
		else
		{
			DMUIManager.instance.HidePopup();
		}
	}

	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);
		// Set after the base call and cleared again in OnPanelHidden; IsActive returns this.
		mbActive = true;
	}

	public override void OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);
		EnableButtons();	// reenable buttons in case the state stuck.. this does nothing if buttons are not disabled

		mbActive = false;
	}

	
	/// <summary>
	/// Must be called after Show, because every full Show resets this flag to false.
	/// </summary>
	public void HACK_MarkAsLevelQuitDialog()
	{
		HACK_IsLevelQuitDialog = true;
	}

	/// <summary>
	/// The flag stays set until the next Show call.
	/// </summary>
	public void HACK_DisableCancel()
	{
		// disable cancel while waiting for async load to complete
		HACK_IsCancelDisabled = true;
	}
}
