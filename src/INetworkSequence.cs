// a network message that is one of a sequence of chunks (TTNetworkMessageBigDataChunk)
public interface INetworkSequence
{
	/// <summary>
	/// Same two connection getters as INetworkHeader, but no chunk count.
	/// </summary>
	int GetConnectionIDTarget();
	int GetConnectionIDSender();
}
