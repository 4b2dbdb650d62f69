/*
 * A definition table for PurchaseProductDef entries. Enumeration and lookup by identifier both
 * read the Definitions array, which has no initial value here.
 */
using System;
using System.Collections;

public class PurchaseProductDefTable : DefinitionTable
{
	public PurchaseProductDef[] Definitions;

	public override IEnumerator GetEnumerator()
	{
		return this.Definitions.GetEnumerator();
	}

	public override Type GetDefinitionType()
	{
		return typeof(PurchaseProductDef);
	}

	public PurchaseProductDef LookupDefinition(string identifier)
	{
		return base.LookupDefinition<PurchaseProductDef>(this.Definitions, identifier);
	}
}
