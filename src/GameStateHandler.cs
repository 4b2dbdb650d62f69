/// <summary>
/// Called when a GameStateManager settings load, save or load task finishes, with its result.
/// </summary>
public delegate void GameStateHandler(GameStateResult result);
