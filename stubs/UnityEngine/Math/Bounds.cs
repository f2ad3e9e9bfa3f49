// Stand-in for Unity's Bounds: an axis-aligned box from a center and extents.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		private Vector3 itsCenter;
		private Vector3 itsExtents;

		public Bounds(Vector3 center, Vector3 size)
		{
			itsCenter = center;
			itsExtents = size * 0.5f;
		}

		public Vector3 center
		{
			get { return itsCenter; }
			set { itsCenter = value; }
		}

		public Vector3 size
		{
			get { return itsExtents * 2f; }
			set { itsExtents = value * 0.5f; }
		}

		public Vector3 extents
		{
			get { return itsExtents; }
			set { itsExtents = value; }
		}

		public Vector3 min
		{
			get { return itsCenter - itsExtents; }
			set { SetMinMax(value, max); }
		}

		public Vector3 max
		{
			get { return itsCenter + itsExtents; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			itsExtents = (max - min) * 0.5f;
			itsCenter = min + itsExtents;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 aMin = min;
			Vector3 aMax = max;
			Vector3 anOtherMin = bounds.min;
			Vector3 anOtherMax = bounds.max;
			return aMin.x <= anOtherMax.x && aMax.x >= anOtherMin.x && aMin.y <= anOtherMax.y && aMax.y >= anOtherMin.y && aMin.z <= anOtherMax.z && aMax.z >= anOtherMin.z;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 aMin = min;
			Vector3 aMax = max;
			return point.x >= aMin.x && point.x <= aMax.x && point.y >= aMin.y && point.y <= aMax.y && point.z >= aMin.z && point.z <= aMax.z;
		}

		public bool IntersectRay(Ray ray, out float distance)
		{
			// slab test; distance is 0 when the origin is inside
			float aNear = float.NegativeInfinity;
			float aFar = float.PositiveInfinity;
			Vector3 aMin = min;
			Vector3 aMax = max;
			for (int i = 0; i < 3; i++)
			{
				float anOrigin = ray.origin[i];
				float aDirection = ray.direction[i];
				if (Math.Abs(aDirection) < 1e-12f)
				{
					if (anOrigin < aMin[i] || anOrigin > aMax[i])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float aT1 = (aMin[i] - anOrigin) / aDirection;
				float aT2 = (aMax[i] - anOrigin) / aDirection;
				if (aT1 > aT2)
				{
					float aTemp = aT1;
					aT1 = aT2;
					aT2 = aTemp;
				}
				aNear = Math.Max(aNear, aT1);
				aFar = Math.Min(aFar, aT2);
				if (aNear > aFar)
				{
					distance = 0f;
					return false;
				}
			}
			if (aFar < 0f)
			{
				distance = 0f;
				return false;
			}
			distance = Math.Max(aNear, 0f);
			return true;
		}

		public static bool operator ==(Bounds lhs, Bounds rhs)
		{
			return lhs.center == rhs.center && lhs.extents == rhs.extents;
		}

		public static bool operator !=(Bounds lhs, Bounds rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Bounds && Equals((Bounds)other);
		}

		public bool Equals(Bounds other)
		{
			return itsCenter.Equals(other.itsCenter) && itsExtents.Equals(other.itsExtents);
		}

		public override int GetHashCode()
		{
			return itsCenter.GetHashCode() ^ (itsExtents.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", itsCenter, itsExtents);
		}
	}
}
