// Stand-in for Unity's UnityEngine: Vector2 and Vector3 value types, written for this project's callers.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Defines 2D and 3D float vectors as mutable structs with component arithmetic. Vector2
	/// converts implicitly both ways with Vector3, dropping z or filling it with 0. Vector3 has two
	/// equalities: == holds within a squared distance of 1e-10, while Equals is exact, so
	/// hash-based collections agree with GetHashCode.
	/// </summary>
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }
		public static Vector2 down { get { return new Vector2(0f, -1f); } }

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					default: throw new IndexOutOfRangeException("Invalid Vector2 index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector2 index!");
				}
			}
		}

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		public Vector2 normalized
		{
			get
			{
				float mag = magnitude;
				return mag > 1e-5f ? this / mag : zero;
			}
		}

		public static float Distance(Vector2 a, Vector2 b)
		{
			return (a - b).magnitude;
		}

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Vector2 LerpUnclamped(Vector2 a, Vector2 b, float t)
		{
			return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		/// <summary>
		/// Vector2 has no == or != here, so comparing two Vector2 values with == does not compile;
		/// Unity defines both, with approximate equality like Vector3's.
		/// </summary>
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
		/// <summary>
		/// Only vector * float exists for Vector2; Unity also accepts float * Vector2.
		/// </summary>
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }

		// Both Vector2 <-> Vector3 conversions live here (as in Unity) so they are not ambiguous.
		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0f);
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		/// <summary>Exact component equality (consistent with GetHashCode).</summary>
		public bool Equals(Vector2 other)
		{
			return x.Equals(other.x) && y.Equals(other.y);
		}

		public override bool Equals(object other)
		{
			return other is Vector2 v && Equals(v);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(x, y);
		}

		public override string ToString()
		{
			return ToString("F2");
		}

		public string ToString(string format)
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(" + x.ToString(format, c) + ", " + y.ToString(format, c) + ")";
		}
	}

	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		/// <summary>
		/// Unlike Vector2 here and Unity's Vector3, this Vector3 has no [int] indexer.
		/// </summary>
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public Vector3 normalized
		{
			get
			{
				float mag = magnitude;
				return mag > 1e-5f ? this / mag : zero;
			}
		}

		public void Normalize()
		{
			this = normalized;
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		/// <summary>Unsigned angle in degrees; 0 when either vector is (near) zero.</summary>
		public static float Angle(Vector3 from, Vector3 to)
		{
			double denominator = Math.Sqrt((double)from.sqrMagnitude * to.sqrMagnitude);
			if (denominator < 1e-15)
			{
				return 0f;
			}
			double cos = Math.Clamp(Dot(from, to) / denominator, -1.0, 1.0);
			return (float)(Math.Acos(cos) * (180.0 / Math.PI));
		}

		/// <summary>Turns current toward target by at most maxRadiansDelta (about the z axis when they are
		/// opposite); its length goes toward the target's by at most maxMagnitudeDelta.</summary>
		public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
		{
			float from = current.magnitude;
			float length = from + Mathf.Clamp(target.magnitude - from, -maxMagnitudeDelta, maxMagnitudeDelta);
			if (Angle(current, target) * Mathf.Deg2Rad <= maxRadiansDelta)
			{
				return target.normalized * length;
			}
			var axis = Cross(current, target);
			axis = axis.sqrMagnitude < 1e-12f ? forward : axis.normalized;
			return Quaternion.AngleAxis(maxRadiansDelta * Mathf.Rad2Deg, axis) * current.normalized * length;
		}

		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static Vector3 Project(Vector3 vector, Vector3 onNormal)
		{
			float sqrMag = Dot(onNormal, onNormal);
			if (sqrMag < 1e-15f)
			{
				return zero;
			}
			return onNormal * (Dot(vector, onNormal) / sqrMag);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		/// <summary>Approximate, as in Unity: true when the squared distance is below 1e-10.</summary>
		public static bool operator ==(Vector3 a, Vector3 b)
		{
			float dx = a.x - b.x;
			float dy = a.y - b.y;
			float dz = a.z - b.z;
			return dx * dx + dy * dy + dz * dz < 1e-10f;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		/// <summary>Exact component equality (consistent with GetHashCode); == is the approximate one.</summary>
		public bool Equals(Vector3 other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
		}

		public override bool Equals(object other)
		{
			return other is Vector3 v && Equals(v);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(x, y, z);
		}

		public override string ToString()
		{
			return ToString("F2");
		}

		public string ToString(string format)
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(" + x.ToString(format, c) + ", " + y.ToString(format, c) + ", " + z.ToString(format, c) + ")";
		}
	}
}
