/// <summary>
/// Called when a leaderboard request has finished; success is false when the request failed.
/// </summary>
public delegate void EntriesReadyDeligate(bool success);
