/*
 * Generates a side-scrolling level at runtime by chaining baked room assemblies door to door, then
 * loads, instantiates and wires them. Generation either replays a level ID of two-letter assembly
 * IDs or runs a backtracking search over spawn rules. That search places weighted random variants
 * whose doors face the open doors so the positions coincide, and tagged or recipe doors branch
 * into side paths. The order of the spawned list in m_spawnState sets the order of the asset
 * loader queue, the level ID and the waypoint indices. Update starts updateLoad, which
 * instantiates rooms as their loads complete and then runs finishLevelSpawn, a fixed, frame-spread
 * setup sequence that ends by setting IsLevelSpawned.
 */
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Singleton component that owns one generated level; Start spawns immediately from
/// AssemblyDefinitions unless debug level ID entry is enabled, in which case Update collects an ID
/// first.
/// </summary>
public class ProceduralLevelManager : SingletonMonoBehaviour<ProceduralLevelManager>
{
	/// <summary>
	/// One step of a level; a variant qualifies when its HasTags check accepts TagChoices, and the
	/// start and end tag sets decide whether the rule places a start or end room.
	/// </summary>
	[Serializable]
	public class SpawnRule
	{
		/// <summary>
		/// Defaults to an empty array so HasTag returns false and ToString yields an empty string
		/// on a new rule.
		/// </summary>
		public AssemblyTag[] TagChoices = new AssemblyTag[0];
		
		/// <summary>
		/// Linear exact-match search over TagChoices; isRuleStart and isRuleEnd call it with each
		/// start and end tag.
		/// </summary>
		public bool HasTag(AssemblyTag tag)
		{
			for (int i = 0; i < TagChoices.Length; ++i) {
				if (TagChoices[i] == tag) {
					return true;
				}
			}
			return false;
		}
		
		public override string ToString()
		{
			// Joined with ", " for generation error messages such as the no-matching-assemblies
			// report.
			return DMString.Join(TagChoices, ", ");
		}
	}
	
	/// <summary>
	/// Start does nothing when this is null; it is also the table that level IDs are validated
	/// against and looked up in.
	/// </summary>
	public BakedAssemblyDefTable AssemblyDefinitions;
	/// <summary>
	/// Used only when RecipeIdentifier is unspecified; determineSpawnedAssemblies copies it into
	/// each new generation state.
	/// </summary>
	public SpawnRule[] SpawnRules;
	
	/// <summary>
	/// When specified, the recipe's rules replace SpawnRules, and an unknown identifier makes the
	/// generation attempt return null.
	/// </summary>
	public string RecipeIdentifier;
	/// <summary>
	/// Multiplier on a candidate's spawn chance, indexed by the distance from the newest entry of
	/// this branch's MRU list back to the definition's earliest entry, with larger distances
	/// clamped to the last element. With MRU [A, B, C], C gets index 0 and factor 0, A gets index 2
	/// and factor 0.5, and a distance of 7 clamps to index 4 and factor 1.
	/// </summary>
	public float[] AssemblyReuseProbability = new float[] {
		0,
		0.2f,
		0.5f,
		0.8f,
		1
	};
	
	/// <summary>
	/// Attempts per rule in generateProceduralAssemblies; because each attempt recurses into the
	/// next rule, three rules with 5 retries can explore up to 125 branches.
	/// </summary>
	public int MaximumRetries = 5;
	/// <summary>
	/// Variants whose Difficulty exceeds this are never candidates, and it also selects each
	/// variant's spawn probability.
	/// </summary>
	public AssemblyTag Difficulty = AssemblyTag.DiffNone;
	
	/// <summary>
	/// When true, doorsMatch rejects pairing a vent with a regular door.
	/// </summary>
	public bool MatchDoorTypes = true;
	public bool UseBakedPrefabs = true;

	/// <summary>
	/// Consulted only when placing rooms on tag-only special doors, where it lets a room be placed
	/// despite overlapping bounds.
	/// </summary>
	public bool IgnoreCollision;

    /// <summary>
    /// Seed of the latest generation, reused when RandomizeSeed is false so the same rules and
    /// definitions reproduce the same layout.
    /// </summary>
    private int m_lastSeed;

	/// <summary>
	/// Static switch that makes pickRandomCandidate return the candidate with the largest baked
	/// memory, ignoring every probability.
	/// </summary>
	public static bool AlwaysSelectLargestAssemblies = false;

    /// <summary>
    /// When true each generation seeds from the current time; Spawn forces it on before retrying a
    /// failed generation.
    /// </summary>
    public bool RandomizeSeed = true;	

    /// <summary>
    /// When true generation replays CurrentLevelId instead of searching the spawn rules.
    /// </summary>
    public bool OverrideLevelId = false;

    /// <summary>
    /// Enables the usage table: counts are loaded before each spawn, incremented per placed
    /// definition and saved when the level starts.
    /// </summary>
    public bool UseSeenAssemblies = true;

	public float ActivationVolumeInflation = 0.5f;

    /// <summary>
    /// Maps a definition identifier to how many times it has been placed; when null, candidates are
    /// shuffled uniformly instead of sorted by usage.
    /// </summary>
    private Dictionary<string, int> m_usedAssemblies;
	
	/// <summary>
	/// Replaced by a seeded instance at each generation so layout randomness follows the seed; key
	/// placement and door locking use UnityEngine.Random instead.
	/// </summary>
	private System.Random m_random = new System.Random();
	
	/// <summary>
	/// Set true only as the last step of finishLevelSpawn; updateLoad loops until then.
	/// </summary>
	public bool IsLevelSpawned { get; private set; }
    public string ReadableLevelId { get; private set; } // level id with separators, easier for humans to read.

    /// <summary>
    /// Counts updateLoad iterations after the loader reports completion; Spawn resets it to 0.
    /// </summary>
    private int mLoadCompletedFrameCount;

    //--- PLAYER START/END TAG DEFINITIONS ---//
    public static AssemblyTag[]	StartTags = new AssemblyTag[] { AssemblyTag.Start, AssemblyTag.MissionStart, AssemblyTag.Start1, AssemblyTag.Start2 };
    /// <summary>
    /// A rule or variant is a start or end when it carries any tag from these sets, and
    /// findMatchingVariants requires rule and variant to agree on both.
    /// </summary>
    public static AssemblyTag[] EndTags = new AssemblyTag[] { AssemblyTag.End, AssemblyTag.MissionEnd, AssemblyTag.End1, AssemblyTag.End2, AssemblyTag.End3 };

	//--- ASSETS ---//
    private List<BakedAssemblyDef> m_Assemblies;

    /// <summary>
    /// Concatenated two-letter AssemblyIds of the spawned list, or the input replayed when
    /// OverrideLevelId is set.
    /// </summary>
    public string CurrentLevelId;

    //--- PROCEDURAL SPAWN DATA ---//
    private class CandidateVariant
    {
        /// <summary>
        /// A definition paired with one of its variants, with door lists and door-span bounds
        /// precomputed in the constructor for matching and placement.
        /// </summary>
        public BakedAssemblyDef def;
        public BakedAssemblyDef.DesignVariant variant;
        /// <summary>
        /// Untagged doors whose forward x exceeds 0.99, sorted by height so index 0 is the lowest;
        /// rightDoors holds those whose forward x is below -0.99.
        /// </summary>
        public AssemblyMetadata.Door[] leftDoors;
        public AssemblyMetadata.Door[] rightDoors;

        /// <summary>
        /// Set from the variant's difficulty probability by rule matching; candidates built for
        /// special doors keep 1.
        /// </summary>
        public float SpawnProbability = 1.0f;

        /// <summary>
        /// Art bounds narrowed on x to the span between the outermost left and right doors;
        /// InternalDoorBounds does the same for the internal bounds.
        /// </summary>
        public Bounds FullDoorBounds;
        public Bounds InternalDoorBounds;

        public CandidateVariant(BakedAssemblyDef def, BakedAssemblyDef.DesignVariant variant)
        {
            this.def = def;
            this.variant = variant;
            var leftDoorsList = new List<AssemblyMetadata.Door>();
            var rightDoorsList = new List<AssemblyMetadata.Door>();

            // Sentinels so the first door on each side replaces them through Min and Max.
            var leftMostDoor = 10000.0f;
            var rightMostDoor = -10000.0f;
            foreach (var door in variant.DesMetadata.Doors) {
                // Tagged doors are special and are kept out of both lists; they are handled
                // through DesMetadata.Doors directly.
                if (door.Tags != null && door.Tags.Length > 0) {
                    continue;
                }
                // Only nearly axis-aligned x forwards count; a door facing along y or z is logged
                // and joins neither list.
                if (door.Forwards.x > 0.99f) {
                    leftMostDoor = Mathf.Min(leftMostDoor, door.Position.x);
                    leftDoorsList.Add(door);
                } else if (door.Forwards.x < -0.99f) {
                    rightMostDoor = Mathf.Max(rightMostDoor, door.Position.x);
                    rightDoorsList.Add(door);
                } else {
                    DMDebug.Log("Door with unknown forward: {0}", door.Forwards);
                }
                    
            }
            // More than two doors on a side is logged but kept; findValidMatchPermutation only
            // pairs sides with one or two doors, so such a side never pairs there.
            if (leftDoorsList.Count > 2) {
                DMDebug.LogError("Assembly {0}, variant {1} has more than 2 left doors! ({2})", def.Identifier, variant.Name, leftDoorsList.Count);
            }
        
            if (rightDoorsList.Count > 2) {
                DMDebug.LogError("Assembly {0}, variant {1} has more than 2 right doors! ({2})", def.Identifier, variant.Name, rightDoorsList.Count);
            }

            // A side with no doors falls back to the art bounds edge; center x 10 and size x 8
            // give a left edge of 6.
            if (leftDoorsList.Count == 0) {
                leftMostDoor = def.ArtMetadata.LocalBounds.center.x - def.ArtMetadata.LocalBounds.size.x * 0.5f;
            }
            if (rightDoorsList.Count == 0) {
                rightMostDoor = def.ArtMetadata.LocalBounds.center.x + def.ArtMetadata.LocalBounds.size.x * 0.5f;
            }
            // Both spans share the same door x-range, so InternalDoorBounds keeps internal y and z
            // but has the same width as FullDoorBounds.
            this.FullDoorBounds = getDoorBounds(def.ArtMetadata.LocalBounds, leftMostDoor, rightMostDoor);
            this.InternalDoorBounds = getDoorBounds(def.ArtMetadata.InternalBounds, leftMostDoor, rightMostDoor);
                
            // Sort the doors by height, so we can consistently match them with doors in the previous assembly.
            leftDoorsList.Sort((AssemblyMetadata.Door x, AssemblyMetadata.Door y) => x.Position.y.CompareTo(y.Position.y));
            // Same ordering for the right side; findValidMatchPermutation pairs index 0 with 0 and
            // 1 with 1, so both sides must sort the same way.
            rightDoorsList.Sort((AssemblyMetadata.Door x, AssemblyMetadata.Door y) => x.Position.y.CompareTo(y.Position.y));
                
            // Arrays are fixed after construction and shared by every spawn made from this
            // candidate.
            leftDoors = leftDoorsList.ToArray();
            rightDoors = rightDoorsList.ToArray();
        }

        // Narrows the bounds horizontally to the span between the outermost doors.
        private static Bounds getDoorBounds(Bounds original, float leftMost, float rightMost)
        {
            // Only x changes: leftMost 2 and rightMost 14 give center x 8 and size x 12, while y
            // and z stay from the original bounds.
            Vector3 center = original.center;
            Vector3 size = original.size;
            center.x = (leftMost + rightMost) * 0.5f;
            size.x = rightMost - leftMost;
            return new Bounds(center, size);
        }
    }

    /// <summary>
    /// One placed room; addNewSpawn fills its world-space bounds as local bounds offset by
    /// location, and root, activation and tracker stay null until instantiateAssembly runs.
    /// </summary>
    public class SpawnedAssembly
    {
        /// <summary>
        /// World offset added to every local door position and bounds center of the variant.
        /// </summary>
        public Vector3              location;
        public Bounds               fullBounds;
        public Bounds               internalBounds;
        public Bounds               fullDoorBounds;
        public Bounds               internalDoorBounds;

        public BakedAssemblyDef     definition;
        public BakedAssemblyDef.DesignVariant   variant;

        /// <summary>
        /// False for rooms reached through special doors or side recipes.
        /// </summary>
        public bool                 IsMainPath;
        /// <summary>
        /// Index of the rule that placed the room; rooms on tag-only special doors take their
        /// owner's index.
        /// </summary>
        public int                  RuleIndex;

        public GameObject           root;
        /// <summary>
        /// GameObjects holding this room's ActivationVolumes, or a single generated box volume when
        /// the prefab has none.
        /// </summary>
        public GameObject[]         activation;
        public AssemblyActivationTracker tracker;

        public bool                 IsInstantiated;

