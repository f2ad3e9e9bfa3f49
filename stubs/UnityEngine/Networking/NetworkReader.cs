// Stand-in for Unity's UNet NetworkReader: reads what NetworkWriter wrote.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkReader
	{
		private byte[] itsBuffer;
		private int itsPosition;

		public NetworkReader(byte[] buffer)
		{
			itsBuffer = buffer ?? new byte[0];
		}

		private ReadOnlySpan<byte> Take(int theCount)
		{
			if (itsPosition + theCount > itsBuffer.Length)
			{
				throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: (" + theCount + ") " + itsPosition + "/" + itsBuffer.Length);
			}
			ReadOnlySpan<byte> aSpan = new ReadOnlySpan<byte>(itsBuffer, itsPosition, theCount);
			itsPosition += theCount;
			return aSpan;
		}

		public byte ReadByte()
		{
			return Take(1)[0];
		}

		public bool ReadBoolean()
		{
			return ReadByte() == 1;
		}

		private ushort ReadUInt16()
		{
			return BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
		}

		public int ReadInt32()
		{
			return BinaryPrimitives.ReadInt32LittleEndian(Take(4));
		}

		public float ReadSingle()
		{
			return BinaryPrimitives.ReadSingleLittleEndian(Take(4));
		}

		public string ReadString()
		{
			ushort aCount = ReadUInt16();
			if (aCount == 0)
			{
				return "";
			}
			// No upper bound on the length is checked here, unlike UNet's ReadString, which throws
			// IndexOutOfRangeException for a length of 32768 bytes or more.
			return Encoding.UTF8.GetString(Take(aCount));
		}

		public Quaternion ReadQuaternion()
		{
			return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		}

		public byte[] ReadBytesAndSize()
		{
			ushort aCount = ReadUInt16();
			return Take(aCount).ToArray();
		}
	}
}
