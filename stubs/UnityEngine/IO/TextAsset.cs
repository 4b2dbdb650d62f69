// Stand-in for Unity's TextAsset (UnityEngine): a text or binary file loaded from Resources.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] data;

		internal TextAsset(byte[] data)
		{
			this.data = data;
		}

		// The file as UTF-8 text (a byte-order mark is dropped).
		public string text
		{
			get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); }
		}

		public byte[] bytes
		{
			get { return data; }
		}
	}
}
