// Stand-in for Unity's AudioReverbZone (UnityEngine): a reverb sphere, kept as its two radii.
namespace UnityEngine
{
	public sealed class AudioReverbZone : Behaviour
	{
		private float mMinDistance = 10f;
		private float mMaxDistance = 15f;

		public float minDistance
		{
			get { return mMinDistance; }
			set { mMinDistance = value; }
		}

		public float maxDistance
		{
			get { return mMaxDistance; }
			set { mMaxDistance = value; }
		}
	}
}
