/*
 * Reads the build's territory name once from a streaming-assets text file, parses it into the enum
 * and caches it in a static field for later calls.
 */
using UnityEngine;
using System.IO;

public class ConfigurationTerritory : MonoBehaviour
{
	public const string TerritoryFile="Territory.txt";

	private static ConfigurationTerritories mTerritory=ConfigurationTerritories.Undefined;

	/// <summary>
	/// Returns the territory enum in which this particular build was cut for.
	/// </summary>
	public static ConfigurationTerritories Territory
	{
		get
		{
			if(mTerritory==ConfigurationTerritories.Undefined)
			{
				string path=Path.Combine(Application.streamingAssetsPath,TerritoryFile);
				string data="SCEA";

				// A path with a URL scheme can't be read with File, so the preset default is kept.
				if(path.Contains("://"))
				{
					DMDebug.LogWarning("Loading Territory.txt from WWW is not implemented - defaulting to SCEA.\nURL: {0}",path);
				}
				else
				{
					data=File.ReadAllText(path);
				}

				// Enum.Parse throws when the text names no enum member.
				ConfigurationTerritories territory=(ConfigurationTerritories)System.Enum.Parse(typeof(ConfigurationTerritories),data);
				
				mTerritory=territory;
			}

			return mTerritory;
		}
	}
}
