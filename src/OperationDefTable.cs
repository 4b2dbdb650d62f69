public class OperationDefTable : DefinitionTable
{
    /// <summary> The definitions in this table </summary>
    public OperationDef[] Definitions;

    /// <summary> Returns an enumerator to use to fetch all definitions in this table. </summary>
    public override System.Collections.IEnumerator GetEnumerator()
    {
        // Definitions must be assigned, because a null array throws here.
        return Definitions.GetEnumerator();
    }

    /// <summary> Get the type of definitions stored in this table. </summary>
    public override System.Type GetDefinitionType()
    {
        return typeof( OperationDef );
    }

    /// <summary> Get the definition with the specified identifier. </summary>
    /// <param name="identifier">The identifier to search.</param>
    public OperationDef LookupDefinition( string identifier )
    {
        // Delegates to the shared typed lookup over this table's array.
        return LookupDefinition<OperationDef>( Definitions, identifier );
    }
}
