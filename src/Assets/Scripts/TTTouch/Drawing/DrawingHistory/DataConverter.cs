/// <summary>
/// Writes values into a byte buffer and reads them back in the same order.
/// The draw commands encode and decode themselves through it (FileDataConverter for files, NetworkDataConverter for session pakets).
/// </summary>
public abstract class DataConverter
{
	#region WRITE

	public abstract void Add(bool theBool);

	public abstract void Add(byte theNumber);

	public abstract void Add(byte[] theData);

	public abstract void Add(int theNumber);

	public abstract void Add(long theNumber);

	public abstract void Add(double theNumber);

	public abstract void Add(float theNumber);

	public abstract void Add(string theString);

	public abstract void ResetToStart();

	public abstract byte[] GetBytes();

	#endregion

	#region READ

	public abstract bool ReadBool();

	public abstract byte ReadByte();

	public abstract byte[] ReadData();

	public abstract int ReadInt();

	public abstract long ReadLong();

	public abstract string ReadString();

	public abstract float ReadFloat();

	public abstract double ReadDouble();

	public abstract bool HasBytesLeft();

	public abstract long GetByteIndex();

	#endregion
}
