/*
 * Stores AudioStreamDef entries in an array, enumerates that array directly, and passes it with an
 * identifier to the inherited generic lookup.
 */
using System;
using UnityEngine;
using System.Collections;

public class AudioStreamDefTable : DefinitionTable {
    public AudioStreamDef[] Definitions;

    public override System.Collections.IEnumerator GetEnumerator() {
        // Definitions must be assigned before enumerating, because a null array throws here.
        return Definitions.GetEnumerator();
    }

    public override Type GetDefinitionType() {
        return typeof(AudioStreamDef);
    }

    public AudioStreamDef LookupDefinition(string identifier) {
        return LookupDefinition<AudioStreamDef>(Definitions, identifier);
    }
}
