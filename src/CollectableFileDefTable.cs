/*
 * Serialized table of collectable file definitions that enumerates its array and finds entries by
 * identifier through the base class's generic lookup.
 */
using System;
using System.Collections;
using UnityEngine;

public class CollectableFileDefTable : DefinitionTable
{
	public CollectableFileDef[] Definitions;
	
	public override IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}

	public override Type GetDefinitionType()
	{
		return typeof(CollectableFileDef);
	}
	
	public CollectableFileDef LookupDefinition(string identifier)
    {
        return LookupDefinition<CollectableFileDef>(Definitions, identifier);
    }
}
