/*
 * On show, passes its first child UILabel to CharacterSpawnManager for debug text.
 */
using UnityEngine;

public class SpawnDebug : DMUIElement
{
	protected override void ElementShown ()
	{
		base.ElementShown ();
		UILabel textLabel = GetComponentInChildren<UILabel> ();
		if (textLabel) {
			CharacterSpawnManager.Instance.SetDebugLabel(textLabel);
		}
	}
}
