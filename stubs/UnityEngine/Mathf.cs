// Stand-in for Unity's UnityEngine: Mathf helpers, written for this project's callers.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Rad2Deg = (float)(180.0 / Math.PI);
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Epsilon = float.Epsilon;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }

		/// <summary>As in Unity: 1 for zero and positive values, -1 for negative ones.</summary>
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
		public static float Atan(float f) { return MathF.Atan(f); }
		public static float Sin(float f) { return MathF.Sin(f); }
		public static float Cos(float f) { return MathF.Cos(f); }
		public static float Tan(float f) { return MathF.Tan(f); }
		public static float Acos(float f) { return MathF.Acos(f); }
		public static float Asin(float f) { return MathF.Asin(f); }
		public static float Sqrt(float f) { return MathF.Sqrt(f); }
		public static float Pow(float f, float p) { return MathF.Pow(f, p); }
		public static float Exp(float power) { return MathF.Exp(power); }
		public static float Log(float f) { return MathF.Log(f); }
		public static float Log(float f, float p) { return MathF.Log(f, p); }
		public static float Floor(float f) { return MathF.Floor(f); }
		public static float Ceil(float f) { return MathF.Ceiling(f); }

		/// <summary>As in Unity (Math.Round): halves round to the nearest even number.</summary>
		public static float Round(float f) { return MathF.Round(f); }

		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

		/// <summary>As in Unity (Math.Round): halves round to the nearest even number.</summary>
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float LerpUnclamped(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		/// <summary>Clamped to 0..1; 0 when a == b.</summary>
		public static float InverseLerp(float a, float b, float value)
		{
			return a != b ? Clamp01((value - a) / (b - a)) : 0f;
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
		public static int Min(int a, int b) { return a < b ? a : b; }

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

		/// <summary>0 for an empty list, as in Unity.</summary>
		public static int Max(params int[] values)
		{
			if (values == null || values.Length == 0)
			{
				return 0;
			}
			int m = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] > m)
				{
					m = values[i];
				}
			}
			return m;
		}

		/// <summary>0 for an empty list, as in Unity.</summary>
		public static float Min(params float[] values)
		{
			if (values == null || values.Length == 0)
			{
				return 0f;
			}
			float m = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] < m)
				{
					m = values[i];
				}
			}
			return m;
		}

		/// <summary>0 for an empty list, as in Unity.</summary>
		public static int Min(params int[] values)
		{
			if (values == null || values.Length == 0)
			{
				return 0;
			}
			int m = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] < m)
				{
					m = values[i];
				}
			}
			return m;
		}

		/// <summary>Relative comparison: |b - a| &lt; max(1e-6 * max(|a|, |b|), 8 * Epsilon).</summary>
		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}

		/// <summary>Wraps t into [0, length), also for negative t.</summary>
		public static float Repeat(float t, float length)
		{
			return Clamp(t - MathF.Floor(t / length) * length, 0f, length);
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + Sign(target - current) * maxDelta;
		}
	}
}
