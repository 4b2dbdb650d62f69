/// <summary>
/// How CallsignFormatter writes a player's callsign.
/// </summary>
public enum CallsignFormat
{
	AsIs,
	UpperCase,
}
