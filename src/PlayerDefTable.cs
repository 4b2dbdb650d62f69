/*
 * Holds the player definitions as an array, enumerates them and reports PlayerDef as their type.
 */
using UnityEngine;
using System.Collections;

public class PlayerDefTable : DefinitionTable
{
	public PlayerDef[] Definitions;

	public override IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}

	public override System.Type GetDefinitionType()
	{
		return typeof(PlayerDef);
	}
}
