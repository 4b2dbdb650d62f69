/// <summary>
/// Outcome of a SaveDataManager slot read or write. New is a slot that has never been written
/// (SaveDataManager reports it as New, GameStateManager reads it as FileDoesntExist: one value),
/// Pending a request still in progress, Invalid data that does not pass its check.
/// </summary>
public enum SaveDataResult
{
	Success,
	Fail,
	Pending,
	Invalid,
	New,
	FileDoesntExist = New,
	OutOfFileSpace
}
