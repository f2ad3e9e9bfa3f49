/*
 * Carries a map from string keys to animation times, written as an entry count followed by each
 * key and float value. Deserialize creates a new dictionary from that count. A repeated key would
 * make Add throw.
 */
using UnityEngine.Networking;
using System.Collections.Generic;

public class TTNetworkMessageAnimationsSyncTime : TTNetworkMessageBase
{
	public Dictionary<string, float> itsAnimationTimes;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		
		writer.Write(itsAnimationTimes.Count);
		foreach (KeyValuePair<string, float> tempKeyValue in itsAnimationTimes)
		{
			writer.Write(tempKeyValue.Key);
			writer.Write(tempKeyValue.Value);
		}
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);

		int tempCount = reader.ReadInt32();
		itsAnimationTimes = new Dictionary<string, float>();
		for (int n = 0; n < tempCount; n++)
		{
			string tempKey = reader.ReadString();
			float tempValue = reader.ReadSingle();
			itsAnimationTimes.Add(tempKey, tempValue);
		}
	}
}
