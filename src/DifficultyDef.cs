/*
 * Defines one difficulty attribute's progression: InitialValue changes by a per-level increment
 * and, at each mission boundary, by MissionIncrement, and is always kept between InitialValue and
 * FinalValue. GetValue stores each computed level so the loop runs once per level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Container for Difficulty Parameter defintions
/// </summary>
/// 
[System.Serializable]
public class DifficultyDef : Definition {
    public enum DifficultyDefType {
        None,
        ExplodableSpawnPercent,
        EnemySpawnPercent,
        ExtraWavePercent,
        InitialThreatLevel,
        HealthSpawnPercent,
        HelmetSpawnPercent,
        HelmetSpawnMax,
        EnemyBeforeShootPauseMult,
        EnemyAfterShootPauseMult,
        EnemyGrenadeDelayMult,
        RoomLockPercent
    }

    public DifficultyDefType DifficultyAttribute;
    public float InitialValue;
    public float FinalValue;
    public int IncrementStartLevel;
    public float[] LevelIncrements;
    public float MissionIncrement;

    // values are cached after being calculated for the first time
    private Dictionary<int, float> mCachedValues = new Dictionary<int, float>();


    /// <summary>
    /// None is rejected because DifficultyManager stores definitions in an array indexed by this
    /// attribute.
    /// </summary>
    public override bool Validate() {
        bool isValid = base.Validate();

        if (DifficultyAttribute == DifficultyDefType.None) {
            Debug.LogError("DifficultyDef: No valid DifficultyAttribute set for " + Identifier + ".");
            isValid = false;
        }

        return isValid;
    }

    /// <summary>
    /// Cached values are never cleared, so later edits to the fields or to LevelsPerMission don't
    /// affect levels already queried.
    /// </summary>
    public float GetValue(int level) {
        float value;
        if (mCachedValues.TryGetValue(level, out value)) {
            return value;
        }

        value = CalculateValue(level);
        mCachedValues.Add(level, value);

        return value;
    }

    /// <summary>
    /// Levels are zero-based; increments apply from level IncrementStartLevel minus one. Example:
    /// Initial 10, Final 20, start 1, increments [1, 2] (two levels per mission), MissionIncrement
    /// 5. Level 2 gives 10+1=11, then 11+2=13, then 13+5+1=19, so the result is 19. A negative
    /// level skips the loop and returns InitialValue unclamped.
    /// </summary>
    private float CalculateValue(int level) {
        float value = InitialValue;

        // Using both bounds lets a progression decrease when FinalValue is below InitialValue.
        float min = Mathf.Min(InitialValue, FinalValue);
        float max = Mathf.Max(InitialValue, FinalValue);

        int levelsPerMission = DifficultyManager.Instance.LevelsPerMission;
        for (int i = 0; i <= level; i++) {
            if (i >= IncrementStartLevel - 1) {
                // LevelIncrements must hold at least LevelsPerMission entries, as this index
                // ranges over 0 to LevelsPerMission minus one.
                int levelIndex = i % levelsPerMission;

                if (i != 0 && levelIndex == 0) {
                    value += MissionIncrement;
                }

                value += LevelIncrements[levelIndex];

                value = Mathf.Clamp(value, min, max);
            }
        }

        return value;
    }
}
