using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Object = UnityEngine.Object;

/// <summary>
/// Plain class, not a component. The owner must call Update every frame to move loading forward. It
/// holds the shared bundle and one assembly bundle at a time.
/// </summary>
public class AssemblyBundleLoader
{
	public enum Phases
	{
		Idle = 0,

		SharedLoading,    // Finding and downloading manifest/table
		SharedDone,       // No errors, but there may be null asset references.

		AssemblyLoading,
		AssemblyDone,
	}

	// Maps the Application.platform to its platform name used in
	// the AssetBundle naming/manifesting.
	private static Dictionary<RuntimePlatform, String> mPlatformMap = new Dictionary<RuntimePlatform, string>()
	{
		{RuntimePlatform.Android, "Android"},

		{RuntimePlatform.IPhonePlayer, "iPhone"},

		{RuntimePlatform.PS3, "PS3"},

		{RuntimePlatform.OSXPlayer, "StandaloneOSXIntel"},
		{RuntimePlatform.OSXEditor, "StandaloneOSXIntel"},
	};

	// Shared/common bundle content is a special exception,
	// it's separated for us because the engine doesn't
	// support cross-bundle dependencies, but since the built-
	// in shaders use an explicit path certain assets will appear
	// and need to go in all bundles.
	private const string kCommonBundleName = "Shared";


	public Phases Phase { get; private set; }
	public BakedAssemblyDefTable ActiveAssemblyDefTable { get; private set; }
	public BakedAssemblyDef ActiveAssemblyDef { get; private set; }

	public bool IsIdle
	{
		// Done phases also count as idle, so a new load can start after a finished one without
		// Reset.
		get { return Phase == Phases.Idle || IsDone; }
	}
	public bool IsLoading
	{
		get { return Phase == Phases.SharedLoading ||
				Phase == Phases.AssemblyLoading; }
	}
	public bool IsDone
	{
		get { return Phase == Phases.SharedDone ||
				Phase == Phases.AssemblyDone; }
	}

	private AssetBundle mSharedBundle;
	private AssemblyBundleTable mSharedTable;
	private AssetBundle mBundle;
	private AssetBundleRequest mBundleRequest;
	private GameObject mBundleBakedPrefab;

	// Loaded and ready to instatiate, otherwise null.
	// If you've just won the assembly you *could* destroy it after instantiation to save memory.
	public GameObject Prefab { get { return mBundleBakedPrefab; } }

	public void Reset()
	{
		// Reset only acts in a Done phase; while loading it just logs. Unload(false) frees the
		// bundle but keeps assets already loaded from it.
		if (IsDone)
		{
			ActiveAssemblyDefTable = null;
			ActiveAssemblyDef = null;

			if (mBundle != null)
			{
				mBundle.Unload(false);
			}
			if (mSharedBundle != null)
			{
				mSharedBundle.Unload(false);
			}
			mSharedTable = null;
			Phase = Phases.Idle;
		}
		else if (Phase != Phases.Idle)
		{
			DMDebug.LogError("AssemblyBundleLoader: Can't reset while loading is active.");
		}
	}

	public bool LoadSharedBundle(BakedAssemblyDefTable table)
	{
		if (!IsIdle)
		{
			DMDebug.LogError("Can't load shared bundle {0} while loading is active.", table.name);
			return false;
		}

		Phase = Phases.SharedLoading;

		ActiveAssemblyDefTable = table;
		ActiveAssemblyDef = null;

		if (mSharedBundle != null)
		{
			mSharedBundle.Unload(false);
			mSharedBundle = null;
		}
		mSharedTable = null;

		bool success = true;
		string path = GetBundlePath(table, kCommonBundleName);


		if (path != null)
		{
			DMDebug.Log("Loading common bundle from {0}.", path);
			mSharedBundle = AssetBundle.CreateFromFile(path);
			if (mSharedBundle != null)
			{
				// The table loads asynchronously under the fixed name "table". UpdateSharedLoading
				// polls the request until it finishes.
				mBundleRequest = mSharedBundle.LoadAsync("table", typeof(AssemblyBundleTable));
				if (mBundleRequest == null)
				{
					DMDebug.LogError("Failed to load Common bundle table from bundle {0}.", path);
					success = false;
				}
			}
			else
			{
				DMDebug.LogError("Failed to load bundle at {0}.", path);
				success = false;
			}
		}
		else
		{
			success = false;
		}

		if (!success)
		{
			// Failed loads end as done with no table, so Reset and new loads still work.
			mBundleRequest = null;
			Phase = Phases.SharedDone;
		}

		return success;
	}

