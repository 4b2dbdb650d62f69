/*
 * On show, passes its first child UILabel to InputMap for debug text.
 */
using UnityEngine;

public class InputDebug : DMUIElement
{
	protected override void ElementShown ()
	{
		base.ElementShown ();
		UILabel textLabel = GetComponentInChildren<UILabel> ();
		if (textLabel) {
			InputMap.Instance.SetDebugLabel(textLabel);
		}
	}
}
