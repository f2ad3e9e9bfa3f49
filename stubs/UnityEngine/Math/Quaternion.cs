// Stand-in for Unity's Quaternion: rotations with Unity's Euler order (Z, then X, then Y) and approximate equality.
using System;
using System.Globalization;

namespace UnityEngine
{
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

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					case 3: return w;
					default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					case 3: w = value; break;
					default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
				}
			}
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public void Set(float newX, float newY, float newZ, float newW)
		{
			x = newX;
			y = newY;
			z = newZ;
			w = newW;
		}

		public Quaternion normalized { get { return Normalize(this); } }

		public void Normalize()
		{
			this = Normalize(this);
		}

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

		public static float Angle(Quaternion a, Quaternion b)
		{
			float aDot = Math.Min(Math.Abs(Dot(a, b)), 1f);
			return aDot > 1f - kEpsilon ? 0f : (float)Math.Acos(aDot) * 2f * Mathf.Rad2Deg;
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

		public void ToAngleAxis(out float angle, out Vector3 axis)
		{
			Quaternion aQ = Normalize(this);
			float aW = Mathf.Clamp(aQ.w, -1f, 1f);
			angle = 2f * (float)Math.Acos(aW) * Mathf.Rad2Deg;
			float aSin = (float)Math.Sqrt(1f - aW * aW);
			if (aSin < 0.0001f)
			{
				axis = Vector3.right;
			}
			else
			{
				axis = new Vector3(aQ.x / aSin, aQ.y / aSin, aQ.z / aSin);
			}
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
		public static Quaternion EulerRotation(float x, float y, float z)
		{
			return Euler(x * Mathf.Rad2Deg, y * Mathf.Rad2Deg, z * Mathf.Rad2Deg);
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

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 aZ = forward.normalized;
			if (aZ.sqrMagnitude < Mathf.Epsilon)
			{
				return identity;
			}
			Vector3 aX = Vector3.Cross(upwards, aZ);
			if (aX.sqrMagnitude < 1e-12f)
			{
				return FromToRotation(Vector3.forward, aZ);
			}
			aX.Normalize();
			Vector3 aY = Vector3.Cross(aZ, aX);
			return FromBasis(aX, aY, aZ);
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		private static Quaternion FromBasis(Vector3 theX, Vector3 theY, Vector3 theZ)
		{
			// rotation matrix columns are theX, theY, theZ
			float m00 = theX.x, m10 = theX.y, m20 = theX.z;
			float m01 = theY.x, m11 = theY.y, m21 = theY.z;
			float m02 = theZ.x, m12 = theZ.y, m22 = theZ.z;
			float aTrace = m00 + m11 + m22;
			Quaternion aQ;
			if (aTrace > 0f)
			{
				float aS = (float)Math.Sqrt(aTrace + 1f) * 2f;
				aQ = new Quaternion((m21 - m12) / aS, (m02 - m20) / aS, (m10 - m01) / aS, 0.25f * aS);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float aS = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				aQ = new Quaternion(0.25f * aS, (m01 + m10) / aS, (m02 + m20) / aS, (m21 - m12) / aS);
			}
			else if (m11 > m22)
			{
				float aS = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				aQ = new Quaternion((m01 + m10) / aS, 0.25f * aS, (m12 + m21) / aS, (m02 - m20) / aS);
			}
			else
			{
				float aS = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				aQ = new Quaternion((m02 + m20) / aS, (m12 + m21) / aS, 0.25f * aS, (m10 - m01) / aS);
			}
			return Normalize(aQ);
		}

		internal static Quaternion FromMatrix(Matrix4x4 theMatrix)
		{
			Vector3 aX = new Vector3(theMatrix.m00, theMatrix.m10, theMatrix.m20).normalized;
			Vector3 aY = new Vector3(theMatrix.m01, theMatrix.m11, theMatrix.m21).normalized;
			Vector3 aZ = new Vector3(theMatrix.m02, theMatrix.m12, theMatrix.m22).normalized;
			return FromBasis(aX, aY, aZ);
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

		public void SetFromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			this = FromToRotation(fromDirection, toDirection);
		}

		public void SetLookRotation(Vector3 view, Vector3 up)
		{
			this = LookRotation(view, up);
		}

		public void SetLookRotation(Vector3 view)
		{
			this = LookRotation(view, Vector3.up);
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

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float aDot = Dot(a, b);
			if (aDot < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				aDot = -aDot;
			}
			if (aDot > 0.9995f)
			{
				return LerpUnclamped(a, b, t);
			}
			float aTheta = (float)Math.Acos(Math.Min(aDot, 1f));
			float aSin = (float)Math.Sin(aTheta);
			float aWeightA = (float)Math.Sin((1f - t) * aTheta) / aSin;
			float aWeightB = (float)Math.Sin(t * aTheta) / aSin;
			return Normalize(new Quaternion(a.x * aWeightA + b.x * aWeightB, a.y * aWeightA + b.y * aWeightB, a.z * aWeightA + b.z * aWeightB, a.w * aWeightA + b.w * aWeightB));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float anAngle = Angle(from, to);
			if (anAngle == 0f)
			{
				return to;
			}
			return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / anAngle));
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
			float aX = rotation.x * 2f;
			float aY = rotation.y * 2f;
			float aZ = rotation.z * 2f;
			float aXX = rotation.x * aX;
			float aYY = rotation.y * aY;
			float aZZ = rotation.z * aZ;
			float aXY = rotation.x * aY;
			float aXZ = rotation.x * aZ;
			float aYZ = rotation.y * aZ;
			float aWX = rotation.w * aX;
			float aWY = rotation.w * aY;
			float aWZ = rotation.w * aZ;
			Vector3 aResult;
			aResult.x = (1f - (aYY + aZZ)) * point.x + (aXY - aWZ) * point.y + (aXZ + aWY) * point.z;
			aResult.y = (aXY + aWZ) * point.x + (1f - (aXX + aZZ)) * point.y + (aYZ - aWX) * point.z;
			aResult.z = (aXZ - aWY) * point.x + (aYZ + aWX) * point.y + (1f - (aXX + aYY)) * point.z;
			return aResult;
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
