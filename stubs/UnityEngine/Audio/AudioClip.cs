// Stand-in for Unity's AudioClip (UnityEngine): a named sound of a given length, no sample data.
//
// Scene builders make one with AudioClip.Create(name, lengthSamples, channels, frequency, _3D, stream), e.g.
// AudioClip.Create("shot", 22050, 1, 44100, true, false) is 0.5 s long; Resources JSON sets the serialized
// fields "samples", "channels" and "frequency".
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		[SerializeField]
		private int samples;
		[SerializeField]
		private int channels = 1;
		[SerializeField]
		private int frequency = 44100;

		private AudioClip()
		{
		}

		// Seconds: samples per channel over the sample rate.
		public float length
		{
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.channels = channels;
			clip.frequency = frequency;
			return clip;
		}
	}
}
