// Stand-in for Unity's Touch (UnityEngine): one finger on the screen; settable so the engine can feed touches.
namespace UnityEngine
{
	public struct Touch
	{
		public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, float deltaTime, int tapCount, TouchPhase phase)
		{
			this.fingerId = fingerId;
			this.position = position;
			this.deltaPosition = deltaPosition;
			this.deltaTime = deltaTime;
			this.tapCount = tapCount;
			this.phase = phase;
		}

		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public Vector2 deltaPosition { get; set; }

		public float deltaTime { get; set; }

		public int tapCount { get; set; }

		public TouchPhase phase { get; set; }
	}
}
