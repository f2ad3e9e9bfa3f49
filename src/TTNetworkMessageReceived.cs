/*
 * Message carrying a target connection ID and a send time, written int-then-float and read back in
 * that same order.
 */
using UnityEngine.Networking;

// custom message for confirming that the message has been received
public class TTNetworkMessageReceived : TTNetworkMessageBase 
{
	public int itsConnectionIDTarget;
	public float itsSendTime;

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize (reader);
		itsConnectionIDTarget = reader.ReadInt32();
		itsSendTime = reader.ReadSingle();
	}
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize (writer);
		writer.Write(itsConnectionIDTarget);
		writer.Write(itsSendTime);
	}
}
