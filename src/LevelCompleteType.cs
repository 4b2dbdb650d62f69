/// <summary>
/// How a level ended: not yet (None), goals met, failed (death, countdown), or quit by the player.
/// </summary>
public enum LevelCompleteType
{
	None,
	Success,
	Failure,
	Abort
}
