// Stand-in for Unity's UnityEngine: Quaternion value type, written for this project's callers.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		/// <summary>Rotation of angle degrees around axis (normalized here); identity for a zero axis.</summary>
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			double mag = Math.Sqrt((double)axis.x * axis.x + (double)axis.y * axis.y + (double)axis.z * axis.z);
			if (mag < 1e-6)
			{
				return identity;
			}
			double half = angle * (Math.PI / 180.0) * 0.5;
			double s = Math.Sin(half) / mag;
			return new Quaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)Math.Cos(half));
		}

		/// <summary>Unity convention: rotates around Z, then X, then Y (q = qY * qX * qZ), in degrees.</summary>
		public static Quaternion Euler(float x, float y, float z)
		{
			double d2r = Math.PI / 180.0 * 0.5;
			double hx = x * d2r, hy = y * d2r, hz = z * d2r;
			double sx = Math.Sin(hx), cx = Math.Cos(hx);
			double sy = Math.Sin(hy), cy = Math.Cos(hy);
			double sz = Math.Sin(hz), cz = Math.Cos(hz);

			// qY * qX = (cy*sx, sy*cx, -sy*sx, cy*cx)
			double ax = cy * sx, ay = sy * cx, az = -sy * sx, aw = cy * cx;
			// (qY * qX) * qZ, qZ = (0, 0, sz, cz)
			return new Quaternion(
				(float)(ax * cz + ay * sz),
				(float)(ay * cz - ax * sz),
				(float)(aw * sz + az * cz),
				(float)(aw * cz - az * sz));
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		/// <summary>Inverse of Euler; each angle in [0, 360). At gimbal lock (x = +-90) z is reported as 0.</summary>
		public Vector3 eulerAngles
		{
			get
			{
				double qx = x, qy = y, qz = z, qw = w;
				double n = qx * qx + qy * qy + qz * qz + qw * qw;
				if (n < 1e-12)
				{
					return Vector3.zero;
				}
				double s = 2.0 / n;
				double r00 = 1.0 - s * (qy * qy + qz * qz);
				double r02 = s * (qx * qz + qy * qw);
				double r10 = s * (qx * qy + qz * qw);
				double r11 = 1.0 - s * (qx * qx + qz * qz);
				double r12 = s * (qy * qz - qx * qw);
				double r20 = s * (qx * qz - qy * qw);
				double r22 = 1.0 - s * (qx * qx + qy * qy);

				double sinX = Math.Clamp(-r12, -1.0, 1.0);
				double ex, ey, ez;
				if (Math.Abs(sinX) < 0.9999999)
				{
					ex = Math.Asin(sinX);
					ey = Math.Atan2(r02, r22);
					ez = Math.Atan2(r10, r11);
				}
				else
				{
					ex = sinX > 0 ? Math.PI * 0.5 : -Math.PI * 0.5;
					ey = Math.Atan2(-r20, r00);
					ez = 0.0;
				}
				double r2d = 180.0 / Math.PI;
				return new Vector3(WrapDegrees(ex * r2d), WrapDegrees(ey * r2d), WrapDegrees(ez * r2d));
			}
			set
			{
				this = Euler(value);
			}
		}

		private static float WrapDegrees(double angle)
		{
			double a = angle % 360.0;
			if (a < 0.0)
			{
				a += 360.0;
			}
			float f = (float)a;
			return f >= 360f || f == 0f ? 0f : f;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// v' = v + 2w(u x v) + 2 u x (u x v), u = (x, y, z)
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n < 1e-12f)
			{
				return identity;
			}
			float inv = 1f / n;
			return new Quaternion(-q.x * inv, -q.y * inv, -q.z * inv, q.w * inv);
		}

		/// <summary>Exact component equality (consistent with GetHashCode).</summary>
		public bool Equals(Quaternion other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
		}

		/// <summary>
		/// Unity also defines == and != for Quaternion, treating two rotations as equal when their
		/// dot product is very close to 1; this stub defines neither operator, so callers can only
		/// compare with Equals, which needs every component to match exactly.
		/// </summary>
		public override bool Equals(object other)
		{
			return other is Quaternion q && Equals(q);
		}

		/// <summary>
		/// Unity builds its hash by XOR-ing shifted component hashes, so the numbers here differ
		/// from Unity's, though equal quaternions still hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCode.Combine(x, y, z, w);
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(" + x.ToString("F2", c) + ", " + y.ToString("F2", c) + ", " + z.ToString("F2", c) + ", " + w.ToString("F2", c) + ")";
		}
	}
}
