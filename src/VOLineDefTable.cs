/*
 * Table of VOLineDef entries that enumerates the Definitions array and looks entries up by
 * identifier through the base table's generic lookup.
 */
using System;
using System.Collections;

public class VOLineDefTable : DefinitionTable
{
	public VOLineDef[] Definitions;

	public override IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}

	public override Type GetDefinitionType()
	{
		return typeof(VOLineDef);
	}

	public VOLineDef LookupDefinition(string identifier)
	{
		return LookupDefinition<VOLineDef>(Definitions, identifier);
	}
}
