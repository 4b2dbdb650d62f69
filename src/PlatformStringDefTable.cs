/*
 * A serialized array of PlatformStringDef entries. Enumeration walks that array directly, and
 * PlatformStringDef is reported as the element type.
 */
using UnityEngine;
using System.Collections;
using System;

public class PlatformStringDefTable : DefinitionTable
{

    public PlatformStringDef[] Definitions;


    public override IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }


    public override Type GetDefinitionType()
    {
        return typeof(PlatformStringDef);
    }
}
