// Stand-in for Unity's Quaternion: rotations with Unity's Euler order (Z, then X, then Y) and approximate equality.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, this offers no Slerp, LookRotation, Angle, RotateTowards, normalized property,
	/// indexer or Set methods.
	/// </summary>
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public const float kEpsilon = 0.000001f;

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

		public static Quaternion Normalize(Quaternion q)
		{
			float aMagnitude = (float)Math.Sqrt(Dot(q, q));
			if (aMagnitude < Mathf.Epsilon)
			{
				return identity;
			}
			return new Quaternion(q.x / aMagnitude, q.y / aMagnitude, q.z / aMagnitude, q.w / aMagnitude);
		}

		public static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static Quaternion Inverse(Quaternion rotation)
		{
			float aNorm = Dot(rotation, rotation);
			if (aNorm < Mathf.Epsilon)
			{
				return identity;
			}
			return new Quaternion(-rotation.x / aNorm, -rotation.y / aNorm, -rotation.z / aNorm, rotation.w / aNorm);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 aNormal = axis.normalized;
			if (aNormal.sqrMagnitude < Mathf.Epsilon)
			{
				return identity;
			}
			float aHalf = angle * Mathf.Deg2Rad * 0.5f;
			float aSin = (float)Math.Sin(aHalf);
			return new Quaternion(aNormal.x * aSin, aNormal.y * aSin, aNormal.z * aSin, (float)Math.Cos(aHalf));
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			float aHalfX = x * Mathf.Deg2Rad * 0.5f;
			float aHalfY = y * Mathf.Deg2Rad * 0.5f;
			float aHalfZ = z * Mathf.Deg2Rad * 0.5f;
			Quaternion aQx = new Quaternion((float)Math.Sin(aHalfX), 0f, 0f, (float)Math.Cos(aHalfX));
			Quaternion aQy = new Quaternion(0f, (float)Math.Sin(aHalfY), 0f, (float)Math.Cos(aHalfY));
			Quaternion aQz = new Quaternion(0f, 0f, (float)Math.Sin(aHalfZ), (float)Math.Cos(aHalfZ));
			return aQy * aQx * aQz;
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		[Obsolete("Use Quaternion.Euler instead. This function was deprecated because it uses radians instead of degrees.")]
		public static Quaternion EulerRotation(Vector3 euler)
		{
			return Euler(euler * Mathf.Rad2Deg);
		}

		public Vector3 eulerAngles
		{
			get
			{
				Matrix4x4 aM = Matrix4x4.Rotate(Normalize(this));
				float aSinX = Mathf.Clamp(-aM.m12, -1f, 1f);
				float anX = (float)Math.Asin(aSinX);
				float aY;
				float aZ;
				if (Math.Abs(aSinX) < 0.99999f)
				{
					aY = (float)Math.Atan2(aM.m02, aM.m22);
					aZ = (float)Math.Atan2(aM.m10, aM.m11);
				}
				else
				{
					aY = (float)Math.Atan2(-aM.m20, aM.m00);
					aZ = 0f;
				}
				return new Vector3(MakePositive(anX * Mathf.Rad2Deg), MakePositive(aY * Mathf.Rad2Deg), MakePositive(aZ * Mathf.Rad2Deg));
			}
			set
			{
				this = Euler(value);
			}
		}

		private static float MakePositive(float theAngle)
		{
			float aResult = theAngle % 360f;
			if (aResult < 0f)
			{
				aResult += 360f;
			}
			if (aResult >= 360f - 0.0001f || aResult == 0f)
			{
				aResult = 0f;
			}
			return aResult;
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 aFrom = fromDirection.normalized;
			Vector3 aTo = toDirection.normalized;
			if (aFrom.sqrMagnitude < Mathf.Epsilon || aTo.sqrMagnitude < Mathf.Epsilon)
			{
				return identity;
			}
			float aDot = Mathf.Clamp(Vector3.Dot(aFrom, aTo), -1f, 1f);
			if (aDot < -0.999999f)
			{
				Vector3 anAxis = Vector3.Cross(Vector3.right, aFrom);
				if (anAxis.sqrMagnitude < 1e-6f)
				{
					anAxis = Vector3.Cross(Vector3.up, aFrom);
				}
				return AngleAxis(180f, anAxis);
			}
			Vector3 aCross = Vector3.Cross(aFrom, aTo);
			return Normalize(new Quaternion(aCross.x, aCross.y, aCross.z, 1f + aDot));
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			if (Dot(a, b) < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			Quaternion aResult = new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
			return Normalize(aResult);
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			Matrix4x4 aM = Matrix4x4.Rotate(rotation);
			return new Vector3(aM.m00 * point.x + aM.m01 * point.y + aM.m02 * point.z, aM.m10 * point.x + aM.m11 * point.y + aM.m12 * point.z, aM.m20 * point.x + aM.m21 * point.y + aM.m22 * point.z);
		}

		public static bool operator ==(Quaternion lhs, Quaternion rhs)
		{
			return Dot(lhs, rhs) > 1f - kEpsilon;
		}

		public static bool operator !=(Quaternion lhs, Quaternion rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Quaternion && Equals((Quaternion)other);
		}

		public bool Equals(Quaternion other)
		{
			return x == other.x && y == other.y && z == other.z && w == other.w;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return ToString("F1");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", x.ToString(format, CultureInfo.InvariantCulture), y.ToString(format, CultureInfo.InvariantCulture), z.ToString(format, CultureInfo.InvariantCulture), w.ToString(format, CultureInfo.InvariantCulture));
		}
	}
}
