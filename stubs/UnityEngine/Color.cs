// Stand-in for Unity's UnityEngine: Color value type, written for this project's callers.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1f;
		}

		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		// Unity's yellow is not pure (1, 1, 0): it is (1, 235/255, 4/255).
		public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Color LerpUnclamped(Color a, Color b, float t)
		{
			return new Color(
				a.r + (b.r - a.r) * t,
				a.g + (b.g - a.g) * t,
				a.b + (b.b - a.b) * t,
				a.a + (b.a - a.a) * t);
		}

		public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
		public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
		public static Color operator *(Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
		public static Color operator *(Color x, float d) { return new Color(x.r * d, x.g * d, x.b * d, x.a * d); }
		public static Color operator *(float d, Color x) { return new Color(x.r * d, x.g * d, x.b * d, x.a * d); }
		public static Color operator /(Color x, float d) { return new Color(x.r / d, x.g / d, x.b / d, x.a / d); }

		/// <summary>Approximate, as in Unity: true when the squared distance of the four channels is below 1e-10.</summary>
		public static bool operator ==(Color x, Color y)
		{
			float dr = x.r - y.r;
			float dg = x.g - y.g;
			float db = x.b - y.b;
			float da = x.a - y.a;
			return dr * dr + dg * dg + db * db + da * da < 1e-10f;
		}

		public static bool operator !=(Color x, Color y)
		{
			return !(x == y);
		}

		/// <summary>Exact channel equality (consistent with GetHashCode); == is the approximate one.</summary>
		public bool Equals(Color other)
		{
			return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
		}

		public override bool Equals(object other)
		{
			return other is Color c && Equals(c);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(r, g, b, a);
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "RGBA(" + r.ToString("F3", c) + ", " + g.ToString("F3", c) + ", " + b.ToString("F3", c) + ", " + a.ToString("F3", c) + ")";
		}
	}
}
