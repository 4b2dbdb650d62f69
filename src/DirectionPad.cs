using UnityEngine;

/// <summary>
/// A four-way pad on the HUD and in the menus, one button a weapon slot. Each button's sprite is
/// tinted by its state: active (the slot in use), inactive (a slot that can be chosen) or
/// disabled (an empty slot).
/// </summary>
[AddComponentMenu("Welvidex/Input/Direction Pad")]
public class DirectionPad : MonoBehaviour
{
	public enum ButtonState
	{
		Active,
		Inactive,
		Disabled,
	}

	/// <summary>
	/// The buttons in clockwise order; the value is the button's index and the weapon slot.
	/// </summary>
	public enum ButtonDirection
	{
		Up,
		Right,
		Down,
		Left,
	}

	/// <summary>
	/// The button sprites, indexed by ButtonDirection.
	/// </summary>
	public UISprite[] buttons = new UISprite[4];

	public Color activeColor = Color.white;
	public Color inactiveColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	public Color disabledColor = new Color(0.25f, 0.25f, 0.25f, 0.5f);

	public void SetButtonState(int index, ButtonState state)
	{
		UISprite button = buttons[index];
		if (button != null)
		{
			switch (state)
			{
				case ButtonState.Active:
					button.color = activeColor;
					break;

				case ButtonState.Inactive:
					button.color = inactiveColor;
					break;

				case ButtonState.Disabled:
					button.color = disabledColor;
					break;
			}
		}
	}

	public void SetAllButtonStates(ButtonState state)
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			SetButtonState(i, state);
		}
	}
}
