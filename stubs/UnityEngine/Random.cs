// Stand-in for Unity's UnityEngine: Random number helpers, written for this project's callers.
using System;

namespace UnityEngine
{
	public static class Random
	{
		// Seeded from the clock until InitState is called.
		private static System.Random s_Rng = new System.Random(Environment.TickCount);

		public static void InitState(int seed)
		{
			s_Rng = new System.Random(seed);
		}

		/// <summary>Integer in [min, max); returns min when max &lt;= min.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return s_Rng.Next(min, max);
		}

		/// <summary>Float in [min, max], both ends reachable.</summary>
		public static float Range(float min, float max)
		{
			float result = min + (max - min) * NextInclusive01();
			// Guard against float rounding stepping outside the range.
			if (min <= max)
			{
				return Math.Clamp(result, min, max);
			}
			return Math.Clamp(result, max, min);
		}

		private static float NextInclusive01()
		{
			double d = s_Rng.Next(0, int.MaxValue) / (double)(int.MaxValue - 1);
			return (float)Math.Min(d, 1.0);
		}
	}
}
