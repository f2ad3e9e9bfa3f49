/*
 * Pairs a node ID string with an integer point count; both sides must keep the string-then-int
 * order.
 */
using UnityEngine.Networking;

public class TTNetworkMessageLayerSetPointCount : TTNetworkMessageBase
{
	public string itsNodeID;
	public int itsPointCount;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNodeID);
		writer.Write(itsPointCount);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNodeID = reader.ReadString();
		itsPointCount = reader.ReadInt32();
	}
}
