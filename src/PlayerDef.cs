/*
 * Defines the player's character definition as a thin layer over CharacterDef. Lookup by id goes
 * through DefinitionManager, and validation, instance creation and override handling all defer to
 * the base class; player overrides are recognised but add nothing yet.
 */
using UnityEngine;

[System.Serializable]
public class PlayerDefOverrides : CharacterDefOverrides
{
}

[System.Serializable]
public class PlayerDef : CharacterDef
{
	public static PlayerDef Get(string id)
	{
		return DefinitionManager.Get<PlayerDef>(id);
	}

	public override bool Validate()
	{
		bool valid = base.Validate();

		return valid;
	}

	protected override GameObject CreateInstanceImpl(Vector3 position, Quaternion rotation)
	{
		GameObject instance = base.CreateInstanceImpl(position, rotation);

		return instance;
	}

	protected override void ApplyOverrides(GameObject instance, CharacterDefOverrides overrides)
	{
		base.ApplyOverrides(instance, overrides);

		PlayerDefOverrides playerOverrides = overrides as PlayerDefOverrides;
		
		if(playerOverrides != null)
		{
		}
	}
}
