/*
 * Wraps one string; marked internal, so it is visible only within its own assembly.
 */
using UnityEngine.Networking;

// simple string message
internal class TTNetworkMessageString : TTNetworkMessageBase 
{
	public string itsString;
	
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize (reader);
		itsString = reader.ReadString();
	}
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize (writer);
		writer.Write(itsString);
	}
}
