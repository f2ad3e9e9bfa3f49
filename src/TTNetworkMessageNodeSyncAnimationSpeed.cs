/*
 * Sends an animation speed for the node named by its ID; written and read in the same
 * string-then-float order.
 */
using UnityEngine.Networking;

public class TTNetworkMessageNodeSyncAnimationSpeed : TTNetworkMessageBase
{
	public string itsNodeID;
	public float itsAnimationSpeed;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNodeID);
		writer.Write(itsAnimationSpeed);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNodeID = reader.ReadString();
		itsAnimationSpeed = reader.ReadSingle();
	}
}