        /// <summary>
        /// Finds the AssemblyInstance under root whose Assembly name equals the variant's design
        /// metadata name; returns null before instantiation or when none match, and callers skip
        /// such rooms.
        /// </summary>
        public GameObject GetDesignVariantRoot()
        {
            if (root != null) {
                AssemblyInstance[] instances = root.GetComponentsInChildren<AssemblyInstance>();
                foreach (AssemblyInstance instance in instances) {
                    // Instances without an assembly reference cannot be compared and are skipped.
                    if (instance.Assembly == null) {
                        continue;
                    }
                    if (variant == null) {
                        DMDebug.LogError("GetDesignVariantRoot{0}: null variant.", definition);
                    } else if (variant.DesMetadata == null) {
                        DMDebug.LogError("GetDesignVariantRoot{0}: Variant {1} has null DesMetadata.", definition, variant.Name);
                    } else if (instance.Assembly.name == variant.DesMetadata.name) {
                        return instance.gameObject;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A is the room that owned the open door and B the room placed against it; doorB.Position plus
    /// spawnB.location is the world meeting point used for checkpoints and warners.
    /// </summary>
    private class MatchedDoor
    {
        public SpawnedAssembly spawnA;
        public AssemblyMetadata.Door doorA;
        public SpawnedAssembly spawnB;
        public AssemblyMetadata.Door doorB;
    }

    /// <summary>
    /// An open door waiting for a neighbour; its world position is spawn.location plus
    /// door.Position.
    /// </summary>
    private class UnmatchedDoor
    {
        public SpawnedAssembly spawn;
        public AssemblyMetadata.Door door;
    }

    /// <summary>
    /// A partial layout; a copy is made before every attempt so a failed branch is discarded by
    /// dropping the copy.
    /// </summary>
    private class ProceduralState
    {
        public List<SpawnedAssembly>    Spawned;
        public List<MatchedDoor>        Matches;
        /// <summary>
        /// Definitions in placement order, duplicates allowed; used for the Unique filter and the
        /// reuse probability distance.
        /// </summary>
        public List<BakedAssemblyDef>   MRU;
        public List<SpawnRule>          SpawnRules;
        public RecipeDef                Recipe;

        /// <summary>
        /// Copied onto each new spawn; false while a side recipe is being generated.
        /// </summary>
        public bool IsMainPath;

        public ProceduralState()
        {
            Spawned     = new List<SpawnedAssembly>();
            Matches     = new List<MatchedDoor>();
            MRU         = new List<BakedAssemblyDef>();
            SpawnRules  = new List<SpawnRule>();
            IsMainPath  = true;
        }

        /// <summary>
        /// Copies the list containers only; the SpawnedAssembly and MatchedDoor objects are shared
        /// between the copy and the original.
        /// </summary>
        public ProceduralState(ProceduralState toClone)
        {
            Spawned     = new List<SpawnedAssembly>(toClone.Spawned);
            MRU         = new List<BakedAssemblyDef>(toClone.MRU);
            SpawnRules  = new List<SpawnRule>(toClone.SpawnRules);
            Matches     = new List<MatchedDoor>(toClone.Matches);
            Recipe      = toClone.Recipe;
            IsMainPath  = toClone.IsMainPath;
        }

        /// <summary>
        /// Each recipe rule becomes a SpawnRule whose TagChoices is the rule's RequiredTags array
        /// itself, not a copy.
        /// </summary>
        public void SetRulesFromRecipe(RecipeDef recipe)
        {
            this.Recipe = recipe;
            this.SpawnRules = new List<SpawnRule>();
            foreach (RecipeDef.Rule srcRule in recipe.Rules) {
                SpawnRule rule = new SpawnRule();
                rule.TagChoices = srcRule.RequiredTags;
                this.SpawnRules.Add(rule);
            }
        }
    }
    /// <summary>
    /// LeftToRight attaches new rooms by their left doors and exposes their right doors as the next
    /// open doors; RightToLeft does the reverse.
    /// </summary>
    private enum SpawnDirection
    {
        LeftToRight,
        RightToLeft
    }
    /// <summary>
    /// Result of the latest generation, null when it failed; the accessors and finishLevelSpawn
    /// read from it.
    /// </summary>
    private ProceduralState             m_spawnState;
    /// <summary>
    /// Created by Spawn only in play mode; while null, the debug label shows the failure text and
    /// load progress reads 0.
    /// </summary>
    private ProceduralAssetLoader       m_assetLoader;
    /// <summary>
    /// When null, validateAssembly rejects definitions without baked resources and a baked level
    /// path.
    /// </summary>
    private AssemblyDefTable            m_rawAssemblies;
    
    /// <summary>
    /// Every instantiated root, destroyed by Cleanup.
    /// </summary>
    private List<GameObject>            m_Spawned = new List<GameObject>();
    /// <summary>
    /// Set once in Update so the loading coroutine is started a single time.
    /// </summary>
    private bool                        mHasSpawnedUpdateLoadCoroutine;
    
    // DEBUG: LABELS
    private UILabel                     m_debugLabel;
    /// <summary>
    /// Randomization errors appended through AddErrorDisplayText and shown under the debug label.
    /// </summary>
    private StringBuilder               m_labelErrorText = new StringBuilder(); // used to append error messages to debug window 

    private float                       m_lastDebugUpdate;
    public void                         SetDebugLabel(UILabel label) { m_debugLabel = label; }
    
    // DEBUG: LEVEL ID ENTRY
    public static bool                  EnableDebugIdEntry;
    /// <summary>
    /// Exists only while the debug level ID entry is running; cleared when it completes or on
    /// Cleanup.
    /// </summary>
    private DebugLevelIdEntry           mDebugLevelIdEntry;
    private StringBuilder               m_debugStringBuilder = new StringBuilder();

    // DEBUG: LAST ERRORS
    private string      m_lastSpawnErrorMainPath;
    /// <summary>
    /// Highest rule number a main-path error was reported at; only errors at that rule or deeper
    /// replace the stored message, so the failure text shows the deepest failure.
    /// </summary>
    private int         m_lastSpawnErrorMainPathRule;
    private string      m_lastSpawnErrorSubPath;
    private int         m_lastSpawnErrorSubPathRule;

    // AUDIO VOLUME SAVE FOR RELOADS
	private float m_oldSFXVolume;
	/// <summary>
	/// Volumes saved before loading mutes effects, restored in finishLevelSpawn.
	/// </summary>
	private float m_oldMusicVolume;

    /// <summary>
    /// Destroys everything spawned and removes the level start callback that finishLevelSpawn
    /// registers.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();
        this.Cleanup();
        if (LevelFlow.Instance != null)
            LevelFlow.Instance.DeRegisterStartEvent(OnLevelStart);

        this.AssemblyDefinitions = null;
    }
    
    /// <summary>
    /// Spawns with no raw table, so only baked definitions with resources pass validation.
    /// </summary>
    private void Start()
    {
        if (AssemblyDefinitions == null)
            return;
        
        // Register for our debug handling callback
        SingletonMonoBehaviour<DMUIDebugManager>.instance.RegisterDebugElement("Procedural", "Mission/Debug/ProceduralDebug");

        AssemblyDefTable rawTable = null;
        IsLevelSpawned = false;
        
        // With debug entry enabled the spawn is deferred to updateDebugIdEntry, which calls Spawn
        // once an ID is entered.
        if (!EnableDebugIdEntry)
        {
            Spawn(rawTable, AssemblyDefinitions, false);
        }
        
    }

    /// <summary>
    /// Guards finishLevelSpawn so a second run exits immediately.
    /// </summary>
    private bool m_finishLevelSpawnActive = false;
    /// <summary>
    /// updateLoad breaks out on the second iteration that sees the load complete, giving the last
    /// instantiation a frame to settle.
    /// </summary>
    private static readonly int     FinishSpawnDelayFrames = 2;

    /// <summary>
    /// Reports 0 until Spawn has created the loader.
    /// </summary>
    public float GetLoadProgress()
    {
        return m_assetLoader != null ? m_assetLoader.GetLoadProgress() : 0.0f;
    }

    /// <summary>
    /// Path logging is turned off every frame; while debug ID entry is active, loading is not
    /// started and the debug label is not refreshed.
    /// </summary>
    private void Update()
    {
        AstarPath.active.logPathResults = PathLog.None;
        if (EnableDebugIdEntry)
        {
            updateDebugIdEntry();
            return;
        }

        if (!mHasSpawnedUpdateLoadCoroutine)
        {
            mHasSpawnedUpdateLoadCoroutine = true;
            // Runs until IsLevelSpawned, and needs m_assetLoader from Spawn before it can
            // progress; until then it only waits frames.
            StartCoroutine(updateLoad());
        }
        updateDebugLabel();
    }

    /// <summary>
    /// Refreshes at most once a second and only while the label is active, showing the failure text
    /// without a loader, the current load during loading, and otherwise the player's rooms plus the
    /// level ID.
    /// </summary>
    private void updateDebugLabel()
    {
        // update debug label
        var debugTimeDelta = Time.time - m_lastDebugUpdate;
        if (m_debugLabel != null && m_debugLabel.gameObject.activeInHierarchy && debugTimeDelta > (1.0f))
        {
            m_lastDebugUpdate = Time.time;

            if (m_assetLoader == null)
            {
                m_debugLabel.text = getProceduralFailureText();
            }
            else if (!m_assetLoader.IsLoadComplete() && m_assetLoader.CurrentAssembly() != null)
            {
                // Shown while assemblies are still loading; the same text is also logged.
                var loadStatus = m_assetLoader.GetLoadStatusDescription();
                m_debugLabel.text = 
                    string.Format("Loading {0} ({1}/{2}):\n{3}\nFree RAM: {4:N0}",
                                  m_assetLoader.CurrentAssembly(),
                                  m_spawnState.Spawned.Count - m_spawnState.Spawned.Count,
                                  m_spawnState.Spawned.Count,
                                  loadStatus,
                                  NativePS3.GetFreeMemory());
                DMDebug.Log(m_debugLabel.text);
            }
            else if (m_spawnState != null)
            {
                int bakeAssetSize       = 0;
                int lightmapSize        = 0;
                int loadedMaterialCount = 0;

                m_debugStringBuilder.Length = 0;
                m_debugStringBuilder.Append("Player: ");
                bool stringHasPlayerAssembly = false;
                // Each room whose activation volumes contain the player adds one entry, with later
                // entries indented on new lines, since overlapping volumes near a door can hold
                // the player in two rooms.
                foreach(var assembly in m_spawnState.Spawned)
                {
                    if (assembly.definition != null && assembly.definition.BakedResources != null) {
                        bakeAssetSize += assembly.definition.BakedResources.BakeMeshMemory;
                        lightmapSize += assembly.definition.BakedResources.LightmapMemory;
                    }
                    if (assembly.activation == null) {
                        continue;
                    }

                    bool assemblyIsPlayer = isAssemblyPlayer(assembly);
                    if (assemblyIsPlayer)
                    {
                        if (stringHasPlayerAssembly) {
                            m_debugStringBuilder.Append("\n        ");
                        }
                        stringHasPlayerAssembly = true;
                        // The rule number is printed 1-based against the inspector SpawnRules
                        // count.
                        m_debugStringBuilder.AppendFormat("({0}) {1}:{2} (rule {3}/{4})",
                                                          assembly.variant.AssemblyId,
                                                          assembly.definition.Identifier,
                                                          assembly.variant.Name,
                                                          assembly.RuleIndex + 1,
                                                          SpawnRules.Length);

                        var tracker =  assembly.root.GetComponent<AssemblyActivationTracker>();
                        if (tracker != null)
                        {
                            m_debugStringBuilder.AppendFormat("\nEnemies - {0} active - {1} attack - {2} path queue - {3} despawned",
                                                              tracker.SpawnedAICount,
                                                              AIManager.Instance.TotalAttackingAICount,
                                                              AstarPath.pathQueue.Count,
                                                              tracker.DespawnedAICount);
                        }
                    }

                    ++loadedMaterialCount;
                }
                // ReadableLevelId separates the two-letter IDs with dots.
                m_debugStringBuilder.AppendFormat("\nRecipe: {0} Level ID: {1}", RecipeIdentifier, ReadableLevelId);
                m_debugLabel.text = m_debugStringBuilder.ToString();
                // Errors accumulate for the life of the manager and are appended on every refresh.
                if (m_labelErrorText.Length > 0) {
                    m_debugLabel.text += m_labelErrorText.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Called every frame while EnableDebugIdEntry is set; on completion a non-empty ID switches
    /// generation to replay it and an empty one generates normally.
    /// </summary>
    private void updateDebugIdEntry()
    {
        SingletonMonoBehaviour<DMUIDebugManager>.instance.ShowDebugElement("Procedural");
        if (mDebugLevelIdEntry == null)
        {
            mDebugLevelIdEntry = new DebugLevelIdEntry(AssemblyDefinitions, m_debugLabel);
        }
        mDebugLevelIdEntry.Update();
        if (mDebugLevelIdEntry.IsComplete) {
            CurrentLevelId = mDebugLevelIdEntry.CustomLevelId;
            OverrideLevelId = CurrentLevelId.Length > 0;
            EnableDebugIdEntry = false;
            // Uses no raw table, so baked resources are required as in Start.
            Spawn(null, AssemblyDefinitions, false);
            mDebugLevelIdEntry = null;
        }
    }
    
    /// <summary>
    /// Polls once per frame: starts the loader's own update coroutine whenever it is idle,
    /// instantiates each assembly the loader reports finished, and after completion runs
    /// finishLevelSpawn.
    /// </summary>
    private IEnumerator updateLoad()
    {
        while (!IsLevelSpawned)
        {
            if (m_assetLoader != null)
            {
                if (!m_assetLoader.IsLoadComplete() && !m_assetLoader.IsUpdating())
                {
                    StartCoroutine( m_assetLoader.Update(this) );
                }
                string assemblyName = null;
                int assemblyIndex   = -1;
                // The reported index goes straight into m_spawnState.Spawned, relying on Spawn
                // having queued assemblies in that list's order.
                if (m_assetLoader.HasAssemblyCompleted(out assemblyName, out assemblyIndex))
                {
                    var completedLoad = m_spawnState.Spawned[assemblyIndex];
                    if (!completedLoad.IsInstantiated) {
                        // Instantiation waits for the end of the frame and is skipped for an
                        // assembly already instantiated.
                        yield return new WaitForEndOfFrame();
                        this.instantiateAssembly(completedLoad);
                    }
                }
                
                // Counting continues across iterations, so the loop ends FinishSpawnDelayFrames
                // iterations after completion is first seen.
                if (m_assetLoader.IsLoadComplete()) {
                    ++mLoadCompletedFrameCount;
                    if (mLoadCompletedFrameCount >= ProceduralLevelManager.FinishSpawnDelayFrames) {
                        break;
                    }
                }
            }
            yield return new WaitForEndOfFrame();
        }
        yield return StartCoroutine(finishLevelSpawn());
    }
    
      
    
    //--- ACCESSOR FUNCTIONS ---//
    
	private string getProceduralFailureText() {
	    // Header with the current level and recipe, then the deepest recorded main-path error and
	    // sub-path error, each only if one was recorded.
	    string failText = string.Format("PROCEDURAL LEVEL FAILURE. Level {0} Recipe {1}\n",
		                                LevelFlow.Instance.CurrentLevel != null ? LevelFlow.Instance.CurrentLevel.Identifier : "<null>",
		                                RecipeIdentifier);
        if (m_lastSpawnErrorMainPath != null) {
            failText += m_lastSpawnErrorMainPath + "\n";
        }
        if (m_lastSpawnErrorSubPath != null) {
            failText += m_lastSpawnErrorSubPath;
        }
        return failText;
    }
    
    /// <summary>
    /// Returns true if the given assembly index is part of the main spawn path.
    /// </summary>
    public bool isAssemblyOnMainPath(int iAssemblyIndex)
    {
        // An index past the end is logged and treated as main path.
        if (iAssemblyIndex >= m_spawnState.Spawned.Count) {
            DMDebug.LogError("invalid iAssemblyIndex passed to isAssemblyOnMainPath", iAssemblyIndex);
            return true;
        }
        var spawnAssembly = m_spawnState.Spawned[iAssemblyIndex];
        return spawnAssembly.IsMainPath;
    }
    /// <summary>
    /// An out-of-range index is logged and reported as not secret; otherwise the variant's Secr tag
    /// decides.
    /// </summary>
    public bool isAssemblySecret(int iAssemblyIndex)
    {
        if (iAssemblyIndex >= m_spawnState.Spawned.Count) {
            DMDebug.LogError("invalid iAssemblyIndex passed to isAssemblySecret", iAssemblyIndex);
            return false;
        }
        var spawnAssembly = m_spawnState.Spawned[iAssemblyIndex];
        return spawnAssembly.variant.HasTag(AssemblyTag.Secr);
    }
    
    /// <summary>
    /// Determines whether the supplied ActivationVolume is Active
    /// </summary>
    /// <returns>true if this is the active assembly, false otherwise</returns>
    private bool isAssemblyActive(SpawnedAssembly assembly)
    {
        // True when any non-null volume reports IsActive.
        foreach (var volume in assembly.activation) {
            var activation = volume != null ? volume.GetComponent<ActivationVolume>() : null;
            if (activation != null && activation.IsActive) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any volume reports the player inside; every caller checks that activation is
    /// non-null first.
    /// </summary>
    private bool isAssemblyPlayer(SpawnedAssembly assembly) {
        foreach (var volume in assembly.activation)
        {
            if (volume == null) {
                continue;
            }

            var activation = volume.GetComponent<ActivationVolume>() ;
            if (activation != null && activation.IsPlayerInVolume) {
                return true;
            }
        }
        return false;
    }
    
	/// <summary>
	/// Returns a copy, or an empty array before generation, so callers cannot change the spawned
	/// list through it.
	/// </summary>
	public SpawnedAssembly[] GetSpawnedAssemblies() {
	    if (m_spawnState != null) {
	        return m_spawnState.Spawned.ToArray();
	    }
	    return new SpawnedAssembly[0];
	}
	
	/// <summary>
	/// Can return several rooms, since overlapping activation volumes near a doorway can both
	/// contain the player.
	/// </summary>
	public List<SpawnedAssembly> GetPlayerAssemblies()
    {
        var results = new List<SpawnedAssembly>();
        if (m_spawnState != null) {
            foreach(var assembly in m_spawnState.Spawned)
            {
                if (assembly.activation == null) {
                    continue;
                }
                if (isAssemblyPlayer(assembly))
                {
                    results.Add(assembly);
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Among rooms containing the player, picks the one whose root is furthest along x; returns
    /// null when none contains the player or before generation.
    /// </summary>
    public SpawnedAssembly GetCurrentPlayerAssembly()
    {
        if (m_spawnState != null)
        {
            SpawnedAssembly assembly = null;
            float assemblyDistance = float.MinValue;
            for (int i = 0; i < m_spawnState.Spawned.Count; ++i)
            {
                var current = m_spawnState.Spawned[i];
                if (current.activation == null) {
                    continue;
                }
                if (isAssemblyPlayer(current))
                {
                    // always select the furthest right one...
                    if (current.root.transform.position.x > assemblyDistance){
                        assemblyDistance = current.root.transform.position.x;
                        assembly = current;
                    }
                }
            }
            return assembly;
        }
        return null;
    }

    public bool IsPlayerInAssemblyWith(GameObject other)
    {
        // determines if the other object belongs to the same ActivationVolume the player is active in

        foreach (SpawnedAssembly assembly in m_spawnState.Spawned) {
            // Rooms without activation volumes have not been instantiated yet and never count.
            if (assembly.activation == null) {
                continue;
            }

            // True when other sits under the root of any room the player is currently in.
            if (isAssemblyPlayer(assembly) && DMGameObject.IsDescendent(other, assembly.root)) {
                return true;
            }
        }
        return false;
    }   
	
	/// <summary>
	/// Identifiers can repeat when the player stands in two rooms of the same definition.
	/// </summary>
	public List<string> GetPlayerAssemblyNames()
    {
        var results = new List<string>();

        if (m_spawnState != null) {
            foreach(var assembly in m_spawnState.Spawned)
            {
                if (assembly.activation == null) {
                    continue;
                }

                if (isAssemblyPlayer(assembly))
                {
                    results.Add(assembly.definition.Identifier);
                }
            }
        }
        return results;
    }
    
    /// <summary>
    /// Indices into the spawned list, collected in increasing order, of the rooms that contain the
    /// player.
    /// </summary>
    public List<int> GetPlayerWaypoints()
    {
        var results = new List<int>();
        if (m_spawnState != null) {
            for (int i = 0; i < m_spawnState.Spawned.Count; ++i)
            {
                var assembly = m_spawnState.Spawned[i];
                if (assembly.activation == null) {
                    continue;
                }
                
                if (isAssemblyPlayer(assembly))
                {
                    results.Add(i);
                }
            }
        }
        return results;
    }
    
    /// <summary>
    /// Largest player waypoint index, or -1 when there is none; waypoints [3, 4] give 4.
    /// </summary>
    public int GetPlayerWaypoint()
    {
        var waypoints = GetPlayerWaypoints();
        
        if (waypoints.Count == 0)
            return -1;
        if (waypoints.Count == 1)
            return waypoints[0];
        
        var maxWaypoint = waypoints[0];
        foreach (var waypoint in waypoints) {
            if (waypoint > maxWaypoint)
                maxWaypoint = waypoint;
        }
        
        return maxWaypoint;
    }
    

    /// <summary>
    /// Returns the number of procedural waypoints that the procedural spawn places.
    /// These waypoints usually correspond to room areas, and may or may not have spawned enemies
    /// in them.
    /// </summary>
    public int GetWaypointCount()
	{
		// Counts every spawned room, side-path rooms included.
		return m_spawnState.Spawned.Count;
	}
    
    //--- PROCEDURAL SPAWN FUNCTIONS ---//

    public void Spawn(AssemblyDefTable rawTable, BakedAssemblyDefTable bakedTable, bool loadAllAssets)
    {
        // Resets load state, loads usage counts, generates a layout with retries, records the
        // level ID and usage, then queues each room with a new asset loader; the actual loading
        // happens in updateLoad.
        IsLevelSpawned = false;
        mLoadCompletedFrameCount = 0;
        if (UseSeenAssemblies) {
            loadSeenAssemblies();
        } else {
            m_usedAssemblies = null;
        }
        
        m_rawAssemblies = rawTable;
        m_spawnState = determineSpawnedAssemblies(bakedTable.Definitions);
        int outOfLoop = 0;
        // Each retry forces a time-based seed instead of reusing m_lastSeed, and after 1001
        // retries generation gives up.
        while (m_spawnState == null) {
            // retries are limited so generation gives up at some point.
            outOfLoop++;
            RandomizeSeed = true;
            m_spawnState = determineSpawnedAssemblies(bakedTable.Definitions);
            if (outOfLoop > 1000) {
                break;
            }
        }
        // On failure the failure text is logged, the debug panel is shown, and no loader is
        // created, so updateLoad keeps waiting.
        if (m_spawnState == null) {
            DMDebug.LogError(getProceduralFailureText());
            SingletonMonoBehaviour<DMUIDebugManager>.instance.ShowDebugElement("Procedural");
            return;
        }
        
        // Done before loading so CurrentLevelId reflects the layout immediately.
        SetLevelIdFromSpawnState(m_spawnState);
        
        // Counts change only in memory here; saveSeenAssemblies persists them when the level
        // starts.
        if (UseSeenAssemblies) {
            foreach (SpawnedAssembly assembly in m_spawnState.Spawned) {
                string identifier = assembly.definition.Identifier;
                int count;
                if (!m_usedAssemblies.TryGetValue(identifier, out count)) {
                    count = 0;
                }
                m_usedAssemblies[identifier] = count + 1;
            }
        }

        // Outside play mode only the layout and level ID are produced.
        if (Application.isPlaying)
        {
            
            m_assetLoader = new ResourcesAssetLoader(rawTable, bakedTable);
            foreach (var spawnedAssembly in m_spawnState.Spawned)
            {
                // Queued in spawned-list order, which updateLoad relies on when mapping a
                // completed load index back to a room.
                m_assetLoader.AddAssembly(spawnedAssembly.definition.Identifier, spawnedAssembly.variant.Name, spawnedAssembly.location);
            }
            
            if (loadAllAssets)
            {
                while (!IsLevelSpawned) {
                    updateLoad();
                }
            } else {
                // Effects are muted and audio tracking disabled while rooms load; the saved
                // volumes are restored at the end of finishLevelSpawn.
                this.m_oldSFXVolume = AudioSetManager.Instance.GlobalSFXVolume;
                this.m_oldMusicVolume = AudioSetManager.Instance.GlobalMusicVolume;
				AudioSetManager.Instance.SetVolumes(0, this.m_oldMusicVolume); // mute sfx spam while loading
                AudioSourceTracker.DisableTracking = true;
            }
        }
    }
    
    /// <summary>
    /// Drops the loader and debug entry, destroys every instantiated root, and clears the matches
    /// and spawned list.
    /// </summary>
    public void Cleanup()
    {
        m_assetLoader = null;
        mDebugLevelIdEntry = null;
        foreach (GameObject obj in m_Spawned)
        {
            DestroyImmediate(obj);
        }
        
        m_Spawned.Clear();
        m_rawAssemblies = null;

        if (m_spawnState != null) {
            if (m_spawnState.Matches != null) {
                foreach(MatchedDoor match in m_spawnState.Matches)
                {
                    match.doorA = null;
                    match.doorB = null;

                    // Roots are reached through both the matches and the spawned list.
                    DestroyImmediate(match.spawnA.root);
                    DestroyImmediate(match.spawnB.root);
                }
                m_spawnState.Matches.Clear();
            }
            
            if (m_spawnState.Spawned != null) {
                foreach(SpawnedAssembly spawn in m_spawnState.Spawned)
                {
                    DestroyImmediate(spawn.root);
                    spawn.tracker = null;
                }
                m_spawnState.Spawned.Clear();
            }
        }
    }

    /// <summary>
    /// Runs the post-load setup in order, yielding a frame between steps. Rooms are activated first
    /// because instantiation left them inactive, and randomization and volume linking need the
    /// design variant roots. Checkpoints and warners attach to matched doors, and IsLevelSpawned is
    /// set only after characters are initialized.
    /// </summary>
    private IEnumerator finishLevelSpawn()
    {
        if (m_finishLevelSpawnActive)
            yield break;
        m_finishLevelSpawnActive = true;
        
        // Collects garbage before setup and again after the door and key step.
        System.GC.Collect();
        yield return new WaitForEndOfFrame();

        AssemblyVFXPool.InitializePools();
        yield return new WaitForEndOfFrame();

        // enable assemblies...
        foreach (var assembly in m_spawnState.Spawned)
        {
            // One room is activated per frame to spread the activation cost.
            if (assembly != null && assembly.root != null) {
                assembly.root.SetActive(true);
            }
            yield return new WaitForEndOfFrame();
        }

        // Spawn groups are prepared before object randomization runs.
        updateSpawnGroups();
        yield return new WaitForEndOfFrame();

        // Placing Computers, AI's, Lockers etc
        yield return StartCoroutine(handleObjectRandomization());
        yield return new WaitForEndOfFrame();

        // Connect ActivationVolumes
        yield return StartCoroutine(updateActivationVolumes());
        yield return new WaitForEndOfFrame();

        // Both iterate the door matches and parent their volumes to room B, so they need the roots
        // activated above.
        createRespawnCheckpoints();
        createThreatPenaltyWarningVolumes();
        yield return new WaitForEndOfFrame();

        // Lock Doors and add keys.
        handleDoorsAndKeys();
        yield return new WaitForEndOfFrame();
        
        // Runs after every tracker exists, since the searchable is stored on each room's tracker.
        cacheGoalSearchable();
        yield return new WaitForEndOfFrame();


        System.GC.Collect();
        yield return new WaitForEndOfFrame();
        
        
        var pathFind = AstarPath.active;
        if (pathFind) {
        	// The flood fill runs after every room's nav graph exists.
        	pathFind.maxNearestNodeDistance = 2f;
            pathFind.FloodFill ();
        }
        yield return new WaitForEndOfFrame();

        if (AudioSetManager.Instance != null) {
            AudioSetManager.Instance.SetVolumes(this.m_oldSFXVolume,this.m_oldMusicVolume);
        }
        AudioSourceTracker.DisableTracking = false;

        yield return new WaitForEndOfFrame();
        // register goals for level flow
        if (LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null) {
            // Usage counts are saved through OnLevelStart once the level starts; goals are applied
            // right after registering.
            LevelFlow.Instance.RegisterStartEvent(OnLevelStart);
            
            LevelFlow.Instance.CurrentLevel.ApplyGoals();
        }

        yield return new WaitForEndOfFrame();
        if (CharacterSpawnManager.Instance != null)
            yield return StartCoroutine(CharacterSpawnManager.Instance.InitCharacterSpawnManager());

        // Marks the level as ready for callers checking IsLevelSpawned.
        IsLevelSpawned = true;
    }

    /// <summary>
    /// Persists usage counts only once the level actually starts.
    /// </summary>
    private void OnLevelStart(object sender, LevelFlowEventArgs args)
    {
        this.saveSeenAssemblies();
    }
    
    
    //--- PROCEDURAL FUNCTIONS ---//
    
    private void instantiateAssembly(SpawnedAssembly spawn)
    {
        // The guard makes a second call for the same room a no-op.
        if (spawn.IsInstantiated)
            return;
        
        spawn.root  = this.spawnAssembly(spawn);
        // Volumes are gathered before deactivation because GetComponentsInChildren without
        // arguments skips inactive objects.
        var volumes = spawn.root.GetComponentsInChildren<ActivationVolume>();
        
        // Stays inactive until finishLevelSpawn activates rooms in order.
        spawn.root.SetActive(false);

        if (volumes.Length > 0) {
            // Each volume records this room as its owner.
            spawn.activation = new GameObject[volumes.Length];
            for (int v = 0; v < volumes.Length; ++v) {
                spawn.activation[v] = volumes[v].gameObject;
                volumes[v].mOwnerAssembly = spawn;
            }
        } else {
            // Create artificial ActivationVolume over entire assembly.
            var activationArea                      = new GameObject("Activation - " + spawn.root.name, typeof(ActivationVolume), typeof(BoxCollider));
            activationArea.transform.parent         = spawn.root.transform;
            activationArea.transform.position       = spawn.root.transform.position;
            
            var boxCollider                         = (activationArea.collider as BoxCollider);
            boxCollider.isTrigger                   = true;
            boxCollider.center                      = spawn.fullDoorBounds.center - spawn.location;
            boxCollider.size                        = spawn.fullDoorBounds.size;

            spawn.activation = new GameObject[1];
            spawn.activation[0] = activationArea;
            var volume = activationArea.GetComponent<ActivationVolume>();
            volume.mOwnerAssembly = spawn;
        }

        // The tracker receives the rule index and the volume objects.
        spawn.tracker = spawn.root.AddComponent<AssemblyActivationTracker>();
		var spawnRuleIndex = spawn.RuleIndex;
        spawn.tracker.Init(spawnRuleIndex, spawn.activation);
        
        spawn.IsInstantiated = true;
    }

    /// <summary>
    /// Gathers randomization spawns and activators from every room's design variant root and places
    /// computers first. Rewards, security, objects and activators are then applied in that order,
    /// and each stage's errors are logged and displayed.
    /// </summary>
    private IEnumerator handleObjectRandomization()
    {
        if (m_spawnState != null)
        {
            List<RewardRandomizationSpawn> rewardSpawns = new List<RewardRandomizationSpawn>(64);
            List<ObjectRandomizationSpawn> objectSpawns = new List<ObjectRandomizationSpawn>(128);
            List<ObjectRandomizationActivator> objects = new List<ObjectRandomizationActivator>(128);
            List<SecurityRandomizationSpawn> securitySpawns = new List<SecurityRandomizationSpawn>(64);
            
            foreach (SpawnedAssembly assembly in m_spawnState.Spawned)
            {
                GameObject prefabRootOrDesignVariant = assembly.GetDesignVariantRoot();
                if (prefabRootOrDesignVariant == null) {
                    continue;
                }
                
                // Randomize SpawnPoints like lockers, regions, crash cars, machines, computer spawns, books, etc.
				bool isSecretRoom = assembly.variant.HasTag(AssemblyTag.Secr) || assembly.variant.HasTag(AssemblyTag.Treas) || assembly.variant.HasTag(AssemblyTag.TreasEnd) || assembly.variant.HasTag(AssemblyTag.Jail);
				int secretRoomPriority = 10;
				// Each spawn is sorted into one list by its concrete type; other
				// RandomizationSpawnBase types are ignored.
				RandomizationSpawnBase[] assemblySpawns = DMGameObject.FindComponentsInChildren<RandomizationSpawnBase>(prefabRootOrDesignVariant);
				foreach (var rand in assemblySpawns)
				{
					var randObj = rand as ObjectRandomizationSpawn;
					if (randObj != null) {
						if (isSecretRoom) {
							randObj.Priority = secretRoomPriority;
						}
						objectSpawns.Add(randObj);
					} else {
						var randReward = rand as RewardRandomizationSpawn;
						if (randReward != null) {
							if (isSecretRoom) {
								randReward.Priority = secretRoomPriority;
							}
							rewardSpawns.Add(randReward);
						} else {
	                        var randSecurity = rand as SecurityRandomizationSpawn;
	                        if (randSecurity != null) {
								securitySpawns.Add(randSecurity);
	                        }
						}
					}
				}
                // Randomize ObjectRandomizationActivator like books, crash cars
                var objs = DMGameObject.FindComponentsInChildren<ObjectRandomizationActivator>(prefabRootOrDesignVariant);
                // Activators are collected separately from the spawn points and randomized last.
                objects.AddRange(objs);

                // Yields once per room to spread the search cost.
                yield return new WaitForEndOfFrame();
            }
            
            // We are placing the computers first because we need to 'predict' how many other objects will spawn.
            // Currently some will have a big enough chance that we can confidently predict how many computers to place.
            List<int> computerOffsetCounts = new List<int>();
            // ProcessPlacedComputers fills computerOffsetCounts, which the object stage consumes,
            // so computers must be placed first.
            yield return StartCoroutine(ObjectRandomizationSpawn.ProcessPlacedComputers(this, m_spawnState.Spawned, computerOffsetCounts) );
            yield return new WaitForEndOfFrame();
            
            StringBuilder errorStr = new StringBuilder();

            ObjectRandomizationManager.ApplyRandomization(rewardSpawns, ref errorStr);
            if (errorStr.Length > 0) {
                string addError = "Reward (Safe) Randomization: " + errorStr.ToString();
                AddErrorDisplayText(addError);
                DMDebug.LogError(addError);
                // errorStr is shared by every stage, so it is cleared after each report to keep
                // messages from repeating.
                errorStr.Length = 0;
            }
            yield return new WaitForEndOfFrame();
            
            ObjectRandomizationManager.ApplyRandomization(securitySpawns, ref errorStr);
            if (errorStr.Length > 0) {
                string addError = "Security Randomization: " + errorStr.ToString();
                AddErrorDisplayText(addError);
                DMDebug.LogError(addError);
                errorStr.Length = 0;
            }
            yield return new WaitForEndOfFrame();

            ObjectRandomizationManager.ApplyRandomization(objectSpawns, computerOffsetCounts, ref errorStr);
            if (errorStr.Length > 0) {
            	string addError = "Object Randomization: " + errorStr.ToString();
                AddErrorDisplayText(addError);
                DMDebug.LogError(addError);
                errorStr.Length = 0;
            }

            ObjectRandomizationManager.ApplyRandomization(objects, ref errorStr);
            if (errorStr.Length > 0) {
                string addError = "Activator Randomization: " + errorStr.ToString();
                AddErrorDisplayText(addError);
                DMDebug.LogError(addError);
                errorStr.Length = 0;
            }

        }
    }

    /// <summary>
    /// Each message goes on its own line below the debug label text.
    /// </summary>
    public void AddErrorDisplayText(string err)
    {
        m_labelErrorText.AppendFormat("\n{0}", err);
    }

    /// <summary>
    /// Stores the first LevelGoalSearchable found in each room's design variant on that room's
    /// tracker.
    /// </summary>
    private void cacheGoalSearchable()
    {
        if (m_spawnState != null) {
            foreach (var assembly in m_spawnState.Spawned) {
                var DesignVariantRoot = assembly.GetDesignVariantRoot();
                if (DesignVariantRoot != null)
                {
                    var searchable = DMGameObject.FindComponentInChildren<LevelGoalSearchable>(DesignVariantRoot);
                    if (searchable != null)
                    {
                        var tracker = assembly.tracker;
                        if (tracker != null)
                        {
                            tracker.GoalSearchable = searchable;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives each room's tracker its exit door, and for rooms tagged Key may lock that door and
    /// hide the generated key in a random searchable of the same room.
    /// </summary>
    private void handleDoorsAndKeys()
    {
        if (m_spawnState != null) 
        {
            // The lock chance comes from difficulty and stays 0 without a DifficultyManager.
            float lockedDoorDifficultyPercent = 0f;
            if (DifficultyManager.Instance != null) {
                lockedDoorDifficultyPercent = DifficultyManager.Instance.GetValue(DifficultyDef.DifficultyDefType.RoomLockPercent);
            }

            // iterate over each of our rooms
            foreach (SpawnedAssembly assembly in m_spawnState.Spawned)
            {
                GameObject DesignVariantRoot = assembly.GetDesignVariantRoot();
                if (DesignVariantRoot != null)
                {
					Door exitDoor = null;
						
					Door[] doors = DMGameObject.FindComponentsInChildren<Door>(DesignVariantRoot);
                    if (doors != null) {
                        foreach (Door door in doors) {
							// The exit door is the door with the largest world x in the room.
							if (exitDoor == null || (door.transform.position.x > exitDoor.transform.position.x)) {
								exitDoor = door;
							}
                        }
                    }

					var tracker = assembly.tracker;
					if (tracker != null) {
						// Every room gets its exit door recorded, whether or not it is locked.
						tracker.ExitDoor = (exitDoor != null) ? exitDoor.gameObject : null;
					}
						
                    // if the current assembly has the "Key" tag associated with it, lock a door and add a key
                    if (assembly.variant.HasTag(AssemblyTag.Key) 
					    && (lockedDoorDifficultyPercent >= 1f || (UnityEngine.Random.value < lockedDoorDifficultyPercent)) ) 
					{
                        List<Inventory> seekableCandidates = new List<Inventory>();
                        var searchables = DMGameObject.FindComponentsInChildren<Searchable>(DesignVariantRoot);
						if (searchables != null) {
							foreach (var searchable in searchables) {
								// Searchables carrying SelfDestruct or ChargeLock are excluded,
								// and only those with an Inventory can receive the key.
								if (searchable.GetComponent<SelfDestruct>() != null || searchable.GetComponent<ChargeLock>() != null)
									continue;
                                var inventory = searchable.GetComponent<Inventory>();
                                if (inventory) {
                                    seekableCandidates.Add(inventory);
                                }
							}
						}
                        if (exitDoor == null) {
							Debug.LogWarning("Failed to lock door on assembly tagged \"Key\" because no door was found to lock. " + DesignVariantRoot.name);
                        } else if (seekableCandidates.Count <= 0) {
                            Debug.LogWarning("Failed to lock door on assembly tagged \"Key\" because no suitable searchables were found for hiding the key. " + DesignVariantRoot.name);
                        } else {
                            
                            Debug.Log("Locking door and adding key for assembly " + DesignVariantRoot.name);
                            
                            string keyName = "Procedural Key";

                            // The door generates its own key under a fixed name.
                            var key = exitDoor.LockAndGenerateKey(keyName);

                            // Uses UnityEngine.Random, so the key's hiding place is not reproduced
                            // by the level seed.
                            int searchableIndex = UnityEngine.Random.Range(0, seekableCandidates.Count);

                            var recievingSearchable = seekableCandidates[searchableIndex];
                            recievingSearchable.Add(key);
                        }
						
					}
				}
			}
        }
	}

    /// <summary>
    /// Adds a trigger at each matched door, parented to room B and given the trackers of both
    /// rooms.
    /// </summary>
    private void createThreatPenaltyWarningVolumes()
    {
        if (m_spawnState != null) {
            foreach(MatchedDoor match in m_spawnState.Matches)
            {
                if (match != null && match.spawnB != null && match.doorB != null) {
                    if (match.spawnB.root != null) {
                        // World position of the meeting point.
                        var position = match.doorB.Position + match.spawnB.location;

                        var volObj = new GameObject("DEFCON Warner " + match.spawnB.RuleIndex);
                        volObj.transform.position = position;
                        volObj.transform.parent = match.spawnB.root.transform;
                        volObj.AddComponent(typeof(ThreatPenaltyWarner));

                        
                        var vol = volObj.AddComponent(typeof(BoxCollider)) as BoxCollider;
                        vol.size = new Vector3(3, 2, 3);
                        // Size 3 with center -0.5 spans x from -2 to +1 around the door, and y
                        // from 0 to 2.
                        vol.center = new Vector3(-0.5f, 1, 0);
                        vol.isTrigger = true;
                        
                        ThreatPenaltyWarner warner = volObj.GetComponent<ThreatPenaltyWarner>();
                        warner.SetAssemblyTrackers(match.spawnA.tracker, match.spawnB.tracker);
                    }
                }
            }
        }
    }
    
    
	/// <summary>
	/// Adds a respawn checkpoint and timer extender trigger at each matched door, parented to room
	/// B.
	/// </summary>
	private void createRespawnCheckpoints()
    {
        if (m_spawnState != null) {
            foreach(MatchedDoor match in m_spawnState.Matches)
            {
                if (match != null 
                    && match.spawnB != null 
                    && match.doorB != null) {
                    
                    if (match.spawnB.root != null) {
                        var position = match.doorB.Position + match.spawnB.location;
                        
                        var volObj = new GameObject("Respawn Checkpoint " + match.spawnB.RuleIndex);
                        volObj.transform.position = position;
                        volObj.transform.parent = match.spawnB.root.transform;
                        volObj.AddComponent(typeof(PlayerRespawnCheckpoint));
                        volObj.AddComponent(typeof(LevelTimerExtender));

                        
                        var vol = volObj.AddComponent(typeof(BoxCollider)) as BoxCollider;
                        // Size 1 with center 0.5 spans x from 0 to +1 beyond the door, and y from
                        // 0 to 3.
                        vol.size = new Vector3(1, 3, 3);
                        vol.center = new Vector3(0.5f, 1.5f, 0);
                        vol.isTrigger = true;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Creates default groups for ungrouped spawn points, warning when any were needed, then
    /// initializes each room's groups.
    /// </summary>
    private void updateSpawnGroups()
    {
        if (m_spawnState != null) {
            foreach(var assembly in m_spawnState.Spawned)
            {
                if (SpawnPointGroup.FixUngroupedSpawns(assembly.root) > 0) {
                    Debug.LogWarning("Creating Spawn Groups at Runtime. Assembly data should be updated to specify spawn groups. Compiling the assembly will create default spawn groups. " + assembly.root.name);
                }
                
                SpawnPointGroup.InitSpawnGroupsForAssembly(assembly);
            }
        }
    }
    

    /// <summary>
    /// Binds each ActivationDoor to its door, then joins the activation volumes of each matched
    /// pair, either through the Door at the meeting point or as mutual children. Finally it
    /// registers every root and reinitializes all volumes.
    /// </summary>
    private IEnumerator updateActivationVolumes()
    {
        if (m_spawnState != null) {

			var volsA = new List<ActivationVolume>();
			var volsB = new List<ActivationVolume>();
			int linkCount = 0;
			// Yields after every second link to spread the cost.
			int countPerYield = 2;

			// Attach each ActivationDoor to the door of its design variant.
			foreach (var assembly in m_spawnState.Spawned) {
				if (assembly == null) {
					continue;
				}
				GameObject DesignVariantRoot = assembly.GetDesignVariantRoot();
				if (assembly.root != null && DesignVariantRoot != null) {
					// ActivationDoors are searched under the whole root, doors only under the
					// design variant root and only when an ActivationDoor exists.
					ActivationDoor[] activationDoors = DMGameObject.FindComponentsInChildren<ActivationDoor>(assembly.root);
					Door[] doors = null;
					if (activationDoors.Length > 0) {
						doors = DMGameObject.FindComponentsInChildren<Door>(DesignVariantRoot);
					}
					foreach (var activationDoor in activationDoors) {
						activationDoor.ApplyToCorrectDoor(doors);
					}
				}
			}

			foreach (var match in m_spawnState.Matches) {
                // World position of the open door on room A.
                var location = match.doorA.Position + match.spawnA.location;
				
				volsA.Clear();
				volsB.Clear();
                // Probes one unit either side of the meeting point; a door at x 30 is probed at x
                // 29 in room A and x 31 in room B.
                findActivationVolumesForLocation(match.spawnA, location + Vector3.left, volsA);
                findActivationVolumesForLocation(match.spawnB, location + Vector3.right, volsB);

				// locate any doors within 3 units of the meeting place.
				Door connectingDoor = null;
				// Connecting doors are searched only in room A.
				GameObject DesignVariantRoot = match.spawnA.GetDesignVariantRoot();
				DMDebug.ValidateObject(DesignVariantRoot, "Failed to find Design Variant Root for {0}.", match.spawnA.definition.Identifier);
				Door[] doors = DesignVariantRoot != null ? DMGameObject.FindComponentsInChildren<Door>(DesignVariantRoot) : new Door[0];
				for (int j = 0; j < doors.Length; ++j) {
					// The first door within 3 units of the meeting point is taken.
					if (Vector3.Distance(location, doors[j].transform.position) < 3f) {
						connectingDoor = doors[j];
						break;
					}
				}

				
				// Locate the overlapping volumes and link them
				if (volsA.Count > 0 && volsB.Count > 0)
				{
					// Connected Doors require unloading trigger between the two volumes.
					if (connectingDoor != null) {
						// The door handles unloading for both sides, so the volumes are not made
						// children of each other.
						connectingDoor.LinkToActivationVolumes(volsA);
						connectingDoor.LinkToActivationVolumes(volsB);
					} else {
						// Without a door every volume pair is linked in both directions.
						for (int volAIndex = 0; volAIndex < volsA.Count; ++volAIndex) {
							for (int volBIndex = 0; volBIndex < volsB.Count; ++volBIndex) {
								addChildActivation(volsA[volAIndex], volsB[volBIndex]);
								addChildActivation(volsB[volBIndex], volsA[volAIndex]);
							}
						}
					}
				} else {
					DMDebug.LogError("Assembly: '{0}' Failed to link ActivationVolumes with '{1}'.", match.spawnA.definition.Identifier, match.spawnB.definition.Identifier);
				}
				
				// pause
				if (++linkCount % countPerYield == 0) { 
					yield return new WaitForEndOfFrame();
				}
			}

			
			// finally make sure everything is set up
            if ( Application.isPlaying )
            {
				// A separate counter paces root registration at two rooms per frame.
				int addCount = 0;
				countPerYield = 2;
                foreach (var assembly in m_spawnState.Spawned) {
                    ActivationVolumeManager.Instance.AddRootObject(assembly.root);
					if (++addCount % countPerYield == 0) {
						yield return new WaitForEndOfFrame();
					}
                }
                
                // Reinitialization runs after every root is registered.
                yield return StartCoroutine( ActivationVolume.ReinitializeAll() );
            }
        }
    }
    
    /// <summary>
    /// Appends to the caller's list without clearing it; a volume is added when its collider bounds
    /// contain the point.
    /// </summary>
    private void findActivationVolumesForLocation(SpawnedAssembly spawn, Vector3 location, List<ActivationVolume> volumes)
    {
        if (spawn != null && spawn.activation != null) {
            foreach (GameObject activationObject in spawn.activation) {
                var activation = activationObject.GetComponent<ActivationVolume>();
                if (activation.collider.bounds.Contains(location)) {
                    volumes.Add(activation);
                }
            }
        }
    }
    
    /// <summary>
    /// Adds a child ActivationVolume to the given ActivationVolume
    /// </summary>
    /// <param name="vol">ActivationVolume to add child to</param>
    /// <param name="child">ActivationVolume to add as child</param>
    private void addChildActivation(ActivationVolume vol, ActivationVolume child)
    {
        // add the given volume to our list of child activation volumes, used for unloading assemblies
        
        if (vol.ChildVolumes == null) {
            // A null child array starts with this single entry.
            vol.ChildVolumes = new ActivationVolume[1];
            vol.ChildVolumes[0] = child;
        } else if (Array.IndexOf(vol.ChildVolumes, child) < 0) {
            // Otherwise the array grows by one copy, and a child already present is not added
            // again.
            var ar = new ActivationVolume[vol.ChildVolumes.Length + 1];
            System.Array.Copy(vol.ChildVolumes, ar, vol.ChildVolumes.Length);
            ar[ar.Length-1] = child;
            vol.ChildVolumes = ar;
        }
    }
    
	/// <summary>
	/// Returns a complete layout or null; the rule search starts at rule 0 going left to right with
	/// no open doors, so the first room is placed at the origin.
	/// </summary>
	private ProceduralState determineSpawnedAssemblies(BakedAssemblyDef[] allAssemblies)
	{
        if (OverrideLevelId) {
            return generateOverridenLevelIdAssemblies();
        }

		// Disabled and invalid definitions are filtered again on each attempt, against the current
		// raw table.
		m_Assemblies = validateAssemblies(allAssemblies);
        int seed = m_lastSeed;
        if (RandomizeSeed) {
            // The binary time value is truncated to 32 bits to form the seed.
            seed = ((int)System.DateTime.Now.ToBinary());
        }
        m_lastSeed = seed;
		// A new generator per attempt makes every random choice in this generation follow the
		// seed.
		m_random = new System.Random(seed);
		
		var state = new ProceduralState();

        if (DMString.IsSpecified(this.RecipeIdentifier)) {
            var recipeDef = RecipeDef.Get(this.RecipeIdentifier);
            if (recipeDef == null) {
                DMDebug.LogError("Cannot find recipe '{0}'", this.RecipeIdentifier);
                return null;
            }
            state.SetRulesFromRecipe(recipeDef);
        } else {
            // The inspector rules are copied so the state can be changed without touching them.
            state.SpawnRules = new List<SpawnRule>(SpawnRules);
        }
		return generateProceduralAssemblies(state, 0, SpawnDirection.LeftToRight, new List<UnmatchedDoor>());
	}
    
    
    /// <summary>
    /// Keeps definitions that are enabled and pass validateAssembly, in table order.
    /// </summary>
    private List<BakedAssemblyDef> validateAssemblies(BakedAssemblyDef[] allAssemblies)
    {
        var results = new List<BakedAssemblyDef>();
        
        foreach (var assembly in allAssemblies)
        {
            if (assembly.IsDisabled)
                continue;
            if (validateAssembly(assembly)) {
                results.Add(assembly);
            }
        }
        
        return results;
    }
    
    /// <summary>
    /// Builds the room's nav graph from serialized data at its location, instantiates the prefabs
    /// through the loader, hands the graph to a locator on the instance, and disables its cameras;
    /// returns null when the loader produced nothing.
    /// </summary>
    private GameObject spawnAssembly(SpawnedAssembly spawn)
    {
        var location = spawn.location;
        var DesignVariant = spawn.variant;
        
        
        NavGraph genNavGraph = null;
        // Rooms without serialized nav mesh data get no graph.
        if (DesignVariant.DesMetadata.SerializedNavMesh != null && !DesignVariant.DesMetadata.SerializedNavMesh.IsEmpty()) {
            genNavGraph = AssemblyNavGraphLocator.CreateGraph(DesignVariant.DesMetadata, location);
        }
    
        var instance = m_assetLoader.InstantiatePrefabs(spawn.definition.Identifier, spawn.variant.Name, spawn.location);
        
        if (instance != null)
        {
            if (genNavGraph != null) {
                var locator = instance.AddComponent<AssemblyNavGraphLocator>();
                locator.AssumeOwnership(genNavGraph);
            }
        
            m_Spawned.Add(instance);
            fixupSpawnedAssembly(instance);
        }
        else
        {
            // The null instance is still returned.
            DMDebug.LogError("Completely failed to spawn assembly {0}!  Missing Baked + not in Editor?", spawn.definition.Identifier);
        }
        
        return instance;
    }
    

    
    /// <summary>
    /// Replays a level ID two characters at a time, attaching each room's lowest suitable door to
    /// the current open door. A room with a special door makes the next room attach to that door
    /// and pushes its first ordinary exit onto a stack, and a room with no ordinary exit resumes
    /// from the top of the stack. Rooms placed while the stack is non-empty are off the main path
    /// and share one rule index.
    /// </summary>
    private ProceduralState generateOverridenLevelIdAssemblies()
    {
        string errorStr = string.Empty;
        // An invalid ID ends generation with null before anything is placed.
        if (!IsValidLevelId(CurrentLevelId, out errorStr)) {
            DMDebug.LogError("Specified Level ID is not valid. Unable to generate level. Error: {0}", errorStr);
            return null;
        }

        string levelId = CurrentLevelId;
        int currentRule = 0;
        var state = new ProceduralState();

        // The first room, or any room with no door to attach to, is placed at the current
        // spawnPosition, which starts at the origin.
        Vector3 spawnPosition = Vector3.zero;
        UnmatchedDoor openDoor = null;
        Stack<UnmatchedDoor> specialDoors = new Stack<UnmatchedDoor>();
        while (levelId.Length > 0) {
            // Takes the next two-letter assembly ID; "ABCD" yields "AB" then "CD".
            string id = levelId.Substring(0, 2);
            levelId = levelId.Substring(2, levelId.Length - 2);

            BakedAssemblyDef def;
            BakedAssemblyDef.DesignVariant designVariant;
            if (AssemblyDefinitions.TryGetByAssemblyId(id, out def, out designVariant)) {
                
                // create candidate
                var candidate = new CandidateVariant(def, designVariant);
                // Left to right is the default; right to left is used only when attaching by a
                // right door to a special door.
                var direction = SpawnDirection.LeftToRight;

                // calculate spawn position
                if (openDoor != null && candidate.leftDoors.Length > 0) {
                    // leftDoors[0] is the lowest left door because the lists are sorted by height.
                    spawnPosition = getSpawnPosition(openDoor, candidate.leftDoors[0]);
                    direction = SpawnDirection.LeftToRight;
                } else if (openDoor != null && isSpecialDoor(openDoor.door) && candidate.rightDoors.Length > 0) {
                    spawnPosition = getSpawnPosition(openDoor, candidate.rightDoors[0]);
                    direction = SpawnDirection.RightToLeft;
                }

                // spawn assembly, and create door matches
                List<UnmatchedDoor> newDoors = new List<UnmatchedDoor>();
                var spawn = this.addNewSpawn(state, currentRule, direction, candidate, spawnPosition, newDoors);
                // Rooms placed while any special branch is pending are off the main path.
                spawn.IsMainPath = specialDoors.Count == 0;
                // The match mirrors the placement above, so checkpoints and volume links follow
                // the same door.
                if (openDoor != null && candidate.leftDoors.Length > 0) {
                    this.addMatchedDoorPair(state, openDoor, spawn, candidate.leftDoors[0]);
                } else if (openDoor != null && isSpecialDoor(openDoor.door) && candidate.rightDoors.Length > 0) {
                    this.addMatchedDoorPair(state, openDoor, spawn, candidate.rightDoors[0]);
                }

                // save any special doors on this assembly, as we'll want to spawn them last
                UnmatchedDoor nextOpenDoor = null;
                // When a room has several special doors, only the last one listed is followed.
                foreach (AssemblyMetadata.Door door in candidate.variant.DesMetadata.Doors) {
                    if (isSpecialDoor(door)) {
                        nextOpenDoor = new UnmatchedDoor();
                        nextOpenDoor.door = door;
                        nextOpenDoor.spawn = spawn;
                    }
                }

                // keep track of eligable doors
                openDoor = null;
                // An ordinary exit is saved on the stack while the special branch is followed;
                // without an ordinary exit the special door is not followed and the most recently
                // saved exit is resumed.
                if (newDoors.Count > 0) {
                    if (nextOpenDoor != null) {
                        openDoor = nextOpenDoor;
                        specialDoors.Push(newDoors[0]);
                    } else {
                        openDoor = newDoors[0];
                    }
                } else if (specialDoors.Count > 0) {
                    openDoor = specialDoors.Pop();
                }

                // next rule/room
                if (specialDoors.Count == 0) {
                    // The rule index advances only while no special branch is pending.
                    ++currentRule;
                }
            } else {
                Debug.LogError("Could not locate assembly/variant for assembly id: " + id);
            }
        }
        return state;
    }
    
    /// <summary>
    /// Stores the message for its path kind, replacing the stored one when this rule is at least as
    /// deep, then logs it.
    /// </summary>
    private void proceduralGenerationError(ProceduralState state, int rule, string format, params object[] args)
    {
        if (state.IsMainPath && m_lastSpawnErrorMainPathRule <= rule) {
            m_lastSpawnErrorMainPathRule = rule;
            m_lastSpawnErrorMainPath = string.Format("Recipe {0}: ", state.Recipe.Identifier) + string.Format(format, args);
        } else if (!state.IsMainPath && m_lastSpawnErrorSubPathRule <= rule) {
            m_lastSpawnErrorSubPathRule = rule;
            m_lastSpawnErrorSubPath = string.Format("Recipe {0}: ", state.Recipe.Identifier) + string.Format(format, args);
        }
        Debug.LogError(string.Format(format, args));
    }
    
    /// <summary>
    /// Recursive backtracking search. Each call places one room for currentRule on a copy of
    /// prevState and recurses to the next rule with the new room's open doors. A failed child
    /// triggers another attempt with a fresh copy, up to MaximumRetries, and the call returns the
    /// completed state or null.
    /// </summary>
    private ProceduralState generateProceduralAssemblies(ProceduralState prevState, int currentRule, SpawnDirection spawnDirection, List<UnmatchedDoor> doors)
    {
        // All rules have been placed, so this state is the finished layout.
        if (currentRule == prevState.SpawnRules.Count)
        {
            // made it all the way to the end without failing to match. Return current state.
            return prevState;
        }
        
        // look for matching rooms and display an error if there are none.
        if (currentRule != 0 && doors.Count == 0) {
            // Every rule after the first needs an open door to attach to.
            proceduralGenerationError(prevState, currentRule, "At rule {0}, have no more doors to match!", currentRule);
            return null;
        }
        SpawnRule spawnRule = prevState.SpawnRules[currentRule];
        // Candidates are computed once per call and reused by every attempt, filtered against the
        // parent's MRU.
        var candidates = findMatchingVariants(spawnRule, prevState.MRU);
        if (candidates.Count == 0) {
            proceduralGenerationError(prevState, currentRule, "Cannot find any matching assemblies for rule {0}: {1}", currentRule, spawnRule);
            return null;
        }
        
        for (int retryIndex = 0; retryIndex < MaximumRetries; ++retryIndex)
        {
            // Each attempt builds on a fresh copy so a failed attempt leaves prevState untouched.
            var state = new ProceduralState(prevState);
            
            List<UnmatchedDoor> updatedDoors = null;
            // Only the first rule of the main search has no open doors; side recipes start with
            // the special door as their only open door.
            if (doors.Count == 0) {
                CandidateVariant candidate = pickRandomCandidate(state, candidates);
                if (candidate != null) {
                    updatedDoors = new List<UnmatchedDoor>();
                    // The first room goes at the origin.
                    SpawnedAssembly newSpawn = addNewSpawn(state, currentRule, spawnDirection, candidate, Vector3.zero, updatedDoors);
                    foreach (AssemblyMetadata.Door door in candidate.variant.DesMetadata.Doors) {
                        if (isSpecialDoor(door)) {
                            // we never match special doors of the first room. Only the door returning back to the
                            // original.
                            ProceduralState newState = matchSpecialDoor(state, newSpawn, door, updatedDoors);
                            // A special door that cannot be served abandons this room and triggers
                            // another attempt.
                            if (newState == null) {
                                DMDebug.Log("Spawned new assembly {0}, but couldn't match special door at {1} with Tags: {2}, Recipe: {3}", candidate.def.Identifier,
                                            door.Position, DMString.Join(door.Tags, ","), door.RecipeIdentifier);
                                newSpawn = null;
                                break;
                            }
                            // Each served special door returns a new state, which the next special
                            // door builds on.
                            state = newState;
                        }
                    }
                    if (newSpawn == null) {
                        continue; // retry
                    }
                } else {
                    // The probability draw rejected every candidate, which ends this rule without
                    // further attempts.
                    return null;
                }
            } else {
                // Updates state in place through ref when a room is placed.
                updatedDoors = matchAssemblyToDoors(ref state, currentRule, spawnDirection, doors, candidates);
                if (updatedDoors == null) {
                    DMDebug.Log("Wasn't able to match any of the doors, at rule {0}, attempt {1}!", currentRule, retryIndex);
                    continue;
                }
            }
            
            // Success anywhere below returns straight up through every level.
            var newChildState = generateProceduralAssemblies(state, currentRule + 1, spawnDirection, updatedDoors);
            if (newChildState != null)
                return newChildState;
            
            // Logged after each failed child, with the rule number printed 1-based.
            proceduralGenerationError(prevState, currentRule, "Matching rule {0} failed, retrying ({1}/{2})!", currentRule + 1, retryIndex, MaximumRetries);
        }

        return null;
    }
    
    /// <summary>
    /// Creates the room at location, appends it to the state's spawned and MRU lists, and adds its
    /// ordinary doors on the far side to newDoors, right doors when going left to right.
    /// </summary>
    private SpawnedAssembly addNewSpawn(ProceduralState state, int currentRule, SpawnDirection spawnDirection, CandidateVariant candidate, Vector3 location, List<UnmatchedDoor> newDoors)
    {
        var spawn           = new SpawnedAssembly();
        spawn.definition    = candidate.def;
        spawn.variant       = candidate.variant;
        spawn.location      = location;
        spawn.IsMainPath    = state.IsMainPath;
        spawn.RuleIndex     = currentRule;
        
        // Local bounds are offset by location; location (40,0,0) and a local center of (5,3,0)
        // give a world center of (45,3,0).
        spawn.fullBounds    = new Bounds(location + candidate.def.ArtMetadata.LocalBounds.center,     candidate.def.ArtMetadata.LocalBounds.size);
        spawn.internalBounds = new Bounds(location + candidate.def.ArtMetadata.InternalBounds.center, candidate.def.ArtMetadata.InternalBounds.size);
        spawn.fullDoorBounds = new Bounds(location + candidate.FullDoorBounds.center, candidate.FullDoorBounds.size);
        spawn.internalDoorBounds = new Bounds(location + candidate.InternalDoorBounds.center, candidate.InternalDoorBounds.size);
        
        // Full bounds also cover the design metadata bounds, so blocking checks see both art and
        // design extents.
        if (candidate.variant != null && candidate.variant.DesMetadata != null) {
            spawn.fullBounds.Encapsulate(new Bounds(location + candidate.variant.DesMetadata.LocalBounds.center, candidate.variant.DesMetadata.LocalBounds.size));
        }
        
        state.Spawned.Add(spawn);
        state.MRU.Add(spawn.definition);
        // Recipe doors are still in the door lists since only tagged doors were filtered there, so
        // special doors are excluded again here.
        foreach (AssemblyMetadata.Door newDoor in (spawnDirection == SpawnDirection.LeftToRight ? candidate.rightDoors : candidate.leftDoors)) {
            if (!isSpecialDoor(newDoor)) {
                var unmatched = new UnmatchedDoor();
                unmatched.spawn = spawn;
                unmatched.door = newDoor;
                newDoors.Add(unmatched);
            }
        }
        return spawn;
    }
    
    /// <summary>
    /// Tries candidates in random order, removing each tried one, until one has a valid door
    /// pairing. That room is placed from its first matched door and its special doors are served.
    /// Returns the room's new open doors, or null when no candidate fits or its special doors fail.
    /// </summary>
    private List<UnmatchedDoor> matchAssemblyToDoors(ref ProceduralState state, int currentRule, SpawnDirection spawnDirection, List<UnmatchedDoor> unmatchedDoors, List<CandidateVariant> originalCandidates)
    {
        // Just discard anything that we've already tried
        var candidates = new List<CandidateVariant>(originalCandidates);
        
        // Ends when pickRandomCandidate returns null, either because the list is empty or because
        // every remaining candidate failed the probability draw.
        while (true)
        {
            CandidateVariant candidate = pickRandomCandidate(state, candidates);
            if (candidate == null) {
                return null; // Failed to match candidate to doors.
            }
            candidates.Remove(candidate);
            
            // Parallel to unmatchedDoors; a non-null entry is the candidate door paired with that
            // open door.
            var matchingDoors = new AssemblyMetadata.Door[unmatchedDoors.Count];
            if (findValidMatchPermutation(state, spawnDirection, candidate, unmatchedDoors, matchingDoors))
            {
                Vector3 spawnLocation = Vector3.zero;
                List<UnmatchedDoor> newDoors = new List<UnmatchedDoor>();
                SpawnedAssembly newSpawn = null;
                
                // The location comes from the first pair, and only that pair is recorded as a
                // match.
                for (int i = 0; i < matchingDoors.Length; ++i) {
                    if (matchingDoors[i] != null) {
                        // set the spawn position based on one of the matches, and create a new spawn
                        spawnLocation = getSpawnPosition(unmatchedDoors[i], matchingDoors[i]);
                        newSpawn = addNewSpawn(state, currentRule, spawnDirection, candidate, spawnLocation, newDoors);
                        addMatchedDoorPair(state, unmatchedDoors[i], newSpawn, matchingDoors[i]);
                        break;
                    }
                }
                
                if (newSpawn == null) {
                    DMDebug.LogError("Got a match, but didn't find the door?!?");
                    return null;
                }
                
                // A failure serving special doors rejects the whole match instead of trying
                // another candidate.
                var newState = matchSpecialDoors(state, candidate, newSpawn, matchingDoors, newDoors);
                if (newState == null) {
                    return null;
                }
                
                state = newState;
                return newDoors;
            }
        }
    }

    /// <summary>
    /// Tagged doors and doors naming a recipe are both special.
    /// </summary>
    private bool isSpecialDoor(AssemblyMetadata.Door door)
    {
        return (door.Tags != null && door.Tags.Length > 0) || DMString.IsSpecified(door.RecipeIdentifier);
    }

    /// <summary>
    /// Serves every special door of the placed variant that was not used to attach it, chaining
    /// states; any failure returns null.
    /// </summary>
    private ProceduralState matchSpecialDoors(ProceduralState state, CandidateVariant chosen, SpawnedAssembly spawn, AssemblyMetadata.Door[] matchingDoors, List<UnmatchedDoor> newDoors)
    {
        foreach (var door in chosen.variant.DesMetadata.Doors) {
            bool matched = false;
            foreach (AssemblyMetadata.Door matcheddoor in matchingDoors) {
                // Compares with == against every slot of matchingDoors, including null ones.
                matched |= (matcheddoor == door);
            }
            
            if (!matched && isSpecialDoor(door)) {
                state = matchSpecialDoor(state, spawn, door, newDoors);
                if (state == null) {
                    DMDebug.Log("Spawned new assembly {0}, but couldn't match special door at {1} with Tags: {2}", spawn.definition.Identifier,
                        door.Position, DMString.Join(door.Tags, ","));
                    return null;
                }
            }
        }
        return state;
    }
    
    /// <summary>
    /// Grows a side branch from specialDoor: a recipe door runs the recipe as a sub-search, while a
    /// tag door places one tagged room after a collision check; returns the updated state or null.
    /// </summary>
    private ProceduralState matchSpecialDoor(ProceduralState state, SpawnedAssembly owner, AssemblyMetadata.Door specialDoor, List<UnmatchedDoor> newDoors)
    {
        // A door facing -x grows the branch left to right; any other grows it right to left.
        SpawnDirection direction = specialDoor.Forwards.x < 0 ? (SpawnDirection.LeftToRight) : SpawnDirection.RightToLeft;

        var ourDoor = new UnmatchedDoor();
        ourDoor.door = specialDoor;
        ourDoor.spawn = owner;
        
        if (DMString.IsSpecified(specialDoor.RecipeIdentifier)) {
            // special door is a recipe, not just room tags.
            var recipe = RecipeDef.Get(specialDoor.RecipeIdentifier);
            if (recipe == null) {
                DMDebug.LogError("Cannot find recipe specified by door: {0}", specialDoor.RecipeIdentifier);
                return null;
            }
            // The sub-search runs on a copy with the recipe's rules, off the main path, with this
            // door as its only open door.
            var recipeState = new ProceduralState(state);
            recipeState.SetRulesFromRecipe(recipe);
            recipeState.IsMainPath = false;
            var newState = generateProceduralAssemblies(recipeState, 0, direction, new List<UnmatchedDoor>(new UnmatchedDoor[] { ourDoor }));
            if (newState != null) {
                // old spawn rules are needed after returned.
                newState.SpawnRules = state.SpawnRules;
                // The outer rules and path flag are restored so the outer search continues with
                // its own rules; open doors left by the sub-search are not added to newDoors.
                newState.IsMainPath = state.IsMainPath;
            }
            return newState;
        } else {
            // special door has no recipe, but has tags.
            
            var candidates = findMatchingVariants(specialDoor);
            
            // find assemblies which can match the door
            while (candidates.Count > 0) {
                // Can return null while candidates remain if every draw fails, which ends the
                // search.
                CandidateVariant chosen = pickRandomCandidate(state, candidates);
                if (chosen == null) {
                    return null;
                }
                candidates.Remove(chosen);
            
                // The candidate needs exactly one door on the side facing the special door.
                AssemblyMetadata.Door[] matchingDoors = direction == SpawnDirection.LeftToRight ? chosen.leftDoors : chosen.rightDoors;
                if (matchingDoors.Length != 1) {
                    continue;
                }
            
                if (doorsMatch(ourDoor, matchingDoors[0])) {
                    Vector3 newSpawnPosition = getSpawnPosition(ourDoor, matchingDoors[0]);
                    var newBounds   = new Bounds(newSpawnPosition + chosen.def.ArtMetadata.LocalBounds.center,   chosen.def.ArtMetadata.LocalBounds.size);
                    var newInternal = new Bounds(newSpawnPosition + chosen.def.ArtMetadata.InternalBounds.center, chosen.def.ArtMetadata.InternalBounds.size);
                    
                    bool hasCollision = false;
                    // confirm there are NO bounds intersections.
                    foreach (var existingSpawn in state.Spawned) {
                        if (existingSpawn == owner)
                            continue;
                        // Fails if an existing room's internal door span meets the new full
                        // bounds, or its full door span meets the new internal bounds; the owner
                        // is exempt since it touches the new room at the door.
                        if (existingSpawn.internalDoorBounds.Intersects(newBounds) || existingSpawn.fullDoorBounds.Intersects(newInternal)) {
                            hasCollision = true;
                            break;
                        }
                    }
                    
                    if (hasCollision && !IgnoreCollision) {
                        continue;
                    }

                    // The new room keeps its owner's rule index, and its ordinary far-side doors
                    // are added to newDoors, so they join the open doors returned to the caller.
                    var newSpawn = addNewSpawn(state, owner.RuleIndex, direction, chosen, newSpawnPosition, newDoors);
                    newSpawn.IsMainPath = false;
                    addMatchedDoorPair(state, ourDoor, newSpawn, matchingDoors[0]);

                    // Recursively match doors
                    if (chosen.variant.DesMetadata.Doors.Length > 1) {
                        // A room with more doors may have further special doors to serve.
                        return matchSpecialDoors(state, chosen, newSpawn, matchingDoors, newDoors);
                    }
                        
                    return state;
                }
            }
        }
        
        // Reached when no candidate fits.
        return null;
    }

    /// <summary>
    /// Records the open door and its room as side A and the new room's door as side B.
    /// </summary>
    private void addMatchedDoorPair(ProceduralState state, UnmatchedDoor unmatched, SpawnedAssembly matchedTo, AssemblyMetadata.Door matchedDoor)
    {
        var matched  = new MatchedDoor();
        matched.spawnB      = matchedTo;
        matched.doorB       = matchedDoor;
        
        matched.spawnA      = unmatched.spawn;
        matched.doorA       = unmatched.door;
        
        state.Matches.Add(matched);
    }
    
    /// <summary>
    /// Pairs the open doors with the candidate's doors on the facing side. One-to-one and
    /// two-to-two pair by index, while the one-to-two and two-to-one cases add blocking checks.
    /// Fills matching and returns true on success.
    /// </summary>
    private bool findValidMatchPermutation(ProceduralState state, SpawnDirection spawnDirection, CandidateVariant variant, List<UnmatchedDoor> unmatchedDoors, AssemblyMetadata.Door[] matching)
    {
        int unmatchedDoorCount   = unmatchedDoors.Count;
        // Left-to-right growth attaches by left doors, right-to-left by right doors.
        var variantDoors         = spawnDirection == SpawnDirection.RightToLeft ? variant.rightDoors : variant.leftDoors;
        int variantDoorCount     = variantDoors.Length;
        
        if (unmatchedDoorCount == 1 && variantDoorCount == 1) {
            if (testDoorPermutation(state, unmatchedDoors, variantDoors, 0, 0)) {
                matching[0] = variantDoors[0];
                return true;
            }
        } else if (unmatchedDoorCount == 2 && variantDoorCount == 2) {
            // Both lists are sorted by height, so lower pairs with lower and upper with upper.
            if (testDoorPermutation(state, unmatchedDoors, variantDoors, 0, 0) && testDoorPermutation(state, unmatchedDoors, variantDoors, 1, 1)) {
                matching[0] = variantDoors[0];
                matching[1] = variantDoors[1];
                return true;
            }
        } else if (unmatchedDoorCount == 1 && variantDoorCount == 2) {
            // When both candidate doors are usable, a coin flip on m_random picks one, so the seed
            // still decides.
            int variantDoorIndex = -1;
            // In the 1-2 case a candidate door is usable only if the room's other door on that side
            // would not open into an existing room.
            if (testDoorPermutation(state, unmatchedDoors, variantDoors, 0, 0) &&
                !isVariantDoorBlocked(state, variantDoors, 1, getSpawnPosition(unmatchedDoors[0], variantDoors[0]))) {
                variantDoorIndex = 0;
            }
            
            if (testDoorPermutation(state, unmatchedDoors, variantDoors, 0, 1) &&
                !isVariantDoorBlocked(state, variantDoors, 0, getSpawnPosition(unmatchedDoors[0], variantDoors[1]))) {
                if (variantDoorIndex == -1 || m_random.NextDouble() > 0.5) {
                    variantDoorIndex = 1;
                }
            }
            
            if (variantDoorIndex != -1) {
                matching[0] = variantDoors[variantDoorIndex];
                return true;
            }
        } else if (unmatchedDoorCount == 2 && variantDoorCount == 1) {
            int unmatchedDoorIndex = -1;
            // Two open doors and one candidate door: the open door left over must not open into
            // the new room's bounds.
            if (testDoorPermutation(state, unmatchedDoors, variantDoors, 0, 0) &&
                !isUnmatchedDoorBlocked(state, unmatchedDoors, 1, variant, getSpawnPosition(unmatchedDoors[0], variantDoors[0]))) {
                unmatchedDoorIndex = 0;
            }
            if (testDoorPermutation(state, unmatchedDoors, variantDoors, 1, 0) &&
                !isUnmatchedDoorBlocked(state, unmatchedDoors, 0, variant, getSpawnPosition(unmatchedDoors[1], variantDoors[0]))) {
                if (unmatchedDoorIndex == -1 || m_random.NextDouble() > 0.5) {
                    unmatchedDoorIndex = 1;
                }
            }
            if (unmatchedDoorIndex != -1) {
                // Only the chosen open door's slot is filled; the other stays null.
                matching[unmatchedDoorIndex] = variantDoors[0];
                return true;
            }
        }
        // Currently assumes at most 2 - 2 matches.
        return false;
    }
    
    /// <summary>
    /// Checks one open door against one candidate door by index.
    /// </summary>
    private bool testDoorPermutation(ProceduralState state, List<UnmatchedDoor> unmatched, AssemblyMetadata.Door[] variantDoors, int unmatchedIndex, int variantIndex)
    {
        UnmatchedDoor unmatchedDoor = unmatched[unmatchedIndex];
        AssemblyMetadata.Door variantDoor = variantDoors[variantIndex];
        return doorsMatch(unmatchedDoor, variantDoor);
    }
    
    /// <summary>
    /// Tests a box of 2 by door height by 2, set 2 units behind the door's forward direction,
    /// against all placed rooms; a door at world x 10 facing +x with height 3 is probed over x 7 to
    /// 9 and y 0 to 3.
    /// </summary>
    private static bool isVariantDoorBlocked(ProceduralState state, AssemblyMetadata.Door[] variantDoors, int doorIndex, Vector3 location)
    {
        var leftDoor = variantDoors[doorIndex];
        var doorSize = leftDoor.IsVent ? DoorLocator.VentSize : DoorLocator.DoorSize;
        var doorPosition = location + leftDoor.Position + new Vector3(0, doorSize.y / 2, 0);
        doorPosition -= leftDoor.Forwards * 2;
        Bounds doorCheck = new Bounds(doorPosition, new Vector3(2, doorSize.y, 2));
        
        foreach (var spawned in state.Spawned) {
            if (doorCheck.Intersects(spawned.fullBounds)) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Tests a box set 2 units behind the leftover open door against the full bounds the new room
    /// would have at location.
    /// </summary>
    private static bool isUnmatchedDoorBlocked(ProceduralState state, List<UnmatchedDoor> unmatched, int rightDoorIndex, CandidateVariant variant, Vector3 location)
    {
        var spawnFullBounds = new Bounds(location + variant.def.ArtMetadata.LocalBounds.center, variant.def.ArtMetadata.LocalBounds.size);
        var door = unmatched[rightDoorIndex];
        Vector3 doorSize = door.door.IsVent ? DoorLocator.VentSize : DoorLocator.DoorSize;
        var doorPosition = door.spawn.location + door.door.Position + new Vector3(0, doorSize.y / 2, 0) - (door.door.Forwards * 2);
        Bounds doorCheck = new Bounds(doorPosition, new Vector3(2, doorSize.y, 2));
        return doorCheck.Intersects(spawnFullBounds);
    }
    
    private bool doorsMatch(UnmatchedDoor unmatched, AssemblyMetadata.Door candidate)
    {
        // Forwards must be nearly opposite: (1,0,0) against (-1,0,0) gives -1 and passes, while
        // perpendicular doors give 0 and fail.
        if (Vector3.Dot(unmatched.door.Forwards, candidate.Forwards) > -0.99f) {
            return false;
        }
        
        if (MatchDoorTypes && unmatched.door.IsVent != candidate.IsVent) {
            return false;
        }
        
        return true;
    }
    
    
    /// <summary>
    /// Collects every variant allowed by difficulty, rule tags, the Unique rule, start and end
    /// agreement and a positive spawn probability, each with its probability attached.
    /// </summary>
    List<CandidateVariant> findMatchingVariants(SpawnRule rule, List<BakedAssemblyDef> spawnMRU)
    {
        bool ruleIsStart = isRuleStart(rule);
        bool ruleIsEnd = isRuleEnd(rule);
        var results = new List<CandidateVariant>();
        foreach (var def in m_Assemblies)
        {
            // Recently means anywhere in this branch's MRU list.
            bool usedRecently = spawnMRU.Contains(def);
            foreach (var variant in def.Variants)
            {
                if (variant == null) {
                    continue;
                }
                if (variant.Difficulty > Difficulty)
                    continue;

                if (!variant.HasTags(rule.TagChoices))
                    continue;
                    
                // don't re-use a unique assembly that was used recently
    			if (variant.HasTag(AssemblyTag.Unique) && usedRecently)
                    continue;
                
                var variantIsStart = isVariantStart(variant);
                var variantIsEnd = isVariantEnd(variant);
                // A plain rule accepts only plain variants, and a start or end rule only variants
                // tagged the same way.
                if (ruleIsStart != variantIsStart || ruleIsEnd != variantIsEnd)
                    continue;
                
                float spawnProbability = variant.GetSpawnProbabilityForDifficulty(Difficulty);
                if (spawnProbability <= 0)
                    continue;
                
                var candidate = new CandidateVariant(def, variant);
                candidate.SpawnProbability = spawnProbability;
                results.Add(candidate);
            }
        }
        
        return results;
    }
	
	/// <summary>
	/// True when the rule carries any start tag.
	/// </summary>
	static public bool isRuleStart(SpawnRule rule)
	{
        foreach (AssemblyTag startTag in StartTags) {
			if (rule.HasTag(startTag))
				return true;
		}
		return false;
	}
	
	static public bool isRuleEnd(SpawnRule rule)
	{
        foreach (AssemblyTag endTag in EndTags) {
			if (rule.HasTag(endTag))
				return true;
		}
		return false;
	}
	
	private bool isVariantStart(BakedAssemblyDef.DesignVariant variant)
	{
        foreach (AssemblyTag startTag in StartTags) {
			if (variant.HasTag(startTag))
				return true;
		}
		return false;
	}
	
	private bool isVariantEnd(BakedAssemblyDef.DesignVariant variant)
	{
		foreach (AssemblyTag endTag in EndTags) {
			if (variant.HasTag(endTag))
				return true;
		}
		return false;
	}
	
    /// <summary>
    /// Candidates for a tag door: besides tags, only null variants and difficulty are filtered, and
    /// a door with null Tags accepts every variant.
    /// </summary>
    List<CandidateVariant> findMatchingVariants(AssemblyMetadata.Door door)
    {
        var results = new List<CandidateVariant>();
        foreach (var def in m_Assemblies)
        {
            foreach (var variant in def.Variants) {
                if (variant == null)
                    continue;
                if (variant.Difficulty > Difficulty)
                    continue;
                
                if (door.Tags != null && !variant.HasTags(door.Tags))
                    continue;
                results.Add(new CandidateVariant(def, variant));
            }
        }
        return results;
    }
    
    /// <summary>
    /// Fisher–Yates shuffle of 0 to count-1 driven by m_random.
    /// </summary>
    int[] makeShuffledIndices(int count)
    {
        int[] shuffled = new int[count];
        for (int i = 0; i < count; ++i) {
            shuffled[i] = i;
        }
        
        for (int i = 0; i < shuffled.Length - 1; ++i)
        {
            // Picks from position i to the end; for 3 elements the first swap draws from indices 0
            // to 2, the second from 1 to 2.
            int pick    = i + (m_random.Next() % (shuffled.Length - i));
            int save    = shuffled[pick];
            shuffled[pick] = shuffled[i];
            shuffled[i] = save;
        }
        
        return shuffled;
    }

    /// <summary>
    /// Orders candidates for trial: sorted by usage count plus random jitter when a usage table
    /// exists, otherwise shuffled uniformly; a single candidate is returned as is.
    /// </summary>
    IEnumerable<CandidateVariant> getShuffledCandidates(List<CandidateVariant> candidates)
    {
        if (candidates.Count == 1) {
            return candidates;
        }
        
        if (m_usedAssemblies != null) {
            var pickValueRandomizeRange = 0.6f;

            var offsetValues = new Dictionary<CandidateVariant, float>();
            foreach (var candidate in candidates) {

                int usageCount;
                if (!m_usedAssemblies.TryGetValue(candidate.def.Identifier, out usageCount)) {
                    usageCount = 0;
                }
                // Jitter is uniform in ±0.6, so a count of 0 lands in [-0.6, 0.6] and a count of 1
                // in [0.4, 1.6]; the used one sorts first only when both land in the overlap.
                offsetValues.Add(candidate, usageCount + Mathf.Lerp(-pickValueRandomizeRange, pickValueRandomizeRange, (float)m_random.NextDouble()));
            }
            
            // Sort our candidates, higher considered into last-to-pick-from.
            // This means that most un-used assemblys (those with value 0) will be picked first.
            var sorted = new List<CandidateVariant>(candidates);
            // Ascending, so the least-used assemblies are tried first.
            sorted.Sort((CandidateVariant x, CandidateVariant y) => 
                        { 
                            float pickValueX = offsetValues[x];
                            float pickValueY = offsetValues[y];
                            return pickValueX.CompareTo(pickValueY); 
                        });
            
            return sorted;
        }

        CandidateVariant[] shuffled = new CandidateVariant[candidates.Count];
        int[] shuffledIndices = makeShuffledIndices(candidates.Count);
        for (int i = 0; i < shuffledIndices.Length; ++i) {
            shuffled[i] = candidates[shuffledIndices[i]];
        }
        return shuffled;
    }
    
    /// <summary>
    /// Walks the ordering and accepts each candidate with probability SpawnProbability times its
    /// reuse factor, returning the first one accepted or null.
    /// </summary>
    private CandidateVariant pickRandomCandidate(ProceduralState state, List<CandidateVariant> candidates)
    {
        if (AlwaysSelectLargestAssemblies) {
            if (candidates != null && candidates.Count > 0) { 
                int largestIndex = 0;
                int largestMemory = 0;
                for (int i = 0; i < candidates.Count; ++i)
                {
                    // Ties go to the later candidate because of the >= test.
                    var memory = candidates[i].def.BakedResources.AllMemory;
                    if (memory >= largestMemory) {
                        largestMemory = memory;
                        largestIndex = i;
                    }
                }
                return candidates[largestIndex];
            }
            return null;
        }
        
        foreach (var candidate in getShuffledCandidates(candidates)) {
            float probability = candidate.SpawnProbability;
            if (AssemblyReuseProbability.Length > 0) {
                int foundIndex = state.MRU.FindIndex((BakedAssemblyDef obj) => obj == candidate.def);
                if (foundIndex >= 0) {
                    // Distance from the newest MRU entry; with three entries, an earliest entry at
                    // index 0 gives 2.
                    foundIndex = state.MRU.Count - 1 - foundIndex;
                    probability *= AssemblyReuseProbability[System.Math.Min(foundIndex, AssemblyReuseProbability.Length - 1)];
                }
            }
            // NextDouble is below 1, so probability 1 always accepts; a SpawnProbability of 0.8
            // with reuse factor 0.5 gives 0.4, accepting about 40% of draws.
            if (m_random.NextDouble() <= probability) {
                return candidate;
            }
        }
        
        return null;
    }
    
    
    /// <summary>
    /// Places the candidate so its door lands on the open door: a room at the origin with an open
    /// door at (12,0,0) and a candidate door at local (-4,0,0) gives location (16,0,0).
    /// </summary>
    static private Vector3 getSpawnPosition(UnmatchedDoor matchDoor, AssemblyMetadata.Door candidate)
    {
        return matchDoor.spawn.location + matchDoor.door.Position - candidate.Position;
    }
    
    //--- ASSEMBLY FIXUP ---//
    
    static private void fixupSpawnedAssembly(GameObject assembly)
    {
        // Disables every enabled camera in the instantiated room.
        foreach (var camera in assembly.GetComponentsInChildren<Camera>()) {
            if (camera.enabled)
                camera.enabled = false;
        }
    }

    /// <summary>
    /// Rejects null, disabled, art-less or variant-less definitions, those lacking baked data when
    /// no raw table is set, and any whose non-null variant lacks design metadata or doors; at least
    /// one non-null variant is required.
    /// </summary>
    private bool validateAssembly(BakedAssemblyDef def)
    {
        if (def == null || def.IsDisabled || def.ArtMetadata == null || def.Variants.Length == 0) {
            return false;
        }
        
        // Without raw assemblies, baked resources are required
        if (m_rawAssemblies == null) {
            if (def.BakedResources == null || DMString.IsUnspecified(def.BakedLevelPath)) {
                return false;
            }
        }
        
        int valid = 0;
        foreach (var variant in def.Variants) {
            if (variant != null) {
                if (variant.DesMetadata == null || variant.DesMetadata.Doors.Length == 0) {
                    return false;
                } else {
                    valid += 1;
                }
            }
        }
        if (valid == 0) {
            return false;
        }
        
        return true;
    }

    void loadSeenAssemblies()
    {
        // Falls back to an empty table when game state has no usage model.
        var usageModel = GameStateManager.assemblyUsageStateModel;
        if (usageModel != null) {
            m_usedAssemblies = usageModel.GetAssembliesTable();
        } else {
            m_usedAssemblies = new Dictionary<string, int>();
        }
    }

    /// <summary>
    /// Stores the table back only when usage tracking is enabled and a model exists.
    /// </summary>
    void saveSeenAssemblies()
    {
        if (UseSeenAssemblies) {
            var usageModel = GameStateManager.assemblyUsageStateModel;
            if (usageModel != null) {
                usageModel.SetAssembliesTable(m_usedAssemblies);
            }
        }
    }

    /// <summary>
    /// Validates against AssemblyDefinitions without producing error text.
    /// </summary>
    public bool IsValidLevelId(string id)
    {
        string errorStr;
        return IsValidLevelId(id, AssemblyDefinitions, false, out errorStr);
    }

    public bool IsValidLevelId(string id, out string errorStr)
    {
        return IsValidLevelId(id, AssemblyDefinitions, true, out errorStr);
    }

    /// <summary>
    /// An ID is valid when it is non-empty, made only of A to Z, of even length, and every
    /// two-letter pair matches some variant's AssemblyId; "ABCD" is checked as "AB" then "CD".
    /// Checks stop at the first failure, so errorStr holds one newline-prefixed message.
    /// </summary>
    static public bool IsValidLevelId(string id, BakedAssemblyDefTable assemblyDefs, bool useErrorStr, out string errorStr)
    {
        errorStr = string.Empty;
        if (DMString.IsUnspecified(id)) {
            if (useErrorStr) {
                errorStr += "\nNo Level ID Specified";
            }
            return false;
        }

        for (int i = 0; i < id.Length; ++i) {
            if (id[i] < 'A' || id[i] > 'Z') {
                if (useErrorStr) {
                    errorStr += "\nInvalid Character in Level ID";
                }
                return false;
            }
        }

        if ((id.Length % 2) != 0) {
            if (useErrorStr) {
                errorStr += "\nLevel ID must have an even number of characters";
            }
            return false;
        }

        if (assemblyDefs == null) {
            if (useErrorStr) {
                errorStr += "\nAssembly Definitions must be specified for Procedural Level";
            }
            return false;
        }

        for (int i = 0; i < id.Length; i += 2) {
            string subId = id.Substring(i, 2);
            bool found = false;
            foreach (var assemblyDef in assemblyDefs.Definitions) {
                foreach (var designVariant in assemblyDef.Variants) {
                    // Any variant of any definition in the table may supply the pair, whether or
                    // not the definition is disabled.
                    if (designVariant.AssemblyId == subId) {
                        found = true;
                        break;
                    }
                }
                if (found) {
                    break;
                }
            }
            if (!found) {
                if (useErrorStr) {
                    errorStr += "\nCouldn't find assembly (" + subId + ") in " + assemblyDefs.name;
                }
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Builds both IDs from the spawned list in order; rooms with AssemblyIds "AB" and "CD" give
    /// "ABCD" and "AB.CD.", and a missing or non-two-letter ID becomes "??", which IsValidLevelId
    /// rejects.
    /// </summary>
    private void SetLevelIdFromSpawnState(ProceduralState spawnState)
    {
        CurrentLevelId = string.Empty;
        ReadableLevelId = string.Empty;
        foreach (SpawnedAssembly spawnAssembly in spawnState.Spawned) {
            if (spawnAssembly != null && spawnAssembly.variant != null && spawnAssembly.variant.AssemblyId.Length == 2) {
                CurrentLevelId += spawnAssembly.variant.AssemblyId;
                ReadableLevelId += spawnAssembly.variant.AssemblyId;
            } else {
                CurrentLevelId += "??";
                ReadableLevelId += "??";
            }
            // added extra "." to ReadableLevelId so it is easer to read in-game.
            ReadableLevelId += ".";
        }
    }
}
