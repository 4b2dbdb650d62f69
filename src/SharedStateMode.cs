/// <summary>
/// Whether the shared game state was last synchronised with the server (Online) or only kept on
/// this device (Offline).
/// </summary>
public enum SharedStateMode
{
	Online,
	Offline
}
