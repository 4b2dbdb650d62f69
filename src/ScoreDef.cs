/*
 * Definition record tying a score category, stats event, searchable type and bonus kind to a
 * numeric value. A table exposes the array to the definition system, and a comparer is provided
 * for ScoreBonuses keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class ScoreDef : Definition
{
    public ScoreCategories ScoreCategory;
    public StatsEventTypes ScoreEvent;
    public SearchableTypes SearchableType;
    public ScoreBonuses ScoreBonus;
    public float Value;

    public static ScoreDef Get( string id )
    {
        return DefinitionManager.Get<ScoreDef>(id);
    }

    public override bool Validate()
    {
        // Adds no checks beyond those of the base definition.
        bool success = base.Validate();

        return( success );
    }
}

public class ScoreDefTable : DefinitionTable
{
    public ScoreDef[] Definitions;

    public override IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }

    public override Type GetDefinitionType()
    {
        return typeof(ScoreDef);
    }

    public ScoreDef LookupDefinition( string identifier )
    {
        return LookupDefinition<ScoreDef>( Definitions, identifier );
    }
}

class ScoreBonusesComparer : IEqualityComparer<ScoreBonuses>
{
    public static readonly ScoreBonusesComparer Instance = new ScoreBonusesComparer();

    public bool Equals( ScoreBonuses x, ScoreBonuses y )
    {
        return x == y;
    }

    /// <summary>
    /// Hashes by the enum's underlying integer, and Equals compares with ==, so two members sharing
    /// an underlying value are treated as the same key.
    /// </summary>
    public int GetHashCode( ScoreBonuses obj )
    {
        return (int)obj;
    }
}
