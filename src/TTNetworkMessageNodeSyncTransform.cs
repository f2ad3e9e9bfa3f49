/*
 * Sends a node's transform as a node ID followed by eight floats: position X, Y, Z, then rotation
 * X, Y, Z, W, then one scale value. Because only one scale float is carried, the same scale
 * applies on every axis. Serialize and Deserialize use the same order, and any new field must keep
 * it matched on both sides.
 */
using UnityEngine.Networking;

public class TTNetworkMessageNodeSyncTransform : TTNetworkMessageBase
{
	public string itsNodeID;

	// position
	public float itsPositionX;
	public float itsPositionY;
	public float itsPositionZ;

	// rotation
	public float itsRotationX;
	public float itsRotationY;
	public float itsRotationZ;
	public float itsRotationW;

	// scale
	public float itsScale;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNodeID);

		// position
		writer.Write(itsPositionX);
		writer.Write(itsPositionY);
		writer.Write(itsPositionZ);

		// rotation
		writer.Write(itsRotationX);
		writer.Write(itsRotationY);
		writer.Write(itsRotationZ);
		writer.Write(itsRotationW);

		// scale
		writer.Write(itsScale);
	}
	
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNodeID = reader.ReadString();

		// position
		itsPositionX = reader.ReadSingle();
		itsPositionY = reader.ReadSingle();
		itsPositionZ = reader.ReadSingle();

		// rotation
		itsRotationX = reader.ReadSingle();
		itsRotationY = reader.ReadSingle();
		itsRotationZ = reader.ReadSingle();
		itsRotationW = reader.ReadSingle();

		// scale
		itsScale = reader.ReadSingle();
	}
}
