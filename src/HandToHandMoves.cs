/// <summary>
/// The takedowns HandToHand can choose. HandToHand.Moves is indexed by these values, so they run
/// 0..N-1 with no gaps, in the row order of the CSStealthKill and CSStealthKill_Target clip tables.
/// </summary>
public enum HandToHandMoves
{
	StealthKill,
	AwareKill,
	Kickback,
	CoverKillLeftHigh,
	CoverKillRightHigh,
	CoverKillLeftLow,
	CoverKillRightLow
}
