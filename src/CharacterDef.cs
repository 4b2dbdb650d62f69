using UnityEngine;

/// <summary>
/// Base of the character definitions (AIDef, PlayerDef). A character is taken from its
/// definition's CharacterSpawnPool, built from the CharacterModelDef named by CharacterModelId;
/// derived definitions then set up its components, and spawn points apply their overrides.
/// </summary>
[System.Serializable]
public abstract class CharacterDef : Definition
{
	public string Name;
	public string CharacterModelId;
	public string[] InitialInventoryIds = new string[0];

	/// <summary>
	/// The sprite the character's indicator shows while idle (AI only).
	/// </summary>
	public string CharacterIndicatorIdleSprite;

	public GameObject CreateInstance(Vector3 position, Quaternion rotation)
	{
		return CreateInstance(position, rotation, null, null);
	}

	/// <summary>
	/// Spawns a character, puts it under parent (when given) and applies overrides (when given).
	/// Null when the pool has no character to give.
	/// </summary>
	public GameObject CreateInstance(Vector3 position, Quaternion rotation, Transform parent, CharacterDefOverrides overrides)
	{
		GameObject instance = CreateInstanceImpl(position, rotation);
		if (instance != null)
		{
			if (parent != null)
			{
				instance.transform.parent = parent;
			}
			if (overrides != null)
			{
				ApplyOverrides(instance, overrides);
			}
		}
		return instance;
	}

	protected virtual GameObject CreateInstanceImpl(Vector3 position, Quaternion rotation)
	{
		return CharacterSpawnPool.Spawn(this, position, rotation);
	}

	/// <summary>
	/// Dresses the character: the model's alternative hat (the helmet, which protects the head
	/// targets) with AltHatChance, else its plain hat.
	/// </summary>
	protected virtual void ApplyOverrides(GameObject instance, CharacterDefOverrides overrides)
	{
		Character character = instance.GetComponent<Character>();
		CharacterModelDef modelDef = CharacterModelDef.Get(CharacterModelId);
		if (character == null || modelDef == null)
		{
			return;
		}

		bool wearsHelmet = modelDef.AltHatModel != null && overrides.AltHatChance >= 0f && Random.value < overrides.AltHatChance;

		if (character.Hat != null)
		{
			character.Hat.Despawn();
		}
		GameObject hatObject = CharacterSpawnPool.SpawnHat(this, wearsHelmet ? modelDef.AltHatModel : modelDef.HatModel);
		if (hatObject != null)
		{
			CharacterHat hat = hatObject.GetComponent<CharacterHat>();
			if (hat != null)
			{
				hat.PutOn(character);
			}
		}

		Helmet helmet = instance.GetComponent<Helmet>();
		if (helmet != null)
		{
			helmet.enabled = wearsHelmet;
			helmet.Apply(instance.GetComponent<DamageTargets>());
		}
	}

	public override bool Validate()
	{
		bool valid = base.Validate();

		if (DMString.IsUnspecified(CharacterModelId))
		{
			DMDebug.LogError("CharacterDef({0}): No CharacterModelId.", Identifier);
			valid = false;
		}

		return valid;
	}
}
