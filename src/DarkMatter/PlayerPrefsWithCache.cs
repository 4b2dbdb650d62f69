namespace DarkMatter
{
	/// <summary>
	/// The studio library's drop-in for UnityEngine.PlayerPrefs that keeps the values it has read
	/// in memory. SharedStateModel and SharedStatePersistence alias PlayerPrefs to it, but call no
	/// member of it, so none is declared.
	/// </summary>
	public static class PlayerPrefsWithCache
	{
	}
}
