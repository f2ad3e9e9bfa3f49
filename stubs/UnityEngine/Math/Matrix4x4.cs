// Stand-in for Unity's Matrix4x4: a column-major 4x4 transform matrix (TRS, inverse, point transforms).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00;
		public float m10;
		public float m20;
		public float m30;
		public float m01;
		public float m11;
		public float m21;
		public float m31;
		public float m02;
		public float m12;
		public float m22;
		public float m32;
		public float m03;
		public float m13;
		public float m23;
		public float m33;

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public Vector4 GetColumn(int index)
		{
			return new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
		}

		public Matrix4x4 inverse
		{
			get { return Invert(this); }
		}

		private static Matrix4x4 Invert(Matrix4x4 theMatrix)
		{
			float[] m = new float[16];
			for (int i = 0; i < 16; i++)
			{
				// row-major copy: m[row * 4 + column]
				m[(i % 4) * 4 + i / 4] = theMatrix[i];
			}
			float[] inv = new float[16];
			inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
			inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
			inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
			inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
			inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
			inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
			inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
			inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
			inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
			inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
			inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
			inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
			inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
			inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
			inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
			inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];
			float aDeterminant = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
			if (aDeterminant == 0f)
			{
				return zero;
			}
			float anInverseDeterminant = 1f / aDeterminant;
			Matrix4x4 aResult = new Matrix4x4();
			for (int aRow = 0; aRow < 4; aRow++)
			{
				for (int aColumn = 0; aColumn < 4; aColumn++)
				{
					aResult[aRow, aColumn] = inv[aRow * 4 + aColumn] * anInverseDeterminant;
				}
			}
			return aResult;
		}

		public static Matrix4x4 Rotate(Quaternion q)
		{
			float aX = q.x * 2f;
			float aY = q.y * 2f;
			float aZ = q.z * 2f;
			float aXX = q.x * aX;
			float aYY = q.y * aY;
			float aZZ = q.z * aZ;
			float aXY = q.x * aY;
			float aXZ = q.x * aZ;
			float aYZ = q.y * aZ;
			float aWX = q.w * aX;
			float aWY = q.w * aY;
			float aWZ = q.w * aZ;
			Matrix4x4 aResult = new Matrix4x4();
			aResult.m00 = 1f - (aYY + aZZ);
			aResult.m10 = aXY + aWZ;
			aResult.m20 = aXZ - aWY;
			aResult.m01 = aXY - aWZ;
			aResult.m11 = 1f - (aXX + aZZ);
			aResult.m21 = aYZ + aWX;
			aResult.m02 = aXZ + aWY;
			aResult.m12 = aYZ - aWX;
			aResult.m22 = 1f - (aXX + aYY);
			aResult.m33 = 1f;
			return aResult;
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Matrix4x4 aResult = Rotate(q);
			aResult.m00 *= s.x; aResult.m10 *= s.x; aResult.m20 *= s.x;
			aResult.m01 *= s.y; aResult.m11 *= s.y; aResult.m21 *= s.y;
			aResult.m02 *= s.z; aResult.m12 *= s.z; aResult.m22 *= s.z;
			aResult.m03 = pos.x;
			aResult.m13 = pos.y;
			aResult.m23 = pos.z;
			return aResult;
		}

		public void SetTRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			this = TRS(pos, q, s);
		}

		public Vector3 MultiplyPoint(Vector3 point)
		{
			Vector3 aResult;
			aResult.x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
			aResult.y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
			aResult.z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
			float aW = m30 * point.x + m31 * point.y + m32 * point.z + m33;
			aW = 1f / aW;
			aResult.x *= aW;
			aResult.y *= aW;
			aResult.z *= aW;
			return aResult;
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			Matrix4x4 aResult = new Matrix4x4();
			for (int aRow = 0; aRow < 4; aRow++)
			{
				for (int aColumn = 0; aColumn < 4; aColumn++)
				{
					aResult[aRow, aColumn] = lhs[aRow, 0] * rhs[0, aColumn] + lhs[aRow, 1] * rhs[1, aColumn] + lhs[aRow, 2] * rhs[2, aColumn] + lhs[aRow, 3] * rhs[3, aColumn];
				}
			}
			return aResult;
		}

		public override bool Equals(object other)
		{
			return other is Matrix4x4 && Equals((Matrix4x4)other);
		}

		public bool Equals(Matrix4x4 other)
		{
			return GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1)) && GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
		}

		public override int GetHashCode()
		{
			return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return ToString("F5");
		}

		public string ToString(string format)
		{
			string aResult = "";
			for (int aRow = 0; aRow < 4; aRow++)
			{
				aResult += string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\n", this[aRow, 0].ToString(format, CultureInfo.InvariantCulture), this[aRow, 1].ToString(format, CultureInfo.InvariantCulture), this[aRow, 2].ToString(format, CultureInfo.InvariantCulture), this[aRow, 3].ToString(format, CultureInfo.InvariantCulture));
			}
			return aResult;
		}
	}
}
