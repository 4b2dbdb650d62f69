/*
 * Loads baked assemblies by additively loading each one's baked level, collecting the prefabs
 * referenced there, and instantiating each prefab's children under a new root at the requested
 * location, one child per step. Callers queue work with AddAssembly, run Update as a coroutine on
 * a host MonoBehaviour, and poll HasAssemblyCompleted, GetLoadProgress and
 * GetLoadStatusDescription. An assembly moves from m_assembliesToLoad to m_currentlyLoading, then
 * to m_assembliesToInstantiate once its prefab is known, and finally to m_assembliesCompleted when
 * all its children are processed. After every assembly level has loaded, the current level's
 * character scene is loaded, or every character asset level if there is none, before loading
 * counts as complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal class ResourcesAssetLoader : ProceduralAssetLoader
{
	/// <summary>
	/// Holds one queued request. lastChildInstantiated records how far through the prefab's
	/// children instantiation has got, so the work can resume over several frames.
	/// </summary>
	private class RequiredAssembly
	{
		public BakedAssemblyDef bakeDef;

		public BakedAssemblyDef.DesignVariant variant;

		public Vector3 location;

		public GameObject root;

		/// <summary>
		/// Holds the size of the load queue at the moment of AddAssembly, e.g. 0, 1 and 2 for three
		/// adds made before loading starts.
		/// </summary>
		public int index;

		public int lastChildInstantiated;
	}

	private const int INSTANTIATE_FRAME_DELAY = 1;

	private bool USE_LEVELS_IN_EDITOR;

	/// <summary>
	/// When set, instantiation waits until every level load has finished; otherwise it interleaves
	/// with loading.
	/// </summary>
	private bool SYNCHRONOUS_LOADING;

	private DateTime m_startLoadTime;

	/// <summary>
	/// Counted down on each instantiation check and reset to 1 after a step runs. Starting from 0,
	/// this lets steps run on every other check.
	/// </summary>
	private int m_instantiateFrameDelay;

	private Queue<ResourcesAssetLoader.RequiredAssembly> m_assembliesToLoad;

	private Queue<ResourcesAssetLoader.RequiredAssembly> m_assembliesToInstantiate;

	private AsyncOperation m_asyncLevelLoad;

	/// <summary>
	/// Maps a baked identifier to its prefab. Entries are found in loaded levels by finishAsyncLoad
	/// and destroyed by removeAssemblyPrefab once no queued assembly still needs them.
	/// </summary>
	private Dictionary<string, GameObject> m_assemblyPrefabs;

	private List<ResourcesAssetLoader.RequiredAssembly> m_assembliesCompleted;

	private bool mIsUpdating;

	/// <summary>
	/// The assembly whose level is being loaded; only one is loaded at a time.
	/// </summary>
	private ResourcesAssetLoader.RequiredAssembly m_currentlyLoading;

	/// <summary>
	/// Counts how many entries of m_assembliesCompleted have already been reported by
	/// HasAssemblyCompleted.
	/// </summary>
	private int m_numAssembliesCompleted;

	/// <summary>
	/// Set once the character scene stage has finished or been given up; IsLoadComplete waits for
	/// it.
	/// </summary>
	private bool m_characterLevelLoaded;

	private AssemblyDefTable m_rawTable;

	private BakedAssemblyDefTable m_bakedTable;

	public ResourcesAssetLoader(AssemblyDefTable definitions, BakedAssemblyDefTable bakedDefinitions)
	{
		this.m_assemblyPrefabs = new Dictionary<string, GameObject>();
		this.m_assembliesToLoad = new Queue<ResourcesAssetLoader.RequiredAssembly>();
		this.m_assembliesToInstantiate = new Queue<ResourcesAssetLoader.RequiredAssembly>();
		this.m_assembliesCompleted = new List<ResourcesAssetLoader.RequiredAssembly>();
		this.m_rawTable = definitions;
		this.m_bakedTable = bakedDefinitions;
	}

	~ResourcesAssetLoader()
	{
		this.m_assemblyPrefabs.Clear();
	}

	/// <summary>
	/// Resolves the baked definition and variant immediately, but nothing is loaded until Update
	/// runs.
	/// </summary>
	public void AddAssembly(string bakedIdentifier, string variantName, Vector3 location)
	{
		BakedAssemblyDef bakedAssemblyDef = this.m_bakedTable.LookupDefinition(bakedIdentifier);
		BakedAssemblyDef.DesignVariant variant = bakedAssemblyDef.FindVariant(variantName);
		ResourcesAssetLoader.RequiredAssembly requiredAssembly = new ResourcesAssetLoader.RequiredAssembly();
		requiredAssembly.bakeDef = bakedAssemblyDef;
		requiredAssembly.variant = variant;
		requiredAssembly.location = location;
		requiredAssembly.index = this.m_assembliesToLoad.Count;
		this.m_assembliesToLoad.Enqueue(requiredAssembly);
	}

	public bool IsUpdating()
	{
		return this.mIsUpdating;
	}

	/// <summary>
	/// On each pass, after end of frame, it advances interleaved instantiation, checks the current
	/// level load, and then either runs synchronous instantiation, starts the next level load, or
	/// works on the character scene. The loop exits only when IsLoadComplete is true, which also
	/// requires every completion to have been read through HasAssemblyCompleted, so this coroutine
	/// keeps running until the caller drains them.
	/// </summary>
	public IEnumerator Update(MonoBehaviour coroutineHost)
	{
		this.mIsUpdating = true;
		while (!this.IsLoadComplete())
		{
			yield return new WaitForEndOfFrame();
			if (!this.SYNCHRONOUS_LOADING)
			{
				// Peek is used instead of Dequeue so the assembly stays at the head of the queue
				// until its last child is processed, letting partial work resume on the next step.
				if (this.m_instantiateFrameDelay-- <= 0 && this.m_assembliesToInstantiate.Count > 0)
				{
					yield return new WaitForEndOfFrame();
					this.m_instantiateFrameDelay = 1;
					ResourcesAssetLoader.RequiredAssembly toLoad = this.m_assembliesToInstantiate.Peek();
					yield return coroutineHost.StartCoroutine(this.partiallyInstantiateAssembly(toLoad));
					// An assembly is finished when no prefab exists for it or when its child index
					// has passed every child of the prefab.
					if (!this.m_assemblyPrefabs.ContainsKey(toLoad.bakeDef.Identifier) || toLoad.lastChildInstantiated == this.m_assemblyPrefabs[toLoad.bakeDef.Identifier].transform.childCount)
					{
						this.m_assembliesCompleted.Add(this.m_assembliesToInstantiate.Dequeue());
						this.removeAssemblyPrefab(toLoad);
					}
				}
			}
			if (this.m_currentlyLoading != null)
			{
				// A current assembly with no async load pending is cleared on the next pass with a
				// completion log. This covers a finished load, a prefab that was already cached,
				// and a level load that never started.
				if (this.m_asyncLevelLoad != null)
				{
					if (this.m_asyncLevelLoad.isDone)
					{
						this.m_asyncLevelLoad = null;
						this.finishAsyncLoad();
					}
				}
				else
				{
					global::DMDebug.Log("Completed load of {0} at frame {1}, assets took {2:F1}s", new object[]
					{
						this.m_currentlyLoading.bakeDef.Identifier,
						Time.frameCount,
						DateTime.Now.Subtract(this.m_startLoadTime).TotalSeconds
					});
					this.m_currentlyLoading = null;
				}
			}
			// In synchronous mode, instantiation starts only after the load queue is empty and no
			// level is loading.
			if (this.SYNCHRONOUS_LOADING && this.m_assembliesToInstantiate.Count > 0 && this.m_assembliesToLoad.Count == 0 && this.m_currentlyLoading == null)
			{
				yield return new WaitForEndOfFrame();
				if (this.m_instantiateFrameDelay-- <= 0)
				{
					this.m_instantiateFrameDelay = 1;
					ResourcesAssetLoader.RequiredAssembly toLoad = this.m_assembliesToInstantiate.Peek();
					yield return coroutineHost.StartCoroutine(this.partiallyInstantiateAssembly(toLoad));
					if (!this.m_assemblyPrefabs.ContainsKey(toLoad.bakeDef.Identifier) || toLoad.lastChildInstantiated == this.m_assemblyPrefabs[toLoad.bakeDef.Identifier].transform.childCount)
					{
						this.m_assembliesCompleted.Add(this.m_assembliesToInstantiate.Dequeue());
						this.removeAssemblyPrefab(toLoad);
					}
				}
			}
			else if (this.m_currentlyLoading == null && this.m_assembliesToLoad.Count > 0)
			{
				// Garbage is collected before each new level load starts.
				GC.Collect();
				this.m_currentlyLoading = this.m_assembliesToLoad.Dequeue();
				this.m_startLoadTime = DateTime.Now;
				// If a prefab from an earlier load with the same identifier is still held, the
				// level load is skipped and the assembly goes straight to instantiation.
				if (this.m_assemblyPrefabs.ContainsKey(this.m_currentlyLoading.bakeDef.Identifier))
				{
					this.m_assembliesToInstantiate.Enqueue(this.m_currentlyLoading);
				}
				else if (this.m_currentlyLoading.root == null)
				{
					string levelName = Path.GetFileNameWithoutExtension(this.m_currentlyLoading.bakeDef.BakedLevelPath);
					if (Application.isPlaying)
					{
						// Outside play mode no async load starts, so the error below is logged,
						// and on the next pass the assembly is cleared without ever being queued
						// for instantiation.
						this.m_asyncLevelLoad = Application.LoadLevelAdditiveAsync(levelName);
					}
					if (this.m_asyncLevelLoad == null)
					{
						global::DMDebug.LogError("Unable to load procedural level {0} (level {1}): missing level from build config?", new object[]
						{
							this.m_currentlyLoading.bakeDef.Identifier,
							levelName
						});
					}
					global::DMDebug.Log("Starting load of {0} at frame {1}", new object[]
					{
						this.m_currentlyLoading.bakeDef.Identifier,
						Time.frameCount
					});
				}
			}
			else if (this.m_currentlyLoading == null && this.m_assembliesToLoad.Count == 0 && !this.m_characterLevelLoaded)
			{
				// The character stage begins only once the load queue is empty and no assembly is
				// loading.
				LevelDef levelDef = (LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null) ? LevelFlow.Instance.CurrentLevel : null;
				if (levelDef != null && DMString.IsSpecified(levelDef.CharacterSceneFile))
				{
					// m_asyncLevelLoad is reused for the character scene, and a failed start marks
					// the stage as done so the loop can still finish.
					if (this.m_asyncLevelLoad == null)
					{
						string levelName = Path.GetFileNameWithoutExtension(levelDef.CharacterSceneFile);
						this.m_asyncLevelLoad = Application.LoadLevelAdditiveAsync(levelName);
						if (this.m_asyncLevelLoad == null)
						{
							global::DMDebug.LogError("Unable to load character level {0}: missing level from build config?", new object[]
							{
								levelName
							});
							this.m_characterLevelLoaded = true;
						}
					}
					else if (this.m_asyncLevelLoad.isDone)
					{
						this.m_asyncLevelLoad = null;
						this.m_characterLevelLoaded = true;
					}
				}
				else
				{
					// With no LevelDef or no character scene file, all character asset levels are
					// loaded synchronously, though only in play mode, and the stage is then marked
					// done either way.
					if (Application.isPlaying)
					{
						global::DMDebug.LogError("No LevelDef for current level.  Loading all character assets.", new object[0]);
						string[] characterAssetLevels = CharacterSpawnManager.CharacterAssetLevels;
						for (int i = 0; i < characterAssetLevels.Length; i++)
						{
							string loadLevel = characterAssetLevels[i];
							Application.LoadLevelAdditive(loadLevel);
						}
					}
					this.m_characterLevelLoaded = true;
				}
			}
		}
		// Once complete, cached prefab references are dropped from the dictionary and unused
		// assets are unloaded.
		yield return new WaitForEndOfFrame();
		this.m_assemblyPrefabs.Clear();
		Resources.UnloadUnusedAssets();
		GC.Collect();
		this.mIsUpdating = false;
		yield break;
	}

	/// <summary>
	/// Reports completed assemblies one per call, in completion order. Each call advances the read
	/// position, so every assembly is reported exactly once.
	/// </summary>
	public bool HasAssemblyCompleted(out string assembly, out int index)
	{
		if (this.m_numAssembliesCompleted < this.m_assembliesCompleted.Count)
		{
			ResourcesAssetLoader.RequiredAssembly requiredAssembly = this.m_assembliesCompleted[this.m_numAssembliesCompleted];
			this.m_numAssembliesCompleted++;
			assembly = requiredAssembly.bakeDef.Identifier;
			index = requiredAssembly.index;
			return true;
		}
		assembly = null;
		index = -1;
		return false;
	}

	public string CurrentAssembly()
	{
		return (this.m_currentlyLoading != null) ? this.m_currentlyLoading.bakeDef.Identifier : null;
	}

	public bool IsLoadComplete()
	{
		return this.m_numAssembliesCompleted == this.m_assembliesCompleted.Count && this.m_currentlyLoading == null && this.m_assembliesToLoad.Count == 0 && this.m_assembliesToInstantiate.Count == 0 && this.m_characterLevelLoaded;
	}

	public string GetLoadStatusDescription()
	{
		if (this.m_currentlyLoading != null)
		{
			// Reports 100% when no async load is running for the current assembly.
			return string.Format("{0} ({1}%)", this.m_currentlyLoading.bakeDef.Identifier, (this.m_asyncLevelLoad != null) ? (this.m_asyncLevelLoad.progress * 100f) : 100f);
		}
		return string.Empty;
	}

	/// <summary>
	/// Half the progress tracks level loading and half tracks instantiation. For example, with 4
	/// assemblies where 1 is completed, 1 is waiting to instantiate, 1 is loading at 0.5 and 1 is
	/// queued: the total is 4, the started count is 3, each weight is 0.125, and the progress is
	/// 1*0.125 + 3.5*0.125 = 0.5625.
	/// </summary>
	public float GetLoadProgress()
	{
		if (!this.IsLoadComplete())
		{
			float progress = 0f;
			int count = this.m_assembliesCompleted.Count;
			int totalCount = this.m_assembliesCompleted.Count + this.m_assembliesToInstantiate.Count + this.m_assembliesToLoad.Count + ((this.m_currentlyLoading != null) ? 1 : 0);
			int startedCount = totalCount - this.m_assembliesToLoad.Count;
			float loadWeight = 0.5f / (float)totalCount;
			float instantiateWeight = 0.5f / (float)totalCount;
			float levelLoadProgress = 0f;
			if (this.m_asyncLevelLoad != null)
			{
				levelLoadProgress = this.m_asyncLevelLoad.progress;
			}
			progress = (float)count * instantiateWeight + ((float)startedCount + levelLoadProgress) * loadWeight;
			return Mathf.Clamp01(progress);
		}
		return 1f;
	}

	/// <summary>
	/// Returns the root of a completed assembly that matches the identifier, the variant name and
	/// the exact location, or null if there is none. This method creates nothing itself.
	/// </summary>
	public GameObject InstantiatePrefabs(string bakedIdentifier, string variantName, Vector3 location)
	{
		foreach (ResourcesAssetLoader.RequiredAssembly current in this.m_assembliesCompleted)
		{
			if (current.bakeDef.Identifier == bakedIdentifier && current.variant.Name == variantName)
			{
				if (current.location.Equals(location))
				{
					return current.root;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Each call instantiates at most one child. It skips children whose AssemblyInstance belongs
	/// to neither the baked art metadata nor the variant's design metadata, clones the first match
	/// under the root at the assembly location, and then stops. The root is created on the first
	/// call and reused by later ones.
	/// </summary>
	private IEnumerator partiallyInstantiateAssembly(ResourcesAssetLoader.RequiredAssembly assembly)
	{
		if (!this.m_assemblyPrefabs.ContainsKey(assembly.bakeDef.Identifier))
		{
			global::DMDebug.LogError("Failed to find assembly prefab {0}, can't instantiate it.", new object[]
			{
				assembly.bakeDef.Identifier
			});
		}
		else
		{
			GameObject prefab = this.m_assemblyPrefabs[assembly.bakeDef.Identifier];
			if (assembly.root == null)
			{
				assembly.root = new GameObject(prefab.name);
				assembly.root.isStatic = true;
				assembly.root.transform.position = assembly.location;
			}
			while (assembly.lastChildInstantiated < prefab.transform.childCount)
			{
				yield return new WaitForEndOfFrame();
				GameObject prefabChild = prefab.transform.GetChild(assembly.lastChildInstantiated).gameObject;
				AssemblyInstance assemblyInstance = prefabChild.GetComponent<AssemblyInstance>();
				// Children without an AssemblyInstance are always instantiated.
				if (assemblyInstance == null || assemblyInstance.Assembly.name == assembly.bakeDef.ArtMetadata.name || assemblyInstance.Assembly.name == assembly.variant.DesMetadata.name)
				{
					DateTime start = DateTime.Now;
					GameObject gameObject = UnityEngine.Object.Instantiate(prefabChild, assembly.location, Quaternion.identity) as GameObject;
					gameObject.transform.parent = assembly.root.transform;
					yield return new WaitForEndOfFrame();
					gameObject.SetActive(true);
					assembly.lastChildInstantiated++;
					global::DMDebug.Log("Instantiate of {0} ({1}) took {2}s on frame {3}", new object[]
					{
						prefabChild.name,
						assembly.bakeDef.Identifier,
						DateTime.Now.Subtract(start).TotalSeconds,
						Time.frameCount
					});
					break;
				}
				assembly.lastChildInstantiated++;
			}
			yield return new WaitForEndOfFrame();
			// VFX are counted on the root after every step, not only after the last one.
			AssemblyVFXPool.CountVFX(assembly.root);
		}
		yield return new WaitForEndOfFrame();
		yield break;
	}

	/// <summary>
	/// The prefab is destroyed only when no other queued assembly shares its identifier, so
	/// repeated requests for the same assembly reuse one loaded prefab. Passing true to
	/// DestroyImmediate allows it to destroy asset objects.
	/// </summary>
	private void removeAssemblyPrefab(ResourcesAssetLoader.RequiredAssembly assembly)
	{
		bool stillQueued = false;
		foreach (ResourcesAssetLoader.RequiredAssembly current in this.m_assembliesToInstantiate)
		{
			if (current.bakeDef.Identifier == assembly.bakeDef.Identifier)
			{
				stillQueued = true;
			}
		}
		if (!stillQueued)
		{
			GameObject gameObject = null;
			if (this.m_assemblyPrefabs.TryGetValue(assembly.bakeDef.Identifier, out gameObject))
			{
				global::DMDebug.Log("Destroying prefab for assembly {0}.", new object[]
				{
					assembly.bakeDef.Identifier
				});
				this.m_assemblyPrefabs.Remove(assembly.bakeDef.Identifier);
				UnityEngine.Object.DestroyImmediate(gameObject, true);
				GC.Collect();
			}
		}
	}

	/// <summary>
	/// Registers every BakedAssemblyPrefabReference now in the scene, keeping the first prefab
	/// found for each identifier, and destroys the reference objects. The current assembly is
	/// queued for instantiation even when its prefab was not found, and Update then completes it
	/// with no root.
	/// </summary>
	private void finishAsyncLoad()
	{
		UnityEngine.Object[] prefabReferences = UnityEngine.Object.FindObjectsOfType(typeof(BakedAssemblyPrefabReference));
		for (int i = 0; i < prefabReferences.Length; i++)
		{
			BakedAssemblyPrefabReference bakedAssemblyPrefabReference = (BakedAssemblyPrefabReference)prefabReferences[i];
			if (!this.m_assemblyPrefabs.ContainsKey(bakedAssemblyPrefabReference.BakedIdentifier))
			{
				this.m_assemblyPrefabs.Add(bakedAssemblyPrefabReference.BakedIdentifier, bakedAssemblyPrefabReference.BakedPrefab);
			}
			UnityEngine.Object.Destroy(bakedAssemblyPrefabReference.gameObject);
		}
		if (!this.m_assemblyPrefabs.ContainsKey(this.m_currentlyLoading.bakeDef.Identifier))
		{
			global::DMDebug.LogError("Couldn't find the assembly we tried to load: {0}!", new object[]
			{
				this.m_currentlyLoading.bakeDef.Identifier
			});
		}
		this.m_assembliesToInstantiate.Enqueue(this.m_currentlyLoading);
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	private bool shouldUseRawAssembly(BakedAssemblyDef bakedDef)
	{
		return false;
	}

	/// <summary>
	/// Builds an unbaked version of the assembly as a "Raw_" root at the location, holding an
	/// instance of the art prefab and an instance of the variant's design prefab. If the design
	/// instance fails, the art instance is destroyed and null is returned.
	/// </summary>
	private GameObject spawnRawAssembly(ResourcesAssetLoader.RequiredAssembly assembly)
	{
		AssemblyDef definitionFromBaked = this.m_rawTable.GetDefinitionFromBaked(assembly.bakeDef.Identifier);
		AssemblyDef.DesignVariant designVariant = definitionFromBaked.FindVariant(assembly.variant.Name);
		GameObject gameObject = new GameObject("Raw_" + definitionFromBaked.Identifier);
		gameObject.transform.position = assembly.location;
		GameObject artInstance = HierarchicalPrefabUtility.Instantiate(definitionFromBaked.ArtPrefab, assembly.location, Quaternion.identity);
		if (artInstance == null)
		{
			global::DMDebug.LogError("Failed to spawn instance of prefab {0}!", new object[]
			{
				definitionFromBaked.ArtPrefab.name
			});
			return null;
		}
		artInstance.transform.parent = gameObject.transform;
		GameObject designInstance = HierarchicalPrefabUtility.Instantiate(designVariant.DesPrefab, assembly.location, Quaternion.identity);
		if (designInstance == null)
		{
			global::DMDebug.LogError("Failed to spawn instance of prefab {0}!", new object[]
			{
				assembly.bakeDef.Identifier
			});
			UnityEngine.Object.Destroy(artInstance);
			return null;
		}
		designInstance.transform.parent = gameObject.transform;
		return gameObject;
	}
}
