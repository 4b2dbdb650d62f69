// Stand-in for Unity's AnimationClip (UnityEngine): a named clip with a length and wrap mode, and the curves of its
// object's local position (set with SetCurve), which move the object as the clip plays.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		private float mLength;
		private WrapMode mWrapMode = WrapMode.Default;
		private readonly List<KeyValuePair<string, AnimationCurve>> mCurves = new List<KeyValuePair<string, AnimationCurve>>();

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
	
		// A curve of the animated object's own Transform ("localPosition.x", ".y" or ".z"); other paths and
		// properties have nothing to pose here.
		public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
		{
			if (relativePath == "" && type == typeof(Transform) && propertyName.StartsWith("localPosition."))
			{
				mCurves.Add(new KeyValuePair<string, AnimationCurve>(propertyName, curve));
			}
		}

		// Poses the object at the clip's time.
		internal void Sample(Transform target, float time)
		{
			foreach (KeyValuePair<string, AnimationCurve> curve in mCurves)
			{
				Vector3 position = target.localPosition;
				position["xyz".IndexOf(curve.Key[curve.Key.Length - 1])] = curve.Value.Evaluate(time);
				target.localPosition = position;
			}
		}
	}
}
