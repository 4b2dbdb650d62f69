namespace PmaActions
{
	/// <summary>
	/// The boolean properties of a sensor that SensorGetProperty reads.
	/// </summary>
	public enum SensorBoolProperties
	{
		None,
		IsActive
	}
}
