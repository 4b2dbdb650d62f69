// Stand-in for Unity's AnimationEvent (UnityEngine): the argument of an animation event handler (no events are fired here).
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
	}
}
