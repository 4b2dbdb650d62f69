// Stand-in for Unity's Handheld (UnityEngine): the display buffer depth of a handheld device.
namespace UnityEngine
{
	public static class Handheld
	{
		public static bool use32BitDisplayBuffer
		{
			get { return true; }
		}
	}
}
