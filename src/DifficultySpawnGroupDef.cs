/*
 * Spawn group size range; Validate only rejects a minimum larger than the maximum.
 */
using System;
using UnityEngine;

/// <summary>
/// Container for Difficulty Parameter defintions
/// </summary>
/// 
[System.Serializable]
public class DifficultySpawnGroupDef : Definition {

    public int MinToSpawn;
    public int MaxToSpawn;

    public override bool Validate() {
        bool isValid = base.Validate();

        // Equal bounds pass, and negative values are not checked.
        if (MinToSpawn > MaxToSpawn) {
            Debug.LogError("DifficultySpawnGroupDef: MinToSpawn is greater than MaxToSpawn " + Identifier + ".");
            isValid = false;
        } 

        return isValid;
    }

}
