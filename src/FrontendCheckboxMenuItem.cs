using UnityEngine;

/// <summary>
/// A menu item holding an on/off setting: a click, or left/right while selected, flips its
/// checkbox, which reports the change to its receiver.
/// </summary>
public class FrontendCheckboxMenuItem : FrontendMenuItem
{
	public UICheckbox checkbox;

	public override bool HandleVirtualKey(InputVirtualButtons key, InputButtonStates state, bool selected)
	{
		if (selected && state == InputButtonStates.Pressed && disabled == false
			&& (key == InputVirtualButtons.MenuLeft || key == InputVirtualButtons.MenuRight))
		{
			Toggle();
			return true;
		}
		return base.HandleVirtualKey(key, state, selected);
	}

	protected override void OnClick()
	{
		if (disabled == false)
		{
			Toggle();
		}
		base.OnClick();
	}

	private void Toggle()
	{
		checkbox.isChecked = !checkbox.isChecked;
	}
}
