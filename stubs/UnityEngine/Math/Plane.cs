// Stand-in for Unity's Plane: a normal and a distance from the origin, with ray casts and point distances.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Plane
	{
		private Vector3 itsNormal;
		private float itsDistance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			itsNormal = inNormal.normalized;
			itsDistance = -Vector3.Dot(itsNormal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			itsNormal = inNormal.normalized;
			itsDistance = d;
		}

		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			itsNormal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			itsDistance = -Vector3.Dot(itsNormal, a);
		}

		public Vector3 normal
		{
			get { return itsNormal; }
			set { itsNormal = value; }
		}

		public float distance
		{
			get { return itsDistance; }
			set { itsDistance = value; }
		}

		public Plane flipped { get { return new Plane(-itsNormal, -itsDistance); } }

		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
		{
			itsNormal = inNormal.normalized;
			itsDistance = -Vector3.Dot(itsNormal, inPoint);
		}

		public void Set3Points(Vector3 a, Vector3 b, Vector3 c)
		{
			itsNormal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			itsDistance = -Vector3.Dot(itsNormal, a);
		}

		public void Flip()
		{
			itsNormal = -itsNormal;
			itsDistance = -itsDistance;
		}

		public void Translate(Vector3 translation)
		{
			itsDistance += Vector3.Dot(itsNormal, translation);
		}

		public Vector3 ClosestPointOnPlane(Vector3 point)
		{
			float aDistance = Vector3.Dot(itsNormal, point) + itsDistance;
			return point - itsNormal * aDistance;
		}

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(itsNormal, point) + itsDistance;
		}

		public bool GetSide(Vector3 point)
		{
			return Vector3.Dot(itsNormal, point) + itsDistance > 0f;
		}

		public bool SameSide(Vector3 inPt0, Vector3 inPt1)
		{
			float aDistance0 = GetDistanceToPoint(inPt0);
			float aDistance1 = GetDistanceToPoint(inPt1);
			return (aDistance0 > 0f && aDistance1 > 0f) || (aDistance0 <= 0f && aDistance1 <= 0f);
		}

		public bool Raycast(Ray ray, out float enter)
		{
			float aDirectionDot = Vector3.Dot(ray.direction, itsNormal);
			float aNormalDot = -Vector3.Dot(ray.origin, itsNormal) - itsDistance;
			if (Mathf.Approximately(aDirectionDot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = aNormalDot / aDirectionDot;
			return enter > 0f;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1})", itsNormal, itsDistance.ToString("F1", CultureInfo.InvariantCulture));
		}
	}
}
