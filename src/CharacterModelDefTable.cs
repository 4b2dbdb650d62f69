/*
 * Holds CharacterModelDef entries as a DefinitionTable: enumerating yields the Definitions array
 * in order, and GetDefinitionType reports CharacterModelDef as their type.
 */
using System.Collections;

/// <summary>
/// Definition table for CharacterModelDef.
/// </summary>
public class CharacterModelDefTable : DefinitionTable
{
	public CharacterModelDef[] Definitions;

	public override IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}

	public override System.Type GetDefinitionType()
	{
		return typeof(CharacterModelDef);
	}
}
