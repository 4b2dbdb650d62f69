using System;
using UnityEngine;

/// <summary>
/// Script executed by the game's first scene to configure platform-specific and build-specific features.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Configuration/Configuration")]
public class Configuration : MonoBehaviour
{
	public enum GameplayPlatforms
	{
		Undefined,
		Playstation,
		Mobile
	}

	public enum BuildTargets
	{
		Undefined,
		PS3,
		PSVita,
		iOS,
		Android,
		PS4
	}

	public enum Features
	{
		Invalid,
		AimStick,
		DualAimStick,
		SwipeMovement,
		AutoCrouch,
		DiagonalSwipes,
		DelayAimExit,
		Watermark,
		Framerate,
		PlayMakerGUI,
		PresentationMode,
		DebugMenu,
		ThreatLevelLowering,
		ThreatLevelLimitedDeath,
		AlwaysAutoReload,
		ManualStickAiming,
		DirectionChangeWhileAiming,
		BlindAim,
		SnapTargetAim,
		DisableHelpDialogs,
		MovingAim,
		SwipeReversal,
		LargestAssemblies,
		DisableSenses,
		SwapMenuAdvanceButton,
		SplitExtensionPackage
	}

	/// <summary>
	/// The current gameplay platform for this build, which may differ from the platform for 
	/// internal logic also known as BuildTarget.
	/// </summary>
	public GameplayPlatforms CurrentGameplayPlatform { get; private set; }
	/// <summary>
	/// The current build target name for this build, which should be used for internal logic 
	/// purposes such as specialized library calls or webservice access.
	/// </summary>
	public BuildTargets CurrentBuildTarget { get; private set; }

	public static Configuration Instance { get; private set; }

	public ConfigurationState InitialState = null;

	/// <summary>
	/// One entry per Features value in enum order, indexed by (int)Features; these defaults hold
	/// until a configuration state overrides them.
	/// </summary>
	private bool[] mFeatureEnabled=new bool[]
	{
		false,	// Invalid
		true,	// AimStick
		true,	// DualAimStick
		true,	// SwipeMovement
		true,	// AutoCrouch
		true,	// DiagonalSwipes
		false,	// DelayAimExit
		false,	// Watermark
		false,	// Framerate
		false,	// PlayMakerGUI
		false,	// PresentationMode
		true,	// DebugMenu
		false,	// ThreatLevelLowering
		false,	// ThreatLevelLimitedDeath
		true,	// AlwaysAutoReload
		false,	// ManualStickAiming
		true,	// DirectionChangeWhileAiming
		true,	// BlindAim
		false,	// SnapTargetAim
		false,	// DisableHelpDialogs
		true,	// MovingAim
		true,	// SwipeReversal
		false,	// LargestAssemblies
		false,	// DisableSenses
		false,	// SwapMenuAdvanceButton
		false	// SplitExtensionPackage
	};

	/// <summary>
	/// Covers only the first twelve features; Awake pads the rest with empty rows so any feature
	/// can index it.
	/// </summary>
	private Features[][] mFeatureExclusive=new Features[][]
	{
		new Features[]
		{
		},	// Invalid
		new Features[]
		{
		},	// AimStick
		new Features[]
		{
		},	// DualAimStick
		new Features[]
		{
		},	// SwipeMovement
		new Features[]
		{
		},	// AutoCrouch
		new Features[]
		{
		},	// DiagonalSwipes
		new Features[]
		{
		},	// DelayAimExit
		new Features[]
		{
		},	// Watermark
		new Features[]
		{
		},	// Framerate
		new Features[]
		{
		},	// PlayMakerGUI
		new Features[]
		{
		},	// PresentationMode
		new Features[]
		{
		},	// DebugMenu
	};

	/// <summary>
	/// Each row lists the features forced on when that feature is enabled; enabling DualAimStick
	/// also enables AimStick.
	/// </summary>
	private Features[][] mFeatureDependent=new Features[][]
	{
		new Features[]
		{
		},	// Invalid
		new Features[]
		{
		},	// AimStick
		new Features[]
		{
			Features.AimStick,
		},	// DualAimStick
		new Features[]
		{
		},	// SwipeMovement
		new Features[]
		{
		},	// AutoCrouch
		new Features[]
		{
			Features.SwipeMovement,
		},	// DiagonalSwipes
		new Features[]
		{
			Features.AimStick,
		},	// DelayAimExit
		new Features[]
		{
		},	// Watermark
		new Features[]
		{
		},	// Framerate
		new Features[]
		{
		},	// PlayMakerGUI
		new Features[]
		{
		},	// PresentationMode
		new Features[]
		{
		},	// DebugMenu
	};

