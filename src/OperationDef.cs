/*
 * Holds an operation's tuning numbers and the identifier of its economy definition, and adds one
 * reference check on top of the base definition validation.
 */
using UnityEngine;

[System.Serializable]
public class OperationDef : Definition
{
    public int BaseDifficultyModifier;
    public int BaseReadinessChange;
    public int ThreatChangeOnSkip;
    public float RecoveryLevelTimer;
    [DefinitionReference( typeof( EconomyDef ) )]
    public string EconomyDefinition;

    public override bool Validate()
    {
        // Starting from the base result keeps a base failure false.
        bool success = base.Validate();
        // An unspecified EconomyDefinition fails validation. The other fields have no checks here.
        if (DMString.IsUnspecified(EconomyDefinition))
        {
            Debug.LogError("Economy Def not set for " + Identifier);
            success = false;
        }
        return success;
    }
}
