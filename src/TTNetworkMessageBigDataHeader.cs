using UnityEngine.Networking;

/// <summary>
/// Describes a big data transfer. Its byte and chunk counts drive progress checking.
/// </summary>
public class TTNetworkMessageBigDataHeader : TTNetworkMessageBase, INetworkHeader // Network header message
{
	/// <summary>
	/// This is static and shared by every header. At 5000, a 12000-byte payload spans 3 chunks
	/// (5000 + 5000 + 2000).
	/// </summary>
	public static int itsChunkSize = 5000; // chunk size in bytes

	/// <summary>
	/// The type travels as its int value, so reordering or inserting members changes what the
	/// receiver decodes.
	/// </summary>
	public enum eBigDataType
	{
		eDeckItem, // used for backing up deck items on devices
		eAllSceneData, // used for all data sent on set layer operation
		eDuplicate, // duplicate a node
		eFile // transfer file
	}
	
	// generic data
	public eBigDataType itsBigDataType;
	public string itsAdditionalData; // used for distinguishing messages
	
	// needed by INetworkSequence
	public int itsConnectionIDTarget; // connection id of receiver (for telling when the message comes back to the receiver when broadcast)
	public int itsConnectionIDSender; // id of the original sender
	public int itsByteCount; // number of bytes that should be transferred // used for progress checking
	public int itsChunkCount; // number of chunks to send. used for progress checking (and calculating count of packets remaining)
	/// <summary>
	/// This flag is not serialized, so a received header always has it false.
	/// </summary>
	public bool itsSendToAllTargets;

	// tell protocoll about progress
	private TTGuiMessage itsProgressMessage;

	// serialization
	public override void Deserialize (NetworkReader reader)
	{
		// The read order must mirror Serialize. The enum cast does not check the int, so an
		// unknown value still produces an eBigDataType.
		base.Deserialize (reader);

		// cache data
		itsBigDataType = (eBigDataType)reader.ReadInt32();
		itsAdditionalData = reader.ReadString();

		// cache data
		itsConnectionIDTarget = reader.ReadInt32 ();
		itsConnectionIDSender = reader.ReadInt32 ();
		itsByteCount = reader.ReadInt32 ();
		itsChunkCount = reader.ReadInt32 ();
	}
	
	public override void Serialize (NetworkWriter writer)
	{
		base.Serialize (writer);

		// cache data
		writer.Write((int)itsBigDataType);
		writer.Write(itsAdditionalData);

		// cache data
		writer.Write (itsConnectionIDTarget);
		writer.Write (itsConnectionIDSender);
		writer.Write (itsByteCount);
		writer.Write (itsChunkCount);
	}

	#region progress counting
	/// <summary>
	/// The progress message is not serialized. When it is null, IncreaseProgress does nothing.
	/// </summary>
	public void SetProgressMessage(TTGuiMessage theMessage)
	{
		itsProgressMessage = theMessage;
	}

	public void IncreaseProgress()
	{
		if(itsProgressMessage != null)
		{
			itsProgressMessage.IncreaseProgress();
		}
	}

	public string GetProgressString()
	{
		// Without a progress message the string is always "(1/1)".
		if(itsProgressMessage == null)
		{
			// show standard string
			return "(1/1)";
		}
		else
		{
			return itsProgressMessage.GetProgressString();
		}
	}
	#endregion progress counting

	//INetworkHeader
	public int GetConnectionIDTarget()
	{
		return itsConnectionIDTarget;
	}
	
	public int GetConnectionIDSender()
	{
		return itsConnectionIDSender;
	}

	public int GetChunkCount()
	{
		return itsChunkCount;
	}
}
