// Stand-in for Unity's UNet NetworkWriter: little-endian payload bytes as UNet writes them.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		private MemoryStream itsStream = new MemoryStream();

		public void Write(byte value)
		{
			itsStream.WriteByte(value);
		}

		public void Write(bool value)
		{
			itsStream.WriteByte(value ? (byte)1 : (byte)0);
		}

		/// <summary>
		/// Private in this stub, though Unity's NetworkWriter offers Write(ushort) publicly.
		/// </summary>
		private void Write(ushort value)
		{
			Span<byte> aBytes = stackalloc byte[2];
			BinaryPrimitives.WriteUInt16LittleEndian(aBytes, value);
			itsStream.Write(aBytes);
		}

		public void Write(int value)
		{
			Span<byte> aBytes = stackalloc byte[4];
			BinaryPrimitives.WriteInt32LittleEndian(aBytes, value);
			itsStream.Write(aBytes);
		}

		public void Write(float value)
		{
			Span<byte> aBytes = stackalloc byte[4];
			BinaryPrimitives.WriteSingleLittleEndian(aBytes, value);
			itsStream.Write(aBytes);
		}

		// ushort byte count, then UTF-8 bytes; null is written as empty
		public void Write(string value)
		{
			if (value == null)
			{
				Write((ushort)0);
				return;
			}
			byte[] aBytes = Encoding.UTF8.GetBytes(value);
			if (aBytes.Length >= 32768)
			{
				throw new IndexOutOfRangeException("Serialize(string) too long: " + aBytes.Length);
			}
			Write((ushort)aBytes.Length);
			itsStream.Write(aBytes, 0, aBytes.Length);
		}

		public void Write(Quaternion value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
			Write(value.w);
		}

		// ushort length, then the bytes; null is written as empty
		public void WriteBytesFull(byte[] buffer)
		{
			if (buffer == null)
			{
				Write((ushort)0);
				return;
			}
			if (buffer.Length > ushort.MaxValue)
			{
				throw new IndexOutOfRangeException("NetworkWriter WriteBytesFull: buffer is too large (" + buffer.Length + ") bytes. The maximum buffer size is 64K bytes.");
			}
			Write((ushort)buffer.Length);
			itsStream.Write(buffer, 0, buffer.Length);
		}

		public byte[] ToArray()
		{
			return itsStream.ToArray();
		}
	}
}