	public static bool IsEnabled(Features f)
	{
		// Returns false until Awake sets Instance, whatever the defaults say.
		return Instance!=null && Instance.mFeatureEnabled[(int)f];
	}

	/// <summary>
	/// Requires Instance. Exclusions and dependencies apply only when enabling and only one level
	/// deep, so disabling AimStick leaves DualAimStick on.
	/// </summary>
	public static void SetEnabled(Features f,bool enabled)
	{
		if(f!=Features.Invalid)
		{
			Instance.mFeatureEnabled[(int)f]=enabled;

			if(enabled)
			{
				// disable exclusive features
				foreach(Features feature in Instance.mFeatureExclusive[(int)f])
				{
					Instance.mFeatureEnabled[(int)feature]=false;
				}

				// enable dependent features
				foreach(Features feature in Instance.mFeatureDependent[(int)f])
				{
					Instance.mFeatureEnabled[(int)feature]=true;
				}
			}
		}
	}

	/// <summary>
	/// Array index equals the enum value only while Features keeps default numbering;
	/// ValidateFeatureName casts the index back to Features.
	/// </summary>
	private string[] mFeatureNames=Enum.GetNames(typeof(Features));
	private GameplayPlatforms[] mGameplayPlatforms=(GameplayPlatforms[])Enum.GetValues(typeof(GameplayPlatforms));
	private BuildTargets[] mBuildTargets=(BuildTargets[])Enum.GetValues(typeof(BuildTargets));
	private bool mAddedDefinitions;

	/// <summary>
	/// Add the game's level definitions if configuration's Initial State specifies any.
	/// </summary>
	public void AddDefinitions()
	{
		if(!mAddedDefinitions)
		{
			if(InitialState != null && InitialState.LevelDefinitionTables != null && DefinitionManager.Instance!=null)
			{
				// Set only once tables are actually added, so a call made before DefinitionManager
				// exists can succeed later.
				mAddedDefinitions=true;

				foreach(LevelDefTable table in InitialState.LevelDefinitionTables)
				{
					DefinitionManager.Instance.AddTable(table);
				}
			}
		}
	}

	/// <summary>
	/// Unity component entry point.
	/// </summary>
	public void Awake()
	{
		if(Instance==null)
		{
			Instance=this;

			if(Application.isPlaying)
			{
				// Detached first because DontDestroyOnLoad applies to root objects.
				transform.parent=null;
				DontDestroyOnLoad(gameObject);
			}

			// resize features in case more were added
			int numFeatures=Enum.GetValues(typeof(Features)).Length;

			// feature enabled list
			if(mFeatureEnabled.Length!=numFeatures)
			{
				// Features added to the enum beyond this table default to false.
				bool[] oldfeatures=mFeatureEnabled;
				mFeatureEnabled=new bool[numFeatures];
				
				// preserve old values anyway
				Array.Copy(oldfeatures,mFeatureEnabled,oldfeatures.Length);
			}
			
			// feature exclusive list
			if(mFeatureExclusive.Length!=numFeatures)
			{
				// copy
				Features[][] oldexclusive=mFeatureExclusive;
				mFeatureExclusive=new Features[numFeatures][];
				
				// copy
				Array.Copy(oldexclusive,mFeatureExclusive,oldexclusive.Length);

				// init remaining
				for(int i=oldexclusive.Length;i<numFeatures;++i)
				{
					// Empty rows let SetEnabled iterate any feature without null checks.
					mFeatureExclusive[i]=new Features[]{};
				}
			}
			
			// feature dependent list
			if(mFeatureDependent.Length!=numFeatures)
			{
				// copy
				Features[][] olddependent=mFeatureDependent;
				mFeatureDependent=new Features[numFeatures][];
				
				// copy
				Array.Copy(olddependent,mFeatureDependent,olddependent.Length);

				// init remaining
				for(int i=olddependent.Length;i<numFeatures;++i)
				{
					mFeatureDependent[i]=new Features[]{};
				}
			}

			ConfigurationTerritories territory=ConfigurationTerritory.Territory;
			
			// Applied before InitialState, so an SCEJ build swaps the menu buttons unless the
			// state's feature list sets SwapMenuAdvanceButton itself.
			if(territory==ConfigurationTerritories.SCEJ)
			{
				// alt menu advance / back scheme
				SetEnabled(Features.SwapMenuAdvanceButton,true);
			}
		}
		else
		{
			// already awake
			if(Application.isPlaying)
			{
				// A duplicate from a later scene load is destroyed so only the first instance
				// persists.
				Destroy(gameObject);
			}

			return;
		}

		if(Instance.InitialState!=null)
		{
			ApplyState(Instance.InitialState);

			Debug.Log(string.Format("Configuration: {0} - {1}",InitialState.ConfigurationName,InitialState.ConfigurationShortName));

			// show as on/off
			Debug.Log(string.Format("Analytics Enabled: {0}",InitialState.AnalyticsConfig.IsAnalyticsEnabled));

			// do featurestate initializations
			ActivateFeatures();
		}
		else
		{
			Debug.LogError("Configuration: Missing Initial State.");
		}
	}

