using UnityEngine.Networking;

// big data chunk: used for chunks of big data packets (and must implement methods from INetworkSequence for handling)
public class TTNetworkMessageBigDataChunk : TTNetworkMessageBase, INetworkSequence 
{
	// time when message was sent. used for detecting the most current messages
	public float itsSendTime;

	// connection id of receiver (for telling when the message comes back to the receiver when broadcast)
	public int itsConnectionIDTarget;

	// id of the original sender (for not sending a message to the sender when broadcasting)
	public int itsConnectionIDSender;

	// chunk data
	public byte[] itsData; 

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize (reader);

		// The read order must mirror Serialize: send time, target id, sender id, then the data.
		itsSendTime = reader.ReadSingle();
		itsConnectionIDTarget = reader.ReadInt32();
		itsConnectionIDSender = reader.ReadInt32();

		// data
		itsData = reader.ReadBytesAndSize();
	}
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize (writer);

		writer.Write(itsSendTime);
		writer.Write(itsConnectionIDTarget);
		writer.Write(itsConnectionIDSender);

		// data
		writer.WriteBytesFull(itsData);
	}

	//INetworkSequence
	public int GetConnectionIDTarget()
	{
		// These getters exist for INetworkSequence and return the serialized ids unchanged.
		return itsConnectionIDTarget;
	}

	public int GetConnectionIDSender()
	{
		return itsConnectionIDSender;
	}
}
