// Stand-in for Unity's Mathf (UnityEngine): float maths helpers as Unity defines them.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Only part of Unity's Mathf: members such as Round, Ceil, Log, MoveTowards and SmoothDamp are
	/// absent here.
	/// </summary>
	public struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;
		public const float Infinity = float.PositiveInfinity;

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static int Abs(int value)
		{
			return Math.Abs(value);
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static float Max(params float[] values)
		{
			if (values.Length == 0)
			{
				return 0f;
			}
			float max = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] > max)
				{
					max = values[i];
				}
			}
			return max;
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static float Clamp01(float value)
		{
			if (value < 0f)
			{
				return 0f;
			}
			if (value > 1f)
			{
				return 1f;
			}
			return value;
		}

		public static float Sqrt(float f)
		{
			return (float)Math.Sqrt(f);
		}

		public static float Pow(float f, float p)
		{
			return (float)Math.Pow(f, p);
		}

		public static float Exp(float power)
		{
			return (float)Math.Exp(power);
		}

		public static float Sin(float f)
		{
			return (float)Math.Sin(f);
		}

		public static float Cos(float f)
		{
			return (float)Math.Cos(f);
		}

		public static float Tan(float f)
		{
			return (float)Math.Tan(f);
		}

		public static float Acos(float f)
		{
			return (float)Math.Acos(f);
		}

		public static float Atan(float f)
		{
			return (float)Math.Atan(f);
		}

		public static float Atan2(float y, float x)
		{
			return (float)Math.Atan2(y, x);
		}

		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}

		public static int FloorToInt(float f)
		{
			return (int)Math.Floor(f);
		}

		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}

		// As Unity, halves round to the even integer.
		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}

		// 1 for zero and positive values, -1 for negative ones.
		public static float Sign(float f)
		{
			return f >= 0f ? 1f : -1f;
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float InverseLerp(float a, float b, float value)
		{
			if (a != b)
			{
				return Clamp01((value - a) / (b - a));
			}
			return 0f;
		}

		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}

		// Shortest signed difference in degrees from current to target, in -180..180.
		public static float DeltaAngle(float current, float target)
		{
			float delta = Repeat(target - current, 360f);
			if (delta > 180f)
			{
				delta -= 360f;
			}
			return delta;
		}

		/// <summary>
		/// Internal here, though Unity's Mathf.Repeat is public, and this version lacks Unity's
		/// final clamp of the result to 0..length.
		/// </summary>
		internal static float Repeat(float t, float length)
		{
			return t - (float)Math.Floor(t / length) * length;
		}

		// Gradient noise in 0..1, smooth in x and y, the same for the same point.
		public static float PerlinNoise(float x, float y)
		{
			// The values come from this stub's own permutation and need not match Unity's noise at
			// the same point. The result is clamped to 0..1, whereas Unity's can fall slightly
			// outside that range.
			int xi = (int)Math.Floor(x);
			int yi = (int)Math.Floor(y);
			float xf = x - xi;
			float yf = y - yi;
			int x0 = xi & 255;
			int y0 = yi & 255;
			int x1 = (x0 + 1) & 255;
			int y1 = (y0 + 1) & 255;
			float u = Fade(xf);
			float v = Fade(yf);
			float n00 = Gradient(NoisePermutation[NoisePermutation[x0] + y0], xf, yf);
			float n10 = Gradient(NoisePermutation[NoisePermutation[x1] + y0], xf - 1f, yf);
			float n01 = Gradient(NoisePermutation[NoisePermutation[x0] + y1], xf, yf - 1f);
			float n11 = Gradient(NoisePermutation[NoisePermutation[x1] + y1], xf - 1f, yf - 1f);
			float nx0 = n00 + (n10 - n00) * u;
			float nx1 = n01 + (n11 - n01) * u;
			float n = nx0 + (nx1 - nx0) * v;
			return Clamp01((n + 1f) * 0.5f);
		}

		private static float Fade(float t)
		{
			return t * t * t * (t * (t * 6f - 15f) + 10f);
		}

		// One of eight unit-length-ish directions chosen by the hash, dotted with the offset.
		private static float Gradient(int hash, float x, float y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}

		private static readonly int[] NoisePermutation = MakePermutation();

		// A fixed shuffle of 0..255, repeated once so lookups need no wrap.
		private static int[] MakePermutation()
		{
			int[] p = new int[256];
			for (int i = 0; i < 256; i++)
			{
				p[i] = i;
			}
			System.Random random = new System.Random(1234);
			for (int i = 255; i > 0; i--)
			{
				int j = random.Next(i + 1);
				int swap = p[i];
				p[i] = p[j];
				p[j] = swap;
			}
			int[] table = new int[512];
			for (int i = 0; i < 512; i++)
			{
				table[i] = p[i & 255];
			}
			return table;
		}
	}
}
