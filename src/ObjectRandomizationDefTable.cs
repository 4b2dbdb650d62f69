/*
 * Defines per-difficulty object counts for level randomization, along with the table that
 * enumerates these definitions and looks them up by identifier. Validate adds no checks beyond the
 * base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ObjectRandomizationDef : Definition
{
    /// <summary>
    /// Compared against the current difficulty when a definition is picked, after that difficulty
    /// is clamped to the highest index present.
    /// </summary>
    public int DifficultyIndex;
    public int NumAmmo;
    public int NumHealth;
    public int NumLockers;
    public int NumSafes;
    public int NumCamerasNormal;
    public int NumCamerasArmored;
    public int NumExplodables;

    public ObjectRandomizationDef()
    {
    }

    public override bool Validate()
    {
        bool isValid = base.Validate();

        return isValid;
    }
}


public class ObjectRandomizationDefTable : DefinitionTable
{
    public ObjectRandomizationDef[] Definitions;

    public ObjectRandomizationDefTable() { }

    public override IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }

    public override Type GetDefinitionType()
    {
        return typeof(ObjectRandomizationDef);
    }

    public ObjectRandomizationDef LookupDefinition(string identifier)   
    {
        return LookupDefinition<ObjectRandomizationDef>(Definitions, identifier);
    }
}
