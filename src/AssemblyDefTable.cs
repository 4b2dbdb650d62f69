/*
 * Holds the AssemblyDef array and, after import, gives each design variant a two-letter AssemblyId
 * from the inclusive range AssemblyIdStart to AssemblyIdEnd. Assigned ids persist across imports
 * in the parallel LookupKeys and LookupValues lists, keyed by definition identifier joined with
 * variant name. AssignAssemblyIds rebuilds a dictionary from these lists, reuses existing ids,
 * gives each new key the next unused id, and writes the dictionary back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
public class AssemblyDefTable : DefinitionTable
{
    public string AssemblyIdStart;
    public string AssemblyIdEnd;

    [HideInInspector]
    public List<string> LookupKeys = new List<string>();

    [HideInInspector]
    public List<string> LookupValues = new List<string>();
    
    public AssemblyDef[] Definitions = new AssemblyDef[0];

    /// <summary>
    /// Enumerating the table yields Definitions, which GetDefinitionFromBaked relies on.
    /// </summary>
    public override IEnumerator GetEnumerator()
	{
        return Definitions.GetEnumerator();
	}

    public override void OnImported()
    {
        base.OnImported();
        AssignAssemblyIds();
    }

    public override System.Type GetDefinitionType()
    {
        return typeof(AssemblyDef);
    }

    public AssemblyDef LookupDefinition(string identifier)
    {
        return LookupDefinition<AssemblyDef>(Definitions, identifier);
    }

	/// <summary>
	/// Returns the first definition whose BakedIdentifier matches, or null.
	/// </summary>
	public AssemblyDef GetDefinitionFromBaked(string identifier)
	{
		foreach (AssemblyDef ad in this)
			if (ad.BakedIdentifier == identifier)
				return ad;
		return null;
	}

    /// <summary>
    /// Starts at AssemblyIdStart and advances the second letter, carrying into the first after 'Z',
    /// until it finds an id not used as any value or reaches AssemblyIdEnd. Example: with AY and AZ
    /// taken and start AY, it returns BA. The '?' fallback is not reached from AssignAssemblyIds,
    /// which checks the range first.
    /// </summary>
    private string GetNextAssemblyId(Dictionary<string, string> assemblyIdLookup)
    {
        char c0 = '?';
        char c1 = '?';
        if (DMString.IsSpecified(AssemblyIdStart) && AssemblyIdStart.Length > 1)
        {
            c0 = AssemblyIdStart[0];
            c1 = AssemblyIdStart[1];
        }
        string id = c0.ToString() + c1.ToString();
        while (id != AssemblyIdEnd && assemblyIdLookup.ContainsValue(id))
        {
            c1++;
            if (c1 > 'Z')
            {
                c1 = 'A';
                c0++;
                // When the first letter also passes 'Z', the loop leaves id on its last, already
                // used value, so null is returned.
                if (c0 > 'Z')
                {
                    break;
                }
            }
            id = c0.ToString() + c1.ToString();
        }
        // Returns null when the loop stopped on a used id, including AssemblyIdEnd.
        return assemblyIdLookup.ContainsValue(id) ? null : id;
    }

    /// <summary>
    /// A later duplicate key overwrites an earlier one. The caller checks that the two lists have
    /// equal length.
    /// </summary>
    private void InitLookupDictionary(out Dictionary<string, string> lookupDict)
    {
        lookupDict = new Dictionary<string, string>();
        for (int i = 0; i < LookupKeys.Count; i++)
        {
            lookupDict[LookupKeys[i]] = LookupValues[i];
        }
    }

    private void UpdateLookupLists(Dictionary<string, string> lookupDict)
    {
        LookupKeys.Clear();
        LookupValues.Clear();
        foreach(KeyValuePair<string, string> item in lookupDict)
        {
            LookupKeys.Add(item.Key);
            LookupValues.Add(item.Value);
        }
    }

    /// <summary>
    /// Accepts exactly two uppercase ASCII letters.
    /// </summary>
    private bool IsValidAssemblyId(string id)
    {
        if (DMString.IsSpecified(id) && id.Length == 2)
        {
            return id[0] >= 'A' && id[0] <= 'Z' && id[1] >= 'A' && id[1] <= 'Z';
        }
        return false;
    }

    /// <summary>
    /// The start must come strictly before the end, so an empty or single-id range such as AA to AA
    /// is rejected.
    /// </summary>
    private bool IsAssemblyIdRangeValid()
    {
        if (IsValidAssemblyId(AssemblyIdStart) &&
            IsValidAssemblyId(AssemblyIdEnd))
        {
            if (AssemblyIdStart[0] < AssemblyIdEnd[0] || 
                (AssemblyIdStart[0] == AssemblyIdEnd[0] && AssemblyIdStart[1] < AssemblyIdEnd[1]))
            {
                return true;
            }
        }
        return false;
    }
 
    private void AssignAssemblyIds()
    {
        // Both guards abort before any variant is touched.
        if (!IsAssemblyIdRangeValid())
        {
            Debug.LogError("Unable to assign assembly IDs, ID range not valid.");
            return;
        }

        if (LookupKeys.Count != LookupValues.Count)
        {
            Debug.LogError("Bad data in the assembly ID lookup tables. Key/Value lists are different lengths");
            return;
        }

        Dictionary<string, string> lookupDict;
        InitLookupDictionary(out lookupDict);

        for (int i = 0; i < Definitions.Length; i++)
        {
            AssemblyDef def = Definitions[i];
            if (def != null)
            {
                for (int v = 0; v < def.Variants.Length; v++)
                {
                    // This combined key lets a variant keep its id across imports.
                    string key = def.Identifier + def.Variants[v].Name;

                    string id;
                    if (!lookupDict.TryGetValue(key, out id))
                    {
                        id = GetNextAssemblyId(lookupDict);
                        if (id == null)
                        {
                            Debug.LogError("Unable to assign assembly ID for " + key + ", no free IDs left in the range.");
                        }
                        else
                        {
                            lookupDict[key] = id;
                        }
                    }

                    // When no id is free, AssemblyId becomes null and the key is not stored, so
                    // the next import tries again.
                    def.Variants[v].AssemblyId = id;
                }
            }
        }

        // Writing the dictionary back keeps new assignments stable for later imports.
        UpdateLookupLists(lookupDict);
    }
}
