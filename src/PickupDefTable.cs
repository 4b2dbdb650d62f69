using UnityEngine;
using System.Collections;

/// <summary>
/// Pickup definitions source list. Primarily by editor and subsequently the level editor.
/// </summary>
public class PickupDefTable : DefinitionTable
{
	/// <summary>
	/// GetEnumerator walks this array in order, and LookupDefinition searches the same array.
	/// </summary>
	public PickupDef[] Definitions;

	public override IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}

	public override System.Type GetDefinitionType()
	{
		return typeof(PickupDef);
	}

	public PickupDef LookupDefinition(string identifier)
	{
		return LookupDefinition<PickupDef>(Definitions, identifier);
	}
}
