/*
 * Sends a list of node IDs together with one network ID. The list goes first as a count followed
 * by each ID, so Deserialize knows how many strings to read before the network ID.
 */
using UnityEngine.Networking;
using System.Collections.Generic;

public class TTNetworkMessageNodeLock : TTNetworkMessageBase
{
	public List<string> itsNodeIDs;
	public string itsNetworkID;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNodeIDs.Count);
		foreach (string tempNodeID in itsNodeIDs)
		{
			writer.Write(tempNodeID);
		}
		writer.Write(itsNetworkID);
	}

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);

		int tempNodeCount = reader.ReadInt32();
		itsNodeIDs = new List<string>();
		for (int n = 0; n < tempNodeCount; n++)
		{
			itsNodeIDs.Add(reader.ReadString());
		}
		itsNetworkID = reader.ReadString();
	}
}
