namespace PmaActions
{
	/// <summary>
	/// The integer properties of a spawn point (SpawnCount is read only).
	/// </summary>
	public enum SpawnPointIntProperties
	{
		None,
		SpawnCount
	}
}
