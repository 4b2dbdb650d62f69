using System;
using System.Collections;

public class DifficultySpawnDefTable : DefinitionTable {

    public DifficultySpawnDef[] Definitions;

    /// <summary>
    /// Returns an enumerator to allow for foreach iteration.
    /// </summary>
    public override IEnumerator GetEnumerator() {
        // Enumerates the Definitions array. If that array is null, indexing this table throws.
        return Definitions.GetEnumerator();
    }

    /// <summary>
    /// Returns the definition type for the table.
    /// </summary>
    public override Type GetDefinitionType() {
        return typeof(DifficultySpawnDef);
    }

    /// <summary>
    /// Local convenience method to care cast the return type.
    /// </summary>
    public DifficultySpawnDef LookupDefinition(string identifier) {
        return LookupDefinition(Definitions, identifier);
    }

}
