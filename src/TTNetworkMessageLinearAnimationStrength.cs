/*
 * Sends a strength value for the animation node named by its ID, written string first and then
 * float, matching Deserialize.
 */
using UnityEngine.Networking;

public class TTNetworkMessageLinearAnimationStrength : TTNetworkMessageBase
{
	public string itsAnimationNodeID;
	public float itsStrength;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsAnimationNodeID);
		writer.Write(itsStrength);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsAnimationNodeID = reader.ReadString();
		itsStrength = reader.ReadSingle();
	}
}
