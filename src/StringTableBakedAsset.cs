/*
 * Serialized list of hash-keyed entries that StringTable loads for a language.
 */
using UnityEngine;

public class StringTableBakedAsset : ScriptableObject
{
	public StringTable.BakedEntry [] Entries;
}
