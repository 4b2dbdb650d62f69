namespace PmaActions
{
	/// <summary>
	/// The game object properties of a spawn point (LastSpawn and LastSpawnAI are read only).
	/// </summary>
	public enum SpawnPointGameObjectProperties
	{
		None,
		LastSpawn,
		LastSpawnAI,
		SpawnTemplate,
		Target
	}
}
