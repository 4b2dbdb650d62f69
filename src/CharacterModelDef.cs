using UnityEngine;

/// <summary>
/// The prefabs a character is built from: the template with the character's components, the model
/// with its Animation component (pooled apart and swapped in at spawn), its two hats and its
/// ragdoll. On mobile the model's renderers take MobileMaterial.
/// </summary>
[System.Serializable]
public class CharacterModelDef : Definition
{
	public GameObject CharacterTemplate;
	public GameObject CharacterModel;
	public GameObject HatModel;
	public GameObject AltHatModel;
	public GameObject RagdollPrefab;
	public Material MobileMaterial;

	public static CharacterModelDef Get(string id)
	{
		return DefinitionManager.Get<CharacterModelDef>(id);
	}

	/// <summary>
	/// Gives every renderer under model the platform's material, if one is set for it.
	/// </summary>
	public void ApplyMaterial(GameObject model)
	{
		if (MobileMaterial != null && DMPlatformFilter.IsCurrentGameplayPlatform(Configuration.GameplayPlatforms.Mobile))
		{
			foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
			{
				renderer.sharedMaterial = MobileMaterial;
			}
		}
	}

	public override bool Validate()
	{
		bool valid = base.Validate();

		if (CharacterTemplate == null)
		{
			DMDebug.LogError("CharacterModelDef({0}): No CharacterTemplate.", Identifier);
			valid = false;
		}

		return valid;
	}
}
