/*
 * Holds one identifier per platform and build target. StringTable looks each one up among its
 * loaded strings to build platform-specific overrides.
 */
using UnityEngine;
using System;

[Serializable]
public class PlatformStringDef : Definition
{

    public string DefaultString;
    public string PlaystationString;
    public string MobileString;

    public string PS3String;
    public string PSVitaString;
    public string IOSString;
    public string AndroidString;


    public override bool Validate()
    {
        bool result = base.Validate();
        
        return result;
    }
        

    public void AddToStringTable()
    {
    }
}
