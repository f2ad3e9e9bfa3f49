/*
 * Serializes values into one growing byte list and reads them back through a cursor over the same
 * list. Add methods append at the end, and multi-byte numbers pass through AddInNetworkOrder,
 * which reverses BitConverter's bytes on little-endian machines, so the stored order is big-endian
 * on every machine. ReadInNetworkOrder undoes that reversal. Byte arrays and strings carry an int
 * length before them, which ReadData reads first. Reads share the cursor itsIndex and must follow
 * the order of the writes.
 */
namespace DORRATEC.Network
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Text;

	/// <summary>
	/// DataConverter for session pakets: numbers in network byte order (big endian), strings and data with an int length before them,
	/// IPv4 addresses as their 4 bytes. What Add writes, the Read methods read back in the same order.
	/// </summary>
	public class NetworkDataConverter : DataConverter
	{
		#region FIELDS

		private List<byte> itsData;
		/// <summary>
		/// Read cursor: the index of the next unread byte. Only the Read methods and ResetToStart
		/// move it; writes never do.
		/// </summary>
		private int itsIndex;

		#endregion

		#region CONSTRUCTORS

		public NetworkDataConverter()
		{
			itsData = new List<byte>();
		}

		public NetworkDataConverter(byte[] theBytes)
		{
			itsData = new List<byte>(theBytes);
		}

		#endregion

		#region WRITE

		public override void Add(bool theBool)
		{
			itsData.Add(theBool ? (byte)1 : (byte)0);
		}

		public override void Add(byte theNumber)
		{
			itsData.Add(theNumber);
		}

		public override void Add(byte[] theData)
		{
			// The length goes first, so a 3-byte array is stored as 00 00 00 03 followed by its 3
			// bytes, 7 bytes in all.
			Add(theData.Length);
			itsData.AddRange(theData);
		}

		public override void Add(int theNumber)
		{
			AddInNetworkOrder(BitConverter.GetBytes(theNumber));
		}

		public override void Add(long theNumber)
		{
			AddInNetworkOrder(BitConverter.GetBytes(theNumber));
		}

		public override void Add(double theNumber)
		{
			AddInNetworkOrder(BitConverter.GetBytes(theNumber));
		}

		public override void Add(float theNumber)
		{
			AddInNetworkOrder(BitConverter.GetBytes(theNumber));
		}

		public override void Add(string theString)
		{
			Add(Encoding.UTF8.GetBytes(theString));
		}

		public void Add(IPAddress theAddress)
		{
			// MapToIPv4 keeps the address at 4 bytes, with no length before them, which is exactly
			// what ReadIPAddress4 reads back.
			itsData.AddRange(theAddress.MapToIPv4().GetAddressBytes());
		}

		public override void ResetToStart()
		{
			itsIndex = 0;
			// Both the bytes and the cursor are dropped, so this also discards data given to the
			// byte[] constructor.
			itsData.Clear();
		}

		public override byte[] GetBytes()
		{
			return itsData.ToArray();
		}

		#endregion

		#region READ

		public override bool ReadBool()
		{
			return ReadByte() != 0;
		}

		public override byte ReadByte()
		{
			byte aByte = itsData[itsIndex];
			itsIndex++;
			return aByte;
		}

		public override byte[] ReadData()
		{
			int aLength = ReadInt();
			// The length is checked against the bytes left before allocating, so a negative or
			// oversized prefix throws instead of allocating or copying.
			if (aLength < 0 || aLength > itsData.Count - itsIndex)
			{
				throw new ArgumentOutOfRangeException("theLength");
			}
			byte[] aData = new byte[aLength];
			itsData.CopyTo(itsIndex, aData, 0, aLength);
			itsIndex += aLength;
			return aData;
		}

		public override int ReadInt()
		{
			return BitConverter.ToInt32(ReadInNetworkOrder(4), 0);
		}

		public override long ReadLong()
		{
			return BitConverter.ToInt64(ReadInNetworkOrder(8), 0);
		}

		public override string ReadString()
		{
			return Encoding.UTF8.GetString(ReadData());
		}

		public override float ReadFloat()
		{
			return BitConverter.ToSingle(ReadInNetworkOrder(4), 0);
		}

		public override double ReadDouble()
		{
			return BitConverter.ToDouble(ReadInNetworkOrder(8), 0);
		}

		public IPAddress ReadIPAddress4()
		{
			byte[] anAddress = new byte[4];
			itsData.CopyTo(itsIndex, anAddress, 0, 4);
			itsIndex += 4;
			return new IPAddress(anAddress);
		}

		public override bool HasBytesLeft()
		{
			return itsIndex < itsData.Count;
		}

		public override long GetByteIndex()
		{
			return itsIndex;
		}

		#endregion

		#region PRIVATE

		private void AddInNetworkOrder(byte[] theBytes)
		{
			if (BitConverter.IsLittleEndian)
			{
				// For example, int 1 comes out of BitConverter as 01 00 00 00 on little-endian
				// machines and is stored as 00 00 00 01.
				Array.Reverse(theBytes);
			}
			itsData.AddRange(theBytes);
		}

		private byte[] ReadInNetworkOrder(int theCount)
		{
			byte[] aBytes = new byte[theCount];
			// List.CopyTo throws when fewer than theCount bytes remain, and it does so before
			// itsIndex moves.
			itsData.CopyTo(itsIndex, aBytes, 0, theCount);
			itsIndex += theCount;
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(aBytes);
			}
			return aBytes;
		}

		#endregion
	}
}
