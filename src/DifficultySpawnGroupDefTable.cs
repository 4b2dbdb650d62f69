using System;
using System.Collections;

public class DifficultySpawnGroupDefTable : DefinitionTable {

    public DifficultySpawnGroupDef[] Definitions;

    /// <summary>
    /// Returns an enumerator to allow for foreach iteration.
    /// </summary>
    public override IEnumerator GetEnumerator() {
        // Enumerates the Definitions array, so a null array throws as soon as the manager indexes
        // the table.
        return Definitions.GetEnumerator();
    }

    /// <summary>
    /// Returns the definition type for the table.
    /// </summary>
    public override Type GetDefinitionType() {
        return typeof(DifficultySpawnGroupDef);
    }

    /// <summary>
    /// Local convenience method to care cast the return type.
    /// </summary>
    public DifficultySpawnGroupDef LookupDefinition(string identifier) {
        return LookupDefinition(Definitions, identifier);
    }

}
