using System;
using System.Collections;

/// <summary>
/// Enumerates the Definitions array. A null array makes GetEnumerator throw when the manager
/// indexes this table.
/// </summary>
public class DifficultyDefTable : DefinitionTable {

    public DifficultyDef[] Definitions;

    /// <summary>
    /// Returns an enumerator to allow for foreach iteration.
    /// </summary>
    public override IEnumerator GetEnumerator() {
        return Definitions.GetEnumerator();
    }

    /// <summary>
    /// Returns the definition type for the table.
    /// </summary>
    public override Type GetDefinitionType() {
        return typeof(DifficultyDef);
    }

    /// <summary>
    /// Local convenience method to care cast the return type.
    /// </summary>
    public DifficultyDef LookupDefinition(string identifier) {
        return LookupDefinition(Definitions, identifier);
    }

}