	public void Start()
	{
	}

	/// <summary>
	/// Unity component disable handler. This script is a singleton and should never be
	/// disabled however it must reset the singleton reference when Unity reloads scripts
	/// since it has no way of ensuring that the script re-runs, which will result in null
	/// references ('Instance == null') for any other objects that rely on it.
	/// </summary>
	public void OnDisable()
	{
		if(Instance == this)
		{
			Instance=null;
		}
	}

	public void OnLevelWasLoaded(int levelIndex)
	{
		// Runs on every loaded scene so PlayMakerGUI objects placed in new scenes are removed too.
		ActivateFeatures();
	}

	private void ApplyState(ConfigurationState state)
	{
		// verify gameplay platform
		CurrentGameplayPlatform=ValidateGameplayPlatform(state.GameplayPlatform);
		if(CurrentGameplayPlatform==GameplayPlatforms.Undefined)
		{
			DMDebug.LogWarning("Configuration: Undefined gameplay platform: '{0}'.",state.GameplayPlatform);
		}

		// verify build target
		CurrentBuildTarget=ValidateBuildTarget(state.BuildTargetName);
		if(CurrentBuildTarget==BuildTargets.Undefined)
		{
			DMDebug.LogWarning("Configuration: Undefined build target name: '{0}'.",state.BuildTargetName);
		}

		// verify feature list
		foreach(ConfigurationState.Feature feature in state.Features)
		{
			// verify name
			Features f=ValidateFeatureName(feature.FeatureName);
			// Unknown names are logged and skipped. Entries apply in list order, so a later entry
			// wins, and enabling a feature can switch on a dependency that an earlier entry turned
			// off.
			if(f!=Features.Invalid)
			{
				SetEnabled(f,feature.FeatureEnabled);
			}
			else
			{
				Debug.LogError("Configuration: Unrecognized feature initializer "+feature.FeatureName);
			}
		}
	}
	
	private Features ValidateFeatureName(string featureName)
	{
		// remove sane whitespace padding
		featureName=featureName.Trim();
		
		// Exact, case-sensitive match after trimming; " AimStick " matches, "aimstick" does not.
		for(int i=0;i<mFeatureNames.Length;++i)
		{
			if(mFeatureNames[i]==featureName)
			{
				return (Features)i;
			}
		}
		
		return Features.Invalid;
	}

	private GameplayPlatforms ValidateGameplayPlatform(GameplayPlatforms platformName)
	{
		// Out-of-range values fall through to Undefined.
		for(int i=0;i<mGameplayPlatforms.Length;++i)
		{
			if(mGameplayPlatforms[i]==platformName)
			{
				return (GameplayPlatforms)i;
			}
		}
		
		return GameplayPlatforms.Undefined;
	}

	private BuildTargets ValidateBuildTarget(BuildTargets target)
	{
		for(int i=0;i<mBuildTargets.Length;++i)
		{
			if(mBuildTargets[i]==target)
			{
				return (BuildTargets)i;
			}
		}

		return BuildTargets.Undefined;
	}

	// scene initializations based on feature states
	private void ActivateFeatures()
	{
		// remove playmaker
		if(!IsEnabled(Features.PlayMakerGUI))
		{
			// FindObjectsOfType returns only active objects, so inactive PlayMakerGUI objects
			// survive.
			PlayMakerGUI[] playmakerList=(PlayMakerGUI[])FindObjectsOfType(typeof(PlayMakerGUI));
			foreach(PlayMakerGUI gui in playmakerList)
			{
				Destroy(gui.gameObject);
			}
		}

		// load ALL the assemblies to increase accuracy of full game support. nothing is really 
		// going to be able to absolutely guarantee that they've actually completely unloaded 
		// though, so this cannot be marked as explicit support.
		// note that this can gobble a lot of memory too.
		if(IsEnabled(Features.LargestAssemblies))
		{
			// The flag is only ever set to true; disabling the feature later does not clear it.
			ProceduralLevelManager.AlwaysSelectLargestAssemblies=true;
		}
	}
}
