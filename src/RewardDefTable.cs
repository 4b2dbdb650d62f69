/*
 * A definition table for RewardDef entries; enumeration and identifier lookup both read the
 * Definitions array.
 */
using System;
using System.Collections;

public class RewardDefTable : DefinitionTable
{
	public RewardDef[] Definitions;

	public override IEnumerator GetEnumerator()
	{
		return this.Definitions.GetEnumerator();
	}

	public override Type GetDefinitionType()
	{
		return typeof(RewardDef);
	}

	public RewardDef LookupDefinition(string identifier)
	{
		return base.LookupDefinition<RewardDef>(this.Definitions, identifier);
	}
}
