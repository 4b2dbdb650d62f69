/*
 * Lists AIDifficultyDef entries for the definition system and finds one by identifier through the
 * base table lookup.
 */
using UnityEngine;
using System.Collections;

public class AIDifficultyDefTable : DefinitionTable
{
	public AIDifficultyDef[] Definitions;

    public override IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}

	public override System.Type GetDefinitionType()
	{
		return typeof(AIDifficultyDef);
	}

    public AIDifficultyDef LookupDefinition(string identifier)
    {
        return LookupDefinition<AIDifficultyDef>(Definitions, identifier);
    }
}
