/*
 * Carries a map from string keys to play/pause flags, written as an entry count followed by each
 * key and flag. Deserialize builds a new dictionary from that count. A key repeated in the stream
 * would make Add throw.
 */
using UnityEngine.Networking;
using System.Collections.Generic;

public class TTNetworkMessageAnimationsPlayPause : TTNetworkMessageBase
{
	public Dictionary<string, bool> itsPlayPauseValues;

	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		
		writer.Write(itsPlayPauseValues.Count);
		foreach (KeyValuePair<string, bool> tempKeyValue in itsPlayPauseValues)
		{
			writer.Write(tempKeyValue.Key);
			writer.Write(tempKeyValue.Value);
		}
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		
		int tempCount = reader.ReadInt32();
		itsPlayPauseValues = new Dictionary<string, bool>();
		for (int n = 0; n < tempCount; n++)
		{
			string tempKey = reader.ReadString();
			bool tempValue = reader.ReadBoolean();
			itsPlayPauseValues.Add(tempKey, tempValue);
		}
	}
}
