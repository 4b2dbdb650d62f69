/// <summary>
/// Per-spawn changes to a CharacterDef, given to CharacterDef.CreateInstance by a spawn point.
/// </summary>
[System.Serializable]
public class CharacterDefOverrides
{
	/// <summary>
	/// Chance (0 to 1) that the character wears its model's alternative hat, the helmet. A value
	/// below 0 leaves the model's plain hat on.
	/// </summary>
	public float AltHatChance = -1f;
}
