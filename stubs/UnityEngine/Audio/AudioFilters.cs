// Stand-in for Unity's audio filter components (UnityEngine): the game only switches them on and off.
namespace UnityEngine
{
	public sealed class AudioLowPassFilter : Behaviour
	{
	}

	public sealed class AudioHighPassFilter : Behaviour
	{
	}

	public sealed class AudioEchoFilter : Behaviour
	{
	}

	public sealed class AudioDistortionFilter : Behaviour
	{
	}

	public sealed class AudioReverbFilter : Behaviour
	{
	}

	public sealed class AudioChorusFilter : Behaviour
	{
	}
}
