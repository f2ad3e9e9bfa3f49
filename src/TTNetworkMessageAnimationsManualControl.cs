/*
 * Carries a map from string keys to manual-control flags, written as an entry count followed by
 * each key and its flag. Deserialize builds a new dictionary from that count. A key repeated in
 * the stream would make Add throw.
 */
using UnityEngine.Networking;
using System.Collections.Generic;

public class TTNetworkMessageAnimationsManualControl : TTNetworkMessageBase
{
	public Dictionary<string, bool> itsManualControls;

	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		
		writer.Write(itsManualControls.Count);
		foreach (KeyValuePair<string, bool> tempKeyValue in itsManualControls)
		{
			writer.Write(tempKeyValue.Key);
			writer.Write(tempKeyValue.Value);
		}
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		
		int tempCount = reader.ReadInt32();
		itsManualControls = new Dictionary<string, bool>();
		for (int n = 0; n < tempCount; n++)
		{
			string tempKey = reader.ReadString();
			bool tempValue = reader.ReadBoolean();
			itsManualControls.Add(tempKey, tempValue);
		}
	}
}
