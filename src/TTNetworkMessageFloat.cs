/*
 * Wraps one float value as a network message, written and read in the same single field.
 */
using UnityEngine.Networking;

public class TTNetworkMessageFloat : TTNetworkMessageBase
{
	public float itsFloat;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsFloat);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsFloat = reader.ReadSingle();
	}
}
