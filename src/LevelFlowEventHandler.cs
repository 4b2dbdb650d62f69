/// <summary>
/// Called by LevelFlow when a level spawns, starts, succeeds, fails or ends, and when the frontend
/// is left.
/// </summary>
public delegate void LevelFlowEventHandler(object sender, LevelFlowEventArgs args);
