/*
 * Defines the voice-over tuning values, which VOManager loads by the identifier VO_SETTINGS, and a
 * table type that enumerates and looks up those definitions. The fields are filled by
 * serialization, which is why the unassigned-field warning is suppressed, and Validate adds no
 * checks beyond the base.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


[Serializable]
public class VOSettingsDef : Definition
{
#pragma warning disable 0649
    public float        SenseNearMaxDistance;
    public float        SenseMinorMaxRadius;
    public float        HideInCoverMinTime;
    public float        HideInCoverLongTimeMinTime;
    public float        TargetNearDeathPercent;
    public float        ContinueAttackDelay;
#pragma warning restore 0649

    public override bool Validate()
    {
        bool result = base.Validate();

        return result;
    }
}

public class VOSettingsDefTable : DefinitionTable
{
#pragma warning disable 0649
    public VOSettingsDef[]  Definitions;         
#pragma warning restore 0649

    public override System.Collections.IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }

    public override Type GetDefinitionType()
    {
        return typeof(VOSettingsDef);
    }

    public VOSettingsDef LookupDefinition(string identifier)
    {
        // Looks up by identifier through the base helper over the serialized Definitions array.
        return LookupDefinition<VOSettingsDef>(Definitions, identifier);
    }
}
