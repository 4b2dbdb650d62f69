/*
 * Lets the player adjust the saved screen scale with the menu direction keys in steps of
 * DELTA_SCREEN_SCALE, writing straight into the settings model, which is fetched lazily from the
 * game state manager on first use.
 */
using UnityEngine;

public class ScreenResizeMenuPanel : FrontendPanel
{
	//----------------------------------------------------------------------------------------------------------

	public const float DELTA_SCREEN_SCALE	= 0.02f;

	//----------------------------------------------------------------------------------------------------------

	private SettingsStateModel _settings;

	//----------------------------------------------------------------------------------------------------------

	public SettingsStateModel	settings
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

	//----------------------------------------------------------------------------------------------------------

	public override bool 	OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
	{
		// Only fresh presses change the scale: Up or Right shrinks it and Down or Left grows it,
		// e.g. 1.00 becomes 0.98 after one Up press. Other keys and other button states fall
		// through to the base handler.
		if (state == InputButtonStates.Pressed)
		{
			float delta = 0;
			switch (key)
			{
				case InputVirtualButtons.MenuUp:
				case InputVirtualButtons.MenuRight:
				{
					delta = -DELTA_SCREEN_SCALE;
					break;
				}
				
				case InputVirtualButtons.MenuDown:
				case InputVirtualButtons.MenuLeft:
				{
					delta = +DELTA_SCREEN_SCALE;
					break;
				}
			}
			
			if (delta != 0)
			{
				settings.ScreenScale += delta;
				return true;
			}
		}

		return base.OnVirtualKey(key, state);
	}

	//----------------------------------------------------------------------------------------------------------
}
//==============================================================================================================
