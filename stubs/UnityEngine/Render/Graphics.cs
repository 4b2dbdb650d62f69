// Stand-in for Unity's Graphics (UnityEngine): blits and mesh draws; nothing is drawn, a blit only makes its target active.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
			RenderTexture.active = dest;
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
		{
			RenderTexture.active = dest;
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
		}
	}
}
