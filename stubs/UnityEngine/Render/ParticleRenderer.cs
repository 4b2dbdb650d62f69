// Stand-in for Unity's legacy ParticleRenderer (UnityEngine): renders a ParticleEmitter's particles (state only).
namespace UnityEngine
{
	public sealed class ParticleRenderer : Renderer
	{
	}
}
