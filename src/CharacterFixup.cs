using UnityEngine;

/// <summary>
/// One-off repairs to spawned characters, and bone lookup by name.
/// </summary>
public static class CharacterFixup
{
	/// <summary>
	/// Readies a character that has just been spawned with its model in place: once per character,
	/// one without a look target looks from its head bone; then every component is sent OnCreated,
	/// which binds it to the model (CharacterAnim, CharacterAim, RootMotion, Senses...).
	/// </summary>
	public static void DoFixup(GameObject obj)
	{
		Character character = obj.GetComponent<Character>();
		if (character == null)
		{
			return;
		}
		if (!character.HasRunFixup)
		{
			if (character.LookTargetTransform == null)
			{
				character.LookTargetTransform = FindBone(obj.transform, "head", false);
			}
			character.HasRunFixup = true;
		}
		obj.BroadcastMessage("OnCreated", SendMessageOptions.DontRequireReceiver);
	}

	public static Transform FindBone(Transform root, string name)
	{
		return FindBone(root, name, true);
	}

	/// <summary>
	/// The first transform named name under root (root included), depth first. Null if there is
	/// none; logged when logError is set.
	/// </summary>
	public static Transform FindBone(Transform root, string name, bool logError)
	{
		Transform bone = FindInChildren(root, name);
		if (bone == null && logError)
		{
			DMDebug.LogError("CharacterFixup: No bone '{0}' under {1}.", name, root.name);
		}
		return bone;
	}

	static Transform FindInChildren(Transform t, string name)
	{
		if (t.name == name)
		{
			return t;
		}
		for (int i = 0; i < t.childCount; i++)
		{
			Transform found = FindInChildren(t.GetChild(i), name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
