/*
 * Editor-side identifier and text entries, plus references to further tables of the same kind.
 */
using UnityEngine;

public class StringTableAsset : ScriptableObject 
{
	public StringTable.Entry 	  [] Entries;
	public StringTableAsset   	  [] AdditionalTables;
}
