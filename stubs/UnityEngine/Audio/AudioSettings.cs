// Stand-in for Unity's AudioSettings (UnityEngine): the audio clock, which runs in real time.
namespace UnityEngine
{
	public static class AudioSettings
	{
		public static double dspTime
		{
			get { return Time.realTimeValue; }
		}
	}
}
