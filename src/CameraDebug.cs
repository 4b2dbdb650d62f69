/*
 * On show, passes its first child UILabel to CameraManager for debug text.
 */
using UnityEngine;

public class CameraDebug : DMUIElement
{
	protected override void ElementShown ()
	{
		base.ElementShown ();
		UILabel textLabel = GetComponentInChildren<UILabel> ();
		if (textLabel) {
			CameraManager.Instance.SetDebugLabel(textLabel);
		}
	}
}
