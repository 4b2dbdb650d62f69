/*
 * Declares the EnemyType enum and a per-level spawn definition whose Validate requires a Level of
 * at least 1 and StandardEnemies entries that sum to more than zero.
 */
using System;
using UnityEngine;

/// <summary>
/// Container for Difficulty Parameter defintions
/// </summary>
/// 
[System.Serializable]
public class DifficultySpawnDef : Definition {
    public enum EnemyType {
        Pistol_01,
        Assault_01,
        Assault_02,
        Shotgun_02,
        Grenade_02,
        Rocket_01,
        MG_03,
        Shotgun_03,
        Grenade_03,
        MG_04,
        Shotgun_04,
        Grenade_04,
        Officer_01,
        Tutorial_01,
        Boss_01,
        FbiSupport_01,
        FbiUnarmed_01,
        Police_01,
        Veteran_01,
    };

    public int Level;
    public int[] StandardEnemies;

    public override bool Validate() {
        bool isValid = base.Validate();

        if (Level < 1) {
            Debug.LogError("DifficultySpawnDef: Invalid Level specified. Level must be greater than zero. " + Identifier + ".");
            isValid = false;
        }

        int enemyCount = 0;
        if ( StandardEnemies == null ) {
            Debug.LogError("DifficultySpawnDef: StandardEnemies array not defined. " + Identifier + ".");
            isValid = false;
        } else {
            foreach(int count in StandardEnemies) {
                enemyCount += count;
            }
        }

        // A missing array leaves enemyCount at 0, so this error is logged alongside the
        // missing-array one.
        if (enemyCount <= 0) {
            Debug.LogError("DifficultySpawnDef: enemyCount is <=0, No enemy spawns set for " + Identifier + ".");
            isValid = false;
        }

        return isValid;
    }
}
