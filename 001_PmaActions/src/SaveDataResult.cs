/// <summary>
/// Outcome of a SaveDataManager slot read or write. New is a slot that has never been written,
/// Pending a request still in progress, Invalid data that does not pass its check.
/// </summary>
public enum SaveDataResult
{
	Success,
	Fail,
	Pending,
	Invalid,
	New,
	FileDoesntExist,
	OutOfFileSpace
}
