/*
 * Holds the baked counterparts of a table of assembly definitions, plus shared bundle names and
 * sizes. UpdateFromDefinitions rebuilds the array from an AssemblyDefTable. Lookups search it by
 * identifier or by a variant's assembly id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BakedAssemblyDefTable : DefinitionTable
{
    /// <summary>
    /// Name of shared asset bundle of all the assemblies combined
    /// </summary>
    public string SharedBundleName;
    public int SharedBundleSize;
    public string SharedCodeBundleName;
    public int SharedCodeBundleSize;
    public BakedAssemblyDef[] Definitions = new BakedAssemblyDef[0];

    public override IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }

    public override System.Type GetDefinitionType()
    {
        return typeof(BakedAssemblyDef);
    }

    public BakedAssemblyDef LookupDefinition(string identifier)
    {
        return LookupDefinition<BakedAssemblyDef>(Definitions, identifier);
    }

    public void UpdateFromDefinitions(AssemblyDefTable defTable)
    {
        // The rebuilt list follows defTable's order; baked entries whose source definition is gone
        // are dropped.
        List<BakedAssemblyDef> defList = new List<BakedAssemblyDef>();

        // Loop through designs
        foreach (AssemblyDef def in ((DefinitionTable)defTable))
        {
            // Reusing an existing bake keeps fields that FromAssemblyDef does not set, such as
            // prefab paths and BakedResources.
            BakedAssemblyDef bake = LookupDefinition(def.BakedIdentifier);
			if (bake == null)
			{
				bake = new BakedAssemblyDef();
			}
            bake.FromAssemblyDef(def);
			defList.Add(bake);
        }

        // The table takes the source table's asset name.
        name = defTable.name;
        Definitions = defList.ToArray();
    }

    // Lookup the bake assembly def by assembly id
    public bool TryGetByAssemblyId(string assemblyId, out BakedAssemblyDef outDef, out BakedAssemblyDef.DesignVariant outVariant)
    {
        // Both outs are null on failure. On success, the first match in table order, then variant
        // order, wins.
        outDef = null;
        outVariant = null;
        for (int i = 0; i < Definitions.Length; ++i)
        {
            BakedAssemblyDef def = Definitions[i];

            // check each variant
            for (int i2 = 0; i2 < def.Variants.Length; ++i2)
            {
                if (def.Variants[i2].AssemblyId == assemblyId)
                {
                    outDef = def;
                    outVariant = def.Variants[i2];
                    return true;
                }
            }
        }
        return false;
    }

    void OnDestroy()
    {
        DestroyDefinitions(Definitions);
    }

}
