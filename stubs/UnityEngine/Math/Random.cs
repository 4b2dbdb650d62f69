// Stand-in for Unity's Random (UnityEngine): random numbers from System.Random with a settable seed.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static int sSeed = Environment.TickCount;
		private static System.Random sRandom = new System.Random(sSeed);

		// Setting the seed restarts the sequence, so the same seed gives the same numbers.
		public static int seed
		{
			get { return sSeed; }
			set
			{
				sSeed = value;
				sRandom = new System.Random(value);
			}
		}

		// 0..1, both ends included.
		public static float value
		{
			get { return (float)(sRandom.Next(0, 16777217) / 16777216.0); }
		}

		// min..max, both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// min..max-1; when max is below min, max+1..min; min when they are equal.
		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return (int)(min + (long)(sRandom.NextDouble() * ((long)max - min)));
			}
			if (min > max)
			{
				return (int)(min - (long)(sRandom.NextDouble() * ((long)min - max)));
			}
			return min;
		}

		// A point on the sphere of radius 1, evenly spread.
		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				double angle = sRandom.NextDouble() * 2.0 * Math.PI;
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		// A rotation evenly spread over all rotations.
		public static Quaternion rotationUniform
		{
			get
			{
				double u1 = sRandom.NextDouble();
				double u2 = sRandom.NextDouble() * 2.0 * Math.PI;
				double u3 = sRandom.NextDouble() * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1);
				double b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
	}
}
