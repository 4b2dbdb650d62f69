/// <summary>
/// How much GameStateManager writes on a save: the models already in memory to disk (and the
/// server), or the models serialized again first, or only the shared models serialized to disk.
/// </summary>
public enum GameStateSaveMode
{
	MemoryToDisk,
	MemoryToDiskAndServer,
	SerializeToDiskAndServer,
	SerializeSharedToDisk
}
