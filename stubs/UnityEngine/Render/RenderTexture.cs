// Stand-in for Unity's RenderTexture (UnityEngine): a render target of a given size, with the pool of temporary ones.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> sFreeTemporaries = new List<RenderTexture>();

		private readonly int mDepth;
		private readonly RenderTextureFormat mFormat;

		public RenderTexture(int width, int height, int depth)
			: this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			mWidth = width;
			mHeight = height;
			mDepth = depth;
			mFormat = format;
			name = string.Empty;
		}

		// The target that rendering goes to; null is the screen.
		public static RenderTexture active { get; set; }

		// A released temporary of the same size, depth and format is handed out again; otherwise a new one is made.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			for (int i = 0; i < sFreeTemporaries.Count; i++)
			{
				RenderTexture rt = sFreeTemporaries[i];
				if (rt == null)
				{
					sFreeTemporaries.RemoveAt(i);
					i--;
					continue;
				}
				if (rt.mWidth == width && rt.mHeight == height && rt.mDepth == depthBuffer && rt.mFormat == format)
				{
					sFreeTemporaries.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		internal static void Reset()
		{
			active = null;
			sFreeTemporaries.Clear();
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !sFreeTemporaries.Contains(temp))
			{
				sFreeTemporaries.Add(temp);
			}
		}
	}
}
