using System;
using System.Collections;

public class DifficultySpawnCapDefTable : DefinitionTable {

    public DifficultySpawnCapDef[] Definitions;

    /// <summary>
    /// Returns an enumerator to allow for foreach iteration.
    /// </summary>
    public override IEnumerator GetEnumerator() {
        // Enumerates the Definitions array. A null array makes the manager's indexing of this
        // table throw.
        return Definitions.GetEnumerator();
    }

    /// <summary>
    /// Returns the definition type for the table.
    /// </summary>
    public override Type GetDefinitionType() {
        return typeof(DifficultySpawnCapDef);
    }

    /// <summary>
    /// Local convenience method to care cast the return type.
    /// </summary>
    public DifficultySpawnCapDef LookupDefinition(string identifier) {
        return LookupDefinition(Definitions, identifier);
    }

}
