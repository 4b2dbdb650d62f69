namespace PmaActions
{
	/// <summary>
	/// The game object properties of a sensor that SensorGetProperty reads.
	/// </summary>
	public enum SensorGameObjectProperties
	{
		None,
		SensedObject
	}
}
