/*
 * Sends an alpha value for the node named by its ID; written and read string first, then float.
 */
using UnityEngine.Networking;

public class TTNetworkMessageNodeSyncAlpha : TTNetworkMessageBase
{
	public string itsNodeID;
	public float itsAlpha;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNodeID);
		writer.Write(itsAlpha);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNodeID = reader.ReadString();
		itsAlpha = reader.ReadSingle();
	}
}
