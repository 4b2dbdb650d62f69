/*
 * Holds an array of spawn caps whose Validate requires the array to exist and its entries to sum
 * to more than zero.
 */
using System;
using UnityEngine;

/// <summary>
/// Container for Difficulty Parameter defintions
/// </summary>
/// 
[System.Serializable]
public class DifficultySpawnCapDef : Definition {
    public int[] StandardEnemies;

    public override bool Validate() {
        bool isValid = base.Validate();

        int enemyCount = 0;
        if ( StandardEnemies == null ) {
            Debug.LogError("DifficultySpawnCapDef: StandardEnemies array not defined. " + Identifier + ".");
            isValid = false;
        } else {
            foreach(int count in StandardEnemies) {
                enemyCount += count;
            }
        }

        // A null array leaves the sum at 0, so both errors are logged; negative entries can cancel
        // positive ones.
        if (enemyCount <= 0) {
            Debug.LogError("DifficultySpawnCapDef: No enemy spawns set for " + Identifier + ".");
            isValid = false;
        }

        return isValid;
    }

}
