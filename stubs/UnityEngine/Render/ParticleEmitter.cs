// Stand-in for Unity's legacy ParticleEmitter (UnityEngine): nothing is simulated, so it holds no particles.
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		public int particleCount
		{
			get { return 0; }
		}
	}
}
