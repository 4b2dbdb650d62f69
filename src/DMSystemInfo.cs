using System;
using UnityEngine;

/// <summary>
/// Device facts the engine does not give on every platform.
/// </summary>
public static class DMSystemInfo
{
	private const string DEVICE_ID_KEY = "DMSystemInfo_deviceUniqueIdentifier";

	/// <summary>
	/// A stable id for this device: made once, on first use, and kept in PlayerPrefs, so it stays
	/// the same across runs until the saved preferences are wiped.
	/// </summary>
	public static string deviceUniqueIdentifier
	{
		get
		{
			string id = PlayerPrefs.GetString(DEVICE_ID_KEY, string.Empty);
			if (string.IsNullOrEmpty(id))
			{
				id = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(DEVICE_ID_KEY, id);
				PlayerPrefs.Save();
			}
			return id;
		}
	}
}
