/*
 * Connects an NGUI slider to a target object by sending DebugControlSlid with this control
 * whenever the slider moves.
 */
using UnityEngine;

public class DebugSliderControl : MonoBehaviour
{
	public UILabel label;

	public UISlider slider;

	public GameObject target;

	private void Awake()
	{
		slider.eventReceiver = base.gameObject;
		// The slider calls OnSliderChange on this object by name; the value is then read back from
		// slider.sliderValue.
		slider.functionName = "OnSliderChange";
	}

	private void OnSliderChange(float value)
	{
		if ((bool)target)
		{
			target.SendMessage("DebugControlSlid", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
