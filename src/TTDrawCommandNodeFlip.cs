/*
 * Encodes a draw command that flips a node, carrying only the node ID beyond the type.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;

[System.Serializable]
public class TTDrawCommandNodeFlip : TTDrawCommandBase
{
	public void Init(Guid theNodeID)
	{
		this.SetNodeID(theNodeID);
		this.itsType = eDrawCommandType.eTTDrawCommandNodeFlip;
	}

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);

		writer.Write((int)this.itsType);					
		writer.Write(this.itsNodeID.ToString());
	}

	/// <summary>
	/// The base header of type byte and node ID is the whole payload, so Decode reads nothing after
	/// the ID.
	/// </summary>
	public override byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter aConverter = theConverter;
		base.GetBytes(theConverter);
		return aConverter.GetBytes();
	}

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize (reader);

		this.itsType = (eDrawCommandType)reader.ReadInt32();
		this.itsNodeID = reader.ReadString();
	}

	/// <summary>
	/// Reads one GUID string after BytesToCommands has taken the type byte.
	/// </summary>
	public static TTDrawCommandNodeFlip Decode(DataConverter theConverter, int theVersion)
	{
		DataConverter aConverter = theConverter;

		Guid aNodeID = new Guid(aConverter.ReadString());

		TTDrawCommandNodeFlip aDrawCommand = new TTDrawCommandNodeFlip();
		aDrawCommand.Init(aNodeID);
		return aDrawCommand;
	}

}
