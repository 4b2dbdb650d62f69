/*
 * A spawn point that offers one object per category: ammo locker, computer, health locker and
 * locker, each under its own root. The root list follows the ObjectRandomizationType order, so one
 * type index from the manager's sequence selects both a type and a root. Desired counts come from
 * the current randomization definition and level flow. PreActivateObject may replace an object's
 * Inventory loot packs, chosen by level type and category. Computers already placed in the
 * assemblies are gathered over several frames; they get their own loot pack override and are
 * returned as a negative computer offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectRandomizationSpawn : RandomizationSpawnBase
{
    public GameObject AmmoLockersRoot;
    public GameObject ComputersRoot;
    public GameObject HealthLockersRoot;
    public GameObject LockersRoot;

    public enum ObjectRandomizationType
    {
        None,
        AmmoLocker,
        Computer,
        HealthLocker,
        Locker
    }

    /// <summary>
    /// Rows are indexed by the level type's int value and columns by ObjectRandomizationType. An
    /// empty string leaves the inventory's loot packs unchanged.
    /// </summary>
    static string[,] LootPackOverrides = new string[,]
    {
        //  None, Ammo, Computer, Health, Lockers
        { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty },
        { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty },
        { string.Empty, "LOOT_SMART_AMMO", "LOOT_COMPUTER_SOV_SMALL", string.Empty, string.Empty },
        { string.Empty, "LOOT_SMART_AMMO", "LOOT_COMPUTER_SOV_SMALL", string.Empty, "LOOT_LOCKER_SOV" },
        { string.Empty, "LOOT_SMART_AMMO", "LOOT_COMPUTER_US_SMALL", string.Empty, "LOOT_LOCKER_US" },
    };

    /// <summary>
    /// Indexed by the level type's int value, like the rows of LootPackOverrides.
    /// </summary>
    static string[] PlacedComputerLootPackOverrides = new string[]
    {
        string.Empty,
        string.Empty,
        "LOOT_COMPUTER_SOV_LARGE",
        "LOOT_COMPUTER_SOV_LARGE",
        "LOOT_COMPUTER_US_LARGE"
    };

    protected override string GetTypeIndexName(int typeIndex)
    {
        int typeNamesLength = Enum.GetNames(typeof(ObjectRandomizationType)).Length;
        // Indices outside the enum fall back to the base name. For example, 2 gives "(2:
        // Computer)".
        if (typeIndex >= 0 && typeIndex < typeNamesLength)
        {
            return string.Format("({0}: {1})", typeIndex, (ObjectRandomizationType)typeIndex);
        }

        return base.GetTypeIndexName(typeIndex);
    }

    public static bool IsUnderObjectRandomizationSpawn(Transform t)
    {
        Transform curT = t;

        // The walk starts at t itself, so a component on t also counts.
        while (curT != null)
        {
            ObjectRandomizationSpawn objSpawn = curT.GetComponent<ObjectRandomizationSpawn>();
            if (objSpawn != null)
            {
                return true;
            }

            curT = curT.parent;
        }

        return false;
    }

    /// <summary>
    /// Collects the Searchables in each assembly, inactive ones included, except those used by a
    /// level goal or under an ObjectRandomizationSpawn. It yields once per assembly to spread the work over frames.
    /// </summary>
    static IEnumerator FindPlacedComputers(List<ProceduralLevelManager.SpawnedAssembly> assemblies, List<Searchable> results)
    {
        foreach (ProceduralLevelManager.SpawnedAssembly assembly in assemblies)
        {
            GameObject spawnedAssembly = assembly.root;

            LevelGoalSearchable[] levelGoals = spawnedAssembly.GetComponentsInChildren<LevelGoalSearchable>(true);
            Searchable[] computers = spawnedAssembly.GetComponentsInChildren<Searchable>(true);
            foreach (Searchable s in computers)
            {
                // A Searchable referenced by any LevelGoalSearchable in the same assembly is left
                // out.
                int index = Array.FindIndex(levelGoals, goalS => goalS.Searchable == s);
                if (index < 0 && !IsUnderObjectRandomizationSpawn(s.transform))
                {
                    results.Add(s);
                }
            }

            yield return null;
        }
    }

    public static IEnumerator ProcessPlacedComputers(MonoBehaviour coroutineHost, List<ProceduralLevelManager.SpawnedAssembly> assemblies, List<int> computerOffsetCounts)
    {
        List<Searchable> computers = new List<Searchable>();
        IEnumerator findEnumerator = FindPlacedComputers(assemblies, computers);
        // Each step of the inner enumerator handles one assembly and is followed by a
        // WaitForEndOfFrame, so three assemblies take at least three frames.
        while (findEnumerator.MoveNext())
        {
            yield return new WaitForEndOfFrame();
        }

        int numComputers = computers.Count;
        int computerValueMultiplier = 1;
        // Appends five entries with only the computer slot set, so the list should be empty on
        // entry. For example, 4 placed computers give [0,0,-4,0,0], which, added as the manager's
        // extra counts, lowers the computer count by four (floored at zero).
        GetCountsList(computerOffsetCounts, 0, 0, -computerValueMultiplier * numComputers, 0, 0);

        // Without a LevelFlow or a current level, the Undefined value is used as the index.
        LevelDef.LevelTypes levelType = LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null ? LevelFlow.Instance.CurrentLevel.LevelType : LevelDef.LevelTypes.Undefined;
        string lootPack = PlacedComputerLootPackOverrides[(int)levelType];

        if (DMString.IsSpecified(lootPack))
        {
            // One override array is shared by every placed computer found.
            string[] lootPackOverride = new string[] { lootPack };
            foreach (Searchable computer in computers)
            {
                Inventory compInv = computer.GetComponent<Inventory>();
                if (compInv != null)
                {
                    compInv.LootPacks = lootPackOverride;
                }
            }
        }
    }

    /// <summary>
    /// The argument order must match ObjectRandomizationType and InitRootList.
    /// </summary>
    private static void GetCountsList(List<int> countsList, int numNone, int numAmmo, int numComputer, int numHealth, int numLockers)
    {
        countsList.Add(numNone);
        countsList.Add(numAmmo);
        countsList.Add(numComputer);
        countsList.Add(numHealth);
        countsList.Add(numLockers);
    }

    public static void GetDesiredCounts(List<int> countsList)
    { 
        // With no current definition nothing is appended.
        ObjectRandomizationDef def = LevelFlow.Instance.CurrentRandomizationDef;
        if (def != null)
        {
            // The computer count comes from the level flow rather than from the definition.
            GetCountsList(countsList, 0, def.NumAmmo, LevelFlow.Instance.CurrentNumComputers, def.NumHealth, def.NumLockers);
        }
    }

    protected override void InitRootList()
    {
        // A null at index 0 keeps the root indices aligned with the enum, where 0 means no object.
        mRootList.Add(null); // None
        mRootList.Add(AmmoLockersRoot);
        mRootList.Add(ComputersRoot);
        mRootList.Add(HealthLockersRoot);
        mRootList.Add(LockersRoot);
    }

    protected override void PreActivateObject(GameObject obj)
    {
        base.PreActivateObject(obj);
        OverrideLootPack(obj);
    }

    private void OverrideLootPack(GameObject obj)
    {
        Inventory inv = obj.GetComponent<Inventory>();
        if (inv != null)
        {
            LevelDef.LevelTypes levelType = LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null ? LevelFlow.Instance.CurrentLevel.LevelType : LevelDef.LevelTypes.Undefined;
            ObjectRandomizationType objType = ObjectRandomizationType.None;

            // The category is found from the direct parent. Any other parent maps to None, whose
            // column holds only empty strings, so no override applies.
            GameObject parent = obj.transform.parent.gameObject;
            string lootPackOverride = string.Empty;

            if (parent == AmmoLockersRoot)
            {
                objType = ObjectRandomizationType.AmmoLocker;
            }
            else if (parent == ComputersRoot)
            {
                objType = ObjectRandomizationType.Computer;
            }
            else if (parent == HealthLockersRoot)
            {
                objType = ObjectRandomizationType.HealthLocker;
            }
            else if (parent == LockersRoot)
            {
                objType = ObjectRandomizationType.Locker;
            }

            // For example, a level type of int value 3 with Locker (4) gives "LOOT_LOCKER_SOV".
            lootPackOverride = LootPackOverrides[(int)levelType, (int)objType];

            if (DMString.IsSpecified(lootPackOverride))
            {
                inv.LootPacks = new string[] { lootPackOverride };
            }
        }
    }
}
