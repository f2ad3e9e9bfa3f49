/*
 * Encodes a draw command that attaches a file, given by an ID and its raw bytes, to a node.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;

[System.Serializable]
public class TTDrawCommandIncludeFile : TTDrawCommandBase 
{
	public string itsFileID;
	public byte[] itsFileContent;

	public void Init(Guid theNodeID, string theFileID, byte[] theFileContent)
	{
		this.SetNodeID(theNodeID);
		this.itsType = eDrawCommandType.eTTDrawCommandIncludeFile;
		this.itsFileID = theFileID;
		this.itsFileContent = theFileContent;
	}

	/// <summary>
	/// The network form writes the type as an int, then the node ID and the file ID, but not
	/// itsFileContent. The file bytes travel only through GetBytes and Decode.
	/// </summary>
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);

		writer.Write((int)this.itsType);					// Info: Enum eDrawCommandType
		writer.Write(this.itsNodeID.ToString());
		writer.Write(this.itsFileID);
	}

	public override byte[] GetBytes(DataConverter theConverter)
	{
		DataConverter aConverter = theConverter;

		base.GetBytes(theConverter);
		aConverter.Add(this.itsFileID);
		aConverter.Add(this.itsFileContent);
		return aConverter.GetBytes();
	}

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize (reader);

		this.itsType = (eDrawCommandType)reader.ReadInt32();
		this.itsNodeID = reader.ReadString();
		this.itsFileID = reader.ReadString();
	}

	/// <summary>
	/// Called after BytesToCommands has read the type byte, so it reads the node ID, the file ID
	/// and then the data block, in the same order GetBytes wrote them.
	/// </summary>
	public static TTDrawCommandIncludeFile Decode(DataConverter theConverter, int theVersion)
	{
		DataConverter aConverter = theConverter;

		Guid aNodeID = new Guid(aConverter.ReadString());
		string aFileID = aConverter.ReadString();
		byte[] aFileContent = aConverter.ReadData();

		TTDrawCommandIncludeFile aDrawCommand = new TTDrawCommandIncludeFile();
		aDrawCommand.Init(aNodeID, aFileID, aFileContent);
		return aDrawCommand;
	}
}
