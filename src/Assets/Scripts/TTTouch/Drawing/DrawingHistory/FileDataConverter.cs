/*
 * Packs values into a growable byte list for writing, and walks a read cursor over stored bytes
 * for reading, so a draw command's GetBytes and Decode can round-trip through matching
 * DataConverter calls. Writers append in call order, and readers must call the matching Read
 * methods in that same order, because nothing in the stream marks which type comes next. Numbers
 * use BitConverter's machine byte order, and byte arrays and strings carry a 4-byte int length
 * prefix. Bool, byte and byte-array reads index the list, while int, long, float, double and
 * string reads index the array given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class FileDataConverter : DataConverter
{
    private byte[] itsDataArr;
    private List<byte> itsData;
    /// <summary>
    /// Read cursor shared by every Read method; each read advances it by the bytes it consumed, for
    /// example ReadInt by 4 and ReadDouble by 8.
    /// </summary>
    private int itsIndex;

    public FileDataConverter()
    {
        itsData = new List<byte>();
        itsDataArr = new byte[0];
    }
    public FileDataConverter(byte[] theBytes)
    {
        itsData = new List<byte>(theBytes);
        itsDataArr = theBytes;
    }

    public override void Add(bool theBool)
    {
        if (theBool)
        {
            itsData.Add(1);
        }
        else
        {
            itsData.Add(0);
        }
    }

    public override void Add(byte theNumber)
    {
        itsData.Add(theNumber);
    }

    public override void Add(byte[] theData)
    {
        // The length prefix goes first so ReadData can bound-check and allocate before it copies
        // the payload.
        Add(theData.Length);
        itsData.AddRange(theData);
    }

    public override void Add(int theNumber)
    {
        byte[] data = System.BitConverter.GetBytes(theNumber);
        itsData.AddRange(data);
    }

    public override void Add(long theNumber)
    {
        byte[] data = System.BitConverter.GetBytes(theNumber);
        itsData.AddRange(data);
    }

    public override void Add(double theNumber)
    {
        byte[] data = System.BitConverter.GetBytes(theNumber);
        itsData.AddRange(data);
    }

    public override void Add(float theNumber)
    {
        byte[] data = System.BitConverter.GetBytes(theNumber);
        itsData.AddRange(data);
    }

    public override void Add(string theString)
    {
        // Capping at 1073741823 characters keeps the UTF-16 byte count, at two bytes per char, at
        // most 2147483646, so it still fits the int length prefix.
        if (theString.Length > 1073741823)
        {
            theString = theString.Substring(0, 1073741823);
        }
        byte[] stringBytes = Encoding.BigEndianUnicode.GetBytes(theString);
        // The prefix is the byte count, not the char count: "AB" writes the int 4 and then four
        // bytes, and ReadString consumes that many bytes back.
        Add(stringBytes.Length);
        itsData.AddRange(stringBytes);
    }
    public override void ResetToStart()
    {
        // Empties the written bytes and rewinds the cursor, so the next Add starts a new stream.
        itsIndex = 0;
        itsData.Clear();
    }

    public override bool ReadBool()
    {
        byte theByte = itsData[itsIndex];
        itsIndex++;

        // Any non-zero byte reads as true, which covers the 1 that Add(bool) writes.
        if (theByte == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    public override byte ReadByte()
    {
        byte theByte = itsData[itsIndex];
        itsIndex++;

        return theByte;
    }
    public override byte[] ReadData()
    {
        int length = ReadInt();
        // A negative length, or one that runs past the remaining list bytes, throws before any
        // allocation or copy takes place.
        if (length < 0 || length > itsData.Count - itsIndex)
        {
            throw new ArgumentOutOfRangeException("length");
        }
        byte[] data = new byte[length];
        itsData.CopyTo(itsIndex, data, 0, length);
        itsIndex += length;

        return data;
    }
    public override int ReadInt()
    {
        // If fewer than 4 bytes remain in the array, BitConverter throws instead of returning a
        // partial value.
        int returnNumber = BitConverter.ToInt32(itsDataArr, itsIndex);
        itsIndex += 4;

        return returnNumber;
    }
    public override long ReadLong()
    {
        long returnNumber = BitConverter.ToInt64(itsDataArr, itsIndex);
        itsIndex += 8;

        return returnNumber;
    }

    public override string ReadString()
    {
        int stringLength = ReadInt();
        string retString = Encoding.BigEndianUnicode.GetString(itsDataArr, itsIndex, stringLength);
        itsIndex += stringLength;

        return retString;
    }
    public override float ReadFloat()
    {
        float returnNumber = BitConverter.ToSingle(itsDataArr, itsIndex);
        itsIndex += 4;

        return returnNumber;
    }
    public override double ReadDouble()
    {
        double returnNumber = BitConverter.ToDouble(itsDataArr, itsIndex);
        itsIndex += 8;

        return returnNumber;
    }

    public override byte[] GetBytes()
    {
        return itsData.ToArray();
    }

    public override bool HasBytesLeft()
    {
        // The check is against the list count, which grows with each Add call.
        return (itsIndex < itsData.Count);
    }

    public override long GetByteIndex()
    {
        return itsIndex;
    }
}
