/*
 * Encodes a draw command that deletes a node, with a flag for whether the deletion is recursive.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;

[System.Serializable]
public class TTDrawCommandNodeDelete : TTDrawCommandBase 
{
	public bool itsRecursive;

	public void Init(Guid theNodeID, bool theRecursive)
	{
		this.SetNodeID(theNodeID);
		this.itsType = eDrawCommandType.eTTDrawCommandNodeDelete;
		this.itsRecursive = theRecursive;
	}

	/// <summary>
	/// The network layout after the base fields is the type as an int, the node ID, then the
	/// recursive flag, read back in that order.
	/// </summary>
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);

		writer.Write((int)this.itsType);					// Info: Enum eDrawCommandType
		writer.Write(this.itsNodeID.ToString());
		writer.Write(this.itsRecursive);
	}

	/// <summary>
	/// The base call writes the type byte and node ID, and the recursive flag follows, so the
	/// layout is the header plus one boolean.
	/// </summary>
	public override byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter aConverter = theConverter;
		base.GetBytes(theConverter);
		aConverter.Add(this.itsRecursive);
		return aConverter.GetBytes();
	}

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize (reader);

		this.itsType = (eDrawCommandType)reader.ReadInt32();
		this.itsNodeID = reader.ReadString();
		this.itsRecursive = reader.ReadBoolean();
	}

	/// <summary>
	/// Reads the node ID string and the flag after BytesToCommands has consumed the type byte. A
	/// non-GUID ID throws.
	/// </summary>
	public static TTDrawCommandNodeDelete Decode(DataConverter theConverter, int theVersion)
	{
		DataConverter aConverter = theConverter;

		Guid aNodeID = new Guid(aConverter.ReadString());
		bool aRecursive = aConverter.ReadBool();

		TTDrawCommandNodeDelete aDrawCommand = new TTDrawCommandNodeDelete();
		aDrawCommand.Init(aNodeID, aRecursive);
		return aDrawCommand;
	}
}
