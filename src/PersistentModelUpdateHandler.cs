/// <summary>
/// Called when a PersistentModel's state has changed.
/// </summary>
public delegate void PersistentModelUpdateHandler(PersistentModel model);
