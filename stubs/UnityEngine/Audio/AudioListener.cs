// Stand-in for Unity's AudioListener (UnityEngine): the component that marks where sound is heard.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
	}
}
