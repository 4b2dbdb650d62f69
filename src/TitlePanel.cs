/*
 * Title banner that sets its continue prompt according to the gameplay platform and lengthens its
 * duration to 60 in presentation mode. It quits the application on the Back key and passes other
 * keys on to BannerPanel.
 */
using UnityEngine;

public class TitlePanel : BannerPanel
{
	public UILabel continueLabel;

	public TitlePanel()
	{
	}


	protected override void Awake()
	{
		base.Awake();
		if (Configuration.Instance.InitialState.GameplayPlatform == Configuration.GameplayPlatforms.Playstation)
		{
			this.continueLabel.text = DMUIElement.GetUpperString("PRESS_TO_CONTINUE");
		}
		else
		{
			this.continueLabel.text = DMUIElement.GetUpperString("TAP_TO_CONTINUE");
		}
		if (Configuration.IsEnabled(Configuration.Features.PresentationMode))
		{
			this.duration = 60f;
		}
	}

	public override bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
	{
		if (key == InputVirtualButtons.Back)
		{
			// Back is handled here and never reaches the base handler.
			Application.Quit();
			return true;
		}
		return base.OnVirtualKey(key, state);
	}
}
