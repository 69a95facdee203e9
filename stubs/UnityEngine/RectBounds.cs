// Stand-in for part of Unity's engine: the Rect and Bounds value types (engine not rebuilt).
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Rect : IEquatable<Rect>
	{
		float m_x;
		float m_y;
		float m_width;
		float m_height;

		public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }
		public Rect(Vector2 position, Vector2 size) { m_x = position.x; m_y = position.y; m_width = size.x; m_height = size.y; }
		public Rect(Rect source) { m_x = source.m_x; m_y = source.m_y; m_width = source.m_width; m_height = source.m_height; }

		public static Rect zero => new Rect(0f, 0f, 0f, 0f);

		public float x { get { return m_x; } set { m_x = value; } }
		public float y { get { return m_y; } set { m_y = value; } }
		public float width { get { return m_width; } set { m_width = value; } }
		public float height { get { return m_height; } set { m_height = value; } }

		public Vector2 position {
			get { return new Vector2(m_x, m_y); }
			set { m_x = value.x; m_y = value.y; }
		}

		public Vector2 size {
			get { return new Vector2(m_width, m_height); }
			set { m_width = value.x; m_height = value.y; }
		}

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
		{
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}

		public Vector2 center {
			get { return new Vector2(m_x + m_width / 2f, m_y + m_height / 2f); }
			set { m_x = value.x - m_width / 2f; m_y = value.y - m_height / 2f; }
		}

		public Vector2 min {
			get { return new Vector2(xMin, yMin); }
			set { xMin = value.x; yMin = value.y; }
		}

		public Vector2 max {
			get { return new Vector2(xMax, yMax); }
			set { xMax = value.x; yMax = value.y; }
		}

		public float xMin {
			// With a negative width this gives the smaller edge, whereas Unity's xMin is x itself
			// and its xMax is x + width, so there the two can come out reversed.
			get { return Math.Min(m_x, m_x + m_width); }
			set { float oldXMax = xMax; m_x = value; m_width = oldXMax - m_x; }
		}

		public float yMin {
			// The same holds on y: Unity's yMin is y and its yMax is y + height, without ordering
			// them as these getters do.
			get { return Math.Min(m_y, m_y + m_height); }
			set { float oldYMax = yMax; m_y = value; m_height = oldYMax - m_y; }
		}

		public float xMax {
			get { return Math.Max(m_x, m_x + m_width); }
			set { m_width = value - m_x; }
		}

		public float yMax {
			get { return Math.Max(m_y, m_y + m_height); }
			set { m_height = value - m_y; }
		}

		// Inside means min <= p < max on each axis, as Unity checks it.
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains(Vector3 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Overlaps(Rect other)
		{
			return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
		}

		public static bool operator ==(Rect a, Rect b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_width == b.m_width && a.m_height == b.m_height;
		public static bool operator !=(Rect a, Rect b) => !(a == b);

		public bool Equals(Rect other) => this == other;
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(m_x, m_y, m_width, m_height);

		public override string ToString()
		{
			return "(x:" + F(m_x) + ", y:" + F(m_y) + ", width:" + F(m_width) + ", height:" + F(m_height) + ")";
		}

		static string F(float f) => f.ToString("F2", CultureInfo.InvariantCulture);
	}

	public struct Bounds : IEquatable<Bounds>
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }

		public Vector3 min {
			get { return m_Center - m_Extents; }
			set { SetMinMax(value, max); }
		}

		public Vector3 max {
			get { return m_Center + m_Extents; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public bool Intersects(Bounds other)
		{
			Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
			return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
		}

		public static bool operator ==(Bounds a, Bounds b) => a.m_Center == b.m_Center && a.m_Extents == b.m_Extents;
		public static bool operator !=(Bounds a, Bounds b) => !(a == b);

		public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
		public override bool Equals(object other) => other is Bounds b && Equals(b);
		public override int GetHashCode() => HashCode.Combine(m_Center, m_Extents);

		public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
	}
}
