// Stand-in for Unity's engine internals (no public Unity API): clears the physics, animation, audio and camera statics on Engine.Reset.
namespace UnityEngine
{
	public static partial class Engine
	{
		static partial void ResetPhysics()
		{
			Physics.Reset();
			Animation.Reset();
			AudioSource.Reset();
			Camera.current = null;
		}
	}
}
