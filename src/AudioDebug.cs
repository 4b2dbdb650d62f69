/*
 * On show, passes its first child UILabel to AudioSetManager for debug text.
 */
using UnityEngine;

public class AudioDebug : DMUIElement
{
	protected override void ElementShown ()
	{
		base.ElementShown ();
		UILabel textLabel = GetComponentInChildren<UILabel> ();
		if (textLabel) {
			AudioSetManager.Instance.SetDebugLabel(textLabel);
		}
	}
}
