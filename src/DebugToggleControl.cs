/*
 * A debug menu toggle whose state is shown by the icon color and may also drive a configuration
 * feature or a debug element, telling its target object when pressed.
 */
using UnityEngine;

public class DebugToggleControl : MonoBehaviour
{
	public UILabel label;

	public UIWidget icon;

	public GameObject target;

	public string debugElementLabel;

	private Configuration.Features _feature;

	private bool _selected;

	/// <summary>
	/// Setting a non-zero feature replaces the label with the feature name and loads the state from
	/// Configuration; zero leaves label and state alone.
	/// </summary>
	public Configuration.Features feature
	{
		get
		{
			return _feature;
		}
		set
		{
			_feature = value;
			if (_feature != 0)
			{
				label.text = _feature.ToString();
				selected = Configuration.IsEnabled(_feature);
			}
		}
	}

	public bool selected
	{
		get
		{
			return _selected;
		}
		// Besides updating the icon, writes the state to Configuration when a feature is set and
		// shows or hides the named debug element when a label is set.
		set
		{
			SetToggle(value);
			if (feature != 0)
			{
				Configuration.SetEnabled(feature, _selected);
			}
			if (string.IsNullOrEmpty(debugElementLabel))
			{
				return;
			}
			if (_selected)
			{
				DMUIDebugManager.instance.ShowDebugElement(debugElementLabel);
			}
			else
			{
				DMUIDebugManager.instance.HideDebugElement(debugElementLabel);
			}
		}
	}

	/// <summary>
	/// Changes only the local state and the icon color, green when on and red when off, with no
	/// side effects.
	/// </summary>
	public void SetToggle(bool value)
	{
		_selected = value;
		icon.color = ((!_selected) ? Color.red : Color.green);
	}

	public void Toggle()
	{
		// The new state is applied before the target is notified, so DebugControlToggled reads the
		// flipped value.
		selected = !selected;
		if ((bool)target)
		{
			target.SendMessage("DebugControlToggled", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
