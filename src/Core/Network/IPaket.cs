namespace DORRATEC.Network
{
	/// <summary>
	/// A paket that ConnectionServer sends and receives: a header of fixed size that tells the size of the body after it.
	/// </summary>
	public interface IPaket
	{
		byte[] ToBytes();

		int GetHeaderSize();

		int GetBodySize();

		void DecodeHeader(byte[] theData);

		void DecodeBody(byte[] theData);
	}
}
