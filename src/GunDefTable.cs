/// <summary> Gun definition table. </summary>
public class GunDefTable : DefinitionTable
{
    /// <summary> The definitions in this table </summary>
    public GunDef[] Definitions;


    /// <summary> Returns an enumerator to use to fetch all definitions in this table. </summary>
    public override System.Collections.IEnumerator GetEnumerator()
    {
        // Definitions must be assigned, because a null array throws here.
        return Definitions.GetEnumerator();
    }

    /// <summary> Get the type of definitions stored in this table. </summary>
    public override System.Type GetDefinitionType()
    {
        return typeof(GunDef);
    }

    /// <summary> Get the definition with the specified identifier. </summary>
    /// <param name="identifier">The identifier to search.</param>
    public GunDef LookupDefinition( string identifier )
    {
        // Delegates to the shared typed lookup over this table's array.
        return LookupDefinition<GunDef>( Definitions, identifier );
    }
}
