/// <summary>
/// What the indicator above an AI character shows. CharacterIndicator keeps one depth and one
/// scale a value, indexed by these values; the last, Radio, draws nearest and largest.
/// </summary>
public enum CharacterIndicatorState
{
	None,
	Idle,
	Alert,
	Attacking,
	Dead,
	Radio
}
