using UnityEngine;

/// <summary>
/// A menu item holding a value between 0 and 1: left and right while selected move its slider
/// by one step, and the slider reports the change to its receiver.
/// </summary>
public class FrontendSliderMenuItem : FrontendMenuItem
{
	public UISlider slider;
	public float step = 0.1f;

	public override bool HandleVirtualKey(InputVirtualButtons key, InputButtonStates state, bool selected)
	{
		if (selected && state == InputButtonStates.Pressed && disabled == false)
		{
			if (key == InputVirtualButtons.MenuLeft)
			{
				slider.sliderValue -= step;
				return true;
			}
			if (key == InputVirtualButtons.MenuRight)
			{
				slider.sliderValue += step;
				return true;
			}
		}
		return base.HandleVirtualKey(key, state, selected);
	}
}
