// Stand-in for Unity's Rect: an axis-aligned 2D rectangle from x, y, width, height.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		private float itsX;
		private float itsY;
		private float itsWidth;
		private float itsHeight;

		public Rect(float x, float y, float width, float height)
		{
			itsX = x;
			itsY = y;
			itsWidth = width;
			itsHeight = height;
		}

		public Rect(Vector2 position, Vector2 size)
		{
			itsX = position.x;
			itsY = position.y;
			itsWidth = size.x;
			itsHeight = size.y;
		}

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
		{
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}

		public float x { get { return itsX; } set { itsX = value; } }
		public float y { get { return itsY; } set { itsY = value; } }
		public float width { get { return itsWidth; } set { itsWidth = value; } }
		public float height { get { return itsHeight; } set { itsHeight = value; } }

		public Vector2 size
		{
			get { return new Vector2(itsWidth, itsHeight); }
			set { itsWidth = value.x; itsHeight = value.y; }
		}

		public Vector2 center
		{
			get { return new Vector2(itsX + itsWidth / 2f, itsY + itsHeight / 2f); }
			set { itsX = value.x - itsWidth / 2f; itsY = value.y - itsHeight / 2f; }
		}

		public Vector2 min
		{
			get { return new Vector2(xMin, yMin); }
			set { xMin = value.x; yMin = value.y; }
		}

		public Vector2 max
		{
			get { return new Vector2(xMax, yMax); }
			set { xMax = value.x; yMax = value.y; }
		}

		public float xMin
		{
			get { return itsX; }
			set
			{
				float anXMax = xMax;
				itsX = value;
				itsWidth = anXMax - itsX;
			}
		}

		public float yMin
		{
			get { return itsY; }
			set
			{
				float aYMax = yMax;
				itsY = value;
				itsHeight = aYMax - itsY;
			}
		}

		public float xMax
		{
			get { return itsWidth + itsX; }
			set { itsWidth = value - itsX; }
		}

		public float yMax
		{
			get { return itsHeight + itsY; }
			set { itsHeight = value - itsY; }
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public static bool operator ==(Rect lhs, Rect rhs)
		{
			return lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
		}

		public static bool operator !=(Rect lhs, Rect rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Rect && Equals((Rect)other);
		}

		public bool Equals(Rect other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return ToString("F2");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0}, y:{1}, width:{2}, height:{3})", x.ToString(format, CultureInfo.InvariantCulture), y.ToString(format, CultureInfo.InvariantCulture), width.ToString(format, CultureInfo.InvariantCulture), height.ToString(format, CultureInfo.InvariantCulture));
		}
	}
}
