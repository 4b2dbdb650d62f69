/*
 * Exposes the serialized AchievementDef array to DefinitionTable, so enumeration, reported
 * definition type and lookup by identifier all go through that one array.
 */
using System.Collections;

public class AchievementDefTable : DefinitionTable 
{
    public AchievementDef[] Definitions;

    public override IEnumerator GetEnumerator()
    {
        return this.Definitions.GetEnumerator();
    }

    public override System.Type GetDefinitionType()
    {
        return typeof(AchievementDef);
    }

    public AchievementDef LookupDefinition(string identifier)
    {
        return LookupDefinition<AchievementDef>(this.Definitions, identifier);
    }
}
