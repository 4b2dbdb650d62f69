// Stand-in for Unity's Shader (UnityEngine): shaders found by name (one object per name), global values kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> sByName = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, Matrix4x4> sGlobalMatrices = new Dictionary<string, Matrix4x4>();

		private Shader(string shaderName)
		{
			name = shaderName;
		}

		// Every shader is available and runs.
		public bool isSupported
		{
			get { return true; }
		}

		// The same name gives the same shader, so shaders compare by identity as in Unity.
		public static Shader Find(string name)
		{
			Shader shader;
			if (!sByName.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader(name);
				sByName[name] = shader;
			}
			return shader;
		}

		public static void SetGlobalMatrix(string propertyName, Matrix4x4 mat)
		{
			sGlobalMatrices[propertyName] = mat;
		}

		internal static void Reset()
		{
			sByName.Clear();
			sGlobalMatrices.Clear();
		}
	}
}
