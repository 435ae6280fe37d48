// Stand-in for Unity's UnityEngine: Mathf helpers, written for this project's callers.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Rad2Deg = (float)(180.0 / Math.PI);
		public const float Deg2Rad = (float)(Math.PI / 180.0);

		public static float Abs(float f) { return Math.Abs(f); }

		public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
		public static float Sin(float f) { return MathF.Sin(f); }
		public static float Cos(float f) { return MathF.Cos(f); }
		public static float Sqrt(float f) { return MathF.Sqrt(f); }
		public static float Pow(float f, float p) { return MathF.Pow(f, p); }

		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float LerpUnclamped(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static float Clamp01(float value)
		{
			if (value < 0f)
			{
				return 0f;
			}
			return value > 1f ? 1f : value;
		}

		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Min(float a, float b) { return a < b ? a : b; }

		/// <summary>0 for an empty list, as in Unity.</summary>
		public static float Max(params float[] values)
		{
			if (values == null || values.Length == 0)
			{
				return 0f;
			}
			float m = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] > m)
				{
					m = values[i];
				}
			}
			return m;
		}
	}
}
