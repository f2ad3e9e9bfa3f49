// a network message that heads a sequence of chunks (TTNetworkMessageBigDataHeader)
public interface INetworkHeader
{
	int GetConnectionIDTarget();
	int GetConnectionIDSender();
	/// <summary>
	/// Number of chunk messages that follow this header in the sequence.
	/// </summary>
	int GetChunkCount();
}
