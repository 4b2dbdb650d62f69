/// <summary>
/// The takedowns HandToHand can choose. HandToHand.Moves is indexed by these values, so they run
/// 0..N-1 with no gaps.
/// </summary>
public enum HandToHandMoves
{
	AwareKill,
	StealthKill,
	CoverKillLeftHigh,
	CoverKillLeftLow,
	CoverKillRightHigh,
	CoverKillRightLow,
	Kickback
}
