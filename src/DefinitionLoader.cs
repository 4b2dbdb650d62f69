using UnityEngine;

/// <summary>
/// Adds a level's definition tables to the DefinitionManager when the level starts, and takes
/// them out again when the loader is destroyed, unless LoadPermanently is set.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Definitions/Definition Loader")]
public class DefinitionLoader : MonoBehaviour
{
	public DefinitionTable[] Tables;

	/// <summary>
	/// Keeps the tables registered after the loader is gone.
	/// </summary>
	public bool LoadPermanently;

	protected bool mInitialized;

	/// <summary>
	/// Start runs after every Awake, so the DefinitionManager service is registered by then.
	/// </summary>
	public void Start()
	{
		Init();
	}

	public void OnDestroy()
	{
		Deinit();
	}

	/// <summary>
	/// Registers the tables that are not loaded yet. Without a DefinitionManager nothing is done
	/// and a later call tries again.
	/// </summary>
	public virtual void Init()
	{
		if (mInitialized || DefinitionManager.Instance == null)
		{
			return;
		}
		if (Tables != null)
		{
			foreach (DefinitionTable table in Tables)
			{
				if (table != null && !DefinitionManager.Instance.IsTableLoaded(table))
				{
					DefinitionManager.Instance.AddTable(table);
				}
			}
		}
		mInitialized = true;
	}

	public virtual void Deinit()
	{
		if (!mInitialized)
		{
			return;
		}
		if (!LoadPermanently && Tables != null && DefinitionManager.Instance != null)
		{
			foreach (DefinitionTable table in Tables)
			{
				if (table != null)
				{
					DefinitionManager.Instance.RemoveTable(table);
				}
			}
		}
		mInitialized = false;
	}
}
