// Stand-in for Unity's Texture (UnityEngine): the base of textures, with its size in pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int mWidth;
		internal int mHeight;

		protected Texture()
		{
		}

		public int width
		{
			get { return mWidth; }
		}

		public int height
		{
			get { return mHeight; }
		}
	}
}
