/*
 * Sends one color as four floats in R, G, B, A order. SetColor and GetColor convert to and from
 * Unity's Color.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TTNetworkMessageColor : TTNetworkMessageBase
{
	public float itsR;
	public float itsG;
	public float itsB;
	public float itsA;
	
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(itsR);
		writer.Write(itsG);
		writer.Write(itsB);
		writer.Write(itsA);
	}
	/// <summary>
	/// Reads the four floats in the same order Serialize wrote them.
	/// </summary>
	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		itsR = reader.ReadSingle();
		itsG = reader.ReadSingle();
		itsB = reader.ReadSingle();
		itsA = reader.ReadSingle();
	}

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
}
