// Stand-in for Unity's LayerMask (UnityEngine): a bit mask of layers, and the table of layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// Unity's built-in layers (0, 1, 2, 4) and the layers the game names, from 8 on.
		private static readonly string[] LayerNames = MakeLayerNames();

		private static string[] MakeLayerNames()
		{
			string[] names = new string[32];
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[8] = "Character";
			names[9] = "BlockAISight";
			names[10] = "GUI";
			names[11] = "GUI3D";
			names[12] = "GUI Debug";
			return names;
		}

		private int mMask;

		public int value
		{
			get { return mMask; }
			set { mMask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.mMask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask = new LayerMask();
			mask.mMask = intVal;
			return mask;
		}

		// The layer's number, or -1 for an unknown name.
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < LayerNames.Length; i++)
			{
				if (LayerNames[i] != null && LayerNames[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}

		// The layer's name, or "" for an unnamed layer.
		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= LayerNames.Length || LayerNames[layer] == null)
			{
				return "";
			}
			return LayerNames[layer];
		}
	}
}
