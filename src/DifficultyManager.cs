/*
 * Gathers the loaded DifficultyDef definitions into an array indexed by attribute and answers
 * value queries for the current difficulty, which is the operation modifier plus the level
 * difficulty. Awake sets Instance and builds the array from DefinitionManager, so definitions must
 * be loaded before this component wakes. LevelsPerMission comes from the EnemySpawnPercent
 * definition, and DifficultyDef.CalculateValue reads it back through Instance.
 */
using UnityEngine;
using System;
using System.Text;

public class DifficultyManager : MonoBehaviour
{
    public DifficultyDef[] DifficultyConfig { get; private set; }
    public static DifficultyManager Instance { get; private set; }
    public int DifficultyOverride = 0;


    /// <summary>
    /// Tutorial levels always report 0; otherwise the current operation's modifier is used when
    /// there is one.
    /// </summary>
    public static int OperationDifficulty {
        get {
            if (LevelFlow.Instance != null) {
                if (LevelFlow.Instance.CurrentLevel != null && LevelFlow.Instance.CurrentLevel.LevelType == LevelDef.LevelTypes.Tutorial ) {
                    return 0;
                }
                if (LevelFlow.Instance.CurrentOperationDef != null) {
                    return LevelFlow.Instance.CurrentOperationDef.BaseDifficultyModifier;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Checked in order: this component's positive override, the configured override, 0 for
    /// tutorials, the level's own positive DifficultyLevel, then the level index.
    /// </summary>
    public static int LevelDifficulty {
        get {
            if (Instance != null) {
                if (Instance.DifficultyOverride > 0) {
                    return Instance.DifficultyOverride;
                }
            }
            if (Configuration.Instance != null && Configuration.Instance.InitialState != null && Configuration.Instance.InitialState.EnableDifficultyOverride) {
                return Configuration.Instance.InitialState.DifficultyOverrideValue;
            }
            if (LevelFlow.Instance != null) {
                if (LevelFlow.Instance.CurrentLevel != null && LevelFlow.Instance.CurrentLevel.LevelType == LevelDef.LevelTypes.Tutorial) {
                    return 0;
                } else if (LevelFlow.Instance.CurrentLevel != null && LevelFlow.Instance.CurrentLevel.DifficultyLevel > 0) {
                    return LevelFlow.Instance.CurrentLevel.DifficultyLevel;
                } else {
                    return LevelFlow.Instance.LevelIndex;
                }
            }

            return 0; 
        }
    }

    public static int CurrentDifficulty {
        get { return OperationDifficulty + LevelDifficulty; }
    }

    public int CurrentMission {
        // Zero-based mission number; for example, difficulty 7 with 3 levels per mission gives
        // mission 2. The guard avoids division by zero.
        get { return LevelsPerMission > 0 ? CurrentDifficulty / LevelsPerMission : 0; }
    }

    public int LevelsPerMission { get; private set; }

    public void Awake() {
        Instance = this;
        InitDifficultyConfig();
    }

    public void OnDestroy()
    {
        Instance = null;
    }

    public float GetValue(DifficultyDef.DifficultyDefType type) {
        // Difficulty is one-based while DifficultyDef levels are zero-based, so difficulty 1 reads
        // level 0.
        int level = CurrentDifficulty - 1;
        return GetValue(type, level);
    }

    private float GetValue(DifficultyDef.DifficultyDefType type, int level) {
        // Returns -1 when no definition supplies this attribute.
        if (DifficultyConfig[(int)type] != null) {
            return DifficultyConfig[(int)type].GetValue(level);
        }

        return -1;
    }

    private void InitDifficultyConfig() {
        // One slot per enum member, so the enum's values must stay 0 to N-1 for the cast indexes
        // to fit.
        int numberOfValues = Enum.GetValues(typeof(DifficultyDef.DifficultyDefType)).Length;
        DifficultyConfig = new DifficultyDef[numberOfValues];

        DifficultyDef[] defs = DefinitionManager.GetDefinitions<DifficultyDef>();
        foreach( DifficultyDef def in defs)
        {
            // A later definition with the same attribute overwrites an earlier one.
            DifficultyConfig[(int)def.DifficultyAttribute] = def;
        }

        // Needs an EnemySpawnPercent definition to be loaded; its increment count defines the
        // number of levels in a mission.
        LevelsPerMission = DifficultyConfig[(int)DifficultyDef.DifficultyDefType.EnemySpawnPercent].LevelIncrements.Length;
    }

    /// <summary>
    /// Logs the first 64 levels of every attribute, including None, whose slot is normally empty.
    /// </summary>
    private void DumpDebugText() {
        int numberOfValues = Enum.GetValues(typeof(DifficultyDef.DifficultyDefType)).Length;
        for (int i = 0; i < numberOfValues; ++i) {
            DumpDebugText((DifficultyDef.DifficultyDefType)i);
        }
        
    }

    private void DumpDebugText(DifficultyDef.DifficultyDefType testType) {
        StringBuilder sb = new StringBuilder("Difficulty Progression for " + testType.ToString());
        if (DifficultyConfig[(int)testType] != null) {
            int difficultyIncrement = Instance.LevelsPerMission;

            for (int i = 0; i < 64; ++i) {
                // Labels are one-based; with 4 levels per mission, index 5 prints Mission 2 Level
                // 2.
                int mission = ( i / difficultyIncrement ) +1;
                int level = (i % difficultyIncrement ) +1;
                float efficiency = DifficultyConfig[(int)testType].GetValue(i);

                sb.Append("\nMission "+mission+" Level "+ level+ ": "+ efficiency);
            }
        }

        Debug.Log(sb.ToString());
    }

}
