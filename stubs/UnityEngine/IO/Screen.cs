// Stand-in for Unity's Screen (UnityEngine): the window size (1280x720 by default), dpi and cursor lock.
namespace UnityEngine
{
	public static class Screen
	{
		private static int screenWidth = 1280;
		private static int screenHeight = 720;

		public static int width
		{
			get { return screenWidth; }
		}

		public static int height
		{
			get { return screenHeight; }
		}

		// The monitor's mode: here the same size as the window, at 60 Hz.
		public static Resolution currentResolution
		{
			get
			{
				Resolution resolution = new Resolution();
				resolution.width = screenWidth;
				resolution.height = screenHeight;
				resolution.refreshRate = 60;
				return resolution;
			}
		}

		public static float dpi
		{
			get { return 96f; }
		}

		public static bool lockCursor { get; set; }

		// For Engine.Reset.
		internal static void Reset()
		{
			screenWidth = 1280;
			screenHeight = 720;
			lockCursor = false;
		}
	}
}
