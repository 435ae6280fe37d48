// Stand-in for Unity's UnityEngine: Rect value type, written for this project's callers.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Stores a rectangle as its min corner plus width and height, and derives the max edges,
	/// centre and size from them.
	/// </summary>
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		private float m_XMin;
		private float m_YMin;
		private float m_Width;
		private float m_Height;

		public Rect(float x, float y, float width, float height)
		{
			m_XMin = x;
			m_YMin = y;
			m_Width = width;
			m_Height = height;
		}

		public Rect(Vector2 position, Vector2 size)
		{
			m_XMin = position.x;
			m_YMin = position.y;
			m_Width = size.x;
			m_Height = size.y;
		}

		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		public float width { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }

		/// <summary>
		/// xMin and yMin have no setters here; in Unity, setting xMin moves the left edge and keeps
		/// xMax.
		/// </summary>
		public float xMin { get { return m_XMin; } }
		public float yMin { get { return m_YMin; } }
		public float xMax { get { return m_XMin + m_Width; } }
		public float yMax { get { return m_YMin + m_Height; } }

		public Vector2 min { get { return new Vector2(xMin, yMin); } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } }

		public Vector2 size
		{
			get { return new Vector2(m_Width, m_Height); }
			set { m_Width = value.x; m_Height = value.y; }
		}

		/// <summary>Setting the center moves the rect and keeps its size.</summary>
		public Vector2 center
		{
			get { return new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); }
			set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
		}

		/// <summary>Min edges inclusive, max edges exclusive, as in Unity.</summary>
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Equals(Rect other)
		{
			return m_XMin.Equals(other.m_XMin) && m_YMin.Equals(other.m_YMin) && m_Width.Equals(other.m_Width) && m_Height.Equals(other.m_Height);
		}

		public override bool Equals(object other)
		{
			return other is Rect r && Equals(r);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
		}
	}
}
