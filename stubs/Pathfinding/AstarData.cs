// Stand-in for the A* Pathfinding Project's AstarData (Pathfinding): the graphs the active AstarPath holds.
using System.Collections.Generic;
using Pathfinding.Serialization;

namespace Pathfinding
{
	public class AstarData
	{
		public readonly List<NavGraph> graphs = new List<NavGraph>();

		/// <summary>Removes the graph; false when it was not held.</summary>
		public bool RemoveGraph(NavGraph graph)
		{
			return graphs.Remove(graph);
		}

		/// <summary>
		/// Adds the serialized graphs beside those held and returns them; null when the data is
		/// missing or names a graph type that is not known.
		/// </summary>
		public NavGraph[] DeserializeGraphsAdditive(StringSerializeDictionary data)
		{
			if (data == null || data.IsEmpty() || data.values == null || data.values.Count != data.keys.Count)
			{
				return null;
			}
			NavGraph[] added = new NavGraph[data.values.Count];
			for (int i = 0; i < added.Length; i++)
			{
				switch (data.values[i])
				{
					case "RecastGraph":
						added[i] = new RecastGraph();
						break;
					case "NavMeshGraph":
						added[i] = new NavMeshGraph();
						break;
					default:
						return null;
				}
			}
			graphs.AddRange(added);
			return added;
		}
	}
}
