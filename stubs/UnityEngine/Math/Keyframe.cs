// Stand-in for Unity's Keyframe (UnityEngine): one key of an AnimationCurve with its tangents.
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's Keyframe, no tangent weights or weighted mode are stored.
	/// </summary>
	public struct Keyframe
	{
		private float mTime;
		private float mValue;
		private float mInTangent;
		private float mOutTangent;

		public Keyframe(float time, float value)
		{
			mTime = time;
			mValue = value;
			mInTangent = 0f;
			mOutTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			mTime = time;
			mValue = value;
			mInTangent = inTangent;
			mOutTangent = outTangent;
		}

		public float time
		{
			get { return mTime; }
			set { mTime = value; }
		}

		public float value
		{
			get { return mValue; }
			set { mValue = value; }
		}

		public float inTangent
		{
			get { return mInTangent; }
			set { mInTangent = value; }
		}

		public float outTangent
		{
			get { return mOutTangent; }
			set { mOutTangent = value; }
		}
	}
}
