/*
 * Builds and runs per-level character spawning: it loads character asset scenes, fills object
 * pools, then hands out enemy definition ids to spawn points and paces their queued spawns.
 * InitCharacterSpawnManager must run in its fixed order: player spawn override, then defs, spawn
 * sequence and caps, then pools, officer overrides and initial spawns. Later steps read state set
 * by earlier ones, such as mSpawnDef, mNumEnemyTypes, SpawnCaps and EnemyCharacterDefs. During
 * play, spawn points bracket group spawns with StartGroupSpawn and FinishGroupSpawn and call
 * GetNextSpawnID inside them. They also queue themselves through QueueSpawn, and Update releases
 * that queue at most once per spawn interval. On level end the pools and character definition
 * loaders are destroyed.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using UObject = UnityEngine.Object;
using UnityEngine;

/// <summary>
/// Drastic refactor. 
/// Since spawns now tend to enable/disable and reused rather than destroying and instantiating every time,
/// we can't rely on the Awake function to initialize stuff before being enabled,
/// since that function won't be called for re-enabled objects. We can't use Start() either because those get
/// delayed until at least the next frame. We need to instantiate before the enable stage.
/// In order to get around this, we need custom initialization before enabling.
/// Components that require initialization like this should be placed on a child or parent gameobject,
/// or they will never actually enable and then never receive initialization.
/// 
/// Furthermore, this Spawn Manager relies mostly on calls made to
/// it from other components. This reduces spagetti links/references between these different components and should
/// help isolate future bugs.
/// </summary>
[AddComponentMenu("Welvidex/Character/Character Spawn Manager")]
public class CharacterSpawnManager : MonoBehaviour
{
	#region Enemy Asset Constants
	//Standard asset prefix to convert to some root of asset
	const string StandardEnemySet = "SOV";
	#endregion

	/// <summary>
	/// Scenes loaded additively by EnsureCharacterAssets when the current level names no character
	/// scene; each entry has its folder and extension stripped first.
	/// </summary>
	public static string[] CharacterAssetLevels = new string[]{"Characters_SOV", "Characters_US"};

	#region Debug
	/// <summary>
	/// When true, the spawn sequence, caps, pool sizes and SpawnDefHasType all narrow to
	/// DEBUG_ForcedEnemyType, with 30 of it.
	/// </summary>
	bool DEBUG_ForceSingleEnemyType = false;

	DifficultySpawnDef.EnemyType DEBUG_ForcedEnemyType = DifficultySpawnDef.EnemyType.Rocket_01;
	#endregion

	#region Serialized Members
	/// <summary>
	/// The player definition to use for each gameplay platform.
	/// </summary>
	public PlayerSpawnType[] PlayerSpawnTypes;

	/// <summary>
	/// Used to construct the array of hostiles to spawn.
	/// If you add to the EnemyType enum in DifficultySpawnDef,
	/// you will also need to add an EnemySpawnType here.
	/// </summary>
	public EnemySpawnType[] EnemySpawnTypes;
	#endregion

	#region Assignment Getters
	public Transform LastSelection { get; set; }

	/// <summary>
	/// Indexes by the enum's integer value, so it is only valid after InitEnemyCharacterDefs and
	/// relies on EnemySpawnTypes being in enum order.
	/// </summary>
	public string GetDefForEnemyType(DifficultySpawnDef.EnemyType enemyType)
	{
		return EnemyCharacterDefIds[(int)enemyType];
	}
	#endregion

	#region Initialized Instances
	//character defs matching the ids in the serialized EnemySpawnTypes
	string[] EnemyCharacterDefIds;
	/// <summary>
	/// Parallel to EnemySpawnTypes and EnemyCharacterDefIds; a slot holds null (and its id holds an
	/// empty string) when the configured id is unspecified. DestroySpawnPools nulls the slots it
	/// walks.
	/// </summary>
	CharacterDef[] EnemyCharacterDefs;
	#endregion

	#region Other Members
	/// <summary>
	/// Chosen once by InitSpawnDef; because that method only loads while this is null, the same def
	/// stays in use for every later level this component initializes.
	/// </summary>
	DifficultySpawnDef mSpawnDef;
	#endregion
	
	#region Debug Members
	/// <summary>
	/// Count of EnemyType enum names, set in InitSpawnSequence; every per-type loop is bounded by
	/// this and by the spawn def's StandardEnemies length.
	/// </summary>
	int mNumEnemyTypes;
	#endregion
	
	#region Controllable Members
	//list of spawn type indices corresponding to EnemySpawnTypes
	List<int> mSpawnSequence;
	/// <summary>
	/// Position of the next entry in mSpawnSequence; it always advances by one per successful
	/// GetNextSpawnID and wraps to 0 with a reshuffle.
	/// </summary>
	int mSpawnSequenceIndex;
	
	/// <summary>
	/// True between StartGroupSpawn and FinishGroupSpawn; only then does GetNextSpawnID check caps,
	/// pool availability and per-group counts.
	/// </summary>
	bool mIsCurrentlySpawningGroup;
	
	//tracks how many enemies of each type we have spawned during a spawn group
	//need required capacity in group spawn list to avoid modifying at runtime
	//resizing done in initialization
	int[] mCurrentGroupSpawnList;

	public string InitialEastPoolId;
	public string InitialWestPoolId;

	/// <summary>
	/// List of caps per type, index sorted same as DifficultySpawnDef EnemyTypes and local EnemySpawnTypes
	/// </summary>
	public int[] SpawnCaps;
	#endregion

	/// <summary>
	/// Set on enable and cleared on disable, so it refers to the most recently enabled manager.
	/// </summary>
	public static CharacterSpawnManager Instance
	{
		get; private set;
	}

	#region Debug Members
	/// <summary>
	/// Gates both the recording of spawn errors and the per-frame rebuild of the debug label text.
	/// </summary>
	public bool DebugDisplayEnabled
	{
		get
		{
			return mDebugLabel != null && mDebugLabel.gameObject.activeInHierarchy;
		}
	}
	
	StringBuilder mDebugString;
	UILabel mDebugLabel;
	/// <summary>
	/// Errors older than 10 seconds are removed the next time the debug label is rebuilt.
	/// </summary>
	List<DebugSpawnError> RecentDebugErrors;
	struct DebugSpawnError
	{
		public string ErrorStr;
		public float ErrorTime;
		
		public DebugSpawnError(string str, float time)
		{
			ErrorStr = str;
			ErrorTime = time;
		}
	}
	
	#region Register
	public void SetDebugLabel(UILabel label)
	{
		mDebugLabel = label;
	}
	#endregion
	#endregion
	
	/// <summary>
	/// LevelSpawnedEvent is only hooked when the procedural level manager is not initialized;
	/// otherwise this component doesn't start its own initialization from that event. LevelEndEvent
	/// is always hooked so pools are torn down.
	/// </summary>
	public void OnEnable()
	{
		Instance = this;
		if (LevelFlow.Instance != null)
		{
			if (!SingletonMonoBehaviour<ProceduralLevelManager>.initialized)
			{
				LevelFlow.Instance.LevelSpawnedEvent += OnLevelSpawned;
			}
			LevelFlow.Instance.LevelEndEvent += OnLevelComplete;
		}
	}

	public void OnDisable()
	{
		if (LevelFlow.Instance != null)
		{
			if (!SingletonMonoBehaviour<ProceduralLevelManager>.initialized)
			{
				LevelFlow.Instance.LevelSpawnedEvent -= OnLevelSpawned;
			}
			LevelFlow.Instance.LevelEndEvent -= OnLevelComplete;
		}
		Instance = null;
	}

	/// <summary>
	/// Drains the enumerator in a tight loop, so the whole initialization finishes inside this call
	/// and the yielded WaitForEndOfFrame objects never actually delay anything.
	/// </summary>
	private void OnLevelSpawned(object sender, LevelFlowEventArgs e)
	{
		var enumerator = InitCharacterSpawnManager();
		while (enumerator.MoveNext()){}
	}

	/// <summary>
	/// The yields spread the work over frames when this runs as a coroutine. The order matters: the
	/// spawn sequence sets mSpawnDef and mNumEnemyTypes, which InitSpawnCaps and InitSpawnPools
	/// need, and pools must exist before anything spawns.
	/// </summary>
	public IEnumerator InitCharacterSpawnManager()
	{
		SingletonMonoBehaviour<DMUIDebugManager>.instance.RegisterDebugElement("Spawn", "Mission/Debug/SpawnDebug");

		EnsureCharacterAssets();

		// Clears pool state before InitPlayerSpawn and InitSpawnPools refill it.
		CharacterSpawnPool.Reset();

		InitPlayerSpawn();
		
		yield return new WaitForEndOfFrame();
		
		InitEnemyCharacterDefs();
		InitSpawnSequence();
		InitSpawnCaps();

		yield return new WaitForEndOfFrame();
		
		var enumerator = InitSpawnPools();
		// Steps the nested pool enumerator by hand, giving one end-of-frame wait per step it
		// takes.
		while(enumerator.MoveNext()) { yield return new WaitForEndOfFrame(); }
		
		// Officers are placed into spawn groups after pools exist but before
		// SpawnInitialCharacters triggers the auto-spawning groups.
		ApplyOfficerOverrides();

		yield return new WaitForEndOfFrame();

		SpawnInitialCharacters();
	}

	void OnLevelComplete(object sender, LevelFlowEventArgs e)
	{
		DestroySpawnPools();
		CharacterSpawnPool.Reset();
	}

	/// <summary>
	/// Loads character scenes unless the level is procedural and names its own character scene. A
	/// non-procedural level with a character scene loads just that scene, and a level without one
	/// loads every CharacterAssetLevels entry.
	/// </summary>
	void EnsureCharacterAssets()
	{
		string levelCharacterScene = null;
		if (LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null)
		{
			levelCharacterScene = LevelFlow.Instance.CurrentLevel.CharacterSceneFile;
		}

		if(!SingletonMonoBehaviour<ProceduralLevelManager>.initialized || DMString.IsUnspecified(levelCharacterScene))
		{
			if(DMString.IsSpecified(levelCharacterScene))
			{
				string stripped = Path.GetFileNameWithoutExtension(levelCharacterScene);
				Application.LoadLevelAdditive(stripped);
			}
			else
			{
				if(CharacterAssetLevels != null)
				{
					foreach(string level in CharacterAssetLevels)
					{
						if(DMString.IsSpecified(level))
						{
							string stripped = Path.GetFileNameWithoutExtension(level);
							Application.LoadLevelAdditive(stripped);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the parallel id and def arrays from EnemySpawnTypes. Each id first passes through
	/// FixupDefIDForLevel, so the stored ids carry the current level's enemy set prefix.
	/// </summary>
	void InitEnemyCharacterDefs()
	{
		int length = EnemySpawnTypes.Length;
		EnemyCharacterDefIds = new string[length];
		EnemyCharacterDefs = new CharacterDef[length];
		for(int i = 0; i < length; i++)
		{
			string defId = FixupDefIDForLevel(EnemySpawnTypes[i].SpawnDefID);
			if(DMString.IsSpecified(defId))
			{
				CharacterDef def = DefinitionManager.Get<CharacterDef>(defId);
				EnemyCharacterDefs[i] = def;
				EnemyCharacterDefIds[i] = defId;
			}
			else
			{
				EnemyCharacterDefs[i] = null;
				EnemyCharacterDefIds[i] = string.Empty;
			}
		}
	}

	/// <summary>
	/// Takes the first PlayerSpawnTypes entry whose platform matches the current one. If none
	/// matches, a null id reaches DefinitionManager.Get and no override or error follows; an error
	/// is logged only when an id was found but no def exists.
	/// </summary>
	void InitPlayerSpawn()
	{
		if(CharacterSpawnPoint.PlayerSpawnPoint != null)
		{
			string charDefId = null;
			if(PlayerSpawnTypes != null)
			{
				for(int i = 0; i < PlayerSpawnTypes.Length; i++)
				{
					if(PlayerSpawnTypes[i].GameplayPlatform == Configuration.Instance.CurrentGameplayPlatform)
					{
						charDefId = PlayerSpawnTypes[i].PlayerDefId;
						break;
					}
				}
			}
			
			PlayerDef pDef = DefinitionManager.Get<PlayerDef>(charDefId);
			if(pDef != null)
			{
				CharacterSpawnPoint.PlayerSpawnPoint.OverrideCharacterDef(charDefId);
			}
			else if(charDefId != null)
			{
				DMDebug.LogError("CharacterSpawnManager: failed to find player defintion {0} to override player spawn.", charDefId);
			}
		}
	}
	
	/// <summary>
	/// Sizes pools before play. The player gets one character and one ragdoll. Enemy counts are
	/// summed per CharacterDef and per ragdoll prefab because several types can share them; for
	/// example, two types mapping to one def with counts 3 and 2 give one pool of 5. Tutorial
	/// levels size by SpawnCaps instead of the spawn def counts.
	/// </summary>
	IEnumerator InitSpawnPools()
	{
		if(CharacterSpawnPoint.PlayerSpawnPoint != null)
		{
			string defId = CharacterSpawnPoint.PlayerSpawnPoint.GetAValidSpawnDefinition();
			if(DMString.IsSpecified(defId))
			{
				CharacterDef def = DefinitionManager.Get<CharacterDef>(defId);
				
				CharacterModelDef modelDefinition = CharacterModelDef.Get(def.CharacterModelId);
				if(modelDefinition != null && modelDefinition.RagdollPrefab != null)
				{
					RagdollManager.InitPool(modelDefinition.RagdollPrefab, 1);
				}
				
				var enumerator = CharacterSpawnPool.InitPool(this, def, 1, 1);
				while(enumerator.MoveNext()) { yield return new WaitForEndOfFrame(); }
			}
		}
		
		bool isTutorial = LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null && LevelFlow.Instance.CurrentLevel.LevelType == LevelDef.LevelTypes.Tutorial;
		//find out how many of each enemy def is needed
		var enemyPoolSizes = new Dictionary<CharacterDef, int>();
		var ragdollPoolSizes = new Dictionary<GameObject, int>();
		for(int typeIndex = 0; typeIndex < mNumEnemyTypes && typeIndex < mSpawnDef.StandardEnemies.Length; typeIndex++)
		{
			int spawnDistributionCount = mSpawnDef.StandardEnemies[typeIndex];
			// Only types with a positive size get a pool; in normal levels that is the spawn def
			// count, which is also what SpawnDefHasType checks.
			int poolSize = isTutorial ? SpawnCaps[typeIndex] : spawnDistributionCount;
			
			if(DEBUG_ForceSingleEnemyType)
			{
				if(typeIndex == (int)DEBUG_ForcedEnemyType)
				{
					poolSize = 30;
				}
				else
				{
					poolSize = 0;
				}
			}
			
			if(poolSize > 0)
			{
				CharacterDef def = EnemyCharacterDefs[typeIndex];
				if(def != null)
				{
					int enemyCount = 0;
					// TryGetValue leaves enemyCount at 0 for a def not yet seen, so the first type
					// for a def starts its total.
					enemyPoolSizes.TryGetValue(def, out enemyCount);
					enemyPoolSizes[def] = enemyCount + poolSize;

					CharacterModelDef modelDefinition = CharacterModelDef.Get(def.CharacterModelId);
					if(modelDefinition != null && modelDefinition.RagdollPrefab != null)
					{
						int ragdollCount = 0;
						ragdollPoolSizes.TryGetValue(modelDefinition.RagdollPrefab, out ragdollCount);
						ragdollPoolSizes[modelDefinition.RagdollPrefab] = ragdollCount + poolSize;
					}
				}
			}
		}

		// Each ragdoll pool is created a frame apart to spread instantiation cost.
		foreach(KeyValuePair<GameObject, int> keyVal in ragdollPoolSizes)
		{
			RagdollManager.InitPool(keyVal.Key, keyVal.Value);
			yield return new WaitForEndOfFrame();
		}
		
		foreach(KeyValuePair<CharacterDef, int> keyVal in enemyPoolSizes)
		{
			var enumerator = CharacterSpawnPool.InitPool(this, keyVal.Key, keyVal.Value, keyVal.Value);
			while(enumerator.MoveNext()) { yield return new WaitForEndOfFrame(); }
		}
	}
	
	/// <summary>
	/// Despawns everything, destroys each enemy def's pool and clears the def slots, then destroys
	/// any DefinitionLoader objects holding a CharacterModelDefTable. After this,
	/// EnemyCharacterDefs must be rebuilt by InitEnemyCharacterDefs before spawning again.
	/// </summary>
	public void DestroySpawnPools()
	{
		CharacterSpawnPool.DespawnAll();
		GunVFXPool.DestroySpawnPools();
		for(int typeIndex = 0; typeIndex < mNumEnemyTypes && typeIndex < mSpawnDef.StandardEnemies.Length; typeIndex++)
		{
			CharacterDef def = EnemyCharacterDefs[typeIndex];
			if(def != null)
			{
				CharacterSpawnPool.DestroyPool(def);
			}
			EnemyCharacterDefs[typeIndex] = null;
		}
		RagdollManager.DestroyPool();

		
		DefinitionLoader[] definitionLoaders = FindObjectsOfType<DefinitionLoader>();
		foreach(DefinitionLoader loader in definitionLoaders)
		{
			bool hasCharTable = false;
			foreach(DefinitionTable table in loader.Tables)
			{
				if(table is CharacterModelDefTable)
				{
					hasCharTable = true;
				}
			}
			if(hasCharTable)
			{
				Destroy(loader.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Spawns the player first, then every enabled group marked to auto spawn, then civilian points
	/// that no group owns.
	/// </summary>
	void SpawnInitialCharacters()
	{
		if(CharacterSpawnPoint.PlayerSpawnPoint != null)
		{
			CharacterSpawnPoint.PlayerSpawnPoint.ManagedSpawn();
		}
		
		foreach(SpawnPointGroup group in FindObjectsOfType(typeof(SpawnPointGroup)))
		{
			if(group.enabled && group.ShouldAutoSpawn)
			{
				group.Spawn();
			}
		}
		foreach(CharacterSpawnPoint csp in FindObjectsOfType(typeof(CharacterSpawnPoint)))
		{
			if(csp.CharacterType == CharacterSpawnPoint.CharTypes.Civilian && !csp.BelongsToASpawnGroup)
			{
				csp.ManagedSpawn();
			}
		}
	}
	
	/// <summary>
	/// Allocates the per-type counter array sized to SpawnCaps on the first call and zeroes it on
	/// later calls. SpawnCaps must already be set by InitSpawnCaps.
	/// </summary>
	public void StartGroupSpawn()
	{
		mIsCurrentlySpawningGroup = true;
		if(mCurrentGroupSpawnList == null)
		{
			mCurrentGroupSpawnList = new int[SpawnCaps.Length];
		}
		else
		{
			for(int i = 0; i < mCurrentGroupSpawnList.Length; i++)
			{
				mCurrentGroupSpawnList[i] = 0;
			}
		}
	}
	
	public void FinishGroupSpawn()
	{
		mIsCurrentlySpawningGroup = false;
	}
	
	/// <summary>
	/// A type may spawn only if three things hold: the spawn def includes it, the group has spawned
	/// fewer than its cap, and the pool has more free characters than queued points already holding
	/// that id. For example, 3 available with 2 queued passes, while 2 available with 2 queued
	/// fails.
	/// </summary>
	private bool RequestSpawn(int typeIndex)
	{
		return SpawnDefHasType(typeIndex)
			&& mCurrentGroupSpawnList[typeIndex] < SpawnCaps[typeIndex]
				&& CharacterSpawnPool.GetNumAvailable(EnemyCharacterDefs[typeIndex]) > NumQueuedForDefId(EnemyCharacterDefIds[typeIndex]);
	}
	
	private void ReportSpawn(int typeIndex)
	{
		mCurrentGroupSpawnList[typeIndex]++;
	}
	
	/// <summary>
	/// Ids that map to no EnemySpawnTypes entry are always refused.
	/// </summary>
	public bool RequestSpawn(string defID)
	{
		int index = DefIDToTypeIndex(defID);
		if(index >= 0)
		{
			return RequestSpawn(index);
		}
		return false;
	}
	
	public void ReportSpawn(string defID)
	{
		int index = DefIDToTypeIndex(defID);
		if(index >= 0)
		{
			ReportSpawn(index);
		}
	}
	
	/// <summary>
	/// Maps an id from any enemy set back to the standard prefix before matching SpawnDefID. For
	/// example, "US_Police_01" has its first underscore at 2 and becomes "SOV" + "_Police_01". An
	/// id without an underscore is matched unchanged, and no match returns -1.
	/// </summary>
	public int DefIDToTypeIndex(string defID)
	{
		if(!defID.StartsWith(StandardEnemySet))
		{
			int setPrefixIndex = defID.IndexOf("_");
			if(setPrefixIndex >= 0)
			{
				//only do the replace if we can find the prefix
				defID = StandardEnemySet + defID.Substring(setPrefixIndex);
			}
		}
		
		for(int i = 0; i < EnemySpawnTypes.Length; i++)
		{
			if(EnemySpawnTypes[i].SpawnDefID == defID)
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Refuses once 16 characters are live. Outside a group spawn it returns the current sequence
	/// entry unchecked. Inside one, it scans forward cyclically for the first type RequestSpawn
	/// accepts and counts it against the group. For example, sequence [2,0,1] at index 0 with type
	/// 2 refused returns type 0's id; either way the index then becomes 1.
	/// </summary>
	public string GetNextSpawnID()
	{
		if(CharacterSpawnPool.NumCurrentlySpawnedCharacters >= 16)
		{
			if(DebugDisplayEnabled)
			{
				DebugReportSpawnError("Character Spawn ignored. Hit spawn cap of " + 16);
			}
			return string.Empty;
		}
		
		int spawnType = mSpawnSequence[mSpawnSequenceIndex];
		
		if(mIsCurrentlySpawningGroup)
		{
			int searchIndex = mSpawnSequenceIndex;
			while(!RequestSpawn(spawnType))
			{
				// The scan wraps, so reaching the starting index again means every entry has been
				// tried and refused.
				searchIndex = (searchIndex + 1) % mSpawnSequence.Count;
				spawnType = mSpawnSequence[searchIndex];
				
				//we want to break out of an infinite loop
				if(searchIndex == mSpawnSequenceIndex)
				{
					if(DebugDisplayEnabled)
					{
						string error = "Unable to find a valid spawn definition after searching full sequence.";
						Instance.DebugReportSpawnError(error);
					}
					return string.Empty;
				}
			}
			
			ReportSpawn(spawnType);
		}
		
		// At the end of the sequence it is reshuffled, so each full pass uses every entry once in
		// a new random order.
		mSpawnSequenceIndex++;
		if(mSpawnSequenceIndex >= mSpawnSequence.Count)
		{
			mSpawnSequence.Shuffle();
			mSpawnSequenceIndex = 0;
		}
		
		return EnemyCharacterDefIds[spawnType];
	}
	
	/// <summary>
	/// Replaces every occurrence of the standard prefix with the level's enemy set when that set is
	/// non-empty and different. For example, set "US" turns "SOV_Police_01" into "US_Police_01".
	/// </summary>
	string FixupDefIDForLevel(string defID)
	{
		if(LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null && !string.IsNullOrEmpty(LevelFlow.Instance.CurrentLevel.EnemySet) && LevelFlow.Instance.CurrentLevel.EnemySet != StandardEnemySet)
		{
			//replace the prefix
			return defID.Replace(StandardEnemySet, LevelFlow.Instance.CurrentLevel.EnemySet);
		}
		
		return defID;
	}
	
	/// <summary>
	/// Difficulty is converted to a zero-based index and clamped, so difficulty 5 with three cap
	/// defs uses index 2. Tutorial levels get fixed caps for four types and 0 for the rest. Other
	/// types get the cap def's count only if the spawn def includes them, else 0. With no cap defs,
	/// SpawnCaps is left as it was.
	/// </summary>
	void InitSpawnCaps()
	{
		DifficultySpawnCapDef[] spawnDefs = DefinitionManager.GetDefinitions<DifficultySpawnCapDef>();
		int difficultyLevel = DifficultyManager.CurrentDifficulty - 1;
		if(spawnDefs.Length > 0) 
		{
			difficultyLevel = Mathf.Clamp(difficultyLevel, 0, spawnDefs.Length - 1);
			int numSpawnDefTypes = System.Enum.GetNames(typeof(DifficultySpawnDef.EnemyType)).Length;
			SpawnCaps = new int[numSpawnDefTypes];
			
			if(GameStateManager.levelFlow != null && GameStateManager.levelFlow.CurrentLevel != null && GameStateManager.levelFlow.CurrentLevel.LevelType == LevelDef.LevelTypes.Tutorial)
			{
				SpawnCaps[(int)DifficultySpawnDef.EnemyType.FbiUnarmed_01] = 6;
				SpawnCaps[(int)DifficultySpawnDef.EnemyType.Police_01] = 4;
				SpawnCaps[(int)DifficultySpawnDef.EnemyType.Boss_01] = 2;
				SpawnCaps[(int)DifficultySpawnDef.EnemyType.Veteran_01] = 6;
			}
			else
			{
				for(int i = 0; i < numSpawnDefTypes; i++)
				{
					if(DEBUG_ForceSingleEnemyType)
					{
						if(i == (int)DEBUG_ForcedEnemyType)
						{
							SpawnCaps[i] = 30;
						}
						else
						{
							SpawnCaps[i] = 0;
						}
						
						continue;
					}

					if(SpawnDefHasType(i))
					{
						SpawnCaps[i] = spawnDefs[difficultyLevel].StandardEnemies[i];
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A type counts as present only when the spawn def gives it a positive count; a missing def or
	/// out-of-range index gives false.
	/// </summary>
	public bool SpawnDefHasType(int typeIndex)
	{
		if(DEBUG_ForceSingleEnemyType)
		{
			return typeIndex == (int)DEBUG_ForcedEnemyType;
		}
		
		if(mSpawnDef != null && typeIndex >= 0 && typeIndex < mSpawnDef.StandardEnemies.Length)
		{
			return mSpawnDef.StandardEnemies[typeIndex] > 0;
		}
		return false;
	}
	
	/// <summary>
	/// Walks the defs in array order and keeps the last one before the first whose Level exceeds
	/// the current difficulty. With Levels [1,3,5] and difficulty 4 it picks index 1; if the first
	/// def already exceeds the difficulty, index 0 is used.
	/// </summary>
	public void InitSpawnDef()
	{
		if(mSpawnDef == null)
		{
			var spawnDefs = DefinitionManager.GetDefinitions<DifficultySpawnDef>();
			if(spawnDefs == null || spawnDefs.Length <= 0)
			{
				Debug.LogError("No DifficultySpawnDefs found. Unable to initialize the level Spawn Sequence.");
				return;
			}
			int difficultyLevel = DifficultyManager.CurrentDifficulty;
			int activeIndex = 0;
			for(int i = 0; i < spawnDefs.Length; ++i)
			{
				if(spawnDefs[i].Level > difficultyLevel)
				{
					break;
				}
				activeIndex = i;
			}
			mSpawnDef = spawnDefs[activeIndex];
		}
	}
	
	void InitSpawnSequence()
	{
		InitSpawnDef();
		
		mSpawnSequence = new List<int>(32);
		
		//assumption is that our enemy types always start at 0 and move consecutively
		mNumEnemyTypes = System.Enum.GetNames(typeof(DifficultySpawnDef.EnemyType)).Length;
		
		if(DEBUG_ForceSingleEnemyType)
		{
			for(int typeIndex = 0; typeIndex < 30; typeIndex++)
			{
				mSpawnSequence.Add((int)DEBUG_ForcedEnemyType);
			}
		}
		else
		{
			for(int typeIndex = 0; typeIndex < mNumEnemyTypes && typeIndex < mSpawnDef.StandardEnemies.Length; typeIndex++)
			{
				// FbiSupport and Boss types never enter the random sequence, though they still
				// receive caps and pools when the spawn def lists them.
				if(typeIndex == (int)DifficultySpawnDef.EnemyType.FbiSupport_01)
					continue;
				if(typeIndex == (int)DifficultySpawnDef.EnemyType.Boss_01)
					continue;
				int numTypeToAdd = mSpawnDef.StandardEnemies[typeIndex];
				for(int typeCountIndex = 0; typeCountIndex < numTypeToAdd; typeCountIndex++)
				{
					mSpawnSequence.Add(typeIndex);
				}
			}
		}
		// Shuffled so the spawn def's counts come out in random order rather than grouped by type.
		mSpawnSequence.Shuffle();
		
		//start at the beginning
		mSpawnSequenceIndex = 0;
	}
	
	/// <summary>
	/// Only in procedural levels with a reward def. It tries the spawned assemblies in random
	/// order, each at most once, until NumThreatReducers officers are placed, and warns if the
	/// assemblies run out first.
	/// </summary>
	void ApplyOfficerOverrides()
	{
		if(LevelFlow.Instance != null && SingletonMonoBehaviour<ProceduralLevelManager>.initialized)
		{
			var rewardDef = LevelFlow.Instance.CurrentRewardDef;
			if(rewardDef != null)
			{
				int numThreatReducers = rewardDef.NumThreatReducers;
				var assemblies = SingletonMonoBehaviour<ProceduralLevelManager>.instance.GetSpawnedAssemblies();
				var assemblyList = new List<ProceduralLevelManager.SpawnedAssembly>(assemblies);
				assemblyList.Shuffle();
				while(assemblyList.Count > 0 && numThreatReducers > 0)
				{
					if(SpawnPointGroup.AddOfficerInAssembly(assemblyList[0]))
					{
						Debug.Log("Added Officer in " + assemblyList[0].definition.Identifier);
						numThreatReducers--;
					}
					assemblyList.RemoveAt(0);
				}
				
				if(numThreatReducers > 0)
				{
					DMDebug.LogWarning("updateSpawnGroups failed to assign all desired officers to spawn points");
				}
			}
		}
	}

	/// <summary>
	/// Spawn points waiting for their turn; Update releases them and NumQueuedForDefId reads them
	/// to reserve pool entries.
	/// </summary>
	Queue<CharacterSpawnPoint> mSpawnQueue = new Queue<CharacterSpawnPoint>();
	
	/// <summary>
	/// Seconds that must pass after an actual spawn before the next queued point may spawn.
	/// </summary>
	float mMinTimeBetweenSpawns = 0.12f;
	
	float mNextSpawnTime;
	
	public void QueueSpawn(CharacterSpawnPoint spawnPoint)
	{
		mSpawnQueue.Enqueue(spawnPoint);
	}
	
	public bool IsQueued(CharacterSpawnPoint spawnPoint)
	{
		return mSpawnQueue.Contains(spawnPoint);
	}
	
	/// <summary>
	/// Counts queued points whose cached next id matches, so RequestSpawn won't promise pool
	/// entries already claimed by the queue.
	/// </summary>
	public int NumQueuedForDefId(string defId)
	{
		int count = 0;
		
		if(DMString.IsSpecified(defId))
		{
			foreach(var spawnPoint in mSpawnQueue)
			{
				if(spawnPoint.CachedNextSpawnID == defId)
				{
					count++;
				}
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Because each ManagedSpawn pushes mNextSpawnTime ahead, the loop spawns at most one point per
	/// interval. Null or inactive entries are dropped without delaying the next one.
	/// </summary>
	void Update()
	{
		while(mSpawnQueue.Count > 0 && Time.time >= mNextSpawnTime)
		{
			CharacterSpawnPoint spawnPoint = mSpawnQueue.Dequeue();
			if(spawnPoint != null && spawnPoint.gameObject.activeInHierarchy)
			{
				ManagedSpawn(spawnPoint);
			}
		}
		
		UpdateDebugLabel();
	}
	
	void ManagedSpawn(CharacterSpawnPoint spawnPoint)
	{
		spawnPoint.ManagedSpawn();
		mNextSpawnTime = Time.time + mMinTimeBetweenSpawns;
	}

	/// <summary>
	/// Drains the whole queue. Points under the assembly are reported as cancelled, null entries
	/// are dropped, and the rest are re-queued in their original order.
	/// </summary>
	public void CancelQueuedSpawnsInAssembly(AssemblyActivationTracker assemblyParent)
	{
		List<CharacterSpawnPoint> nonmatching = new List<CharacterSpawnPoint>();
		while(mSpawnQueue.Count > 0)
		{
			var spawnPoint = mSpawnQueue.Dequeue();
			if(spawnPoint != null)
			{
				if(spawnPoint.transform.IsChildOf(assemblyParent.transform))
				{
					assemblyParent.ReportCancelledSpawn(spawnPoint);
				}
				else
				{
					nonmatching.Add(spawnPoint);
				}
			}
		}
		for(int i = 0; i < nonmatching.Count; i++)
		{
			mSpawnQueue.Enqueue(nonmatching[i]);
		}
	}
	
	public void DebugReportSpawnError(string error)
	{
		if(RecentDebugErrors == null)
		{
			RecentDebugErrors = new List<DebugSpawnError>();
		}
		RecentDebugErrors.Add(new DebugSpawnError(error, Time.time));
	}
	
	/// <summary>
	/// Rebuilds the label with spawned and pool size per def, a total, and recent errors newest
	/// first. The StringBuilder is reused by zeroing its Length.
	/// </summary>
	void UpdateDebugLabel()
	{
		if(DebugDisplayEnabled)
		{
			if(mDebugString == null)
			{
				mDebugString = new StringBuilder();
			}
			else
			{
				mDebugString.Length = 0;
			}
			
			int totalSpawned = 0;
			int totalPoolSize = 0;
			for(int typeIndex = 0; typeIndex < mNumEnemyTypes && typeIndex < mSpawnDef.StandardEnemies.Length; typeIndex++)
			{
				CharacterDef def = EnemyCharacterDefs[typeIndex];
				if(def != null)
				{
					int numSpawned = CharacterSpawnPool.GetNumSpawned(def);
					int numAvailable = CharacterSpawnPool.GetNumAvailable(def);
					int numPool = numSpawned + numAvailable;
					if(numPool > 0)
					{
						mDebugString.AppendFormat("{0,-24} {1} / {2}\n", def.Identifier, numSpawned, numPool);
					}
					totalSpawned += numSpawned;
					totalPoolSize += numPool;
				}
			}
			
			mDebugString.AppendFormat("\n{0,-24} {1} / {2}", "Total", totalSpawned, totalPoolSize);
			
			if(RecentDebugErrors != null && RecentDebugErrors.Count > 0)
			{
				mDebugString.Append("\n");
				float tooOldTime = Time.time - 10f;
				// Iterating backwards lets RemoveAt prune old errors without skipping the entry
				// that shifts into the removed slot.
				for(int i = (RecentDebugErrors.Count - 1); i >= 0; i--)
				{
					if(RecentDebugErrors[i].ErrorTime >= tooOldTime)
					{
						mDebugString.AppendFormat("\n{0}", RecentDebugErrors[i].ErrorStr);
					}
					else
					{
						RecentDebugErrors.RemoveAt(i);
					}
				}
			}
			
			mDebugLabel.text = mDebugString.ToString();
		}
	}
	
	void LogDifficultyInfo()
	{
		DMDebug.Log("Difficulty {0}. Op {1}. Lev {2}", DifficultyManager.CurrentDifficulty, DifficultyManager.OperationDifficulty, DifficultyManager.LevelDifficulty);
		DMDebug.Log("SpawnDef: {0}", mSpawnDef.Identifier);
		
		float helmetSpawnPercent= DifficultyManager.Instance.GetValue(DifficultyDef.DifficultyDefType.HelmetSpawnPercent);
		float helmetSpawnMax = DifficultyManager.Instance.GetValue(DifficultyDef.DifficultyDefType.HelmetSpawnMax);
		DMDebug.Log("Helmet% {0}, Max {1}", helmetSpawnPercent, helmetSpawnMax);
	}

	/// <summary>
	/// InitPlayerSpawn uses the first entry whose platform matches the running gameplay platform.
	/// </summary>
	[System.Serializable]
	public class PlayerSpawnType
	{
		public string PlayerDefId;
		public Configuration.GameplayPlatforms GameplayPlatform;
	}
	
	/// <summary>
	/// Lookups use an entry's array position as its enum type index. SpawnDefID is written with the
	/// standard prefix, which FixupDefIDForLevel and DefIDToTypeIndex convert to and from the
	/// level's enemy set.
	/// </summary>
	[System.Serializable]
	public class EnemySpawnType
	{
		public string Name;
		public DifficultySpawnDef.EnemyType EnemyType;
		public string SpawnDefID;
	}
}
