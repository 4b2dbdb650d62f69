// Stand-in for Unity's MaterialPropertyBlock (UnityEngine): per-renderer shader values, kept by name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void AddFloat(string name, float value)
		{
			values[name] = value;
		}

		public void AddColor(string name, Color value)
		{
			values[name] = value;
		}

		public void AddVector(string name, Vector4 value)
		{
			values[name] = value;
		}

		public void Clear()
		{
			values.Clear();
		}

		internal MaterialPropertyBlock Copy()
		{
			MaterialPropertyBlock copy = new MaterialPropertyBlock();
			foreach (KeyValuePair<string, object> pair in values)
			{
				copy.values[pair.Key] = pair.Value;
			}
			return copy;
		}
	}
}
