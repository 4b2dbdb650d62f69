// Stand-in for Unity's AnimationClip (UnityEngine): a named clip with a length and wrap mode, no curves.
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		private float mLength;
		private WrapMode mWrapMode = WrapMode.Default;

		public AnimationClip()
		{
		}

		// In seconds. Unity derives it from the clip's curves, which this stand-in does not hold, so it can be
		// set (by scene builders and Resources JSON: new AnimationClip { name = "shoot", length = 0.5f }).
		public float length
		{
			get { return mLength; }
			set { mLength = value; }
		}

		public WrapMode wrapMode
		{
			get { return mWrapMode; }
			set { mWrapMode = value; }
		}
	}
}
