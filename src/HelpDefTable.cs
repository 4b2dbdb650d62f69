/*
 * Holds the serialized HelpDef array, exposes it for enumeration, and finds one entry by
 * identifier using the inherited generic lookup.
 */
using UnityEngine;
using System.Collections;

public class HelpDefTable : DefinitionTable
{
	public HelpDef[] Definitions;	
	
	override public IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}
	
	override public System.Type GetDefinitionType()
	{
		return typeof(HelpDef);
	}

	public HelpDef LookupDefinition(string identifier)
	{
		return LookupDefinition<HelpDef>(Definitions, identifier);
	}
}
