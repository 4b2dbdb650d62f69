// Stand-in for Unity's GL (UnityEngine): immediate-mode drawing; nothing is drawn.
namespace UnityEngine
{
	public static class GL
	{
		public const int TRIANGLES = 4;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadOrtho()
		{
		}

		public static void Begin(int mode)
		{
		}

		public static void Vertex3(float x, float y, float z)
		{
		}

		public static void End()
		{
		}
	}
}
