/// <summary>
/// Build settings read at run time.
/// </summary>
public static class DMPlayerSettings
{
	/// <summary>
	/// The version of this build, as "major.minor.build", e.g. "1.0.0".
	/// </summary>
	public static string GetBuildVersion()
	{
		System.Version version = typeof(DMPlayerSettings).Assembly.GetName().Version;
		return version.ToString(3);
	}
}
