// Stand-in for the Google Play OBB downloader plug-in (global): never on Android here, so no expansion file is ever fetched and no licence is ever checked or accepted.
public static class GooglePlayDownloader
{
	/// <summary>The app's licence key; kept, never used.</summary>
	public static string BASE64_PUBLIC_KEY;

	public static bool RunningOnAndroid()
	{
		return false;
	}

	/// <summary>Where expansion files live: there is no such storage here.</summary>
	public static string GetExpansionFilePath()
	{
		return null;
	}

	/// <summary>The main expansion file under expansionFilePath: never present.</summary>
	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	/// <summary>Would start the download; does nothing.</summary>
	public static void FetchOBB()
	{
	}
}
