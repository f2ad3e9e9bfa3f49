/*
 * Acts as the client end of a UNet session. It finds and joins sessions through discovery and the
 * network manager, registers a handler for each incoming message id, and turns each received
 * message into a C# event that other code subscribes to. Outgoing scene changes are packed into
 * typed messages: draw commands, node state, locks, animation state and aim trails. Most of them
 * are queued through the handshake sender rather than sent on the client directly. Large payloads
 * are brotli-compressed and split into fixed-size chunks sent after a header. On receipt the
 * chunks are collected per sender connection until their count matches the header; then they are
 * reassembled, decompressed and routed by payload type.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using DORRATEC;

/// <summary>
/// Start fetches TTNetwork, TTNetworkManager, TTNetworkDiscovery and TTNetworkClientHandshakeSender
/// with GetComponent, so all four must sit on the same GameObject as this component. The other
/// collaborators come from DORRATECAccessor.
/// </summary>
public class TTNetworkClient : DORRATECObject
{
	/// <summary>
	/// Collaborator references, assigned once in Start. itsClient is the exception: InitClient sets
	/// it when a session is joined, so it stays null until then, and GetIsConnected guards against
	/// that.
	/// </summary>
	private TTNetwork itsNetwork;
	private TTNetworkServer itsServer;
	private TTNetworkManager itsNetworkManager;
	private TTNetworkDiscovery itsNetworkDiscovery;
	private TTNetworkClientHandshakeSender itsNetworkClientHandshakeSender;
	private TTGuiDeckItems itsGuiDeckItems;
	private TTDeckList itsDeckList;
	private NetworkClient itsClient;
	private TTData itsData;
	private TTDataStore itsDataStore;
	private TTInputPressure itsInputPressure;
	private TTGuiSpriteManager itsSpriteManager;
	private TTCameraManager itsCameraManager;

	// ################################
	// public variables
	// ################################

	public System.Action EventJoinSession;
	/// <summary>
	/// Raised from HandleEventClientStop, after the network type has already been reset to none.
	/// </summary>
	public System.Action EventReceivedClientDisconnect;
	/// <summary>
	/// Relayed from discovery whenever its broadcast list changes; GetFoundSessions returns the
	/// current list.
	/// </summary>
	public System.Action EventFoundSessionsChanged;
	/// <summary>
	/// Carries the client-list string exactly as received under message id 250; subscribers do
	/// their own parsing.
	/// </summary>
	public System.Action<string> EventReceivedClientList;
	/// <summary>
	/// Carries the network ID, the second comma-separated field, of a client whose disconnect was
	/// announced.
	/// </summary>
	public System.Action<string> EventReceivedClientDisconnected;

	/// <summary>
	/// Raised for message id 148, with no logging on the way.
	/// </summary>
	public System.Action<TTNetworkMessageReceived> EventReceivedMessageReceived;

	public System.Action<TTNetworkMessageBase> EventReceivedMessage;
	/// <summary>
	/// Shared by all eleven draw-command handlers, so subscribers see every draw command kind
	/// through this one event and must branch on the runtime type themselves.
	/// </summary>
	public System.Action<TTDrawCommandBase> EventReceivedDrawCommand;
	public System.Action<TTNetworkMessageNodeSyncTransform> EventReceivedMessageNodeSyncTransform;
	public System.Action<TTNetworkMessageNodeSyncAlpha> EventReceivedMessageNodeSyncAlpha;
	public System.Action<TTNetworkMessageNodeSyncDepth> EventReceivedMessageNodeSyncDepth;
	public System.Action<TTNetworkMessageNodeSyncAnimationSpeed> EventReceivedMessageAnimationSpeed;
	public System.Action<TTNetworkMessageNodeLock> EventReceivedMessageNodeLock;
	public System.Action<TTNetworkMessageNodeLockActive> EventReceivedMessageNodeLockActive;
	public System.Action<TTNetworkMessageNodeBake> EventReceivedMessageNodeBake;
	public System.Action<TTNetworkMessageFloat> EventReceivedMessageTimeSync;
	public System.Action<TTNetworkMessageAnimationsSyncTime> EventReceivedMessageAnimationsTimeSync;
	public System.Action<TTNetworkMessageAnimationsPlayPause> EventReceivedMessageAnimationsPlayPause;
	public System.Action<TTNetworkMessageAnimationsOffset> EventReceivedMessageAnimationsOffset;
	public System.Action<TTNetworkMessageLinearAnimationStrength> EventReceivedMessageAnimationStrength;
	public System.Action<TTNetworkMessageAnimationsManualControl> EventReceivedMessageAnimationManualControl;
	public System.Action<TTNetworkMessageColor> EventReceivedMessageBackgroundColor;
	public System.Action<TTNetworkMessageAimTrailCreate> EventReceivedMessageAimTrailCreate;
	public System.Action<TTNetworkMessageAimTrailDestroy> EventReceivedMessageAimTrailDestroy;
	public System.Action<TTNetworkMessageAimTrailSetPosition> EventReceivedMessageAimTrailSetPosition;
	/// <summary>
	/// Raised from Decode once a duplicate payload is complete. The first argument is the node ID
	/// from the header's additional data; the second maps each old GUID to its new GUID.
	/// </summary>
	public System.Action<Guid, Dictionary<Guid, Guid>> EventReceivedMessageNodeDuplicate;
	public System.Action<TTNetworkMessageLayerSetPointCount> EventReceivedMessageLayerSetPointCount;

	// ################################
	// private variables
	// ################################

	private string itsDeckItemID;
	private Guid itsRootCommandID;

	private int itsByteCount;
	private int itsByteCountScreenshot;
	private int itsChunkCount;
	private int itsChunkSize;
	private byte[] itsDataTotal;
	private byte[] itsDataScreenshot;
	private byte[] itsDataDeckItem;

	/// <summary>
	/// Chunks received so far, keyed by the sender's connection ID taken from the chunk itself.
	/// List order is arrival order, which Decode treats as byte order. Lists are cleared after
	/// decoding but never removed, so a sender's entry is reused for its next transfer.
	/// </summary>
	private Dictionary<int, List<TTNetworkMessageBase>> itsReceivedChunks = new Dictionary<int, List<TTNetworkMessageBase>>();
	/// <summary>
	/// Latest big-data header per sender connection ID. A new header from the same sender
	/// overwrites one still in progress, and the entry is removed once Decode finishes.
	/// </summary>
	private Dictionary<int, TTNetworkMessageBase> itsReceivedHeaders = new Dictionary<int, TTNetworkMessageBase>();

	// ################################
	// private methods
	// ################################

	private void Start()
	{
		// JoinSession, StartFindingSessions and every send method use the references gathered
		// here, so they depend on this method having run first.
		itsNetwork = GetComponent<TTNetwork>();
		itsServer = DORRATECAccessor.GetObject<TTNetworkServer>();

		itsNetworkManager = GetComponent<TTNetworkManager>();
		// Connect, error and stop notifications from the network manager drive three things: the
		// connect announcement (SendClientConnect), error teardown (ExitSession) and the local
		// reset of the network type.
		itsNetworkManager.EventClientConnect += HandleEventClientConnect;
		itsNetworkManager.EventClientError += HandleEventClientError;
		itsNetworkManager.EventClientStop += HandleEventClientStop;
		itsNetworkDiscovery = GetComponent<TTNetworkDiscovery>();
		// Discovery events feed the found-session list and the "server went offline" GUI message.
		itsNetworkDiscovery.EventBroadcastsChanged += HandleEventBroadcastsChanged;
		itsNetworkDiscovery.EventServerIsNotBroadcastingAnymore += HandleEventServerIsNotBroadcastingAnymore;

		itsNetworkClientHandshakeSender = GetComponent<TTNetworkClientHandshakeSender>();

		itsGuiDeckItems = DORRATECAccessor.GetObject<TTGuiDeckItems>();
		itsDeckList = DORRATECAccessor.GetObject<TTDeckList>();

		itsData = DORRATECAccessor.GetObject<TTData>();
		itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
		itsInputPressure = DORRATECAccessor.GetObject<TTInputPressure>();

		itsSpriteManager = DORRATECAccessor.GetObject<TTGuiSpriteManager>();

		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();

	}

	/// <summary>
	/// Must be called with the NetworkClient before it receives traffic, because this class
	/// dispatches only the ids registered here. The groups are: 348–349 membership, 350–360 draw
	/// commands, 361–377 and 381 node, animation and aim-trail state, 250 the client list, 150–151
	/// big-data header and chunk, and 148 the received notice.
	/// </summary>
	public void InitClient(NetworkClient theClient)
	{
		itsClient = theClient;
		itsClient.RegisterHandler(348, OnReceivedClientConnected);
		itsClient.RegisterHandler(349, OnReceivedClientDisconnected);

		itsClient.RegisterHandler(350, OnReceivedDrawCommandAnimationAdd);
		itsClient.RegisterHandler(351, OnReceivedDrawCommandAnimationDelete);
		itsClient.RegisterHandler(360, OnReceivedDrawCommandIncludeFile);
		itsClient.RegisterHandler(352, OnReceivedDrawCommandLineAddPoint);
		itsClient.RegisterHandler(354, OnReceivedDrawCommandLineFinish);
		itsClient.RegisterHandler(353, OnReceivedDrawCommandLineInit);
		itsClient.RegisterHandler(356, OnReceivedDrawCommandCreateGroup);
		itsClient.RegisterHandler(357, OnReceivedDrawCommandCreateImage);
		itsClient.RegisterHandler(355, OnReceivedDrawCommandCreateLayer);
		itsClient.RegisterHandler(358, OnReceivedDrawCommandCreateViewport);
		itsClient.RegisterHandler(359, OnReceivedDrawCommandNodeDelete);

		itsClient.RegisterHandler(361, OnReceivedNodeSyncTransform);
		itsClient.RegisterHandler(362, OnReceivedNodeSyncAlpha);
		itsClient.RegisterHandler(363, OnReceivedNodeSyncDepth);
		itsClient.RegisterHandler(364, OnReceivedNodeSyncAnimationSpeed);
		itsClient.RegisterHandler(365, OnReceivedNodeLock);
		itsClient.RegisterHandler(366, OnReceivedNodeLockActive);
		itsClient.RegisterHandler(367, OnReceivedNodeBake);

		itsClient.RegisterHandler(368, OnReceivedTimeSync);
		itsClient.RegisterHandler(369, OnReceivedAnimationTimesSync);
		itsClient.RegisterHandler(370, OnReceivedAnimationPlayPause);
		itsClient.RegisterHandler(371, OnReceivedAnimationOffset);
		itsClient.RegisterHandler(372, OnReceivedAnimationStrength);
		itsClient.RegisterHandler(373, OnReceivedAnimationManualControl);
		itsClient.RegisterHandler(374, OnReceivedBackgroundColor);
		itsClient.RegisterHandler(375, OnReceivedAimTrailCreate);
		itsClient.RegisterHandler(376, OnReceivedAimTrailDestroy);
		itsClient.RegisterHandler(377, OnReceivedAimTrailSetPosition);
		itsClient.RegisterHandler(381, OnReceivedLayerSetPointCount);

		itsClient.RegisterHandler(250, OnReceivedClientList);

		itsClient.RegisterHandler(150, OnReceivedBigDataHeader);
		itsClient.RegisterHandler(151, OnReceivedBigDataChunk);

		itsClient.RegisterHandler(148, OnReceivedMessageReveived);
	}

	/// <summary>
	/// Sends immediately on itsClient, bypassing the handshake sender queue that most send methods
	/// use. The log line is skipped when theLogMessage is null. Nothing here checks GetIsConnected,
	/// so callers must do that first.
	/// </summary>
	public void SendMessage(short theMessageType, TTNetworkMessageBase theMessage, string theLogMessage, string theLogCategory)
	{
		if (theLogMessage != null)
		{
			Log(theLogMessage, theLogCategory);
		}
		itsClient.Send(theMessageType, theMessage);
	}

	/// <summary>
	/// Called after each chunk is stored. It first advances the header's progress, then decodes
	/// only when the stored chunk count equals the header's expected count. With a header expecting
	/// 3 chunks, the first two calls only move progress and the third triggers Decode. The header
	/// for this sender must already be stored, because it is read by direct index before any check.
	/// </summary>
	private void DecodeBigData(int theConnectionID)
	{
		TTNetworkMessageBigDataHeader aHeader = (TTNetworkMessageBigDataHeader)itsReceivedHeaders[theConnectionID];

		aHeader.IncreaseProgress();

		Log("Received C2C_SendBigDataChunk: " + itsReceivedChunks[theConnectionID].Count, "cr");
		if (itsReceivedChunks.ContainsKey(theConnectionID) && itsReceivedChunks[theConnectionID].Count == aHeader.GetChunkCount())
		{
			Decode(theConnectionID);
		}
	}

	/// <summary>
	/// Rebuilds the compressed payload by writing each stored chunk at index × itsChunkSize in
	/// arrival order, so chunks must arrive in the order they were cut. With itsByteCount 2500 and
	/// a chunk size of, say, 1000, chunks land at offsets 0, 1000 and 2000, and the last holds 500
	/// bytes. After decompression the result is routed by itsBigDataType, and the header's
	/// additional data is split on ';' and read by position per type.
	/// </summary>
	private void Decode(int theConnectionID)
	{
		TTNetworkMessageBigDataHeader aHeader = (TTNetworkMessageBigDataHeader)itsReceivedHeaders[theConnectionID];
		string[] aData = aHeader.itsAdditionalData.Split(';');
		// The buffer is sized from the header, not from the chunks, so the sender's itsByteCount
		// must equal the total length of all its chunks.
		byte[] aBytesTotal = new byte[aHeader.itsByteCount];
		int aCountOffset = 0;
		foreach (TTNetworkMessageBigDataChunk k in itsReceivedChunks[theConnectionID])
		{
			k.itsData.CopyTo(aBytesTotal, aCountOffset);
			aCountOffset += TTNetworkMessageBigDataHeader.itsChunkSize;
		}
		byte[] aDecompressedBytes = new byte[0];
		bool succeeded = brotli.decompressBuffer(aBytesTotal, ref aDecompressedBytes, true);
		if (succeeded)
		{
			// The layout matches SendDeckItems. Additional data is
			// itemID;rootCommandID;screenshotLength, and the decompressed bytes are the screenshot
			// followed directly by the deck commands. With 30000 decompressed bytes and a
			// screenshot length of 12000, bytes 0–11999 become the screenshot and the remaining
			// 18000 the deck.
			if (aHeader.itsBigDataType == TTNetworkMessageBigDataHeader.eBigDataType.eDeckItem)
			{
				Debug.Log("Decode deckitem: ");
				string aDeckItemID = aData[0];
				string aRootCommandID = aData[1];
				int aScreenshotByteCount = int.Parse(aData[2]);
				byte[] aScreenshotBytes = new byte[aScreenshotByteCount];
				byte[] aDeckBytes = new byte[aDecompressedBytes.Length - aScreenshotBytes.Length];
				int aDeckByteCount = aDeckBytes.Length;

				Array.Copy(aDecompressedBytes, 0, aScreenshotBytes, 0, aScreenshotByteCount);
				Array.Copy(aDecompressedBytes, aScreenshotByteCount, aDeckBytes, 0, aDeckByteCount);

				itsDeckList.SaveDeckItemFromNetwork(aDeckItemID, aRootCommandID, aScreenshotBytes, aDeckBytes);
				itsNetwork.ShowGuiMessage("Received deckitem over network", false);
			}
			else if (aHeader.itsBigDataType == TTNetworkMessageBigDataHeader.eBigDataType.eAllSceneData)
			{
				// The whole decompressed buffer is a serialized command list, converted and handed
				// to the data store in one call.
				Debug.Log("Decode scene data");
				FileDataConverter aFileDataConverter = new FileDataConverter(aDecompressedBytes);
				List<TTDrawCommandBase> aCommands = TTDrawCommandBase.BytesToCommands(aFileDataConverter);
				itsDataStore.LoadCommandsFromNetwork(aCommands);
			}
			else if (aHeader.itsBigDataType == TTNetworkMessageBigDataHeader.eBigDataType.eDuplicate)
			{
				// Duplicate payloads are ASCII text of alternating old and new GUIDs,
				// "old1;new1;old2;new2", as built by SendNodeDuplicate. The loop pairs index i
				// with i+1, so it expects an even number of entries. The node ID comes from field
				// 0 of the header's additional data.
				Debug.Log("Decode duplicate");
				Guid aNodeID = new Guid(aData[0]);
				string aDictionaryContent = System.Text.Encoding.ASCII.GetString(aDecompressedBytes);
				string[] aGuids = aDictionaryContent.Split(';');
				Dictionary<Guid, Guid> aGuidDictionary = new Dictionary<Guid, Guid>();
				for (int i = 0; i < aGuids.Length; i += 2)
				{
					Guid aOldID = new Guid(aGuids[i]);
					Guid aNewID = new Guid(aGuids[i + 1]);
					// Dictionary.Add throws on a repeated key, so each old GUID may appear only
					// once in the payload.
					aGuidDictionary.Add(aOldID, aNewID);
				}

				if (EventReceivedMessageNodeDuplicate != null)
				{
					EventReceivedMessageNodeDuplicate(aNodeID, aGuidDictionary);
				}
			}
			else if (aHeader.itsBigDataType == TTNetworkMessageBigDataHeader.eBigDataType.eFile)
			{
				// For files the filename is the second ';' field of the additional data; the first
				// field isn't read in this branch.
				Debug.Log("Decode file");
				string aFilename = aData[1];

				itsDataStore.AddFile(aFilename, aDecompressedBytes);
			}
		}
		else
		{
			// On failed decompression nothing is applied, but the cleanup below still runs, so the
			// transfer is dropped rather than kept for a retry.
			DORRATECDebug.LogError("decompression failed! " + aBytesTotal.Length, "brotli");
		}

		// Removing the header and emptying the chunk list resets this sender's state, so its next
		// header starts a fresh count. Without the Clear, the next transfer's count would include
		// the old chunks and could not match its header.
		itsReceivedHeaders.Remove(theConnectionID);
		itsReceivedChunks[theConnectionID].Clear();
	}



	/// <summary>
	/// Valid only after InitClient has stored a client that has a connection.
	/// </summary>
	public int GetConnectionID()
	{
		return itsClient.connection.connectionId;
	}

	/// <summary>
	/// Writes nothing unless TTNetwork logging is enabled. An empty category falls back to the
	/// label "client". The message and the category are each wrapped in the same rich-text color
	/// tag, and the message goes to both Unity's console and DORRATECDebug.
	/// </summary>
	private void Log(string theMessage, string theCategory = "")
	{
		if (itsNetwork.GetEnableLogging())
		{
			string aLogMessage = theCategory;
			if (aLogMessage == string.Empty)
			{
				aLogMessage = String.Format("<color=#00ffffff>{0}</color>", "client");
			}
			else
			{
				aLogMessage = String.Format("<color=#00ffffff>{0}</color>", aLogMessage);
			}
			Debug.Log(String.Format("<color=#00ffffff>{0}</color>", theMessage));
			DORRATECDebug.LogInfo(String.Format("<color=#00ffffff>{0}</color>", theMessage), aLogMessage);
		}
	}

	// ################################
	// network handling
	// ################################

	private void OnReceivedClientConnected(NetworkMessage theNetworkMessage)
	{
		// Channel 0's pending-buffer limit on the local connection is set to 511 whenever any
		// connect announcement arrives, whoever joined.
		itsClient.connection.SetChannelOption(0, ChannelOption.MaxPendingBuffers, 511);
		// The payload is "clientName,networkID,owningNetworkName"; fewer than three
		// comma-separated fields makes the indexing below throw.
		string aClientName_NetworkID_OwningNetworkName = theNetworkMessage.ReadMessage<TTNetworkMessageString>().itsString;
		string[] aStrings = aClientName_NetworkID_OwningNetworkName.Split(',');
		string aClientName = aStrings[0];
		string aNetworkID = aStrings[1];
		string aOwningNetworkName = aStrings[2];

		Debug.LogWarning("aNetworkName: " + aClientName + "/" + aNetworkID);

		// A matching network ID means the announcement concerns this instance. A server also
		// raises the buffer limit on the connection the message came through and shows a
		// new-session message; a client shows the name of the network it connected to. Any other
		// ID is a different participant joining.
		if (TTNetwork.GetNetworkID() == aNetworkID)
		{
			if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eServer)
			{
				theNetworkMessage.conn.SetChannelOption(0, ChannelOption.MaxPendingBuffers, 511);
				itsNetwork.ShowGuiMessage("New session: <color=#" + TTSceneGraphColorManager.itsColorUser + "> " + aClientName + " </color>", false);
			}
			else
			{
				itsNetwork.ShowGuiMessage("Connected to: <color=#" + TTSceneGraphColorManager.itsColorOthers + "> " + aOwningNetworkName + " </color>", true);
			}
		}
		else
		{
			itsNetwork.ShowGuiMessage("<color=#" + TTSceneGraphColorManager.itsColorOthers + "> " + aClientName + " </color> has joined the session.", true);
		}

		Log("Received S2AC_ClientConnected: " + aClientName, "cr");
	}

	private void OnReceivedClientDisconnected(NetworkMessage theNetworkMessage)
	{
		// The payload is "clientName,networkID"; the name is only displayed, and only the network
		// ID is passed to subscribers.
		string aClientName_NetworkID = theNetworkMessage.ReadMessage<TTNetworkMessageString>().itsString;
		string[] aStrings = aClientName_NetworkID.Split(',');
		string aClientName = aStrings[0];
		string aNetworkID = aStrings[1];

		itsNetwork.ShowGuiMessage("Client disconnected: <color=#" + TTSceneGraphColorManager.itsColorOthers + "> " + aClientName + " </color>", false);

		Log("Received S2AC_ClientDisconnected: " + aClientName, "cr");
		if (EventReceivedClientDisconnected != null)
		{
			EventReceivedClientDisconnected(aNetworkID);
		}
	}

	private void OnReceivedDrawCommandAnimationAdd(NetworkMessage theNetworkMessage)
	{
		// Unlike the other draw-command handlers, this one logs even when nobody is subscribed.
		TTDrawCommandAnimationAdd aAnimationAdd = theNetworkMessage.ReadMessage<TTDrawCommandAnimationAdd>();

		Log("Received S2AC_AddDrawCommandAnimationAdd: ", "cr");
		if (EventReceivedDrawCommand != null)
		{
			EventReceivedDrawCommand(aAnimationAdd);
		}
	}

	private void OnReceivedDrawCommandAnimationDelete(NetworkMessage theNetworkMessage)
	{
		// The remaining draw-command handlers share one shape. Each deserializes the concrete
		// command type for its id, then logs and raises EventReceivedDrawCommand only if a
		// subscriber exists. With no subscriber the command is read and dropped.
		TTDrawCommandAnimationDelete aAnimationDelete = theNetworkMessage.ReadMessage<TTDrawCommandAnimationDelete>();
		if (EventReceivedDrawCommand != null)
		{
			Log("Received S2AC_AddDrawCommandAnimationDelete: ", "cr");
			EventReceivedDrawCommand(aAnimationDelete);
		}
	}

	private void OnReceivedDrawCommandIncludeFile(NetworkMessage theNetworkMessage)
	{
		TTDrawCommandIncludeFile aIncludeFile = theNetworkMessage.ReadMessage<TTDrawCommandIncludeFile>();
		if (EventReceivedDrawCommand != null)
		{
			Log("Received S2AC_AddDrawCommandIncludeFile: ", "cr");
			EventReceivedDrawCommand(aIncludeFile);
		}
	}

	private void OnReceivedDrawCommandLineAddPoint(NetworkMessage theNetworkMessage)
	{
		TTDrawCommandLineAddPoint aLineAddPoint = theNetworkMessage.ReadMessage<TTDrawCommandLineAddPoint>();
		if (EventReceivedDrawCommand != null)
		{
			Log("Received S2AC_AddDrawCommandLineAddPoint: ", "cr");
			EventReceivedDrawCommand(aLineAddPoint);
		}
	}

	private void OnReceivedDrawCommandLineFinish(NetworkMessage theNetworkMessage)
	{
		TTDrawCommandLineFinish aLineFinish = theNetworkMessage.ReadMessage<TTDrawCommandLineFinish>();
		if (EventReceivedDrawCommand != null)
		{
			Log("Received S2AC_AddDrawCommandLineFinish: ", "cr");
			EventReceivedDrawCommand(aLineFinish);
		}
	}

	private void OnReceivedDrawCommandLineInit(NetworkMessage theNetworkMessage)
	{
		TTDrawCommandLineInit aLineInit = theNetworkMessage.ReadMessage<TTDrawCommandLineInit>();
		if (EventReceivedDrawCommand != null)
		{
			Log("Received S2AC_AddDrawCommandLineInit: ", "cr");
			EventReceivedDrawCommand(aLineInit);
		}
	}

	private void OnReceivedDrawCommandCreateGroup(NetworkMessage theNetworkMessage)
	{
		// Create-group and create-layer are the only draw commands whose receive log includes the
		// node ID.
		TTDrawCommandNodeCreateGroup aGroup = theNetworkMessage.ReadMessage<TTDrawCommandNodeCreateGroup>();
		if (EventReceivedDrawCommand != null)
		{
			TTDrawCommandNodeCreateGroup aCommand = aGroup;
			Log("Received S2AC_AddDrawCommandNodeCreateGroup: " + aCommand.GetNodeID(), "cr");
			EventReceivedDrawCommand(aCommand);
		}
	}

	private void OnReceivedDrawCommandCreateImage(NetworkMessage theNetworkMessage)
	{
		TTDrawCommandNodeCreateImage aImage = theNetworkMessage.ReadMessage<TTDrawCommandNodeCreateImage>();
		if (EventReceivedDrawCommand != null)
		{
			Log("Received S2AC_AddDrawCommandNodeCreateImage: ", "cr");
			EventReceivedDrawCommand(aImage);
		}
	}

	private void OnReceivedDrawCommandCreateLayer(NetworkMessage theNetworkMessage)
	{
		TTDrawCommandNodeCreateLayer aLayer = theNetworkMessage.ReadMessage<TTDrawCommandNodeCreateLayer>();
		if (EventReceivedDrawCommand != null)
		{
			TTDrawCommandNodeCreateLayer aCommand = aLayer;
			Log("Received S2AC_AddDrawCommandNodeCreateLayer: " + aCommand.GetNodeID(), "cr");
			EventReceivedDrawCommand(aCommand);
		}
	}

	private void OnReceivedDrawCommandCreateViewport(NetworkMessage theNetworkMessage)
	{
		TTDrawCommandNodeCreateViewport aViewport = theNetworkMessage.ReadMessage<TTDrawCommandNodeCreateViewport>();
		if (EventReceivedDrawCommand != null)
		{
			Log("Received S2AC_AddDrawCommandNodeCreateViewport: ", "cr");
			EventReceivedDrawCommand(aViewport);
		}
	}

	private void OnReceivedDrawCommandNodeDelete(NetworkMessage theNetworkMessage)
	{
		TTDrawCommandNodeDelete aNodeDelete = theNetworkMessage.ReadMessage<TTDrawCommandNodeDelete>();
		if (EventReceivedDrawCommand != null)
		{
			Log("Received S2AC_AddDrawCommandNodeDelete: ", "cr");
			EventReceivedDrawCommand(aNodeDelete);
		}
	}

	private void OnReceivedNodeSyncTransform(NetworkMessage theNetworkMessage)
	{
		// The node, animation, aim-trail and layer handlers share one shape. Each reads the
		// message for its id and hands it to its own event if anyone is listening; otherwise the
		// message is discarded without logging.
		TTNetworkMessageNodeSyncTransform aSyncTransform = theNetworkMessage.ReadMessage<TTNetworkMessageNodeSyncTransform>();
		if (EventReceivedMessageNodeSyncTransform != null)
		{
			Log("Received S2AC_NodeSyncTransform", "cr");
			EventReceivedMessageNodeSyncTransform(aSyncTransform);
		}
	}

	private void OnReceivedNodeSyncAlpha(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageNodeSyncAlpha aSyncAlpha = theNetworkMessage.ReadMessage<TTNetworkMessageNodeSyncAlpha>();
		if (EventReceivedMessageNodeSyncAlpha != null)
		{
			Log("Received S2AC_NodeSyncAlpha", "cr");
			EventReceivedMessageNodeSyncAlpha(aSyncAlpha);
		}
	}

	private void OnReceivedNodeSyncDepth(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageNodeSyncDepth aSyncDepth = theNetworkMessage.ReadMessage<TTNetworkMessageNodeSyncDepth>();
		if (EventReceivedMessageNodeSyncDepth != null)
		{
			Log("Received S2AC_NodeSyncDepth", "cr");
			EventReceivedMessageNodeSyncDepth(aSyncDepth);
		}
	}

	private void OnReceivedNodeSyncAnimationSpeed(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageNodeSyncAnimationSpeed aSyncAnimationSpeed = theNetworkMessage.ReadMessage<TTNetworkMessageNodeSyncAnimationSpeed>();
		if (EventReceivedMessageAnimationSpeed != null)
		{
			Log("Received S2AC_NodeSyncAnimationSpeed", "cr");
			EventReceivedMessageAnimationSpeed(aSyncAnimationSpeed);
		}
	}

	private void OnReceivedNodeLock(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageNodeLock aNodeLock = theNetworkMessage.ReadMessage<TTNetworkMessageNodeLock>();
		if (EventReceivedMessageNodeLock != null)
		{
			Log("Received S2AC_NodeLock", "cr");
			EventReceivedMessageNodeLock(aNodeLock);
		}
	}

	private void OnReceivedNodeLockActive(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageNodeLockActive aNodeLockActive = theNetworkMessage.ReadMessage<TTNetworkMessageNodeLockActive>();
		if (EventReceivedMessageNodeLockActive != null)
		{
			Log("Received S2AC_NodeLockActive", "cr");
			EventReceivedMessageNodeLockActive(aNodeLockActive);
		}
	}

	private void OnReceivedNodeBake(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageNodeBake aNodeBake = theNetworkMessage.ReadMessage<TTNetworkMessageNodeBake>();
		if (EventReceivedMessageNodeBake != null)
		{
			Log("Received S2AC_NodeBake", "cr");
			EventReceivedMessageNodeBake(aNodeBake);
		}
	}

	/// <summary>
	/// Time sync and animation time sync skip logging, unlike their neighbouring handlers.
	/// </summary>
	private void OnReceivedTimeSync(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageFloat aTimeSync = theNetworkMessage.ReadMessage<TTNetworkMessageFloat>();
		if (EventReceivedMessageTimeSync != null)
		{
			EventReceivedMessageTimeSync(aTimeSync);
		}
	}

	private void OnReceivedAnimationTimesSync(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageAnimationsSyncTime aAnimationTimesync = theNetworkMessage.ReadMessage<TTNetworkMessageAnimationsSyncTime>();
		if (EventReceivedMessageAnimationsTimeSync != null)
		{
			EventReceivedMessageAnimationsTimeSync(aAnimationTimesync);
		}
	}

	private void OnReceivedAnimationPlayPause(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageAnimationsPlayPause aAnimationPlayPause = theNetworkMessage.ReadMessage<TTNetworkMessageAnimationsPlayPause>();
		if (EventReceivedMessageAnimationsPlayPause != null)
		{
			Log("Received S2AC_AnimationPlayPause", "cr");
			EventReceivedMessageAnimationsPlayPause(aAnimationPlayPause);
		}
	}

	private void OnReceivedAnimationOffset(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageAnimationsOffset aAnimationOffset = theNetworkMessage.ReadMessage<TTNetworkMessageAnimationsOffset>();
		if (EventReceivedMessageAnimationsOffset != null)
		{
			Log("Received S2AC_AnimationOffset", "cr");
			EventReceivedMessageAnimationsOffset(aAnimationOffset);
		}
	}

	private void OnReceivedAnimationStrength(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageLinearAnimationStrength aAnimationStrength = theNetworkMessage.ReadMessage<TTNetworkMessageLinearAnimationStrength>();
		if (EventReceivedMessageAnimationStrength != null)
		{
			Log("Received S2AC_AnimationStrengthLinear", "cr");
			EventReceivedMessageAnimationStrength(aAnimationStrength);
		}
	}

	private void OnReceivedAnimationManualControl(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageAnimationsManualControl aAnimationManualControl = theNetworkMessage.ReadMessage<TTNetworkMessageAnimationsManualControl>();
		if (EventReceivedMessageAnimationManualControl != null)
		{
			Log("Received S2AC_AnimationManualControl", "cr");
			EventReceivedMessageAnimationManualControl(aAnimationManualControl);
		}
	}

	private void OnReceivedBackgroundColor(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageColor aColor = theNetworkMessage.ReadMessage<TTNetworkMessageColor>();
		if (EventReceivedMessageBackgroundColor != null)
		{
			Log("Received S2AC_BackgroundColor", "cr");
			EventReceivedMessageBackgroundColor(aColor);
		}
	}

	private void OnReceivedAimTrailCreate(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageAimTrailCreate aAimTrailCreate = theNetworkMessage.ReadMessage<TTNetworkMessageAimTrailCreate>();
		if (EventReceivedMessageAimTrailCreate != null)
		{
			Log("Received S2AC_AimTrailCreate", "cr");
			EventReceivedMessageAimTrailCreate(aAimTrailCreate);
		}
	}

	private void OnReceivedAimTrailDestroy(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageAimTrailDestroy aAimTrailDestroy = theNetworkMessage.ReadMessage<TTNetworkMessageAimTrailDestroy>();
		if (EventReceivedMessageAimTrailDestroy != null)
		{
			Log("Received S2AC_AimTrailDestroy", "cr");
			EventReceivedMessageAimTrailDestroy(aAimTrailDestroy);
		}
	}

	private void OnReceivedAimTrailSetPosition(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageAimTrailSetPosition aAimTrailSetPosition = theNetworkMessage.ReadMessage<TTNetworkMessageAimTrailSetPosition>();
		if (EventReceivedMessageAimTrailSetPosition != null)
		{
			Log("Received S2AC_AimTrailSetPosition", "cr");
			EventReceivedMessageAimTrailSetPosition(aAimTrailSetPosition);
		}
	}

	private void OnReceivedLayerSetPointCount(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageLayerSetPointCount aLayerSetPointCount = theNetworkMessage.ReadMessage<TTNetworkMessageLayerSetPointCount>();
		if (EventReceivedMessageLayerSetPointCount != null)
		{
			Log("Received S2AC_LayerSetPointCount", "cr");
			EventReceivedMessageLayerSetPointCount(aLayerSetPointCount);
		}
	}

	private void OnReceivedClientList(NetworkMessage theNetworkMessage)
	{
		string aClientList = theNetworkMessage.ReadMessage<TTNetworkMessageString>().itsString;
		Log("Received S2C_SendClientList: " + aClientList, "cr");
		if (EventReceivedClientList != null)
		{
			EventReceivedClientList(aClientList);
		}
	}

	/// <summary>
	/// The header is stored under the sender ID carried inside the message, not the UNet connection
	/// it arrived on. For types accepted by GetPrerequisitesForReceiveMessage, a progress GUI
	/// message whose maximum is the chunk count is attached to the header. That gives the
	/// IncreaseProgress calls in DecodeBigData a message to advance.
	/// </summary>
	private void OnReceivedBigDataHeader(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageBigDataHeader aHeader = theNetworkMessage.ReadMessage<TTNetworkMessageBigDataHeader>();
		int aConnectionID = aHeader.itsConnectionIDSender;
		itsReceivedHeaders[aConnectionID] = aHeader;

		Log("Received C2C_SendBigDataHeader: " + aHeader.GetChunkCount(), "cr");

		if (GetPrerequisitesForReceiveMessage(aHeader.itsBigDataType, aHeader.itsChunkCount))
		{
			TTGuiMessage aMessage = new TTGuiMessage();
			aMessage.itsTexture = itsSpriteManager.GetSpriteWlan().texture;
			aMessage.itsProgressBarProgressMax = aHeader.itsChunkCount;
			aMessage.itsMessage = "Receiving content";
			TTGuiMessageSystem.AddMessageStatic(aMessage, false);
			aHeader.SetProgressMessage(aMessage);
		}
	}

	private void OnReceivedBigDataChunk(NetworkMessage theNetworkMessage)
	{
		// Keyed by the sender ID inside the chunk, so chunks relayed from different senders over
		// one connection accumulate in separate lists.
		TTNetworkMessageBigDataChunk aBigDataChunk = theNetworkMessage.ReadMessage<TTNetworkMessageBigDataChunk>();
		int aConnectionID = aBigDataChunk.itsConnectionIDSender;

		if (!itsReceivedChunks.ContainsKey(aConnectionID))
		{
			itsReceivedChunks[aConnectionID] = new List<TTNetworkMessageBase>();
		}
		itsReceivedChunks[aConnectionID].Add(aBigDataChunk);
		DecodeBigData(aConnectionID);
	}

	private void OnReceivedMessageReveived(NetworkMessage theNetworkMessage)
	{
		TTNetworkMessageReceived aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageReceived>();
		if (EventReceivedMessageReceived != null)
		{
			EventReceivedMessageReceived(aMessage);
		}
	}

	public void StopFindingSessions()
	{
		itsNetworkDiscovery.Stop();
	}

	/// <summary>
	/// Discovery is re-initialized on every start before it listens as a client for broadcasts.
	/// </summary>
	public void StartFindingSessions()
	{
		itsNetworkDiscovery.Initialize();
		itsNetworkDiscovery.StartAsClient();
	}

	public Dictionary<string, string> GetFoundSessions()
	{
		return itsNetworkDiscovery.GetBroadcastMessages();
	}

	/// <summary>
	/// Order matters here. The address must be set before StartClient, and InitClient must register
	/// handlers on the returned client before traffic arrives. The network type switches to client
	/// at once, while the connect announcement waits for the manager's connect event.
	/// </summary>
	public void JoinSession(string theAddress)
	{
		Debug.Log("JoinSession: " + theAddress);
		itsNetworkManager.networkAddress = theAddress;
		InitClient(itsNetworkManager.StartClient());
		itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eClient);
		if (EventJoinSession != null)
		{
			EventJoinSession();
		}
	}

	public void ExitSession()
	{
		itsNetworkManager.StopClient();
	}

	/// <summary>
	/// Only prunes timed-out discovery entries; sessions that stop broadcasting are noticed only
	/// when a caller invokes this.
	/// </summary>
	public void UpdateMethod()
	{
		itsNetworkDiscovery.CheckForTimeouts();
	}

	/// <summary>
	/// Once the manager reports a connection, this instance's name and network ID are announced.
	/// </summary>
	private void HandleEventClientConnect()
	{
		SendClientConnect();
	}

	/// <summary>
	/// Any client error shows its code and then leaves the session.
	/// </summary>
	private void HandleEventClientError(int theErrorCode)
	{
		itsNetwork.ShowGuiMessage("Network Error: <color=#" + TTSceneGraphColorManager.itsColorRed + "> " + theErrorCode + " </color>", false);
		ExitSession();
	}

	/// <summary>
	/// The network type is reset before subscribers are notified, so they see the reset state.
	/// </summary>
	private void HandleEventClientStop()
	{
		itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eNone);
		string aNetworkName = itsNetwork.GetNetworkName();
		if (EventReceivedClientDisconnect != null)
		{
			EventReceivedClientDisconnect();
		}
	}

	private void HandleEventBroadcastsChanged()
	{
		if (EventFoundSessionsChanged != null)
		{
			EventFoundSessionsChanged();
		}
	}

	private void HandleEventServerIsNotBroadcastingAnymore(string theServerName)
	{
		itsNetwork.ShowGuiMessage("Server went offline: <color=#" + TTSceneGraphColorManager.itsColorOthers + "> " + theServerName + " </color>", false);
	}

	/// <summary>
	/// False until InitClient has stored a client; after that it reflects the UNet client's
	/// connection state. Most send methods return early on false, so calls made before connecting
	/// are dropped rather than queued.
	/// </summary>
	public bool GetIsConnected()
	{
		if (itsClient == null)
		{
			return false;
		}
		else
		{
			return itsClient.isConnected;
		}
	}

	/// <summary>
	/// Sends "networkName,networkID" under id 48 directly on the client, not through the queue. The
	/// data store is told about the connection only after that send.
	/// </summary>
	public void SendClientConnect()
	{
		if (!GetIsConnected())
		{
			return;
		}
		string aNetworkName = itsNetwork.GetNetworkName();
		string aNetworkID = TTNetwork.GetNetworkID();
		TTNetworkMessageString aMessage = new TTNetworkMessageString();
		aMessage.itsString = aNetworkName + "," + aNetworkID;
		Log("Sent C2S_ClientConnect: " + aMessage.itsString, "cs");
		itsClient.Send(48, aMessage);

		itsDataStore.HandleEventClientConnect();
	}

	/// <summary>
	/// Sends an empty string under id 49, directly on the client.
	/// </summary>
	public void SendRequestConnectedClientIDs()
	{
		if (!GetIsConnected())
		{
			return;
		}
		if (itsClient != null)
		{
			TTNetworkMessageString aMessage = new TTNetworkMessageString();
			aMessage.itsString = string.Empty;
			Log("Sent C2S_RequestClientList" + aMessage, "cs");
			itsClient.Send(49, aMessage);
		}
	}

	/// <summary>
	/// For each selected deck item, the screenshot and the deck command bytes are packed into one
	/// buffer, compressed with brotli and sent to the single connection ID given as text; int.Parse
	/// throws on non-numeric input. The header records the screenshot length so Decode can split
	/// the buffer again. A compression failure returns from the whole method, so later selected
	/// items are not sent.
	/// </summary>
	public void SendDeckItems(string theConnectionID)
	{
		if (!GetIsConnected())
		{
			return;
		}

		List<TTGuiDeckItem> aDeckItems = itsGuiDeckItems.GetDeckItemsSelected();
		foreach (TTGuiDeckItem aDeckItemGui in aDeckItems)
		{
			TTDeckItem aDeckItem = aDeckItemGui.GetDeckItem();

			string aRootCommandID = aDeckItem.itsRootCommandID.ToString();
			byte[] aDeckBytes = itsDeckList.LoadDeckItemCommands(aDeckItem.GetDeck(), aDeckItem);
			byte[] aScreenShotBytes = itsDeckList.LoadScreenshot(aDeckItem.GetDeck(), aDeckItem);

			byte[] aBytesTotal = new byte[aScreenShotBytes.Length + aDeckBytes.Length];
			aScreenShotBytes.CopyTo(aBytesTotal, 0);
			aDeckBytes.CopyTo(aBytesTotal, aScreenShotBytes.Length);

			byte[] aCompressedBytes = new byte[0];
			int[] encodedLength = new int[1];
			bool result = brotli.compressBuffer(aBytesTotal, ref aCompressedBytes, encodedLength, true, 9, 19, 0, 0);
			if (!result)
			{
				DORRATECDebug.LogError("compression failed!", "brotli");
				return;
			}
			else
			{
				DORRATECDebug.LogInfo("compressed array from: " + aBytesTotal.Length + " bytes to " + aCompressedBytes.Length + " bytes", "brotli");
			}

			TTNetworkMessageBigDataHeader aDataHeader = new TTNetworkMessageBigDataHeader();
			aDataHeader.itsConnectionIDTarget = int.Parse(theConnectionID);
			aDataHeader.itsConnectionIDSender = itsClient.connection.connectionId;
			aDataHeader.itsBigDataType = TTNetworkMessageBigDataHeader.eBigDataType.eDeckItem;
			aDataHeader.itsSendToAllTargets = false;

			// Additional data is "itemID;rootCommandID;screenshotLength", the positional layout
			// Decode reads for eDeckItem.
			string aAdditionalData = string.Empty;
			aAdditionalData += aDeckItem.itsID;
			aAdditionalData += ";";
			aAdditionalData += aRootCommandID;
			aAdditionalData += ";";
			aAdditionalData += aScreenShotBytes.Length.ToString();
			aDataHeader.itsAdditionalData = aAdditionalData;

			aDataHeader.itsByteCount = aCompressedBytes.Length;
			// Chunk count rounds up: 2500 compressed bytes with a chunk size of, say, 1000 gives
			// ceil(2.5) = 3 chunks.
			aDataHeader.itsChunkCount = Mathf.CeilToInt(aDataHeader.itsByteCount / (float)TTNetworkMessageBigDataHeader.itsChunkSize);

			// The header is queued before any chunk, because the receiver matches each chunk
			// against a header it has already stored.
			SendBigDataHeader(aDataHeader);

			int aNumberOfChunks = aDataHeader.itsChunkCount;

			for (int i = 0; i < aNumberOfChunks; i++)
			{
				TTNetworkMessageBigDataChunk aChunk = new TTNetworkMessageBigDataChunk();
				aChunk.itsConnectionIDTarget = aDataHeader.itsConnectionIDTarget;
				aChunk.itsConnectionIDSender = itsClient.connection.connectionId;
				int aStartIndex = i * TTNetworkMessageBigDataHeader.itsChunkSize;
				int aByteCount = TTNetworkMessageBigDataHeader.itsChunkSize;
				// Every chunk is full-size except the last, which takes the remainder. With 2500
				// bytes and a size of 1000, the last chunk starts at 2000 and holds 2500 − 2 ×
				// 1000 = 500 bytes.
				if (i == (aNumberOfChunks - 1))
				{
					aByteCount = aCompressedBytes.Length - ((aNumberOfChunks - 1) * TTNetworkMessageBigDataHeader.itsChunkSize);
				}
				aChunk.itsData = new byte[aByteCount];
				Array.Copy(aCompressedBytes, aStartIndex, aChunk.itsData, 0, aByteCount);

				itsNetworkClientHandshakeSender.AddMessage(151, aChunk, "Sent C2C_SendBigDataChunk", "cs", true);
			}
		}
	}

	/// <summary>
	/// General big-data sender. It compresses theBytes and builds a header addressed to
	/// theConnectionID, optionally showing a progress message. It queues the header and then the
	/// chunks with id 79. When this instance is a server with at most one connected client it sends
	/// nothing. theAdditionalData travels unchanged and is read by position in Decode on the other
	/// side.
	/// </summary>
	public void SendBigData(TTNetworkMessageBigDataHeader.eBigDataType theType, int theConnectionID, byte[] theBytes, string theAdditionalData, bool theSendToAllTargets = false, bool theShowMessage = true)
	{
		if (!GetIsConnected())
		{
			return;
		}

		if (!GetSendPrerequisitesForHost())
		{
			return;
		}
		byte[] aCompressedBytes = new byte[0];
		int[] aEncodedLength = new int[1];
		bool aResult = brotli.compressBuffer(theBytes, ref aCompressedBytes, aEncodedLength, true, 9, 19, 0, 0);
		if (!aResult)
		{
			DORRATECDebug.LogError("compression failed!", "brotli");
			return;
		}
		else
		{
			DORRATECDebug.LogInfo("compressed array from: " + theBytes.Length + " bytes to " + aCompressedBytes.Length + " bytes", "brotli");
			Debug.Log("compressed array from: " + theBytes.Length + " bytes to " + aCompressedBytes.Length + " bytes");
		}
		TTNetworkMessageBigDataHeader aDataHeader = new TTNetworkMessageBigDataHeader();
		aDataHeader.itsConnectionIDTarget = theConnectionID;
		aDataHeader.itsConnectionIDSender = itsClient.connection.connectionId;
		aDataHeader.itsByteCount = aCompressedBytes.Length;
		aDataHeader.itsChunkCount = Mathf.CeilToInt(aDataHeader.itsByteCount / (float)TTNetworkMessageBigDataHeader.itsChunkSize);
		Debug.Log("header:" + aDataHeader.itsByteCount + "/" + TTNetworkMessageBigDataHeader.itsChunkSize + "=" + aDataHeader.itsChunkCount);

		aDataHeader.itsSendToAllTargets = theSendToAllTargets;
		// Only types accepted by GetPrerequisitesForSendMessage get a progress bar, and only when
		// theShowMessage is true. The check takes theType directly, so it doesn't depend on the
		// header's type being assigned afterwards.
		if (GetPrerequisitesForSendMessage(theType, aDataHeader.itsChunkCount) && theShowMessage)
		{
			TTGuiMessage aMessage = new TTGuiMessage();
			aMessage.itsTexture = itsSpriteManager.GetSpriteWlan().texture;
			aMessage.itsProgressBarProgressMax = aDataHeader.itsChunkCount;
			aMessage.itsMessage = "Transferring content";
			TTGuiMessageSystem.AddMessageStatic(aMessage, false);
			aDataHeader.SetProgressMessage(aMessage);
		}
		aDataHeader.itsBigDataType = theType;
		aDataHeader.itsAdditionalData = theAdditionalData;
		SendBigDataHeader(aDataHeader);

		int aNumberOfChunks = aDataHeader.itsChunkCount;

		for (int i = 0; i < aNumberOfChunks; i++)
		{
			TTNetworkMessageBigDataChunk aChunk = new TTNetworkMessageBigDataChunk();
			aChunk.itsConnectionIDTarget = aDataHeader.itsConnectionIDTarget;
			aChunk.itsConnectionIDSender = itsClient.connection.connectionId;
			int aStartIndex = i * TTNetworkMessageBigDataHeader.itsChunkSize;
			int aByteCount = TTNetworkMessageBigDataHeader.itsChunkSize;
			if (i == (aNumberOfChunks - 1))
			{
				aByteCount = aCompressedBytes.Length - ((aNumberOfChunks - 1) * TTNetworkMessageBigDataHeader.itsChunkSize);
			}
			aChunk.itsData = new byte[aByteCount];
			Array.Copy(aCompressedBytes, aStartIndex, aChunk.itsData, 0, aByteCount);

			itsNetworkClientHandshakeSender.AddMessage(79, aChunk, "Sent C2S_SendBigDataChunk", "cs", true);
		}
	}

	/// <summary>
	/// Decides whether a receiving progress message is shown. Scene data and deck items always get
	/// one; duplicates and files get one only when they span more than one chunk; any other type
	/// gets none. A 1-chunk file shows nothing, a 2-chunk file shows a bar.
	/// </summary>
	private bool GetPrerequisitesForReceiveMessage(TTNetworkMessageBigDataHeader.eBigDataType theType, int theNumberOfChunks)
	{
		if (theType == TTNetworkMessageBigDataHeader.eBigDataType.eAllSceneData || theType == TTNetworkMessageBigDataHeader.eBigDataType.eDeckItem)
		{
			return true;
		}
		if (theType == TTNetworkMessageBigDataHeader.eBigDataType.eDuplicate && theNumberOfChunks > 1)
		{
			return true;
		}
		if (theType == TTNetworkMessageBigDataHeader.eBigDataType.eFile && theNumberOfChunks > 1)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The same rules as the receive side, except that every case also needs
	/// GetSendPrerequisitesForHost to be true.
	/// </summary>
	private bool GetPrerequisitesForSendMessage(TTNetworkMessageBigDataHeader.eBigDataType theType, int theNumberOfChunks)
	{
		bool aSprRes = GetSendPrerequisitesForHost();
		if (aSprRes)
		{
			if (theType == TTNetworkMessageBigDataHeader.eBigDataType.eAllSceneData || theType == TTNetworkMessageBigDataHeader.eBigDataType.eDeckItem)
			{
				return true;
			}
		}
		if (aSprRes && theType == TTNetworkMessageBigDataHeader.eBigDataType.eDuplicate && theNumberOfChunks > 1)
		{
			return true;
		}
		if (aSprRes && theType == TTNetworkMessageBigDataHeader.eBigDataType.eFile && theNumberOfChunks > 1)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// True unless this instance is a server, in which case it needs more than one connected
	/// client. A server with exactly 1 connected client gets false, so SendBigData sends nothing
	/// and no progress is shown.
	/// </summary>
	public bool GetSendPrerequisitesForHost()
	{
		bool aSprRes = true;
		if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eServer)
		{
			aSprRes = itsServer.GetNumberOfConnectedClients() > 1;
		}
		return aSprRes;
	}

	/// <summary>
	/// The header id depends on itsSendToAllTargets: 78 for all targets, or 150 to address
	/// itsConnectionIDTarget. 150 is also the id InitClient registers for incoming headers.
	/// </summary>
	public void SendBigDataHeader(TTNetworkMessageBigDataHeader theBigDataHeader)
	{
		if (!GetIsConnected())
		{
			return;
		}

		if (theBigDataHeader.itsSendToAllTargets)
		{
			itsNetworkClientHandshakeSender.AddMessage(78, theBigDataHeader, "Sent C2S_SendBigDataHeader to all clients ", "cs", true);
		}
		else
		{
			itsNetworkClientHandshakeSender.AddMessage(150, theBigDataHeader, "Sent C2C_SendBigDataHeader to: " + theBigDataHeader.itsConnectionIDTarget, "cs", true);
		}
	}

	/// <summary>
	/// Unlike the chunk loops above, this sends at once on itsClient instead of queueing. It first
	/// stamps itsSendTime with Time.time; the id is 79 for all clients or 151 for a single target.
	/// </summary>
	public void SendBigDataChunk(TTNetworkMessageBigDataChunk theBigDataChunk, bool theSendToAllClients, string theProgressString)
	{
		if (!GetIsConnected())
		{
			return;
		}

		theBigDataChunk.itsSendTime = Time.time;
		if (theSendToAllClients)
		{
			Log("Sent C2S_SendBigDataChunk: " + theProgressString + " to all clients ", "cs");
			itsClient.Send(79, theBigDataChunk);
		}
		else
		{
			Log("Sent C2C_SendBigDataChunk: " + theProgressString + " to: " + theBigDataChunk.itsConnectionIDTarget, "cs");
			itsClient.Send(151, theBigDataChunk);
		}
	}

	/// <summary>
	/// Dispatches on the exact runtime type, so a subclass of a listed command, or any unlisted
	/// type, matches no branch and nothing is sent. Each id here is 300 below the id InitClient
	/// registers for receiving the same command type, e.g. 55 out and 355 in for create-layer.
	/// </summary>
	public void SendDrawCommand(TTDrawCommandBase theDrawCommand)
	{
		if (!GetIsConnected())
		{
			return;
		}

		if (theDrawCommand.GetType() == typeof(TTDrawCommandAnimationAdd))
		{
			itsNetworkClientHandshakeSender.AddMessage(50, theDrawCommand, "Sent C2S_AddDrawCommandAnimationAdd ", "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandAnimationDelete))
		{
			itsNetworkClientHandshakeSender.AddMessage(51, theDrawCommand, "Sent C2S_AddDrawCommandAnimationDelete ", "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandIncludeFile))
		{
			itsNetworkClientHandshakeSender.AddMessage(60, theDrawCommand, "Sent C2S_AddDrawCommandIncludeFile ", "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandLineAddPoint))
		{
			itsNetworkClientHandshakeSender.AddMessage(52, theDrawCommand, "Sent C2S_AddDrawCommandLineAddPoint ", "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandLineFinish))
		{
			itsNetworkClientHandshakeSender.AddMessage(54, theDrawCommand, "Sent C2S_AddDrawCommandLineFinish ", "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandLineInit))
		{
			itsNetworkClientHandshakeSender.AddMessage(53, theDrawCommand, "Sent C2S_AddDrawCommandLineInit ", "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateGroup))
		{
			itsNetworkClientHandshakeSender.AddMessage(56, theDrawCommand, "Sent C2S_AddDrawCommandNodeCreateGroup: " + theDrawCommand.GetNodeID(), "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateImage))
		{
			itsNetworkClientHandshakeSender.AddMessage(57, theDrawCommand, "Sent C2S_AddDrawCommandNodeCreateImage ", "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateLayer))
		{
			itsNetworkClientHandshakeSender.AddMessage(55, theDrawCommand, "Sent C2S_AddDrawCommandNodeCreateLayer: " + theDrawCommand.GetNodeID(), "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeCreateViewport))
		{
			itsNetworkClientHandshakeSender.AddMessage(58, theDrawCommand, "Sent C2S_AddDrawCommandNodeCreateViewport ", "cs", true);
		}
		else if (theDrawCommand.GetType() == typeof(TTDrawCommandNodeDelete))
		{
			itsNetworkClientHandshakeSender.AddMessage(59, theDrawCommand, "Sent C2S_AddDrawCommandNodeDelete ", "cs", true);
		}
	}

	/// <summary>
	/// Sends local position, all four local rotation quaternion components, and only the x
	/// component of local scale; y and z scale are not carried.
	/// </summary>
	public void SendNodeSyncTransform(TTSceneGraphNode theNode)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageNodeSyncTransform aTransform = new TTNetworkMessageNodeSyncTransform();
		Transform aVisibleTransform = theNode.GetTransform();
		aTransform.itsNodeID = theNode.GetID().ToString();
		aTransform.itsPositionX = aVisibleTransform.localPosition.x;
		aTransform.itsPositionY = aVisibleTransform.localPosition.y;
		aTransform.itsPositionZ = aVisibleTransform.localPosition.z;
		aTransform.itsRotationX = aVisibleTransform.localRotation.x;
		aTransform.itsRotationY = aVisibleTransform.localRotation.y;
		aTransform.itsRotationZ = aVisibleTransform.localRotation.z;
		aTransform.itsRotationW = aVisibleTransform.localRotation.w;
		aTransform.itsScale = aVisibleTransform.localScale.x;
		itsNetworkClientHandshakeSender.AddMessage(61, aTransform, "Sent C2S_NodeSyncTransform ", "cs", true);
	}

	public void SendNodeSyncAlpha(TTSceneGraphNode theNode)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageNodeSyncAlpha aAlpha = new TTNetworkMessageNodeSyncAlpha();
		aAlpha.itsNodeID = theNode.GetID().ToString();
		aAlpha.itsAlpha = theNode.GetAlphaLocal();
		itsNetworkClientHandshakeSender.AddMessage(62, aAlpha, "Sent C2S_NodeSyncAlpha ", "cs", true);
	}

	public void SendNodeSyncDepth(TTSceneGraphNode theNode)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageNodeSyncDepth aDepth = new TTNetworkMessageNodeSyncDepth();
		aDepth.itsNodeID = theNode.GetID().ToString();
		aDepth.itsDepth = theNode.GetDepth();
		itsNetworkClientHandshakeSender.AddMessage(63, aDepth, "Sent C2S_NodeSyncDepth ", "cs", true);
	}

	public void SendNodeSyncAnimationSpeed(TTSceneGraphNode theNode)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageNodeSyncAnimationSpeed aAnimationSpeed = new TTNetworkMessageNodeSyncAnimationSpeed();
		aAnimationSpeed.itsNodeID = theNode.GetID().ToString();
		aAnimationSpeed.itsAnimationSpeed = theNode.GetAnimationSpeedLocal();
		itsNetworkClientHandshakeSender.AddMessage(64, aAnimationSpeed, "Sent C2S_NodeSyncAnimationSpeed ", "cs", true);
	}

	/// <summary>
	/// Id 81 here pairs with 381 on the receive side, keeping the same 300 offset as the other
	/// messages.
	/// </summary>
	public void SendLayerSetPointCount(TTSceneGraphLayer theLayer, int thePointCount)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageLayerSetPointCount aMessage = new TTNetworkMessageLayerSetPointCount();
		aMessage.itsNodeID = theLayer.GetID().ToString();
		aMessage.itsPointCount = thePointCount;
		itsNetworkClientHandshakeSender.AddMessage(81, aMessage, "Sent C2S_LayerSetPointCount ", "cs", true);
	}

	/// <summary>
	/// All given nodes go in one message, tagged with this instance's network ID. An empty list
	/// still sends a message, with no IDs in it.
	/// </summary>
	public void SendNodesLock(List<TTSceneGraphNode> theNodes)
	{
		if (!GetIsConnected())
		{
			return;
		}

		List<string> aNodeIDs = new List<string>();
		foreach (TTSceneGraphNode aNode in theNodes)
		{
			aNodeIDs.Add(aNode.GetID().ToString());
		}

		TTNetworkMessageNodeLock aMessage = new TTNetworkMessageNodeLock();
		aMessage.itsNodeIDs = aNodeIDs;
		aMessage.itsNetworkID = TTNetwork.GetNetworkID();

		itsNetworkClientHandshakeSender.AddMessage(65, aMessage, "Sent C2S_NodeLock ", "cs", true);
	}

	/// <summary>
	/// Same packing as SendNodesLock, but a distinct message type sent under id 66.
	/// </summary>
	public void SendNodesLockActive(List<TTSceneGraphNode> theNodes)
	{
		if (!GetIsConnected())
		{
			return;
		}

		List<string> aNodeIDs = new List<string>();
		foreach (TTSceneGraphNode aNode in theNodes)
		{
			aNodeIDs.Add(aNode.GetID().ToString());
		}

		TTNetworkMessageNodeLockActive aMessage = new TTNetworkMessageNodeLockActive();
		aMessage.itsNodeIDs = aNodeIDs;
		aMessage.itsNetworkID = TTNetwork.GetNetworkID();

		itsNetworkClientHandshakeSender.AddMessage(66, aMessage, "Sent C2S_NodeLockActive ", "cs", true);
	}

	public void SendNodeBake(Guid theNodeID, bool theBake)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageNodeBake aMessage = new TTNetworkMessageNodeBake();
		aMessage.itsNodeID = theNodeID.ToString();
		aMessage.itsBake = theBake;
		itsNetworkClientHandshakeSender.AddMessage(67, aMessage, "Sent C2S_NodeBake ", "cs", true);
	}

	/// <summary>
	/// Time sync goes through the queue with category "crs" and false as the last argument, whereas
	/// most sends here pass true.
	/// </summary>
	public void SendTimeSync(float theTime)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageFloat aMessage = new TTNetworkMessageFloat();
		aMessage.itsFloat = theTime;
		itsNetworkClientHandshakeSender.AddMessage(68, aMessage, "Sent C2S_TimeSync ", "crs", false);
	}

	/// <summary>
	/// Collects each animation's current time keyed by its ID string; the dictionary keys of
	/// theAnimations are not sent.
	/// </summary>
	public void SendAnimationsTimeSync(Dictionary<Guid, TTSceneGraphAnimation> theAnimations)
	{
		if (!GetIsConnected())
		{
			return;
		}

		Dictionary<string, float> aAnimationTimes = new Dictionary<string, float>();
		foreach (KeyValuePair<Guid, TTSceneGraphAnimation> aEntry in theAnimations)
		{
			TTSceneGraphAnimation aAnimation = aEntry.Value;
			aAnimationTimes.Add(aAnimation.GetID().ToString(), aAnimation.GetAnimationTimeCurrent());
		}
		TTNetworkMessageAnimationsSyncTime aMessage = new TTNetworkMessageAnimationsSyncTime();
		aMessage.itsAnimationTimes = aAnimationTimes;
		itsNetworkClientHandshakeSender.AddMessage(69, aMessage, "Sent C2S_AnimationTimesSync ", "crs", false);
	}

	/// <summary>
	/// List overload of the same message. Dictionary.Add throws if the list contains the same
	/// animation twice.
	/// </summary>
	public void SendAnimationsTimeSync(List<TTSceneGraphAnimation> theAnimations)
	{
		if (!GetIsConnected())
		{
			return;
		}

		Dictionary<string, float> aAnimationTimes = new Dictionary<string, float>();
		foreach (TTSceneGraphAnimation aAnimation in theAnimations)
		{
			aAnimationTimes.Add(aAnimation.GetID().ToString(), aAnimation.GetAnimationTimeCurrent());
		}
		TTNetworkMessageAnimationsSyncTime aMessage = new TTNetworkMessageAnimationsSyncTime();
		aMessage.itsAnimationTimes = aAnimationTimes;
		itsNetworkClientHandshakeSender.AddMessage(69, aMessage, "Sent C2S_AnimationTimesSync ", "crs", false);
	}

	/// <summary>
	/// Every listed animation node gets the same play value, so the whole group is played or paused
	/// together.
	/// </summary>
	public void SendAnimationPlayPause(List<TTSceneGraphAnimations> theAnimationNodes, bool thePlay)
	{
		if (!GetIsConnected())
		{
			return;
		}

		Dictionary<string, bool> aPlayPauseValues = new Dictionary<string, bool>();
		foreach (TTSceneGraphAnimations aAnimationNode in theAnimationNodes)
		{
			aPlayPauseValues.Add(aAnimationNode.GetID().ToString(), thePlay);
		}
		TTNetworkMessageAnimationsPlayPause aMessage = new TTNetworkMessageAnimationsPlayPause();
		aMessage.itsPlayPauseValues = aPlayPauseValues;
		itsNetworkClientHandshakeSender.AddMessage(70, aMessage, "Sent C2S_AnimationTimesSync ", "cs", true);
	}

	/// <summary>
	/// Offsets are read from each node at call time and keyed by node ID; a node listed twice makes
	/// Dictionary.Add throw.
	/// </summary>
	public void SendAnimationOffset(List<TTSceneGraphAnimations> theAnimationNodes)
	{
		if (!GetIsConnected())
		{
			return;
		}

		Dictionary<string, float> aOffsets = new Dictionary<string, float>();
		foreach (TTSceneGraphAnimations aAnimationNode in theAnimationNodes)
		{
			aOffsets.Add(aAnimationNode.GetID().ToString(), aAnimationNode.GetAnimationOffset());
		}
		TTNetworkMessageAnimationsOffset aMessage = new TTNetworkMessageAnimationsOffset();
		aMessage.itsOffsets = aOffsets;
		itsNetworkClientHandshakeSender.AddMessage(71, aMessage, "Sent C2S_AnimationsOffset ", "cs", true);
	}

	/// <summary>
	/// Goes through SendMessage, so it is sent immediately rather than through the handshake queue.
	/// </summary>
	public void SendLinearAnimationStrength(TTSceneGraphAnimations theAnimationsNode)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageLinearAnimationStrength aMessage = new TTNetworkMessageLinearAnimationStrength();
		aMessage.itsAnimationNodeID = theAnimationsNode.GetID().ToString();
		aMessage.itsStrength = theAnimationsNode.GetLinearAnimationStrength();
		SendMessage(72, aMessage, "Sent C2S_AnimationStrengthLinear ", "cs");
	}

	public void SendAnimationManualControl(List<TTSceneGraphAnimations> theAnimationNodes)
	{
		if (!GetIsConnected())
		{
			return;
		}

		Dictionary<string, bool> aManualControls = new Dictionary<string, bool>();
		foreach (TTSceneGraphAnimations aAnimationNode in theAnimationNodes)
		{
			aManualControls.Add(aAnimationNode.GetID().ToString(), aAnimationNode.GetManualControlEnabled());
		}
		TTNetworkMessageAnimationsManualControl aMessage = new TTNetworkMessageAnimationsManualControl();
		aMessage.itsManualControls = aManualControls;
		itsNetworkClientHandshakeSender.AddMessage(73, aMessage, "Sent C2S_AnimationManualControl ", "cs", true);
	}

	public void SendChangeBackgroundColor(Color theColor)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageColor aMessage = new TTNetworkMessageColor();
		aMessage.SetColor(theColor);
		itsNetworkClientHandshakeSender.AddMessage(74, aMessage, "Sent C2S_BackgroundColor ", "cs", true);
	}

	/// <summary>
	/// Each aim-trail message carries the finger ID together with this instance's network ID.
	/// </summary>
	public void SendAimTrailCreate(int theFingerID)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageAimTrailCreate aMessage = new TTNetworkMessageAimTrailCreate();
		aMessage.itsFingerID = theFingerID;
		aMessage.itsNetworkID = TTNetwork.GetNetworkID();
		itsNetworkClientHandshakeSender.AddMessage(75, aMessage, "Sent C2S_AimTrailCreate ", "cs", true);
	}

	public void SendAimTrailDestroy(int theFingerID)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageAimTrailDestroy aMessage = new TTNetworkMessageAimTrailDestroy();
		aMessage.itsFingerID = theFingerID;
		aMessage.itsNetworkID = TTNetwork.GetNetworkID();
		itsNetworkClientHandshakeSender.AddMessage(76, aMessage, "Sent C2S_AimTrailDestroy ", "cs", true);
	}

	/// <summary>
	/// Brush size is scaled by finger pressure and half the orthographic camera size: brush 0.1,
	/// pressure 0.5 and orthographic size 5 give 0.1 × 0.5 × 5 / 2 = 0.125.
	/// </summary>
	public void SendAimTrailSetPosition(int theFingerID, Vector3 thePosition, Color theColor)
	{
		if (!GetIsConnected())
		{
			return;
		}

		TTNetworkMessageAimTrailSetPosition aMessage = new TTNetworkMessageAimTrailSetPosition();
		aMessage.itsFingerID = theFingerID;
		aMessage.itsNetworkID = TTNetwork.GetNetworkID();
		aMessage.SetPosition(thePosition);
		aMessage.SetColor(theColor);
		aMessage.itsBrushSizeTimesPressure = itsData.GetBrushSize() * itsInputPressure.GetPreassureForFinger(theFingerID) * itsCameraManager.GetOrthographicSize() / 2.0f;
		itsNetworkClientHandshakeSender.AddMessage(77, aMessage, "Sent C2S_AimTrailSetPosition ", "cs", true);
	}

	/// <summary>
	/// Serializes old→new GUID pairs as "old;new;old;new" ASCII text and sends it to all targets as
	/// an eDuplicate big-data payload. The node ID goes in the additional data, where Decode reads
	/// it as field 0. Old [a,b] with new [c,d] becomes "a;c;b;d". theOldGuids must be non-empty,
	/// because removing the trailing ';' needs at least one character, and theNewGuids needs at
	/// least as many entries.
	/// </summary>
	public void SendNodeDuplicate(string theNodeID, List<string> theOldGuids, List<string> theNewGuids)
	{
		if (!GetIsConnected())
		{
			return;
		}

		string aDictionaryContent = string.Empty;
		for (int i = 0; i < theOldGuids.Count; i++)
		{
			aDictionaryContent += theOldGuids[i];
			aDictionaryContent += ";";
			aDictionaryContent += theNewGuids[i];
			aDictionaryContent += ";";
		}
		aDictionaryContent = aDictionaryContent.Remove(aDictionaryContent.Length - 1);
		byte[] aContentBytes = System.Text.Encoding.ASCII.GetBytes(aDictionaryContent);

		SendBigData(TTNetworkMessageBigDataHeader.eBigDataType.eDuplicate, 99999, aContentBytes, theNodeID, true, true);
	}

	/// <summary>
	/// Affects only messages routed through the handshake sender. Direct sends such as SendMessage,
	/// SendClientConnect and SendBigDataChunk never pass through that queue.
	/// </summary>
	public void ClearQueue()
	{
		itsNetworkClientHandshakeSender.ClearQueue();
	}
}
