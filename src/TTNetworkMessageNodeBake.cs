/*
 * Sends a node ID with a bake flag; both sides write and read them in the same string-then-bool
 * order.
 */
using UnityEngine.Networking;

public class TTNetworkMessageNodeBake : TTNetworkMessageBase
{
	public string itsNodeID;
	public bool itsBake;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNodeID);
		writer.Write(itsBake);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNodeID = reader.ReadString();
		itsBake = reader.ReadBoolean();
	}
}