	public bool LoadAssemblyBundle(BakedAssemblyDef definition, BakedAssemblyDefTable table)
	{
		// An assembly must come from the same table as the one already active. A null active table
		// accepts any table.
		if (ActiveAssemblyDefTable != null && ActiveAssemblyDefTable != table)
		{
			DMDebug.LogError("Trying to load assembly {0} from new table. Current table: {1} New Table {2}.",
							 definition, ActiveAssemblyDefTable.name, table.name);
			return false;
		}

		if (!IsIdle)
		{
			DMDebug.LogError("Can't load assembly bundle {0} from table {1} while loading is active.", definition.Identifier, table.name);
			return false;
		}

		Phase = Phases.AssemblyLoading;

		ActiveAssemblyDefTable = table;
		ActiveAssemblyDef = definition;
		// Cleared so Prefab stays null until the new request completes.
		mBundleBakedPrefab = null;

		if (mBundle != null)
		{
			mBundle.Unload(false);
			mBundle = null;
		}
		
		bool success = true;
		// Bundle file and asset share the prefab's file name without extension. For example,
		// "Rooms/Lab01.prefab" gives "Lab01" for both.
		string assetName = Path.GetFileNameWithoutExtension(definition.BakedPrefabPath);
		string path = GetBundlePath(table, assetName);

		
		if (path != null)
		{
			DMDebug.Log("Loading assembly {0} from {1}.", assetName, path);
			mBundle = AssetBundle.CreateFromFile(path);
			if (mBundle != null)
			{
                mBundleRequest = mBundle.LoadAsync(assetName, typeof(GameObject));
				if (mBundleRequest == null)
				{
					DMDebug.LogError("Failed to load assembly {0} from bundle {1}.", assetName, path);
					success = false;
				}
			}
			else
			{
				DMDebug.LogError("Failed to load bundle at {0}.", path);
				success = false;
			}
		}
		else
		{
			success = false;
		}

		if (!success)
		{
			// Failed loads end as done with a null Prefab, so Reset and new loads still work.
			mBundleRequest = null;
			Phase = Phases.AssemblyDone;
		}

		return success;
	}
	
	public void Update()
	{
		switch (Phase)
		{
			case Phases.SharedLoading:
				UpdateSharedLoading();
				break;
			case Phases.AssemblyLoading:
				UpdateAssemblyLoading();
				break;

			case Phases.Idle:
			case Phases.SharedDone:
			case Phases.AssemblyDone:
				break;
		}
	}

	private void UpdateSharedLoading()
	{
		// SharedDone is set once the request finishes, even when the asset is not a table. In that
		// case the error is logged and mSharedTable stays null.
		if (mBundleRequest != null && mSharedTable == null)
		{
			if (mBundleRequest.isDone)
			{
				Object asset = mBundleRequest.asset;
				mSharedTable = asset as AssemblyBundleTable;
				if (mSharedTable != null)
				{
					DMDebug.Log("Loaded shared table with {0} assets.", mSharedTable.Assets.Length);
					Phase = Phases.SharedDone;
				}
				else
				{
					Phase = Phases.SharedDone;
					DMDebug.LogError("Failed to load shared asset table for assembly def table {0}.",
									 ActiveAssemblyDefTable != null ? ActiveAssemblyDefTable.name : "<null>");
				}
			}
		}
		else if (mSharedTable != null)
		{
			if (mBundleRequest == null || mBundleRequest.isDone)
			{
				if (mBundleRequest != null)
				{
					DMDebug.Log("Loaded shared asset {0}.", mBundleRequest.asset.name);
				}
			}
		}
	}

	private void UpdateAssemblyLoading()
	{
		if (mBundleRequest != null && mBundleRequest.isDone)
		{
			// Done even if the asset is not a GameObject, in which case Prefab stays null.
			Phase = Phases.AssemblyDone;
			mBundleBakedPrefab = mBundleRequest.asset as GameObject;
			mBundleRequest = null;
		}
	}

	// Get content path for the named asset bundle of the given table
	// on the current platform, or null if the platform is unknown.
	private string GetBundlePath(BakedAssemblyDefTable table, string bundleName)
	{
		string platformName;
		string fullBundlePath = null;
		string tableName = Path.GetFileNameWithoutExtension(table.name);
		// Unlisted platforms give null here, which makes both load calls return false. Otherwise
		// the path is streamingAssets/Assemblies/Android/<table>/Lab01.
		if (mPlatformMap.TryGetValue(Application.platform, out platformName))
		{
			fullBundlePath = DMPath.Combine(Application.streamingAssetsPath, "Assemblies",
			                                platformName, tableName, bundleName);
		}
		else
		{
			DMDebug.LogError("Platform {0} missing from platform map.", Application.platform);
		}

		return fullBundlePath;
	}
}
