namespace PmaActions
{
	/// <summary>
	/// The boolean properties of an elevator that ElevatorGetProperty reads.
	/// </summary>
	public enum ElevatorBoolProperties
	{
		None,
		IsActive,
		IsLocked,
		IsOpen
	}
}
