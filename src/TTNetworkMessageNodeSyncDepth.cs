/*
 * Sends a depth value for the node named by its ID; written and read string first, then float.
 */
using UnityEngine.Networking;

public class TTNetworkMessageNodeSyncDepth : TTNetworkMessageBase
{
	public string itsNodeID;
	public float itsDepth;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNodeID);
		writer.Write(itsDepth);
	}

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNodeID = reader.ReadString();
		itsDepth = reader.ReadSingle();
	}
}
