// Stand-in for Unity's Material (UnityEngine): a shader with named values; values set are read back, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Shader mShader;
		private string[] mKeywords = new string[0];
		private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
		// The renderer this material was copied for by Renderer.material/materials (null for a shared material).
		internal Renderer owner;

		// For the asset loader (Resources, AssetBundle): a material without a shader until its fields are set.
		private Material()
			: this((Shader)null)
		{
		}

		public Material(Shader shader)
		{
			mShader = shader;
			name = string.Empty;
		}

		// A copy of the source's shader, keywords and values, under the source's name.
		public Material(Material source)
		{
			mShader = source.mShader;
			mKeywords = (string[])source.mKeywords.Clone();
			foreach (KeyValuePair<string, object> pair in source.mValues)
			{
				mValues[pair.Key] = pair.Value;
			}
			name = source.name;
		}

		public Shader shader
		{
			get { return mShader; }
			set { mShader = value; }
		}

		// The "_Color" value; white until set.
		public Color color
		{
			get { return Get("_Color", Color.white); }
			set { mValues["_Color"] = value; }
		}

		// The "_MainTex" texture.
		public Texture mainTexture
		{
			get { return Get<Texture>("_MainTex", null); }
			set { mValues["_MainTex"] = value; }
		}

		public string[] shaderKeywords
		{
			get { return (string[])mKeywords.Clone(); }
			set { mKeywords = value != null ? (string[])value.Clone() : new string[0]; }
		}

		// Every shader stands as a single pass.
		public int passCount
		{
			get { return 1; }
		}

		public bool SetPass(int pass)
		{
			return pass >= 0 && pass < passCount;
		}

		public void SetFloat(string propertyName, float value)
		{
			mValues[propertyName] = value;
		}

		public void SetColor(string propertyName, Color value)
		{
			mValues[propertyName] = value;
		}

		public void SetVector(string propertyName, Vector4 value)
		{
			mValues[propertyName] = value;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			mValues[propertyName] = value;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			mValues[propertyName + "_Offset"] = offset;
		}

		// Vector2.zero until set.
		public Vector2 GetTextureOffset(string propertyName)
		{
			return Get(propertyName + "_Offset", Vector2.zero);
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			mValues[propertyName + "_Scale"] = scale;
		}

		private T Get<T>(string key, T fallback)
		{
			object value;
			if (mValues.TryGetValue(key, out value) && value is T)
			{
				return (T)value;
			}
			return fallback;
		}
	}
}
