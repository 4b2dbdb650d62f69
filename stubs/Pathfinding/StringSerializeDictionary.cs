// Stand-in for the serialized graph data of the game's copy of the A* Pathfinding Project (Pathfinding.Serialization).
using System;
using System.Collections.Generic;

namespace Pathfinding.Serialization
{
	/// <summary>
	/// Serialized navigation graphs, string-keyed: keys[i] names a graph and values[i] holds it.
	/// In this stand-in a graph's data is its type name, "RecastGraph" or "NavMeshGraph" (graphs
	/// carry no nodes here). Two lists rather than a dictionary, as Unity serializes lists.
	/// </summary>
	[Serializable]
	public class StringSerializeDictionary
	{
		public List<string> keys = new List<string>();
		public List<string> values = new List<string>();

		public bool IsEmpty()
		{
			return keys == null || keys.Count == 0;
		}
	}
}
