/*
 * On show, passes its first child UILabel to ProceduralLevelManager, but only once that singleton
 * reports initialized.
 */
using UnityEngine;

public class ProceduralDebug : DMUIElement
{
	protected override void ElementShown ()
	{
		base.ElementShown ();
		UILabel textLabel = GetComponentInChildren<UILabel> ();
		if (textLabel && SingletonMonoBehaviour<ProceduralLevelManager>.initialized) {
			SingletonMonoBehaviour<ProceduralLevelManager>.instance.SetDebugLabel(textLabel);
		}
	}
}
