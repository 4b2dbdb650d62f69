/// <summary>
/// The territory a build was cut for, read by name from StreamingAssets/Territory.txt.
/// </summary>
public enum ConfigurationTerritories
{
	Undefined,
	SCEA,
	SCEE,
	SCEJ,
}
