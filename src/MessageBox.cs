using System;
using UnityEngine;


/// <summary>
/// Pop-up box with up to three buttons. The game is paused from the moment it is shown until it is
/// hidden.
/// </summary>
public class MessageBox : DMUIPanel 
{
	// ------------
	// - Options -
	// ------------

	public enum Options
	{
		Ok = 0,
		OkQuitRestart,
		OkCancel
	}
	
	public Options options;		// Specify the action buttons

	// Delegates
	public delegate void Delegate();
	public Delegate okDelegate { get; set; }		// Define the delegate called when the ok button is pushed
	public Delegate quitDelegate { get; set; }		// Define the delegate called when the quit button is pushed
	public Delegate restartDelegate { get; set; }	// Define the delegate called when the restart button is pushed

	// Elements
	public UILabel textField;						// Place for the message
	public DMUIButton okButton;						// OK button
	public DMUIButton quitButton;					// Quit button
	public DMUIButton restartButton;				// Restart button

	//-------------
	//- Functions -
	//-------------

	//
	// / Show a message box on the pop-up manager.
	//
	public static MessageBox ShowMessageBox(GameObject prefab,Options options,string message,
											string okText, Delegate okDelegate,
											string quitText, Delegate quitDelegate,
											string restartText, Delegate restartDelegate)
	{
		// Returns null when the popup manager gives back something other than a MessageBox, so
		// callers must check the result.
		return InitializeMessageBox(
			SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup(prefab),
			options,
			message,
			okText,  okDelegate,
			quitText, quitDelegate,
			restartText, restartDelegate
			);
	}

	//
	// / Toggles a message box on the pop-up manager.
	//
    public static MessageBox ToggleMessageBox(GameObject prefab, Options options, string message,
											  string okText, Delegate okDelegate,
											  string quitText, Delegate quitDelegate,
											  string restartText, Delegate restartDelegate)
    {
        // Same setup as ShowMessageBox. It also returns null whenever the toggle yields no
        // MessageBox element.
        return InitializeMessageBox(
            SingletonMonoBehaviour<DMUIManager>.instance.TogglePopup(prefab),
            options,
			message,
			okText,  okDelegate,
			quitText, quitDelegate,
			restartText, restartDelegate
            );
	}

	//
	// / After a message box object is obtained this function is used to
	//    initialize it.
	//
	static MessageBox InitializeMessageBox(DMUIElement element, Options options, string message, string okText, Delegate okDelegate, string quitText, Delegate quitDelegate, string restartText, Delegate restartDelegate)
	{
		// A null element, or one of another type, produces null instead of an exception.
		if ((element != null) && (element is MessageBox))
		{
			MessageBox messageBox = (MessageBox)element;
			
			// Options run first so button visibility is settled before labels and delegates are
			// filled in. Hidden buttons still get their label and delegate.
			messageBox.SetOptions(options);
			
			// A null or empty message clears the field, so text from an earlier use never lingers.
			messageBox.textField.text = (!string.IsNullOrEmpty(message)) ? message : string.Empty;
			
			// A missing button reference is skipped, and its delegate is not stored either.
			if(messageBox.okButton)
			{
				messageBox.okButton.SetLabel((!string.IsNullOrEmpty(okText)) ? okText : string.Empty);
				messageBox.okDelegate = okDelegate;
			}
			
			if(messageBox.quitButton)
			{
				messageBox.quitButton.SetLabel((!string.IsNullOrEmpty(quitText)) ? quitText : string.Empty);
				messageBox.quitDelegate = quitDelegate;
			}

			if(messageBox.restartButton)
			{
				messageBox.restartButton.SetLabel((!string.IsNullOrEmpty(restartText)) ? restartText : string.Empty);
				messageBox.restartDelegate = restartDelegate;
			}
			
			return messageBox;
		}
		else
			return null;
	}

	//
	// / Pause the game
	//
	protected override void ElementShown()
	{
		// This Pause is matched by the Unpause in ElementHidden. Keep the two paired.
		base.ElementShown();

		// Pause the game
		SingletonMonoBehaviour<DramaTime>.instance.Pause();
	}

	//
	// / Resume the game
	//
	protected override void ElementHidden()
	{
		base.ElementHidden();

		// Resume the game
		SingletonMonoBehaviour<DramaTime>.instance.Unpause();
	}

	//
	// / Show the buttons required to access to the selected options.
	//
	public void SetOptions(Options theOptions)
	{
		// OkCancel reuses the quit button as the cancel button and keeps restart hidden.
		options = theOptions;
		
		switch(theOptions)
		{
		case Options.Ok:
			if(okButton)
			{
				okButton.gameObject.SetActive(true);
			}
			if(quitButton)
			{
				quitButton.gameObject.SetActive(false);
			}
			if(restartButton)
			{
				restartButton.gameObject.SetActive(false);
			}
			break;

		case Options.OkCancel:
			if(okButton)
			{
				okButton.gameObject.SetActive(true);
			}
			if(quitButton)
			{
				quitButton.gameObject.SetActive(true);
			}
			if(restartButton)
			{
				restartButton.gameObject.SetActive(false);
			}
			break;

		case Options.OkQuitRestart:
			if(okButton)
			{
				okButton.gameObject.SetActive(true);
			}
			if(quitButton)
			{
				quitButton.gameObject.SetActive(true);
			}
			if(restartButton)
			{
				restartButton.gameObject.SetActive(true);
			}
			break;
		}
		
		// Be sure to re-initialize buttons since we are changing their visibility/enabled state.
		InitializeButtons();
	}

	//
	// / Handle the OK button disabling the message box and trigering 
	//	  the okDelegate if it has been defined.
	//
	void OnOkPressed(GameObject button)
	{
		// The box is hidden before the delegate runs, so a popup opened by the delegate comes
		// after this one is gone. A null delegate just closes the box.
		SingletonMonoBehaviour<DMUIManager>.instance.HidePopup();
		
		if(okDelegate != null)
		{
			okDelegate();
		}
	}

	//
	// / Handle the Quit button disabling the message box and trigering 
	//	  the quitDelegate if it has been defined.
	//
	void OnQuitPressed(GameObject button)
	{
		SingletonMonoBehaviour<DMUIManager>.instance.HidePopup();
		
		if(quitDelegate != null)
		{
			quitDelegate();
		}
	}

	//
	// / Handle the Restart button disabling the message box and trigering 
	//	  the restartDelegate if it has been defined.
	//
	void OnRestartPressed(GameObject button)
	{
		SingletonMonoBehaviour<DMUIManager>.instance.HidePopup();
		
		if(restartDelegate != null)
		{
			restartDelegate();
		}
	}
}
