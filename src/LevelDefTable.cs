public class LevelDefTable : DefinitionTable
{
	/// <summary> The definitions in this table </summary>
	public LevelDef[] Definitions;

	/// <summary> Returns an enumerator to use to fetch all definitions in this table. </summary>
	public override System.Collections.IEnumerator GetEnumerator()
	{
		return Definitions.GetEnumerator();
	}

	/// <summary> Get the type of definitions stored in this table. </summary>
	public override System.Type GetDefinitionType()
	{
		return typeof(LevelDef);
	}

	/// <summary> Get the definition with the specified identifier. </summary>
	/// <param name="identifier">The identifier to search.</param>
	public LevelDef LookupDefinition(string identifier)
	{
		return LookupDefinition<LevelDef>(Definitions, identifier);
	}
}
