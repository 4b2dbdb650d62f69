namespace PmaActions
{
	/// <summary>
	/// The boolean properties of a spawn point that SpawnPointGetProperty/SetProperty read or write.
	/// </summary>
	public enum SpawnPointBoolProperties
	{
		None,
		IsActive
	}
}
