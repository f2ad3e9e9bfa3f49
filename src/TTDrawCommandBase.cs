/*
 * Defines the common base of draw commands and the binary codec for whole command lists. Each
 * command has two encodings. GetBytes appends to a shared DataConverter, starting with a type byte
 * and the node ID string, and the static BytesToCommands reads the type byte and hands the rest to
 * the matching subclass Decode. Serialize and Deserialize use NetworkWriter and NetworkReader and
 * carry the load-command flag after the base message fields. Node IDs are kept as strings and
 * turned into Guids only on access.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Text;
using System;

/// <summary>
/// Progress data for decoding: Current takes the command count argument, and CurrentBytes and
/// AllBytes take the byte counts.
/// </summary>
public class DrawCommandDecodeProgressEventArgs : EventArgs 
{
	public readonly int Current;
	public readonly long CurrentBytes;
	public readonly long AllBytes;

	public DrawCommandDecodeProgressEventArgs(int theCommands, long theCurrent, long theAll){
		Current = theCommands;
		CurrentBytes = theCurrent;
		AllBytes = theAll;
	}

}


[System.Serializable]
public class TTDrawCommandBase : TTNetworkMessageBase
{
	public eDrawCommandType itsType;
	protected string itsNodeID;
	private bool itsIsLoadCommand;

	/// <summary>
	/// Writes only the shared header: the type as one byte, then the node ID. Subclasses either
	/// call this first or write the same two values themselves, then append their own fields and
	/// return the converter's bytes.
	/// </summary>
	public virtual byte[] GetBytes(DataConverter theConverter)
	{
		theConverter.Add((byte)this.itsType);	
		theConverter.Add(this.itsNodeID);
		return null;
	}

	public override void Deserialize(NetworkReader reader)
	{
		base.Deserialize (reader);
		this.itsIsLoadCommand = reader.ReadBoolean ();
	}

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write (this.itsIsLoadCommand);
	}

	public static byte[] CommandsToBytes(List<TTDrawCommandBase> theCommands, DataConverter theConverter)
	{
		int aSize = 0;
		List<byte> aByteList = new List<byte>();
		for(int i = 0; i < theCommands.Count; i++)
		{
			byte[] aCommandAsBytes = theCommands[i].GetBytes(theConverter);
			aSize += aCommandAsBytes.Length;
			aByteList.AddRange(aCommandAsBytes);
			// The converter is shared across commands, so it is reset before the next GetBytes
			// appends to it.
			theConverter.ResetToStart();	//clear for use in next command
		}
		return aByteList.ToArray();
	}

	public static List<TTDrawCommandBase> BytesToCommands(DataConverter theConverter, int theVersion = 0)
	{
		List<TTDrawCommandBase> aDrawCommands = new List<TTDrawCommandBase>();
		DataConverter aConverter = theConverter;
		TTDrawCommandBase aDrawCommand = null;

		// Reads until the converter is exhausted. The type byte is consumed here, so each Decode
		// starts at the node ID. An unknown type logs an error and returns null, dropping any
		// commands already decoded, and a null from a Decode is skipped. theVersion is passed
		// unchanged to every Decode.
		while(aConverter.HasBytesLeft())
		{
			aDrawCommand = null;

			eDrawCommandType aType = (eDrawCommandType)aConverter.ReadByte();

			if(aType == eDrawCommandType.eTTDrawCommandAnimationAdd)
			{
				aDrawCommand = TTDrawCommandAnimationAdd.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandNodeCreateLayer)
			{
				aDrawCommand = TTDrawCommandNodeCreateLayer.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandNodeCreateGroup)
			{
				aDrawCommand = TTDrawCommandNodeCreateGroup.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandNodeCreateViewport)
			{
				aDrawCommand = TTDrawCommandNodeCreateViewport.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandNodeDelete)
			{
				aDrawCommand = TTDrawCommandNodeDelete.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandLineFinish)
			{
				aDrawCommand = TTDrawCommandLineFinish.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandIncludeFile)
			{
				aDrawCommand = TTDrawCommandIncludeFile.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandLineInit)
			{
				aDrawCommand = TTDrawCommandLineInit.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandLineAddPoint)
			{
				aDrawCommand = TTDrawCommandLineAddPoint.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandAnimationDelete)
			{
				aDrawCommand = TTDrawCommandAnimationDelete.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandNodeCreateImage)
			{
				aDrawCommand = TTDrawCommandNodeCreateImage.Decode(aConverter, theVersion);
			}
			else if(aType == eDrawCommandType.eTTDrawCommandNodeFlip)
			{
				aDrawCommand = TTDrawCommandNodeFlip.Decode(aConverter, theVersion);
			}
			else
			{
				Debug.LogError("Cannot decode unknown type: " + aType);
				return null;
			}

			if(aDrawCommand != null)
			{
				aDrawCommands.Add(aDrawCommand);
			}
		}

		return aDrawCommands;
	}
		
	public void SetIsLoadCommand(bool theIsLoadCommand)
	{
		this.itsIsLoadCommand = theIsLoadCommand;
	}

	public bool GetIsLoadCommand()
	{
		return this.itsIsLoadCommand;
	}

	/// <summary>
	/// new Guid throws if the stored string is null or not in a GUID format.
	/// </summary>
	public Guid GetNodeID()
	{
		return new Guid(this.itsNodeID);
	}
	public void SetNodeID(Guid theGuid)
	{
		this.itsNodeID = theGuid.ToString();
	}

	public void SetNodeID(string theNodeID)
	{
		this.itsNodeID = theNodeID;
	}


	/// <summary>
	/// MemberwiseClone copies fields only, so reference fields such as byte arrays are shared
	/// between the copy and the original.
	/// </summary>
	public virtual TTDrawCommandBase GetShallowCopy()
	{
		return (TTDrawCommandBase)MemberwiseClone();
	}
}
