// Stand-in for Unity's AnimationCurve (UnityEngine): keys joined by Hermite segments from their tangents, clamped at the ends.
using System;

namespace UnityEngine
{
	[Serializable]
	public sealed class AnimationCurve
	{
		private Keyframe[] mKeys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public AnimationCurve()
		{
			mKeys = new Keyframe[0];
		}

		// A copy of the keys, in time order; setting sorts them by time.
		public Keyframe[] keys
		{
			get { return (Keyframe[])mKeys.Clone(); }
			set
			{
				Keyframe[] sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				int[] order = new int[sorted.Length];
				float[] times = new float[sorted.Length];
				for (int i = 0; i < sorted.Length; i++)
				{
					order[i] = i;
					times[i] = sorted[i].time;
				}
				Array.Sort(order, (a, b) => times[a] != times[b] ? times[a].CompareTo(times[b]) : a.CompareTo(b));
				mKeys = new Keyframe[sorted.Length];
				for (int i = 0; i < sorted.Length; i++)
				{
					mKeys[i] = sorted[order[i]];
				}
			}
		}

		public int length
		{
			get { return mKeys.Length; }
		}

		public float Evaluate(float time)
		{
			int count = mKeys.Length;
			if (count == 0)
			{
				return 0f;
			}
			// Times before the first key or after the last take that key's value. This matches
			// Unity's default ClampForever wrap mode, but this stub has no other wrap modes to
			// choose.
			if (time <= mKeys[0].time || count == 1)
			{
				return mKeys[0].value;
			}
			if (time >= mKeys[count - 1].time)
			{
				return mKeys[count - 1].value;
			}
			int next = 1;
			while (mKeys[next].time < time)
			{
				next++;
			}
			Keyframe k0 = mKeys[next - 1];
			Keyframe k1 = mKeys[next];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * k0.outTangent * dt + h01 * k1.value + h11 * k1.inTangent * dt;
		}

		// A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		// An S-shaped curve: flat at both ends.
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
