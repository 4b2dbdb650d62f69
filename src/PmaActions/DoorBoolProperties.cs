namespace PmaActions
{
	/// <summary>
	/// The boolean properties of a door that DoorGetProperty reads.
	/// </summary>
	public enum DoorBoolProperties
	{
		None,
		IsActive,
		IsLocked,
		IsOpen
	}
}
