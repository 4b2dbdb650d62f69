/*
 * Table of StealthDef entries that enumerates the Definitions array and looks entries up by
 * identifier through the base table's generic lookup.
 */
using System;
using System.Collections;

public class StealthDefTable : DefinitionTable
{
	public StealthDef[] Definitions;

	public override IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}

	public override Type GetDefinitionType()
	{
		return typeof(StealthDef);
	}

	public StealthDef LookupDefinition(string identifier)
	{
		return LookupDefinition<StealthDef>(Definitions, identifier);
	}
}
