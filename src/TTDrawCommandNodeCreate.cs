/*
 * Holds the state shared by the node-creating draw commands: the recording and animations node
 * IDs, position, scale, rotation, depth, alpha and animation speed. Subclasses call Init with
 * these values before setting their own type and fields. Their Serialize calls this class's
 * Serialize first, so this block precedes their own fields in the network form.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

[System.Serializable]
public class TTDrawCommandNodeCreate : TTDrawCommandBase
{
	public string itsRecordingNodeID;
	public string itsAnimationsNodeID;
	protected float itsPositionX;
	protected float itsPositionY;
	protected float itsPositionZ;
	public float itsScale;
	public Quaternion itsRotation;
	public float itsDepth;
	public float itsAlpha;
	public float itsAnimationSpeed;

	/// <summary>
	/// Returns a new Vector3 on each get, so a single component cannot be assigned through this
	/// property. Assign a whole Vector3 instead, which the setter splits into the three floats.
	/// </summary>
	public Vector3 itsPosition {
		get 
		{
			return new Vector3 (this.itsPositionX, this.itsPositionY, this.itsPositionZ);
		}
		set
		{
			this.itsPositionX = value.x;
			this.itsPositionY = value.y;
			this.itsPositionZ = value.z;
		}
	}

	public void Init(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed)
	{
		SetNodeID(theNodeID);
		SetRecordingNodeID (theRecordingNodeID);
		SetAnimationsNodeID(theAnimationsNodeID);
		this.itsPosition = thePosition;
		this.itsScale = theScale;
		this.itsRotation = theRotation;
		this.itsDepth = theDepth;
		this.itsAlpha = theAlpha;
		this.itsAnimationSpeed = theAnimationSpeed;
	}

	/// <summary>
	/// As with the node ID, the string stored by Guid.ToString is parsed back, throwing on a null
	/// or malformed value.
	/// </summary>
	public Guid GetRecordingNodeID()
	{
		return new Guid(this.itsRecordingNodeID);
	}
	public void SetRecordingNodeID(Guid theGuid)
	{
		this.itsRecordingNodeID = theGuid.ToString();
	}

	public Guid GetAnimationsNodeID()
	{
		return new Guid(this.itsAnimationsNodeID);
	}

	public void SetAnimationsNodeID(Guid theGuid)
	{
		this.itsAnimationsNodeID = theGuid.ToString();
	}

	/// <summary>
	/// Deserialize must read these ten values in exactly this order. Here the rotation is written
	/// as one Quaternion, whereas the subclasses write its four components.
	/// </summary>
	public override void Serialize(NetworkWriter writer)
	{
		writer.Write(this.itsRecordingNodeID); 
		writer.Write(this.itsAnimationsNodeID);
		writer.Write(this.itsPositionX);
		writer.Write(this.itsPositionY);
		writer.Write(this.itsPositionZ);
		writer.Write(itsScale);
		writer.Write(this.itsRotation);
		writer.Write(this.itsDepth);
		writer.Write(this.itsAlpha);
		writer.Write(this.itsAnimationSpeed);
	}

	public override void Deserialize(NetworkReader reader)
	{
		this.itsRecordingNodeID = reader.ReadString();
		this.itsAnimationsNodeID = reader.ReadString();
		this.itsPositionX = reader.ReadSingle();
		this.itsPositionY = reader.ReadSingle();
		this.itsPositionZ = reader.ReadSingle();
		this.itsScale = reader.ReadSingle();
		this.itsRotation = reader.ReadQuaternion();
		this.itsDepth = reader.ReadSingle();
		this.itsAlpha = reader.ReadSingle();
		this.itsAnimationSpeed = reader.ReadSingle();
	}
		
}
