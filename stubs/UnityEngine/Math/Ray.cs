// Stand-in for Unity's Ray: an origin and a normalized direction.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Ray
	{
		private Vector3 itsOrigin;
		private Vector3 itsDirection;

		public Ray(Vector3 origin, Vector3 direction)
		{
			itsOrigin = origin;
			itsDirection = direction.normalized;
		}

		public Vector3 origin
		{
			get { return itsOrigin; }
			set { itsOrigin = value; }
		}

		public Vector3 direction
		{
			get { return itsDirection; }
			set { itsDirection = value.normalized; }
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", itsOrigin, itsDirection);
		}
	}
}
