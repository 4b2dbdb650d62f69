using UnityEngine;
using System.Collections;

/// <summary>
/// Definition table for AIDef.
/// </summary>
public class AIDefTable : DefinitionTable
{
    /// <summary>
    /// Array of AIDef definitions.
    /// </summary>
	public AIDef[] Definitions;

    /// <summary>
    /// Gets an IEnumerator for the table.
    /// </summary>
    /// <returns>An IEnumerator instance.</returns>
	public override IEnumerator GetEnumerator()
	{
        // Enumerates the serialized Definitions array in its stored order. GetDefinitionType
        // reports these entries as AIDef.
        return Definitions.GetEnumerator();
	}

    /// <summary>
    /// Gets the defintion type.
    /// </summary>
    /// <returns>The corresponding System.Type object</returns>
	public override System.Type GetDefinitionType()
	{
		return typeof(AIDef);
	}
}
