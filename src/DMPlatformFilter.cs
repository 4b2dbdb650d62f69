/// <summary>
/// Checks against the gameplay platform the running configuration targets.
/// </summary>
public static class DMPlatformFilter
{
	/// <summary>
	/// True if the current configuration plays as the given platform. False without a
	/// Configuration.
	/// </summary>
	public static bool IsCurrentGameplayPlatform(Configuration.GameplayPlatforms platform)
	{
		return Configuration.Instance != null && Configuration.Instance.CurrentGameplayPlatform == platform;
	}
}
