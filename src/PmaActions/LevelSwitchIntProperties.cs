namespace PmaActions
{
	/// <summary>
	/// The integer properties of a level switch that LevelSwitchGetProperty reads.
	/// </summary>
	public enum LevelSwitchIntProperties
	{
		None,
		StateIndex
	}
}
