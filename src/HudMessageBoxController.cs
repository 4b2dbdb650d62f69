using UnityEngine;

/// <summary>
/// Shows the message text in upper case and toggles which buttons are visible for each mode. Deinit
/// puts the box back at the position it had in Start.
/// </summary>
[AddComponentMenu("Welvidex/Menus/Hud/Hud Message Box Controller")]
public class HudMessageBoxController : MonoBehaviour
{
	/// <summary>
	/// Enumerated constant which represents each message box mode.
	/// </summary>
	public enum Modes
	{
		Inactive,
		Ok,
		QuitRestart,
		OkCancel,
	}

    /// <summary>
    /// The label used to display the message box text.
    /// </summary>
    public UILabel			TextField;

	// Buttons which may be hidden in some message box modes.
	public UIButtonMessage	OkButton, QuitButton, RestartButton;

	/// <summary>
	/// Gets a value which indicates whether this message box is active.
	/// </summary>
	/// <value><c>true</c> if this message box is active; otherwise, <c>false</c>.</value>
	public bool IsActive { get; private set; }

	/// <summary>
	/// Gets the mode this message box is displayed in.
	/// </summary>
	/// <value>The message box mode.</value>
	public Modes CurrentMode { get; private set; }

	private Vector3 mInitialPosition;

	/// <summary>
	/// Begin dislaying the message box with the specified mode and text.
	/// </summary>
	/// <param name="mode">The mode with which to display the message box.</param>
	/// <param name="text">The text to display on the message box.</param>
	public void Init(Modes mode, string text)
	{
		// Inactive mode behaves exactly like Deinit, and the text is ignored.
		if (mode == Modes.Inactive)
			Deinit();
		else
		{
			// Enable the object
			IsActive = true;
			CurrentMode = mode;
			gameObject.SetActive(true);

			// Update text
			if (TextField != null)
				TextField.text = text.ToUpper();

			switch (mode)
			{
			case Modes.Ok:
				if (OkButton != null)
					OkButton.gameObject.SetActive(true);
				if (QuitButton != null)
					QuitButton.gameObject.SetActive(false);
				if (RestartButton != null)
					RestartButton.gameObject.SetActive(false);
				break;

			case Modes.QuitRestart:
				if (OkButton != null)
					OkButton.gameObject.SetActive(false);
				if (QuitButton != null)
					QuitButton.gameObject.SetActive(true);
				if (RestartButton != null)
					RestartButton.gameObject.SetActive(true);
				break;

			// In OkCancel mode QuitButton serves as the cancel button.
			case Modes.OkCancel:
				if (OkButton != null)
					OkButton.gameObject.SetActive(true);
				if (QuitButton != null)
					QuitButton.gameObject.SetActive(true);
				if (RestartButton != null)
					RestartButton.gameObject.SetActive(false);
				break;
			}
		}
	}

	/// <summary>
	/// Stops displaying the message box.
	/// </summary>
	public void Deinit()
	{
		IsActive = false;
		CurrentMode = Modes.Inactive;
		// Any movement while shown is undone here. Before Start has run, this position is
		// Vector3.zero.
		transform.localPosition = mInitialPosition;
		gameObject.SetActive(false);
	}

	// Ensure the components are referenced.
	public void Start()
	{
		DMDebug.ValidateObject(TextField,
		                       "HudMessageBoxController: Missing TextField.");

		mInitialPosition = transform.localPosition;
	}
}
