/// <summary>
/// Where a swipe has set the player moving: standing, stopping toward a side, walking or running
/// to a side.
/// </summary>
public enum SwipeMoveStates
{
	Stop,
	StopLeft,
	StopRight,
	WalkLeft,
	WalkRight,
	RunLeft,
	RunRight,
}
