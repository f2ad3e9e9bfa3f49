/*
 * Writes and reads nothing, so subclasses calling base add no bytes to the stream.
 */
using UnityEngine.Networking;

// Network messages (MessageBase)
public class TTNetworkMessageBase : MessageBase 
{
	public override void Deserialize(NetworkReader reader)
	{
		return;
	}
	
	public override void Serialize(NetworkWriter writer)
	{
		return;
	}
}
