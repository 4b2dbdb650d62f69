// Stand-in for the A* Pathfinding Project's Int3 (Pathfinding): an integer position in thousandths of a unit.
using System;
using UnityEngine;

namespace Pathfinding
{
	public struct Int3
	{
		/// <summary>Integer steps per world unit.</summary>
		public const int Precision = 1000;

		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static explicit operator Int3(Vector3 v)
		{
			return new Int3((int)Math.Round(v.x * Precision), (int)Math.Round(v.y * Precision), (int)Math.Round(v.z * Precision));
		}

		public static explicit operator Vector3(Int3 v)
		{
			return new Vector3(v.x / (float)Precision, v.y / (float)Precision, v.z / (float)Precision);
		}
	}
}
