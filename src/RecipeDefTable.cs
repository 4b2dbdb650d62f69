/*
 * A definition table for RecipeDef entries. Definitions starts as an empty array, so enumerating
 * before data is assigned yields nothing instead of failing.
 */
using System;
using System.Collections;

public class RecipeDefTable : DefinitionTable
{
	public RecipeDef[] Definitions = new RecipeDef[0];

	public override IEnumerator GetEnumerator()
	{
		return this.Definitions.GetEnumerator();
	}

	public override Type GetDefinitionType()
	{
		return typeof(RecipeDef);
	}

	public RecipeDef LookupDefinition(string identifier)
	{
		return base.LookupDefinition<RecipeDef>(this.Definitions, identifier);
	}
}
