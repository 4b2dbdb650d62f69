// Stand-in for Unity's LineRenderer (UnityEngine): a polyline whose points and colours are kept (nothing is drawn).
namespace UnityEngine
{
	public sealed class LineRenderer : Renderer
	{
		private Vector3[] mPositions = new Vector3[0];
		private Color mStartColor = Color.white;
		private Color mEndColor = Color.white;

		public bool useWorldSpace { get; set; } = true;

		// New points start at the origin; points past the count are dropped.
		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref mPositions, Mathf.Max(0, count));
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= mPositions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition: index " + index + " is out of range (vertex count " + mPositions.Length + ")");
				return;
			}
			mPositions[index] = position;
		}

		public void SetColors(Color start, Color end)
		{
			mStartColor = start;
			mEndColor = end;
		}
	}
}
