using UnityEngine;

/// <summary>
/// Overrides for a AIDef instance.
/// </summary>
[System.Serializable]
public class AIDefOverrides : CharacterDefOverrides
{
    /// <summary>
    /// What alert state the AI should start the scene with.
    /// </summary>
    public AIController.AlertStates SpawnAlertState;
    
    /// <summary>
    /// What patrol path to use when the character is in the Normal state.
    /// </summary>
    [HideInInspector]
    public AIMovementPath DefaultPatrolPath = null;
    
    /// <summary>
    /// What patrol path to use when the character is in the Alert state.
    /// </summary>
    [HideInInspector]
    public AIMovementPath AlertPatrolPath = null;
    
    /// <summary>
    /// Override a specific AI to be in a specific combat group.
    /// </summary>
    public string CombatGroup = null;
    
    /// <summary>
    /// Overrides the shooting range for an AI.
    /// </summary>
    public float ShootRange = -1;
    
    /// <summary>
    /// Overrides whether the character will step out of cover to attack.
    /// </summary>
    public bool UseCover = true;

    /// <summary>
    /// Overrides the spawned character's initial health. Set to 0 for no override
    /// </summary>
    public float InitialHealth = -1;
}
