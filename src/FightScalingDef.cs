using System;
using System.Collections;

/// <summary>
/// Configures the attack and pause phases of a fight for a given number of attacking AI.
/// </summary>
[Serializable]
public class FightScalingDef : Definition
{
    /// <summary>
    /// Both attacker bounds are inclusive when drawn. The pause lengths below are in seconds.
    /// </summary>
    public int AttackPhaseMinAttackers;
    public int AttackPhaseMaxAttackers;
    public float PausePhaseLengthMin;
    public float PausePhaseLengthMax;
    /// <summary>
    /// Seconds over which attackers after the first join; unused when only one attacker is drawn.
    /// </summary>
    public float AttackPhaseStartWindow;

    public override bool Validate()
    {
        return base.Validate();
    }
}

public class FightScalingDefTable : DefinitionTable
{
    public FightScalingDef[] Definitions;

    public override IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }

    public override Type GetDefinitionType()
    {
        return typeof(FightScalingDef);
    }

    public FightScalingDef LookupDefinition(string identifier)
    {
        return this.LookupDefinition<FightScalingDef>(Definitions, identifier);
    }
}
