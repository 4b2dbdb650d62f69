using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/Configuration/Configuration State")]
public class ConfigurationState : ScriptableObject
{
	/// <summary>
	/// Long-form build identifier for use from the Unity Editor's menus.
	/// </summary>
	public string ConfigurationName;

	/// <summary>
	/// Short-form build identifier for use from the Unity Editor's menus in very limited space.
	/// </summary>
	public string ConfigurationShortName;

	/// <summary>
	/// Build target platform for gameplay reasons. This may differ from the build target platform
	/// which may be for PC or Android for example while still using Playstation Mobile gameplay.
	/// </summary>
	public Configuration.GameplayPlatforms GameplayPlatform;

	/// <summary>
	/// Build target platform for internal runtime logic.
	/// </summary>
	public Configuration.BuildTargets BuildTargetName;

	/// <summary>
	/// The name of the game as appearing to users. No official bearing on bundle identifiers.
	/// </summary>
	public string ProductName;

	/// <summary>
	/// Build identifier for use by the game or consoles when need be. On mobile platforms this
	/// is the id for the app as uploaded to Google Play or ItunesConnect.
	/// 
	/// For consoles, this is the 9-09999_999 identifier in the trophies.name file, which is the
	/// bundle identifier dash a numeric slot in Sony's platform network ranking. On the system
	/// itself, given this value the game should be able to find the matching save files assuming
	/// normal game behavior.
	/// </summary>
	public string BuildIdentifier;

	/// <summary>
	/// Bundle identifier for the game as used by the platform's iPhoneSettings type classes.
	/// </summary>
	public string BundleIdentifier;

	/// <summary>
	/// Google license public key.
	/// </summary>
	public string AndroidLicensePublicKey;

	/// <summary>
	/// True if the Android version uses expansion files.
	/// </summary>
	public bool AndroidExpansionFile;

	/// <summary>
	/// The absolute address of the webservices service.
	/// </summary>
	public string ApiUrl;

	/// <summary>
	/// The key used to sign service requests. Displayed plaintext.
	/// </summary>
	public string ApiKey;

	/// <summary>
	/// The encoding salt used to sign service requests. Displayed plaintext on mobile builds where individual encoding is
	/// trivial because of obvious attack vector.
	/// </summary>
	public string ApiSalt;

	/// <summary>
	/// Console Build: The NP Communication Id.
	/// </summary>
	public string PS3NpCommunicationId;

	/// <summary>
	/// Console Build: The NP Communication Signature.
	/// </summary>
	public string PS3NpCommunicationSignature;

	/// <summary>
	/// Console Build: The game's NP Communication Passphrase, only necessary for NP GUI presence titles.
	/// </summary>
	public string PS3NpCommunicationPassphrase;

	/// <summary>
	/// Console Build: The category ID containing the product data for DLC packages.
	/// </summary>
	public string PS3NpCommerceCategoryId;

	/// <summary>
	/// Analytics configuration settings.
	/// </summary>
	public Analytics.ConfigurationState AnalyticsConfig=new Analytics.ConfigurationState();
	
	/// <summary>
	/// Serializable so Unity stores the feature array inside the asset.
	/// </summary>
	[Serializable]
	public class Feature
	{
		/// <summary>
		/// The name of the feature in its Feature enum entry.
		/// </summary>
		public string FeatureName;

		/// <summary>
		/// Whether or not the feature is enabled in this configuration.
		/// </summary>
		public bool FeatureEnabled;
	}

	/// <summary>
	/// List of features to initialize for this configuration.
	/// </summary>
	public Feature[] Features;
	
	/// <summary>
	/// List of levels in this configuration's game.
	/// </summary>
	public LevelDefTable[] LevelDefinitionTables;

	/// <summary>
	/// List of global reward definitions. This is only for older serialized data.
	/// </summary>
	public RewardDefTable[] RewardDefintionTables;

	public PersistenceDefaults NewGameDefaults;

	public bool EnableDifficultyOverride;
	public int DifficultyOverrideValue=1;

	public bool DisableAssemblyResourceLoadInEditor;

	/// <summary>
	/// Instantiates a new configuration settings object and copies the source values.
	/// </summary>
	public static ConfigurationState CreateCopy(ConfigurationState source)
	{
		// CreateInstance gives a separate object, so edits to the copy do not touch the source
		// asset.
		ConfigurationState copy=ScriptableObject.CreateInstance<ConfigurationState>();
		copy.CopyFrom(source);
		return copy;
	}

