namespace PmaActions
{
	/// <summary>
	/// The game object properties of a character spawn point that CharacterSpawnPointGetProperty reads.
	/// </summary>
	public enum CharacterSpawnPointGameObjectProperties
	{
		None,
		LastSpawnAI
	}
}
