/*
 * Carries a map from string keys to float offsets, written as an entry count followed by each key
 * and value. Deserialize rebuilds a new dictionary from the count. A repeated key would make Add
 * throw.
 */
using UnityEngine.Networking;
using System.Collections.Generic;

public class TTNetworkMessageAnimationsOffset : TTNetworkMessageBase
{
	public Dictionary<string, float> itsOffsets;

	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		
		writer.Write(itsOffsets.Count);
		foreach (KeyValuePair<string, float> tempKeyValue in itsOffsets)
		{
			writer.Write(tempKeyValue.Key);
			writer.Write(tempKeyValue.Value);
		}
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		
		int tempCount = reader.ReadInt32();
		itsOffsets = new Dictionary<string, float>();
		for (int n = 0; n < tempCount; n++)
		{
			string tempKey = reader.ReadString();
			float tempValue = reader.ReadSingle();
			itsOffsets.Add(tempKey, tempValue);
		}
	}
}
