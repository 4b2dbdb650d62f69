/// <summary>
/// Outcome of a GameStateManager save or load task, passed to its handlers: done, failed, the
/// server copy disagrees with the local one, no server, no save file yet, or no room to save.
/// </summary>
public enum GameStateResult
{
	Success,
	Fail,
	Conflict,
	Offline,
	FileDoesntExist,
	OutOfFileSpace
}
