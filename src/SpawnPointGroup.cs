/*
 * Runs one cluster of enemy spawn points. Each direct child transform is a slot holding one or
 * more CharacterSpawnPoints, and a spawn takes one random point from each of the first N slots
 * after a shuffle and a descending priority sort. N is AssignedNumToSpawn when an assembly pass
 * has set it, otherwise it comes from difficulty-scaled min/max bounds. A group with GroupToFollow
 * starts in Update once that group has finished spawning and its surviving share falls to a
 * threshold; its counts include the followed chain. Static helpers distribute counts over an
 * assembly, place an officer and regroup loose spawn points.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnPointGroup : MonoBehaviour
{
    /// <summary>
    /// Exact transform name that marks an enemy directory, matched by GetParentEnemyDirectory,
    /// FindAnyEnemyDirectory and FindAllEnemyDirectories.
    /// </summary>
    const string EnemyDirectoryName = "Haz";

    const string SpawnerNamePrefix = "Enemy ";
    const string SpawnerNameSuffix = " (Spawn Point)";

    const string GroupNamePrefix = "Enemy Group ";

    public SpawnPointGroup GroupToFollow = null;
    /// <summary>
    /// Surviving share of the followed chain at or below which this group starts; 0.5 means it
    /// starts once at least half of those spawned are dead.
    /// </summary>
    public float GroupToFollowPercentAliveThreshold = 0.5f;
    /// <summary>
    /// When true, MinNumToSpawn and MaxNumToSpawn replace the difficulty table bounds. A negative
    /// MaxNumToSpawn leaves the maximum at the slot count.
    /// </summary>
    public bool OverrideMinMax = false;
    public int MinNumToSpawn = 1;
    public int MaxNumToSpawn = -1;

    /// <summary>
    /// -1 means unset, and Spawn then computes its own count. InitSpawnGroupsForAssembly sets it to
    /// 0 or more for every group under the assembly.
    /// </summary>
    int AssignedNumToSpawn = -1;

    /// <summary>
    /// Counts down once per non-null spawn callback; SpawnComplete turns true when it reaches zero.
    /// </summary>
    int mNumRequestedSpawnsRemaining = 0;
    /// <summary>
    /// One inner list per child slot, with points reporting an unavailable override removed. Slots
    /// left empty are dropped, so the outer count is the number of usable slots.
    /// </summary>
    List<List<CharacterSpawnPoint>> mSpawnChildren;

    /// <summary>
    /// Destroyed objects stay in the list as Unity-null entries, and UpdateSpawnedStats counts them
    /// as killed.
    /// </summary>
    List<GameObject> mSpawned = new List<GameObject>();
    int mNumSpawned = 0;
    int mNumSpawnedWithHelmet = 0;
    int mNumStillAlive = 0;
    int mNumKilled = 0;

    string mCombatGroupName;
    int mSpawnGroupID = 0;
    /// <summary>
    /// Static counter shared by all groups. Every InitSpawnGroup call, including a repeat on the
    /// same group, takes a new ID and so a new combat group name.
    /// </summary>
    static int LastSpawnGroupID = 0;

    public bool ShouldAutoSpawn
    {
        // Groups that follow another ignore the activation volume and are started only from
        // Update.
        get { return GroupToFollow == null; }
    }
    public bool SpawnStarted { get; private set; }
    public bool SpawnComplete { get; private set; }

    public int MaxPossibleSpawns { get; private set; }

    public int NumSpawned
    {
        get
        {
            // Recursive over the follow chain: if C follows B and B follows A, C reports the sum
            // for A, B and C. The same holds for NumStillAlive and NumKilled.
            return GroupToFollow != null ? GroupToFollow.NumSpawned + mNumSpawned
                 : mNumSpawned
                 ;
        }
    }

    public int NumStillAlive
    {
        get
        {
            return GroupToFollow != null ? GroupToFollow.NumStillAlive + mNumStillAlive
                 : mNumStillAlive
                 ;
        }
    }

    public int NumKilled
    {
        get
        {
            return GroupToFollow != null ? GroupToFollow.NumKilled + mNumKilled
                 : mNumKilled
                 ;
        }
    }

    /// <summary>
    /// Reports 1 until this group's own spawn completes, so a follower cannot trigger early. After
    /// that it is alive over spawned, e.g. 2 of 5 gives 0.4. It is 0 when nothing spawned, which
    /// lets a follower start at once.
    /// </summary>
    public float PercentStillAlive
    {
        get
        {
            if (SpawnComplete)
            {
                if (NumSpawned > 0)
                {
                    return (float)NumStillAlive / (float)NumSpawned;
                }
                else
                {
                    return 0f;
                }
            }
            else
            {
                return 1f;
            }
        }
    }

    public void OnActivationVolumeEnable()
    {
        // Only auto-spawning groups respond, and only before their first spawn, since Spawn sets
        // SpawnStarted.
        if( ShouldAutoSpawn )
        {
            if ( !SpawnStarted )
            {
                Spawn();
            }
        }
    }

    public void OnActivationVolumeDisable()
    {

    }

    void Awake()
    {
        // Skipped once the procedural level manager is initialized. InitSpawnGroupsForAssembly
        // initializes groups directly, and Spawn still initializes lazily when the slot list is
        // null or empty.
        if (!SingletonMonoBehaviour<ProceduralLevelManager>.initialized)
        {
            InitSpawnGroup();
        }
    }

    void OnDestroy()
    {
        // Detaches from every spawn point and every tracked Health, so their events no longer call
        // into this destroyed group.
        if (mSpawnChildren != null)
        {
            foreach ( var child in mSpawnChildren )
            {
                foreach( var spawn in child )
                {
                    spawn.SpawnedDelegate -= OnSpawned;
                }
                child.Clear();
            }
            mSpawnChildren.Clear();
        }
        if (mSpawned != null)
        {
            foreach (var spawned in mSpawned)
            {
                if (spawned != null)
                {
                    var spawnedHealth = spawned.GetComponent<Health>();
                    if (spawnedHealth != null)
                    {
                        spawnedHealth.DeathEvent -= OnSpawnedDied;
                    }
                }
            }
            mSpawned.Clear();
        }
        mSpawned = null;
    }

    /// <summary>
    /// Rebuilds the slot list from the current children each time it runs, discarding any earlier
    /// list contents.
    /// </summary>
    void InitSpawnGroup()
    {
        if (mSpawnChildren == null)
        {
            mSpawnChildren = new List<List<CharacterSpawnPoint>>();
        }
        else
        {
            mSpawnChildren.Clear();
        }

        LastSpawnGroupID++;
        mSpawnGroupID = LastSpawnGroupID;
        mCombatGroupName = "Spawn Group " + mSpawnGroupID;

        for ( int i = 0; i < transform.childCount; i++ )
        {
            Transform child = transform.GetChild( i );
            var characterPoints = new List<CharacterSpawnPoint>( child.GetComponentsInChildren<CharacterSpawnPoint>() );

            // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
            for ( int spawnPointInd = characterPoints.Count - 1; spawnPointInd >= 0; spawnPointInd-- )
            {
                if ( characterPoints[ spawnPointInd ].HasUnavailableOverride() )
                {
                    characterPoints.RemoveAt( spawnPointInd );
                }
            }

            if (characterPoints.Count > 0)
            {
                mSpawnChildren.Add( characterPoints );
            }
        }

        // Each slot spawns at most one enemy, so this caps a spawn at the slot count. A set
        // override maximum lowers it: 6 slots with MaxNumToSpawn 4 gives 4.
        MaxPossibleSpawns = mSpawnChildren.Count;

        if (OverrideMinMax && MaxNumToSpawn >= 0)
        {
            MaxPossibleSpawns = Mathf.Min( MaxPossibleSpawns, MaxNumToSpawn );
        }

        // Spawn takes slots from the front, and the shuffle randomizes the order among slots the
        // priority sort does not separate.
        mSpawnChildren.Shuffle();
        EnsurePriorityOrder(ref mSpawnChildren);
    }

	void Update ()
    {
        // Starts a follower once, only after the followed group has completed and the chain's
        // surviving share is at or below the threshold. Until then the check repeats every frame.
        if ( !SpawnStarted &&
             GroupToFollow != null &&
             GroupToFollow.SpawnComplete &&
             GroupToFollow.PercentStillAlive <= GroupToFollowPercentAliveThreshold )
        {
            Spawn();
        }
	}

    /// <summary>
    /// Returns the difficulty's helmet percent while this group has spawned fewer helmeted enemies
    /// than the difficulty's rounded maximum. Otherwise, or without a DifficultyManager, it returns
    /// 0.
    /// </summary>
    public float GetHelmetChance()
    {
        if (DifficultyManager.Instance != null)
        {
            int maxHelmets = Mathf.RoundToInt(DifficultyManager.Instance.GetValue(DifficultyDef.DifficultyDefType.HelmetSpawnMax));
            if (mNumSpawnedWithHelmet < maxHelmets)
            {
                return DifficultyManager.Instance.GetValue(DifficultyDef.DifficultyDefType.HelmetSpawnPercent);
            }
        }

        return 0f;
    }

    public void Spawn()
    {
        // Initializes lazily. A group whose children give no usable points returns without setting
        // SpawnStarted, so the volume or Update can call it again.
        if (mSpawnChildren== null || mSpawnChildren.Count == 0)
        {
            InitSpawnGroup();
        }

        if (mSpawnChildren.Count <= 0)
        {
            return;
        }

        SpawnStarted = true;

        int numToSpawn = 0;
        // A value set by the assembly pass takes precedence, and a value of 0 ends in an immediate
        // completion below.
        if (AssignedNumToSpawn >= 0)
        {
            numToSpawn = AssignedNumToSpawn;
        }
        else
        {
            // Compute how many to spawn
            int min, max;
            GetMinMax(mSpawnChildren.Count, out min, out max);

            var f = DifficultyManager.Instance != null ? DifficultyManager.Instance.GetValue(DifficultyDef.DifficultyDefType.EnemySpawnPercent) : 0;
            // Linear blend of the bounds by the spawn percent: min 2, max 6 and f 0.5 give 4.
            // Without a DifficultyManager, f is 0 and the minimum is used.
            numToSpawn = Mathf.RoundToInt(min + f * (max - min));
            // Never exceeds max or the slot count. A negative minimum from an override clamps to
            // 0.
            numToSpawn = Mathf.Clamp(numToSpawn, 0, Mathf.Min(max, mSpawnChildren.Count));
        }

        if (numToSpawn > 0)
        {
            // All point requests for this group are issued between StartGroupSpawn and
            // FinishGroupSpawn on the spawn manager.
            CharacterSpawnManager.Instance.StartGroupSpawn();

            // Set before any request, because OnSpawned decrements it whenever a requested point
            // reports its spawn.
            mNumRequestedSpawnsRemaining = numToSpawn;
            for (int i = 0; i < numToSpawn; ++i)
            {
                // The i-th slot in sorted order gets one random point. An assigned count is not
                // clamped here, so it must not exceed the slot count; the assembly pass keeps it
                // within MaxPossibleSpawns.
                int spawnSphereInd = UnityEngine.Random.Range(0, mSpawnChildren[i].Count);
                CharacterSpawnPoint spawnPoint = mSpawnChildren[i][spawnSphereInd];
                spawnPoint.AIOverrides.CombatGroup = mCombatGroupName;
                // OnDestroy removes this handler from every point in the slot list.
                spawnPoint.SpawnedDelegate += OnSpawned;
                spawnPoint.RequestSpawn();
            }

            CharacterSpawnManager.Instance.FinishGroupSpawn();
        }
        else // spawning 0 enemies is the same as completing the spawn
        {
            SpawnComplete = true;
        }

        // Refreshes counts now, which matters on the zero-spawn path, where no callback follows.
        UpdateSpawnedStats();
    }

    public void OnSpawnedDied(object sender, Health.DamageEventArgs e)
    {
        UpdateSpawnedStats();
    }

    public void OnSpawned(object sender, GameObject spawnedObject)
    {
        // A null object is neither tracked nor counted toward completion; only the stats refresh
        // runs.
        if (spawnedObject != null)
        {
            mSpawned.Add( spawnedObject );

            Health spawnedHealth = spawnedObject.GetComponent<Health>();
            if (spawnedHealth != null)
            {
                spawnedHealth.DeathEvent += OnSpawnedDied;
            }

            var helmet = spawnedObject.GetComponent<Helmet>();
            if (helmet != null && helmet.enabled)
            {
                // Feeds the cap checked in GetHelmetChance.
                mNumSpawnedWithHelmet++;
            }

            mNumRequestedSpawnsRemaining--;

            if (mNumRequestedSpawnsRemaining <= 0)
            {
                SpawnComplete = true;
            }
        }

        UpdateSpawnedStats();
    }

    /// <summary>
    /// Recounts from scratch on each call. A destroyed entry, or one whose Health is at or below 0,
    /// counts as killed; an object without Health counts as alive.
    /// </summary>
    void UpdateSpawnedStats()
    {
        mNumSpawned = mSpawned.Count;
        mNumKilled = 0;
        mNumStillAlive = 0;

        foreach (var enemy in mSpawned)
        {
            if (enemy == null)
            {
                mNumKilled++;
            }
            else
            {
                var health = enemy.GetComponent<Health>();
                if (health == null || health.CurrentHealth > 0f)
                {
                    mNumStillAlive++;
                }
                else
                {
                    mNumKilled++;
                }
            }
        }
    }

    /// <summary>
    /// Defaults to 1 (0 if there are no slots) up to the slot count. With the override,
    /// MinNumToSpawn is used as is, and a non-negative MaxNumToSpawn caps the maximum. Otherwise
    /// the difficulty spawn-group table supplies both bounds.
    /// </summary>
    void GetMinMax(int numSpawnPoints, out int min, out int max)
    {
        min = Mathf.Min(1, numSpawnPoints);
        max = numSpawnPoints;

        if (OverrideMinMax)  // custom inspector values instead of the difficulty definitions
        {
            min = MinNumToSpawn;
            if (MaxNumToSpawn >= 0)
            {
                max = Mathf.Min(numSpawnPoints, MaxNumToSpawn);
            }
        }
        else if (DefinitionManager.Instance != null)
        {
            var spawnGroupDefs = DefinitionManager.GetDefinitions<DifficultySpawnGroupDef>();
            if (spawnGroupDefs.Length > 0)
            {
                // The table is indexed by slot count, capped at its last entry: with 4 entries, 6
                // slots use entry 3 and 2 slots use entry 2.
                int defSpawnGroupInd = Mathf.Min(spawnGroupDefs.Length - 1, numSpawnPoints);
                min = spawnGroupDefs[defSpawnGroupInd].MinToSpawn;
                max = spawnGroupDefs[defSpawnGroupInd].MaxToSpawn;
            }
        }
    }

    void EnsurePriorityOrder(ref List<List<CharacterSpawnPoint>> spawnChildren)
    {
        spawnChildren.Sort( CompareChildrenPriority );
    }

    int CompareChildrenPriority(List<CharacterSpawnPoint> childA, List<CharacterSpawnPoint> childB)
    {
        // Arguments are swapped so the sort is descending: the slot holding the highest-priority
        // point comes first.
        return MaxChildPriority(childB).CompareTo(MaxChildPriority(childA));
    }

    int MaxChildPriority( List<CharacterSpawnPoint> child )
    {
        // An empty list would yield int.MinValue and sort last.
        int result = int.MinValue;
        for (int i = 0; i < child.Count; i++)
        {
            result = Mathf.Max(result, child[i].Priority);
        }
        return result;
    }

    /// <summary>
    /// Same blend as in Spawn, but from the variant's bounds and without clamping. The result is
    /// the total to spread over all of the assembly's groups.
    /// </summary>
    static int GetNumToSpawnForAssembly(BakedAssemblyDef.DesignVariant variant)
    {
        var min = variant.MinEnemySpawns;
        var max = variant.MaxEnemySpawns;

        var f = DifficultyManager.Instance != null ? DifficultyManager.Instance.GetValue(DifficultyDef.DifficultyDefType.EnemySpawnPercent) : 0;

        int numToSpawn = Mathf.RoundToInt(min + f * (max - min));

        return numToSpawn;
    }

    static void GetSpawnGroupsForAssembly(GameObject designRoot, out List<SpawnPointGroup> groups)
    {
        // Passing true includes groups on inactive objects.
        var tempGroups = designRoot.GetComponentsInChildren<SpawnPointGroup>(true);
        groups = new List<SpawnPointGroup>(tempGroups.Length);

        for (int i = 0; i < tempGroups.Length; i++)
        {
            groups.Add(tempGroups[i]);
        }
    }

    delegate string GetNameDelegate(int index);

    /// <summary>
    /// Descending by MaxPossibleSpawns, so the round-robin starts with the largest groups.
    /// </summary>
    static int GroupSizeComparer(SpawnPointGroup groupA, SpawnPointGroup groupB)
    {
        return groupB.MaxPossibleSpawns.CompareTo(groupA.MaxPossibleSpawns);
    }

    string GetOfficerDefId()
    {
        return CharacterSpawnManager.Instance.GetDefForEnemyType(DifficultySpawnDef.EnemyType.Officer_01);
    }

    /// <summary>
    /// Looks only at the first AssignedNumToSpawn slots, the ones Spawn will use, and skips any
    /// slot where a point already overrides its default selection. Every point of one random
    /// remaining slot gets the officer definition, so whichever point Spawn picks yields an
    /// officer.
    /// </summary>
    bool OverrideOnePointWithOfficer() // pick a single spawn group (cluster) to override one point of all its spawns with an officer
    {
        var validGroups = new List<List<CharacterSpawnPoint>>();
        for (int i = 0; i < mSpawnChildren.Count && i < AssignedNumToSpawn; i++)
        {
            var child = mSpawnChildren[i];
            bool isValid = child != null && child.Count > 0;
            if (isValid)
            {
                foreach (CharacterSpawnPoint childPoint in child)
                {
                    if (childPoint.OverrideDefaultSpawnSelection || childPoint.OverrideDefaultSpawnSelectionObeyingCaps)
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            if (isValid)
            {
                validGroups.Add(child);
            }
        }

        if (validGroups.Count > 0)
        {
            int groupIndex = UnityEngine.Random.Range(0, validGroups.Count);
            string officerId = GetOfficerDefId();
            foreach (CharacterSpawnPoint childPoint in validGroups[groupIndex])
            {
                childPoint.OverrideCharacterDef(officerId);
            }
            return true;
        }
        return false;
    }

    // will pick only one spawn group within an entire assembly
    public static bool AddOfficerInAssembly(ProceduralLevelManager.SpawnedAssembly assembly)
    {
        if (assembly != null && assembly.root != null)
        {
            List<SpawnPointGroup> groups;
            GetSpawnGroupsForAssembly(assembly.GetDesignVariantRoot(), out groups);
            groups.Shuffle();

            // go over mutliple groups (in shuffled order),
            // overriding the first one we find with a non-zero AssignedNumToSpawn
            for (int i = 0; i < groups.Count; i++)
            {
                SpawnPointGroup group = groups[i];
                // Only groups due to spawn something are tried. A group whose used slots are all
                // overridden returns false, and the search moves on.
                if (group.AssignedNumToSpawn > 0)
                {
                    if (group.OverrideOnePointWithOfficer())
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Spreads the variant's total over its groups one at a time in round-robin, largest first,
    /// dropping a group once it reaches MaxPossibleSpawns. Example, total 5 over A of size 3 and B
    /// of size 1: A1, B1, A2, B dropped, A3, A dropped, leaving 1 and logging a warning.
    /// </summary>
    public static void InitSpawnGroupsForAssembly(ProceduralLevelManager.SpawnedAssembly assembly)
    {
        if (CharacterSpawnManager.Instance == null || assembly == null || assembly.root == null)
        {
            return;
        }
        
        // The spawn manager's spawn definition is initialized before any group is prepared or
        // sized.
        CharacterSpawnManager.Instance.InitSpawnDef();

        List<SpawnPointGroup> groups;
        int numToSpawn = GetNumToSpawnForAssembly(assembly.variant); // Assembly's overwrite
        GetSpawnGroupsForAssembly(assembly.GetDesignVariantRoot(), out groups);

        for (int i = 0; i < groups.Count; i++)
        {
            groups[i].InitSpawnGroup();
        }

        groups.Sort(GroupSizeComparer);

        for (int i = 0; i < groups.Count; i++)
        {
            groups[i].AssignedNumToSpawn = 0;
        }
        
        int groupInd = 0;
        while (groups.Count > 0 && numToSpawn > 0)
        {
            // Wraps the index after increments and after removals. A removal leaves the index
            // pointing at the next group.
            groupInd = groupInd % groups.Count;
            var spawn = groups[groupInd];

            if (spawn.AssignedNumToSpawn >= spawn.MaxPossibleSpawns)
            {
                groups.RemoveAt(groupInd);
            }
            else
            {
                spawn.AssignedNumToSpawn++;
                numToSpawn--;
                groupInd++;
            }
        }

        if (numToSpawn > 0)
        {
            Debug.LogWarning(string.Format("{0} doesn't have enough spawn points for desired spawn count. Need at least {1} more spawn points.", assembly.root.name, numToSpawn));
        }
    }

    /// <summary>
    /// Turns loose enemy spawn points under a root into spawn groups, skipping player points and
    /// points already in a group. A point whose parent's name contains "wave" turns that parent
    /// into a group renamed from the number in its name. Any other point creates a new group under
    /// the nearest enemy directory, which collects every child whose points are all ungrouped.
    /// Returns how many children were moved into new groups.
    /// </summary>
    public static int FixUngroupedSpawns(GameObject rootObj)
    {
        if (rootObj == null)
        {
            Debug.LogError("Error: Called FixUngroupedSpawns with a null root object");
            return 0;
        }

        int groupsCreated = 0;
        int orientationsRemoved = 0;
        var groupsInRootObj = new List<SpawnPointGroup>();

        CharacterSpawnPoint[] allSpawnPoints = rootObj.GetComponentsInChildren<CharacterSpawnPoint>(includeInactive: true);
        foreach (var spawnPoint in allSpawnPoints)
        {
            if (spawnPoint.CharacterType == CharacterSpawnPoint.CharTypes.Player)
            {
                continue;
            }

            if (spawnPoint.BelongsToASpawnGroup)
            {
                continue;
            }

            // If spawned entity is a child of a transform with "wave" in the name, do backwards fixup
            if (spawnPoint.transform.parent != null && spawnPoint.transform.parent.name.ToLower().Contains("wave"))
            {
                // Do 'backwards' fixup, where the child needs to be renamed and the parent converted to a spawn group
                int index = 0;
                // A wave parent with no parsable number in its name is left unconverted.
                if (TryGetIndexFromName(spawnPoint.transform.parent.name, out index))
                {
                    // Rename the parent to a group name, based on the child's index
                    spawnPoint.transform.parent.name = GetGroupName(index);

                    // Convert this transform into a spawn group
                    groupsInRootObj.Add(spawnPoint.transform.parent.gameObject.AddComponent<SpawnPointGroup>());
                }
            }
            else // Do standard fixup instead (ungrouped enemies converted into a separate group)
            {
                Transform targetDir = GetParentEnemyDirectory(spawnPoint.transform);

                // The whole pass stops at the first point with no enemy directory above it,
                // returning the moved count so far.
                if (targetDir == null)
                {
                    return orientationsRemoved;
                }
                else
                {
                    groupsCreated++;

                    var groupObj = new GameObject("New Spawn Group");
                    var spawnGroup = groupObj.AddComponent<SpawnPointGroup>();
                    spawnGroup.transform.position = spawnPoint.transform.position;
                    spawnGroup.transform.parent = targetDir;
                    // Takes the first group index that is free among the directory's children.
                    spawnGroup.name = GetGroupName(GetGroupIndexForObj(groupObj.transform));

                    var childrenToAdd = new List<Transform>();
                    for (int i = 0; i < targetDir.childCount; ++i)
                    {
                        Transform child = targetDir.GetChild(i);

                        var spawnPoints = child.GetComponentsInChildren<CharacterSpawnPoint>(includeInactive: true);
                        if (spawnPoints.Length > 0)
                        {
                            // A child is moved only when all its points are ungrouped. Mixed
                            // children are left in place with a warning; fully grouped ones are
                            // left without one.
                            bool allUngrouped = true;
                            bool allGrouped = true;
                            foreach (var point in spawnPoints)
                            {
                                if (point.BelongsToASpawnGroup)
                                {
                                    allUngrouped = false;
                                }
                                else
                                {
                                    allGrouped = false;
                                }
                            }

                            if (allUngrouped)
                            {
                                childrenToAdd.Add(child);
                            }
                            else if (!allGrouped)
                            {
                                Debug.LogWarning("Unable to Fixup Ungrouped Spawns, found mixed grouped and ungrouped");
                            }
                        }
                    }

                    foreach (var child in childrenToAdd)
                    {
                        orientationsRemoved++;
                        child.transform.parent = spawnGroup.transform;
                    }
                }
            }
        }

        if (groupsInRootObj.Count > 0)
        {
            // sort all new groups by name, and link them such that they are sequential
            groupsInRootObj.Sort((x, y) => { return x.name.CompareTo(y.name); });
            // After a name sort, each converted wave group follows the one before it. Only the
            // first keeps ShouldAutoSpawn, and the rest start in sequence.
            for (int i = 1; i < groupsInRootObj.Count; i++)
            {
                groupsInRootObj[i].GroupToFollow = groupsInRootObj[i - 1];
            }


            // deactivate the FSMs that sit on spawn points under the first group's parent
            var allFsms = groupsInRootObj[0].transform.parent.GetComponentsInChildren<PlayMakerFSM>();
            foreach (PlayMakerFSM fsm in allFsms)
            {
                // Only objects that carry both a SpawnPoint and a PlayMakerFSM under the first
                // group's parent are deactivated.
                if (fsm.GetComponent<SpawnPoint>() != null)
                {
                    fsm.gameObject.SetActive(false);
                }
            }
        }

        return orientationsRemoved;
    }

    /// <summary>
    /// Parses the span from the first digit to the last: "Wave 12" gives 12, while "W1ave2" fails
    /// because "1ave2" is not a number.
    /// </summary>
    static bool TryGetIndexFromName(string name, out int index)
    {
        index = 0;

        char[] digits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        int firstDigitInd = name.IndexOfAny(digits);
        int lastDigitInd = name.LastIndexOfAny(digits);
        if (firstDigitInd >= 0 &&
            lastDigitInd >= 0 &&
            int.TryParse(name.Substring(firstDigitInd, 1 + lastDigitInd - firstDigitInd), out index))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts up from 1 until getName(result) equals t's own name or no sibling has that name,
    /// giving t's index or the first free one. With siblings 1 and 2 present and t named otherwise,
    /// it gives 3. It stops at 33 at most and returns 1 when t has no parent.
    /// </summary>
    static int GetIndexForObj(Transform t, string nameBase, GetNameDelegate getName)
    {
        int result = 1;

        if (t.parent != null)
        {
            while (true)
            {
                string checkName = getName(result);
                if (checkName == t.name)
                {
                    break;
                }
                else if (t.parent.FindChild(checkName) == null)
                {
                    break;
                }

                result++;

                if (result > 32)
                {
                    break;
                }
            }
        }

        return result;
    }

    public static int GetEnemyIndexForObj(Transform t)
    {
        return GetIndexForObj(t, SpawnerNamePrefix, GetSpawnerRootName);
    }

    public static int GetGroupIndexForObj(Transform t)
    {
        return GetIndexForObj(t, GroupNamePrefix, GetGroupName);
    }

    /// <summary>
    /// Walks up from t itself and returns the first object with a CharacterSpawnPoint or an
    /// AIController, or null if there is none.
    /// </summary>
    public static Transform GetParentEnemy(Transform t)
    {
        for (Transform checkObj = t;
             checkObj != null;
             checkObj = checkObj.parent)
        {
            if (checkObj.GetComponent<CharacterSpawnPoint>() != null ||
                checkObj.GetComponent<AIController>() != null)
            {
                return checkObj;
            }
        }

        return null;
    }

    /// <summary>
    /// Includes t itself, so a group transform returns itself.
    /// </summary>
    public static Transform GetParentSpawnGroup(Transform t)
    {
        for (Transform checkObj = t;
             checkObj != null;
             checkObj = checkObj.parent)
        {
            if (checkObj.GetComponent<SpawnPointGroup>() != null)
            {
                return checkObj;
            }
        }

        return null;
    }

    public static bool IsUnderEnemyDirectory(Transform t)
    {
        return GetParentEnemyDirectory(t) != null;
    }

    public static Transform GetParentEnemyDirectory(Transform t)
    {
        for (Transform checkObj = t;
             checkObj != null;
             checkObj = checkObj.parent)
        {
            if (checkObj.name == EnemyDirectoryName)
            {
                return checkObj;
            }
        }

        return null;
    }

    /// <summary>
    /// GameObject.Find searches only active objects and returns whichever match it finds first.
    /// </summary>
    public static Transform FindAnyEnemyDirectory()
    {
        var enemyDirObj = GameObject.Find( EnemyDirectoryName );
        return enemyDirObj != null ? enemyDirObj.transform : null;
    }

    public static List<Transform> FindAllEnemyDirectories()
    {
        var result = new List<Transform>();

        // FindObjectsOfType returns only active objects, so inactive directories are not listed,
        // unlike the parent walk in GetParentEnemyDirectory.
        UnityEngine.Object[] allTransforms = FindObjectsOfType( typeof(Transform) );
        foreach (var someTransformObj in allTransforms)
        {
            Transform someTrans = someTransformObj as Transform;
            if (someTrans != null && someTrans.name == EnemyDirectoryName)
            {
                result.Add(someTrans);
            }
        }

        return result;
    }

    public static string GetGroupName( int index )
    {
        return GroupNamePrefix + index.ToString();
    }

    public static string GetSpawnerRootName( int index )
    {
        return SpawnerNamePrefix + index.ToString();
    }

    /// <summary>
    /// For example, index 3 gives "Enemy 3 (Spawn Point)".
    /// </summary>
    public static string GetSpawnerName( int index )
    {
        return GetSpawnerRootName( index ) + SpawnerNameSuffix;
    }

    public static string GetPatrolPathName(int index)
    {
        return GetSpawnerRootName(index) + GetPathSuffix(AIController.AlertStates.Normal);
    }

    public static string GetAlertPathName(int index)
    {
        return GetSpawnerRootName(index) + GetPathSuffix(AIController.AlertStates.Alert);
    }

    /// <summary>
    /// Cuts the name at the spawn point suffix: "Enemy 3 (Spawn Point)" gives "Enemy 3", to which
    /// GetPathSuffix appends, e.g. "Enemy 3 Patrol Path". A name without the suffix is returned
    /// unchanged.
    /// </summary>
    public static string GetPathNamePrefix(string enemyName)
    {
        int suffixStartLoc = enemyName.IndexOf( SpawnerNameSuffix );
        if (suffixStartLoc >= 0)
        {
            return enemyName.Substring(0, suffixStartLoc);
        }
        else
        {
            return enemyName;
        }
    }

    /// <summary>
    /// Alert states other than Normal and Alert fall back to " Path".
    /// </summary>
    public static string GetPathSuffix(AIController.AlertStates state)
    {
        switch (state)
        {
            case AIController.AlertStates.Normal:
                return " Patrol Path";

            case AIController.AlertStates.Alert:
                return " Alert Path";

            default:
                return " Path";
        }
    }
}
