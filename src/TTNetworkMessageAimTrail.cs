/*
 * Three network messages for an aim trail identified by a network ID and a finger ID: one creates
 * it, one destroys it, and one updates its color, position and brush size. Each writes its fields
 * after the base payload and reads them back in exactly the same order and types. Adding or
 * reordering a field must therefore be mirrored in both Serialize and Deserialize.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TTNetworkMessageAimTrailCreate : TTNetworkMessageBase
{
	public string itsNetworkID;
	public int itsFingerID;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNetworkID);
		writer.Write(itsFingerID);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNetworkID = reader.ReadString();
		itsFingerID = reader.ReadInt32();
	}
}

public class TTNetworkMessageAimTrailDestroy : TTNetworkMessageBase
{
	public string itsNetworkID;
	public int itsFingerID;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNetworkID);
		writer.Write(itsFingerID);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNetworkID = reader.ReadString();
		itsFingerID = reader.ReadInt32();
	}
}

public class TTNetworkMessageAimTrailSetPosition : TTNetworkMessageBase
{
	public string itsNetworkID;
	public int itsFingerID;

	// color
	public float itsR;
	public float itsG;
	public float itsB;
	public float itsA;

	// position
	public float itsX;
	public float itsY;
	public float itsZ;

	// brush
	public float itsBrushSizeTimesPressure;
	
	/// <summary>
	/// Wire order is network ID, finger ID, R, G, B, A, X, Y, Z, brush size, which is two ID fields
	/// followed by eight floats; Deserialize reads them in this same order.
	/// </summary>
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsNetworkID);
		writer.Write(itsFingerID);

		// color
		writer.Write(itsR);
		writer.Write(itsG);
		writer.Write(itsB);
		writer.Write(itsA);

		// position
		writer.Write(itsX);
		writer.Write(itsY);
		writer.Write(itsZ);

		// brush
		writer.Write(itsBrushSizeTimesPressure);
	}
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsNetworkID = reader.ReadString();
		itsFingerID = reader.ReadInt32();

		// color
		itsR = reader.ReadSingle();
		itsG = reader.ReadSingle();
		itsB = reader.ReadSingle();
		itsA = reader.ReadSingle();

		// position
		itsX = reader.ReadSingle();
		itsY = reader.ReadSingle();
		itsZ = reader.ReadSingle();

		itsBrushSizeTimesPressure = reader.ReadSingle();
	}

	/// <summary>
	/// Splits the Color into four floats so they can be written as plain singles; GetColor rebuilds
	/// the Color from them.
	/// </summary>
	public void SetColor(Color theColor)
	{
		itsR = theColor.r;
		itsG = theColor.g;
		itsB = theColor.b;
		itsA = theColor.a;
	}
	
	public Color GetColor()
	{
		return new Color(itsR, itsG, itsB, itsA);
	}

	// position
	public void SetPosition (Vector3 thePosition) 
	{
		itsX = thePosition.x;
		itsY = thePosition.y;
		itsZ = thePosition.z;
	}

	public Vector3 GetPosition () 
	{
		return new Vector3 (itsX, itsY, itsZ);
	}
}
