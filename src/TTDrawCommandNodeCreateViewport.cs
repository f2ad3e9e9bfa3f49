/*
 * Encodes a draw command that creates a viewport node, adding a width, a height and a display ID
 * to the shared creation fields. GetBytes writes the whole DataConverter layout, header included,
 * and Decode reads it back after the type byte. Serialize and Deserialize carry the same values in
 * the network layout after the base block.
 */
using UnityEngine;
using System.Text;
using UnityEngine.Networking;
using System;

[System.Serializable]
public class TTDrawCommandNodeCreateViewport : TTDrawCommandNodeCreate
{
	public int itsWidth;
	public int itsHeight;
	public string itsDisplayID;

	/// <summary>
	/// The display ID is kept as given: a plain string that, unlike the node IDs, is never parsed
	/// as a GUID.
	/// </summary>
	public void Init(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed, int theWidth, int theHeight, string theDisplayID)
	{
		Init(theNodeID, theRecordingNodeID, theAnimationsNodeID, thePosition, theScale, theRotation, theDepth, theAlpha, theAnimationSpeed);
		this.itsType = eDrawCommandType.eTTDrawCommandNodeCreateViewport;
		this.itsWidth = theWidth;
		this.itsHeight = theHeight;
		this.itsDisplayID = theDisplayID;
	}

	/// <summary>
	/// The fields are written in this order: type as an int, node ID, the two other IDs, position,
	/// scale, rotation as four floats, depth, alpha, speed, then width, height and display ID.
	/// Deserialize must match this order.
	/// </summary>
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);

		writer.Write((int)this.itsType);					// Info: Enum eDrawCommandType
		writer.Write(this.itsNodeID);
		writer.Write(this.itsRecordingNodeID); 
		writer.Write(this.itsAnimationsNodeID);
		writer.Write(this.itsPositionX);
		writer.Write(this.itsPositionY);
		writer.Write(this.itsPositionZ);
		writer.Write(this.itsScale);
		writer.Write(this.itsRotation.x);
		writer.Write(this.itsRotation.y);
		writer.Write(this.itsRotation.z);
		writer.Write(this.itsRotation.w);
		writer.Write(this.itsDepth);
		writer.Write(this.itsAlpha);
		writer.Write(this.itsAnimationSpeed);
		writer.Write(this.itsWidth);
		writer.Write(this.itsHeight);
		writer.Write(this.itsDisplayID);
	}

	public override byte[] GetBytes(DataConverter theConverter)
	{
		// The header is written here directly, type byte first and node ID second, matching what
		// base.GetBytes would produce.
		DataConverter aConverter = theConverter;

		aConverter.Add((byte)this.itsType);
		aConverter.Add(this.itsNodeID);
		aConverter.Add(this.itsRecordingNodeID); 
		aConverter.Add(this.itsAnimationsNodeID);
		aConverter.Add(this.itsPositionX);
		aConverter.Add(this.itsPositionY);
		aConverter.Add(this.itsPositionZ);
		aConverter.Add(this.itsScale);
		aConverter.Add(this.itsRotation.x);
		aConverter.Add(this.itsRotation.y);
		aConverter.Add(this.itsRotation.z);
		aConverter.Add(this.itsRotation.w);
		aConverter.Add(this.itsDepth);
		aConverter.Add(this.itsAlpha);
		aConverter.Add(this.itsAnimationSpeed);
		// Width and height are written as ints, and Decode reads them with ReadInt. Writing them
		// in any other type would shift the display ID read that follows.
		aConverter.Add(this.itsWidth);
		aConverter.Add(this.itsHeight);
		aConverter.Add(this.itsDisplayID);
		return aConverter.GetBytes();
	}

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize (reader);

		this.itsType = (eDrawCommandType)reader.ReadInt32();
		this.itsNodeID = reader.ReadString();
		this.itsRecordingNodeID = reader.ReadString();
		this.itsAnimationsNodeID = reader.ReadString();
		this.itsPositionX = reader.ReadSingle();
		this.itsPositionY = reader.ReadSingle();
		this.itsPositionZ = reader.ReadSingle();
		this.itsScale = reader.ReadSingle();

		float x = reader.ReadSingle ();
		float y = reader.ReadSingle ();
		float z = reader.ReadSingle ();
		float w = reader.ReadSingle ();

		this.itsRotation = new Quaternion (x, y, z, w);
		this.itsDepth = reader.ReadSingle ();
		this.itsAlpha = reader.ReadSingle ();
		this.itsAnimationSpeed = reader.ReadSingle ();
		// Width and height come back as Int32 values before the display ID string.
		this.itsWidth = reader.ReadInt32 ();
		this.itsHeight = reader.ReadInt32 ();
		this.itsDisplayID = reader.ReadString ();
	}

	/// <summary>
	/// Mirrors GetBytes after BytesToCommands has taken the type byte: three GUID strings,
	/// position, scale, rotation, depth, alpha, speed, width, height and display ID. Only the three
	/// IDs are parsed, and new Guid throws on bad text.
	/// </summary>
	public static TTDrawCommandNodeCreateViewport Decode(DataConverter theConverter, int theVersion)
	{
		DataConverter aConverter = theConverter;

		Guid aNodeID = new Guid(aConverter.ReadString());
		Guid aRecordingNodeID = new Guid(aConverter.ReadString());
		Guid aAnimationsNodeID = new Guid(aConverter.ReadString());

		var positionX = aConverter.ReadFloat();
		var positionY = aConverter.ReadFloat();
		var positionZ = aConverter.ReadFloat();
		var position = new Vector3(positionX, positionY, positionZ);
		var scale = aConverter.ReadFloat();

		var rotationX = aConverter.ReadFloat();
		var rotationY = aConverter.ReadFloat();
		var rotationZ = aConverter.ReadFloat();
		var rotationW = aConverter.ReadFloat();
		var rotation = new Quaternion(rotationX, rotationY, rotationZ, rotationW);

		var depth = aConverter.ReadFloat();
		var alpha = aConverter.ReadFloat();
		var animationSpeed = aConverter.ReadFloat();
		var width = aConverter.ReadInt ();
		var height = aConverter.ReadInt ();
		string displayID = aConverter.ReadString ();

		TTDrawCommandNodeCreateViewport aDrawCommand = new TTDrawCommandNodeCreateViewport();
		aDrawCommand.Init(aNodeID, aRecordingNodeID, aAnimationsNodeID, position, scale, rotation, depth, alpha, animationSpeed, width, height, displayID);
		return aDrawCommand;
	}
}
