// Stand-in for Unity's Texture2D (UnityEngine): an image of a given size; its pixels are never drawn.
namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			mWidth = width;
			mHeight = height;
			name = string.Empty;
		}
	}
}
