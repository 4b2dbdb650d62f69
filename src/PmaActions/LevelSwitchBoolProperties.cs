namespace PmaActions
{
	/// <summary>
	/// The boolean properties of a level switch that LevelSwitchGetProperty reads.
	/// </summary>
	public enum LevelSwitchBoolProperties
	{
		None,
		IsActive
	}
}
