/*
 * Holds AI difficulty settings as an array of levels and applies one level to a spawned AI. Apply
 * picks a level, scales health through the AI's Health component and hands damage, accuracy and
 * extra shot counts to AIFiringPattern.ApplyModifiers. That call changes the firing pattern's
 * Pattern data in place. Validate checks every level's ranges and logs each error it finds.
 */
using UnityEngine;

[System.Serializable]
public class AIDifficultyDef : Definition
{
    [System.Serializable]
    public class LevelData
    {
        public float HealthModifier;
        public float DamageModifier;
        public float AccuracyIncrease;
        public int AddShotMin;
        public int AddShotMax;
    }

    public LevelData[] Levels;

    /// <summary>
    /// Gets a specific definition.
    /// </summary>
    /// <param name="id">The definition id.</param>
    /// <returns>An AIDifficultyDef instance or null.</returns>
    public static AIDifficultyDef Get(string id)
    {
        return DefinitionManager.Get<AIDifficultyDef>(id);
    }

    /// <summary>
    /// Applies difficulty modifiers to AI at the specified level. Includes damage and accuracy.
    /// </summary>
    /// <param name="ai">The AI to apply the modifiers to.</param>
    /// <param name="level">The difficulty level.</param>
    public void Apply(AIController ai, int level)
    {
        // With a null or empty Levels array, Apply leaves the AI unchanged.
        if (Levels != null && Levels.Length > 0)
        {
            // Out-of-range levels are clamped, so with 3 levels a level of 5 uses index 2 and a
            // level of -1 uses index 0.
            level = Mathf.Clamp(level, 0, Levels.Length - 1);

            LevelData levelData = Levels[level];

            Health health = ai.GetComponent<Health>();
            if (health != null)
            {
                health.ModifyHealth(levelData.HealthModifier);
            }

            AIFiringPattern firingPattern = ai.GetComponent<AIFiringPattern>();
            // The accuracy increase is added to both AccuracyMin and AccuracyMax, with each
            // clamped to 0..1, and AddShotMin and AddShotMax are added to ShotCountMin and
            // ShotCountMax.
            firingPattern.ApplyModifiers(levelData.DamageModifier, levelData.AccuracyIncrease, levelData.AddShotMin, levelData.AddShotMax);
        }
    }

    /// <summary>
    /// Validates the data.
    /// </summary>
    /// <returns>false if errors were encountered.</returns>
    public override bool Validate()
    {
        bool valid = base.Validate();

        if (Levels != null)
        {
            // Checking does not stop at the first bad level, so all errors are logged before false
            // is returned.
            for (int i = 0; i < Levels.Length; i++)
            {
                LevelData level = Levels[i];

                // Health must stay positive, while a DamageModifier of 0 is allowed.
                if (level.HealthModifier <= 0)
                {
                    valid = false;
                    DMDebug.LogError("AIDifficultyDef: Invalid HealthModifier for level {0} in definition {1}. HealthModifier must be > 0.", i, Identifier);
                }

                if (level.DamageModifier < 0)
                {
                    valid = false;
                    DMDebug.LogError("AIDifficultyDef: Invalid DamageModifier {2} for level {0} in definition {1}. DamageModifier must be >= 0.", i, Identifier, level.DamageModifier);
                }

                if (level.AccuracyIncrease < 0 || level.AccuracyIncrease > 1)
                {
                    valid = false;
                    DMDebug.LogError("AIDifficultyDef: Invalid AccuracyIncrease for level {0} in definition {1}. AccuracyIncrease must be >= 0 and <= 1.", i, Identifier);
                }

                if (level.AddShotMin < 0)
                {
                    valid = false;
                    DMDebug.LogError("AIDifficultyDef: Invalid AddShotMin for level {0} in definition {1}. AddShotMin must be >= 0.", i, Identifier);
                }

                if (level.AddShotMax < 0)
                {
                    valid = false;
                    DMDebug.LogError("AIDifficultyDef: Invalid AddShotMax for level {0} in definition {1}. AddShotMax must be >= 0.", i, Identifier);
                }
            }
        }

        return valid;
    }
}
