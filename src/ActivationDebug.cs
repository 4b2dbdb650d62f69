/*
 * On show, passes its first child UILabel to ActivationVolumeManager for debug text.
 */
using UnityEngine;

public class ActivationDebug : DMUIElement
{
	protected override void ElementShown ()
	{
		base.ElementShown ();
		UILabel textLabel = GetComponentInChildren<UILabel> ();
		if (textLabel) {
			ActivationVolumeManager.Instance.SetDebugLabel(textLabel);
		}
	}
}