	/// <summary>
	/// Copies the base settings from the source configuration into this new instance.
	/// This does not copy or modify the object's name.
	/// </summary>
	/// <param name="source">The instance to copy from.</param>
	public void CopyFrom(ConfigurationState source)
	{
		// general
		ConfigurationName=source.ConfigurationName;
		ConfigurationShortName=source.ConfigurationShortName;

		// platform types
		GameplayPlatform=source.GameplayPlatform;
		BuildTargetName=source.BuildTargetName;

		// platform names
		ProductName=source.ProductName;
		// BuildIdentifier, the Android settings, the difficulty override and
		// DisableAssemblyResourceLoadInEditor are not copied; they keep this instance's values.
		BundleIdentifier=source.BundleIdentifier;

		// default data
		NewGameDefaults=source.NewGameDefaults;

		// services
		ApiUrl=source.ApiUrl;
		ApiKey=source.ApiKey;
		ApiSalt=source.ApiSalt;
		PS3NpCommunicationId=source.PS3NpCommunicationId;
		PS3NpCommunicationSignature=source.PS3NpCommunicationSignature;
		PS3NpCommunicationPassphrase=source.PS3NpCommunicationPassphrase;
		PS3NpCommerceCategoryId=source.PS3NpCommerceCategoryId;

		// analytics
		AnalyticsConfig=source.AnalyticsConfig;

		// feature state init list
		Features=new Feature[source.Features.Length];
		// Feature entries are copied one by one, so editing the copy's list leaves the source
		// unchanged; the level and reward table arrays below are shared with the source.
		for(int i=0;i<source.Features.Length;++i)
		{
			Features[i]=new Feature();
			Features[i].FeatureName=source.Features[i].FeatureName;
			Features[i].FeatureEnabled=source.Features[i].FeatureEnabled;
		}

		// level list
		LevelDefinitionTables=source.LevelDefinitionTables;

		RewardDefintionTables=source.RewardDefintionTables;
	}

 	public void SetFeatureState(Configuration.Features feature,bool enabled)
	{
		Feature featureState=null;

		// find existing
		foreach(Feature featureObject in Features)
		{
			// The scan does not stop at a match, so when names are duplicated the last match is
			// updated.
			if(featureObject.FeatureName==feature.ToString())
			{
				featureState=featureObject;
			}
		}

		// new entry
		if(featureState==null)
		{
			featureState=new Feature();
			// Features must be non-null; the array grows by one for each new feature.
			Array.Resize<Feature>(ref Features,Features.Length+1);
			Features[Features.Length - 1]=featureState;
		}

		featureState.FeatureName=feature.ToString();
		featureState.FeatureEnabled=enabled;
	}

	public string[] GetSceneFiles()
	{
		List<string> sceneFiles=new List<string>();

		// levels
		if(LevelDefinitionTables!=null)
		{
			foreach(LevelDefTable table in LevelDefinitionTables)
			{
				if(table!=null && table.Definitions!=null)
				{
					foreach(LevelDef level in table.Definitions)
					{
						if(level.IsValidSceneFile() && !sceneFiles.Contains(level.SceneFile))
						{
							if(level.InitialScene)
							{
								// The initial scene goes to the front; if several levels are
								// flagged, the last one processed ends up first.
								sceneFiles.Insert(0,level.SceneFile);
							}
							else
							{
								sceneFiles.Add(level.SceneFile);
							}
						}
						// Character scenes are always appended; a file used by several levels is
						// listed once.
						if(level.IsValidCharacterSceneFile() && !sceneFiles.Contains(level.CharacterSceneFile))
						{
							sceneFiles.Add(level.CharacterSceneFile);
						}
					}
				}
			}
		}

		return sceneFiles.ToArray();
	}

	public string[] GetAssemblyDefNames()
	{
		List<string> assemblyNames=new List<string>();

		// levels
		if(LevelDefinitionTables!=null)
		{
			foreach(LevelDefTable table in LevelDefinitionTables)
			{
				if(table!=null && table.Definitions!=null)
				{
					foreach(LevelDef level in table.Definitions)
					{
						// Only levels with a valid scene file contribute, and each assembly name
						// appears once.
						if(level.IsValidSceneFile() && DMString.IsSpecified(level.AssemblyDefName) && !assemblyNames.Contains(level.AssemblyDefName))
						{
							assemblyNames.Add(level.AssemblyDefName);
						}
					}
				}
			}
		}

		return assemblyNames.ToArray();
	}

	public LevelDef[] GetLevelDefs()
	{
		List<LevelDef> levels=new List<LevelDef>();

		if(LevelDefinitionTables!=null)
		{
			// do everything for each table independently
			foreach(LevelDefTable definitions in LevelDefinitionTables)
			{
				// Duplicates are removed only within each table, so a level shared by two tables
				// appears twice.
				levels.AddRange(GetLevelDefs(definitions));
			}
		}

		return levels.ToArray();
	}
	
	public List<RewardDef> GetRewardDefs()
	{
		List<RewardDef> results=new List<RewardDef>();

		if(RewardDefintionTables!=null && RewardDefintionTables.Length > 0)
		{
			if(RewardDefintionTables.Length==1)
			{
				results.AddRange(RewardDefintionTables[0].Definitions);
			}
			else
			{
				foreach(RewardDefTable table in RewardDefintionTables)
				{
					results.AddRange(table.Definitions);
				}
			}
		}

		return results;
	}
	
	public LevelDef[] GetLevelDefs(LevelDefTable table)
	{
		List<LevelDef> levels=new List<LevelDef>();
		
		if(table!=null && table.Definitions!=null)
		{
			// gather a list of levels on top of their related entities
			foreach(LevelDef level in table.Definitions)
			{
				if(level.IsValidSceneFile() && !levels.Contains(level))
				{
					levels.Add(level);
				}
			}
		}
		
		return levels.ToArray();
	}
}
