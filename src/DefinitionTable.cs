using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Abstract base class for all definition tables, added to the DefinitionManager for
/// application-wide usage.
/// </summary>
public class DefinitionTable : ScriptableObject, IEnumerable {
    /// <summary>
    /// Subclasses must override both GetEnumerator and GetDefinitionType. DefinitionManager calls
    /// both on every table, and these base versions throw.
    /// </summary>
    public virtual IEnumerator GetEnumerator() {
        throw new NotImplementedException();
    }

    public virtual Type GetDefinitionType() {
        throw new NotImplementedException();
    }
    /// <summary>
    /// Overridable callback after the Definition Table has been imported for
    /// the first time.  This lets DefinitionTables handle custom initialization
    /// that should only occur once at application start.
    /// </summary>
    public virtual void OnImported() {}

    /// <summary>
    /// Linear search on the exact identifier, with no trimming, unlike the manager. The first match
    /// wins. Returns null for a null array or no match.
    /// </summary>
    public DefType LookupDefinition<DefType>(DefType[] definitions, string identifier) where DefType : Definition {
        if (definitions != null) {
            foreach (DefType def in definitions) {
                if (def.Identifier == identifier) {
                    return def;
                }
            }
        }
        return (DefType)null;
    }

    /// <summary>
    /// Use this method on a Definition Array to localize all of its strings.  Use preferrably
    /// in the OnImported() callback.
    /// </summary>
    public static void LookupLocalizedStrings<DefType>(DefType[] definitions) where DefType : Definition {
        // A null array throws here.
        foreach (DefType def in definitions) {
            StringTableLocalized.LookupClassStrings(def);
        }
    }

    protected void DestroyDefinitions(Definition[] definitions) {
        if (definitions != null) {
            Array.Clear(definitions, 0, definitions.Length);
            definitions = null;
        }
    }
}
