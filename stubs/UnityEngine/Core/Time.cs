// Stand-in for Unity's Time (UnityEngine): game and real time, driven by Engine.Frame.
using System;

namespace UnityEngine
{
	public static class Time
	{
		internal static double timeValue;
		internal static double fixedTimeValue;
		internal static double realTimeValue;
		internal static float frameDeltaTime;
		internal static bool inFixedStep;
		static float fixedDelta = 0.02f;
		static float scale = 1f;

		public static float time
		{
			get { return inFixedStep ? (float)fixedTimeValue : (float)timeValue; }
		}

		public static float deltaTime
		{
			get { return inFixedStep ? fixedDelta : frameDeltaTime; }
		}

		public static float fixedDeltaTime
		{
			get { return fixedDelta; }
			set { fixedDelta = value; }
		}

		public static float timeScale
		{
			get { return scale; }
			set { scale = value; }
		}

		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float smoothDeltaTime { get; internal set; }

		/// <summary>
		/// Here this moves only when Advance adds the frame's realDelta, so it stays the same
		/// within a frame, while Unity's reads the clock on each call.
		/// </summary>
		public static float realtimeSinceStartup
		{
			get { return (float)realTimeValue; }
		}

		public static int frameCount { get; internal set; }

		/// <summary>Starts a frame that lasted realDelta seconds of real time.</summary>
		internal static void Advance(float realDelta)
		{
			frameCount++;
			realTimeValue += realDelta;
			frameDeltaTime = Math.Min(realDelta, maximumDeltaTime) * scale;
			timeValue += frameDeltaTime;
			smoothDeltaTime = frameCount == 1 ? frameDeltaTime : smoothDeltaTime + (frameDeltaTime - smoothDeltaTime) * 0.2f;
		}

		internal static void Reset()
		{
			timeValue = 0;
			fixedTimeValue = 0;
			realTimeValue = 0;
			frameDeltaTime = 0f;
			inFixedStep = false;
			fixedDelta = 0.02f;
			scale = 1f;
			maximumDeltaTime = 1f / 3f;
			smoothDeltaTime = 0f;
			frameCount = 0;
		}
	}
}
