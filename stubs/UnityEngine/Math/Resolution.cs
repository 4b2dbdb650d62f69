// Stand-in for Unity's Resolution (UnityEngine): a screen mode's size and refresh rate.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }

		public int height { get; set; }

		public int refreshRate { get; set; }

		public override string ToString()
		{
			return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate);
		}
	}
}
