/*
 * Runs the host side of a Unity UNET session: it starts discovery and the host, registers a
 * handler for each client message type once the server is ready, and relays what clients send to
 * the other registered clients. A client counts as registered after it sends a connect message,
 * which creates its name and ID entries and two pairs of outgoing queues; connections without
 * those entries receive no relayed traffic. Each relay goes through SendToAllExcept or SendTo,
 * which queue the message per recipient and then call UpdateMethod. UpdateMethod sends at most one
 * queued message per connection per call, big data before realtime data. Disconnect and
 * server-stop events remove the per-connection state, and a disconnect is announced to the
 * remaining clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using DORRATECInternal;

public class TTNetworkServer : DORRATECObject
{
    /// <summary>
    /// The host's own local client, used in OnServerReceivedClientConnect to tell the host's
    /// connection apart from remote ones.
    /// </summary>
    private TTNetworkClient itsNetworkClient;
    private TTNetwork itsNetwork;
    private TTNetworkManager itsNetworkManager;
    private TTNetworkDiscovery itsNetworkDiscovery;
    /// <summary>
    /// Client display name per connection ID, taken from the first field of the connect message.
    /// Its key set decides whether a connection counts as registered for disconnect handling and
    /// client-list requests.
    /// </summary>
    private Dictionary<int, string> itsNetworkNames = new Dictionary<int, string>();
    /// <summary>
    /// Client ID per connection ID, taken from the second field of the connect message. Its count
    /// is the reported number of connected clients.
    /// </summary>
    private Dictionary<int, string> itsNetworkIDs = new Dictionary<int, string>();

    // extra data messages
    private Dictionary<int, List<MessageBase>> itsBigDataMessages = new Dictionary<int, List<MessageBase>>();
    /// <summary>
    /// Each types list runs in parallel with the messages list under the same key: index i of one
    /// holds the message type for index i of the other, so every add and remove must touch both.
    /// All four queue dictionaries get a connection's key in the same connect call and lose it
    /// together on disconnect.
    /// </summary>
    private Dictionary<int, List<short>> itsBigDataTypes = new Dictionary<int, List<short>>();

    // realtime data messages
    private Dictionary<int, List<MessageBase>> itsRealtimeDataMessages = new Dictionary<int, List<MessageBase>>();
    /// <summary>
    /// A connection's realtime queue is drained only while its big data queue is empty.
    /// </summary>
    private Dictionary<int, List<short>> itsRealtimeDataTypes = new Dictionary<int, List<short>>();

    /// <summary>
    /// Raised with the connection ID when a new client other than the host's own local client
    /// registers.
    /// </summary>
    public Action<int> EventReceivedClientConnect;

    /// <summary>
    /// Looks up sibling components and subscribes to the manager's server events before any session
    /// can start, so ready, disconnect and stop handling is already in place when StartSession
    /// runs.
    /// </summary>
    void Start()
    {
        // TTNetworkClient is fetched through DORRATECAccessor, not from this GameObject's
        // components.
        itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        itsNetwork = GetComponent<TTNetwork>();
        itsNetworkManager = GetComponent<TTNetworkManager>();
        itsNetworkManager.EventServerReady += HandleEventServerReady;
        itsNetworkManager.EventServerDisconnect += HandleEventServerDisconnect;
        itsNetworkManager.EventServerStop += HandleEventServerStop;
        itsNetworkDiscovery = GetComponent<TTNetworkDiscovery>();


        // Only when launched with the start-as-host command-line flag does the session start by
        // itself. The cast expects the argument to come back as a boxed bool.
        if ((bool)TTGlobals.GetCommandLineArg(eCommandLineArgs.eStartAsHost))
        {
            StartCoroutine(StartSessionDelayed());
        }
    }

    IEnumerator StartSessionDelayed()
    {
        // Waits five seconds before the host name is applied and the session starts.
        yield return new WaitForSeconds(5);

        string aHostName = TTGlobals.GetCommandLineArg(eCommandLineArgs.eHostName) as string;
        // A missing or empty host name keeps the current network name. Whichever name applies is
        // appended to every client-connected broadcast by SendClientConnected.
        if (!string.IsNullOrEmpty(aHostName))
        {
            itsNetwork.SetNetworkName(aHostName);
        }

        StartSession();
        yield return null;
    }

    /// <summary>
    /// Handlers are registered only when the manager reports the server ready, so client messages
    /// of these types have no handler here before that point. eC2S types are relayed to other
    /// clients under their matching broadcast types, while the two eC2C big data types go to a
    /// single target client.
    /// </summary>
    void HandleEventServerReady()
    {
        // Connect and client-list requests are answered directly; they are not relayed.
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_ClientConnect, OnServerReceivedClientConnect);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_RequestClientList, OnServerReceivedRequestClientList);

        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_NodeSyncTransform, OnServerReceivedNodeSyncTransform);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_NodeSyncAlpha, OnServerReceivedNodeSyncAlpha);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_NodeSyncDepth, OnServerReceivedNodeSyncDepth);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_NodeSyncAnimationSpeed, OnServerReceivedNodeSyncAnimationSpeed);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_NodeLock, OnServerReceivedNodeLock);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_NodeLockActive, OnServerReceivedNodeLockActive);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_NodeBake, OnServerReceivedNodeBake);

        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_TimeSync, OnServerReceivedTimeSync);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AnimationsTimeSync, OnServerReceivedAnimationTimesSync);

        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AnimationsPlayPause, OnServerReceivedAnimationsPlayPause);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AnimationsOffsets, OnServerReceivedAnimationsOffsets);

        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AnimationStrengthLinear, OnServerReceivedAnimationStrengthLinear);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AnimationManualControl, OnServerReceivedAnimationManualControl);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_BackgroundColor, OnServerReceivedBackgroundColor);

        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AimTrailCreate, OnServerReceivedAimTrailCreate);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AimTrailDestroy, OnServerReceivedAimTrailDestroy);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AimTrailSetPosition, OnServerReceivedAimTrailSetPosition);

        // Big data sent with eC2S types is broadcast to all other registered clients, and each
        // chunk is acknowledged to its sender.
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_SendBigDataHeader, OnServerReceivedBigDataHeader_C2S);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_SendBigDataChunk, OnServerReceivedBigDataChunk_C2S);

        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_LayerSetPointCount, OnServerReceivedLayerSetPointCount);

        // draw commands
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandAnimationAdd, OnServerReceivedAddDrawCommandAnimationAdd);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandAnimationDelete, OnServerReceivedAddDrawCommandAnimationDelete);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandIncludeFile, OnServerReceivedAddDrawCommandIncludeFile);

        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandAddPoint, OnServerReceivedAddDrawCommandAddPoint);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandLineFinish, OnServerReceivedAddDrawCommandLineFinish);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandLineInit, OnServerReceivedAddDrawCommandLineInit);

        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandNodeCreateGroup, OnServerReceivedAddDrawCommandNodeCreateGroup);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandNodeCreateImage, OnServerReceivedAddDrawCommandNodeCreateImage);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandNodeCreateLayer, OnServerReceivedAddDrawCommandNodeCreateLayer);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandNodeCreateViewport, OnServerReceivedAddDrawCommandNodeCreateViewport);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2S_AddDrawCommandNodeDelete, OnServerReceivedAddDrawCommandNodeDelete);

        // big data between clients
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2C_SendBigDataHeader, OnServerReceivedBigDataHeader_C2C);
        NetworkServer.RegisterHandler(TTNetworkMessageType.eC2C_SendBigDataChunk, OnServerReceivedBigDataChunk_C2C);
    }

    /// <summary>
    /// Writes to both the Unity console and the DORRATEC log, and only while logging is enabled on
    /// TTNetwork.
    /// </summary>
    void Log(string theMessage, string theCategory = "")
    {
        string aCategory;
        aCategory = theCategory;

        if (itsNetwork.GetEnableLogging())
        {
            // An empty category becomes "server". Any category is wrapped in the same color tag as
            // the message, so "sr" is logged as "<color=#ffff00ff>sr</color>".
            if (aCategory == string.Empty)
            {
                aCategory = "<color=#ffff00ff>server</color>";
            }
            else
            {
                aCategory = "<color=#ffff00ff>" + aCategory + "</color>";
            }
            Debug.Log("<color=#ffff00ff>" + theMessage + "</color>");
            DORRATECDebug.LogInfo("<color=#ffff00ff>" + theMessage + "</color>", aCategory);
        }
    }

    /// <summary>
    /// Counts registered clients. Once the host's own local client has sent its connect message, it
    /// is included in the count.
    /// </summary>
    public int GetNumberOfConnectedClients()
    {
        return itsNetworkIDs.Count;
    }

    /// <summary>
    /// Runs for any dropped connection but acts only on registered ones. A connection that never
    /// sent a connect message produces no disconnect broadcast.
    /// </summary>
    void HandleEventServerDisconnect(int theConnectionID)
    {
        if (itsNetworkNames.ContainsKey(theConnectionID))
        {
            string aClientName;
            string aClientID;

            aClientName = itsNetworkNames[theConnectionID];
            aClientID = itsNetworkIDs[theConnectionID];

            itsNetworkNames.Remove(theConnectionID);
            itsNetworkIDs.Remove(theConnectionID);

            // The queue entries were added in the same connect call as the names entry, so they
            // exist whenever the names check passed. Any messages still queued for this connection
            // are discarded unsent.
            if (itsBigDataMessages[theConnectionID] != null)
            {
                itsBigDataMessages[theConnectionID].Clear();
                itsBigDataMessages.Remove(theConnectionID);

                itsBigDataTypes[theConnectionID].Clear();
                itsBigDataTypes.Remove(theConnectionID);

                itsRealtimeDataMessages[theConnectionID].Clear();
                itsRealtimeDataMessages.Remove(theConnectionID);

                itsRealtimeDataTypes[theConnectionID].Clear();
                itsRealtimeDataTypes.Remove(theConnectionID);
            }

            // Remaining clients receive "name,id", for example "Tablet,42", in the same order the
            // client used at connect.
            string aMessage = aClientName + "," + aClientID;
            SendClientDisconnected(aMessage);
        }
    }

    /// <summary>
    /// Empties every per-connection table, so a later session starts with no registered clients and
    /// no pending queued messages.
    /// </summary>
    void HandleEventServerStop()
    {
        itsNetworkNames.Clear();
        itsNetworkIDs.Clear();

        foreach (List<MessageBase> aMessageList in itsBigDataMessages.Values)
        {
            aMessageList.Clear();
        }
        itsBigDataMessages.Clear();

        foreach (List<short> aTypeList in itsBigDataTypes.Values)
        {
            aTypeList.Clear();
        }
        itsBigDataTypes.Clear();

        foreach (List<MessageBase> aMessageList in itsRealtimeDataMessages.Values)
        {
            aMessageList.Clear();
        }
        itsRealtimeDataMessages.Clear();

        foreach (List<short> aTypeList in itsRealtimeDataTypes.Values)
        {
            aTypeList.Clear();
        }
        itsRealtimeDataTypes.Clear();

    }

    /// <summary>
    /// Registers a client from a "name,id" string. For "Tablet,42" the name is "Tablet" and the ID
    /// is "42". Fields after the second are ignored here but still go out in the broadcast. A null
    /// string, or one without a comma, is dropped without a reply.
    /// </summary>
    void OnServerReceivedClientConnect(NetworkMessage theNetworkMessage)
    {
        TTNetworkMessageString aStringMessage;

        aStringMessage = theNetworkMessage.ReadMessage<TTNetworkMessageString>();

        if (aStringMessage.itsString == null)
        {
            return;
        }

        string[] aSplit = aStringMessage.itsString.Split(',');

        if (aSplit.Length < 2)
        {
            return;
        }

        string aName;
        string aID;

        aName = aSplit[0];
        aID = aSplit[1];


        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        // raise the number of pending buffers on the default channel
        theNetworkMessage.conn.SetChannelOption(0, ChannelOption.MaxPendingBuffers, 511);

        Log("Received C2S_ClientConnect from " + aConnectionID + ": " + aName, "sr");

        // make sure this is a new client
        if (!itsNetworkNames.ContainsKey(aConnectionID))
        {
            // A repeated connect from an already registered connection skips this block. This
            // gives each connection exactly one set of queues and keeps the Add calls from meeting
            // an existing key.
            itsNetworkNames.Add(aConnectionID, aName);
            itsNetworkIDs.Add(aConnectionID, aID);

            // create queues
            List<MessageBase> aMessageBigDataList = new List<MessageBase>();
            itsBigDataMessages.Add(aConnectionID, aMessageBigDataList);

            List<short> aTypeBigDataList = new List<short>();
            itsBigDataTypes.Add(aConnectionID, aTypeBigDataList);

            List<MessageBase> aMessageRealtimeList = new List<MessageBase>();
            itsRealtimeDataMessages.Add(aConnectionID, aMessageRealtimeList);

            List<short> aTypeRealtimeList = new List<short>();
            itsRealtimeDataTypes.Add(aConnectionID, aTypeRealtimeList);

            // The broadcast goes out through NetworkServer.SendToAll and bypasses the
            // per-connection queues, so it is not held behind messages already queued for relay.
            SendClientConnected(aStringMessage.itsString);

            // Compares against the local client's connection ID, so the event fires only for
            // remote clients.
            if (itsNetworkClient.GetConnectionID() != aConnectionID)
            {
                if (EventReceivedClientConnect != null)
                {
                    EventReceivedClientConnect(aConnectionID);
                }
            }
        }
    }

    /// <summary>
    /// Answers only registered requesters. SendClientList depends on this, because the names table
    /// then holds at least the requester's own entry.
    /// </summary>
    void OnServerReceivedRequestClientList(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_RequestClientList from" + aConnectionID, "sr");

        if (itsNetworkNames.ContainsKey(aConnectionID))
        {
            SendClientList(aConnectionID);
        }
    }

    /// <summary>
    /// Each relay handler follows the same pattern: read the message as its concrete type, then
    /// queue it for every other registered client under the matching broadcast type. The sender
    /// never receives its own message back.
    /// </summary>
    void OnServerReceivedAddDrawCommandAnimationAdd(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandAnimationAdd from " + aConnectionID, "sr");

        TTDrawCommandAnimationAdd aMessage = theNetworkMessage.ReadMessage<TTDrawCommandAnimationAdd>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandAnimationAdd, aMessage);
    }

    void OnServerReceivedAddDrawCommandAnimationDelete(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandAnimationDelete from " + aConnectionID, "sr");

        TTDrawCommandAnimationDelete aMessage = theNetworkMessage.ReadMessage<TTDrawCommandAnimationDelete>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandAnimationDelete, aMessage);
    }

    void OnServerReceivedAddDrawCommandIncludeFile(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandAnimationIncludeFile from " + aConnectionID, "sr");

        TTDrawCommandIncludeFile aMessage = theNetworkMessage.ReadMessage<TTDrawCommandIncludeFile>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandIncludeFile, aMessage);
    }

    void OnServerReceivedAddDrawCommandAddPoint(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandAddPoint from " + aConnectionID, "sr");

        TTDrawCommandLineAddPoint aMessage = theNetworkMessage.ReadMessage<TTDrawCommandLineAddPoint>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandAddPoint, aMessage);
    }

    void OnServerReceivedAddDrawCommandLineFinish(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandLineFinish from " + aConnectionID, "sr");

        TTDrawCommandLineFinish aMessage = theNetworkMessage.ReadMessage<TTDrawCommandLineFinish>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandLineFinish, aMessage);
    }

    void OnServerReceivedAddDrawCommandLineInit(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandLineInit from " + aConnectionID, "sr");

        TTDrawCommandLineInit aMessage = theNetworkMessage.ReadMessage<TTDrawCommandLineInit>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandLineInit, aMessage);
    }

    void OnServerReceivedAddDrawCommandNodeCreateGroup(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandNodeCreateGroup from " + aConnectionID, "sr");

        TTDrawCommandNodeCreateGroup aMessage = theNetworkMessage.ReadMessage<TTDrawCommandNodeCreateGroup>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandNodeCreateGroup, aMessage);
    }

    void OnServerReceivedAddDrawCommandNodeCreateImage(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandNodeCreateImage from " + aConnectionID, "sr");

        TTDrawCommandNodeCreateImage aMessage = theNetworkMessage.ReadMessage<TTDrawCommandNodeCreateImage>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandNodeCreateImage, aMessage);
    }

    void OnServerReceivedAddDrawCommandNodeCreateLayer(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandNodeCreateLayer from " + aConnectionID, "sr");

        TTDrawCommandNodeCreateLayer aMessage = theNetworkMessage.ReadMessage<TTDrawCommandNodeCreateLayer>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandNodeCreateLayer, aMessage);
    }

    void OnServerReceivedAddDrawCommandNodeCreateViewport(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandNodeCreateViewport from " + aConnectionID, "sr");

        TTDrawCommandNodeCreateViewport aMessage = theNetworkMessage.ReadMessage<TTDrawCommandNodeCreateViewport>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandNodeCreateViewport, aMessage);
    }

    void OnServerReceivedAddDrawCommandNodeDelete(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AddDrawCommandNodeDeletefrom " + aConnectionID, "sr");

        TTDrawCommandNodeDelete aMessage = theNetworkMessage.ReadMessage<TTDrawCommandNodeDelete>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAddDrawCommandNodeDelete, aMessage);
    }

    /// <summary>
    /// Node sync, lock and bake messages follow the same relay pattern as the draw commands, so
    /// they reach other clients through the realtime queues.
    /// </summary>
    void OnServerReceivedNodeSyncTransform(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_NodeSyncTransform " + aConnectionID, "sr");

        TTNetworkMessageNodeSyncTransform aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageNodeSyncTransform>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eNodeSyncTransform, aMessage);
    }
    void OnServerReceivedNodeSyncAlpha(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_NodeSyncAlpha " + aConnectionID, "sr");

        TTNetworkMessageNodeSyncAlpha aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageNodeSyncAlpha>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eNodeSyncAlpha, aMessage);
    }
    void OnServerReceivedNodeSyncDepth(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_NodeSyncDepth " + aConnectionID, "sr");

        TTNetworkMessageNodeSyncDepth aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageNodeSyncDepth>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eNodeSyncDepth, aMessage);
    }

    void OnServerReceivedNodeSyncAnimationSpeed(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_NodeSyncAnimationSpeed " + aConnectionID, "sr");

        TTNetworkMessageNodeSyncAnimationSpeed aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageNodeSyncAnimationSpeed>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eNodeSyncAnimationSpeed, aMessage);
    }

    void OnServerReceivedNodeLock(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_NodeLock " + aConnectionID, "sr");

        TTNetworkMessageNodeLock aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageNodeLock>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eNodeLock, aMessage);
    }

    void OnServerReceivedNodeLockActive(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_NodeLockActive " + aConnectionID, "sr");

        TTNetworkMessageNodeLockActive aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageNodeLockActive>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eNodeLockActive, aMessage);
    }

    void OnServerReceivedNodeBake(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_NodeBake " + aConnectionID, "sr");

        TTNetworkMessageNodeBake aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageNodeBake>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eNodeBake, aMessage);
    }

    /// <summary>
    /// The two time sync handlers relay without logging, unlike the other relay handlers.
    /// </summary>
    void OnServerReceivedTimeSync(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        TTNetworkMessageFloat aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageFloat>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eTimeSync, aMessage);
    }

    void OnServerReceivedAnimationTimesSync(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        TTNetworkMessageAnimationsSyncTime aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageAnimationsSyncTime>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAnimationsSyncTime, aMessage);
    }

    void OnServerReceivedAnimationsPlayPause(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AnimationsPlayPause " + aConnectionID, "sr");

        TTNetworkMessageAnimationsPlayPause aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageAnimationsPlayPause>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAnimationsPlayPause, aMessage);
    }

    void OnServerReceivedAnimationsOffsets(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AnimationsOffsets " + aConnectionID, "sr");

        TTNetworkMessageAnimationsOffset aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageAnimationsOffset>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAnimationsOffset, aMessage);
    }

    void OnServerReceivedAnimationStrengthLinear(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AnimationStrengthLinear " + aConnectionID, "sr");

        TTNetworkMessageLinearAnimationStrength aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageLinearAnimationStrength>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eLinearAnimationStrength, aMessage);
    }
    void OnServerReceivedAnimationManualControl(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AnimationManualControl " + aConnectionID, "sr");

        TTNetworkMessageAnimationsManualControl aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageAnimationsManualControl>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAnimationsManualControl, aMessage);
    }
    void OnServerReceivedBackgroundColor(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_BackgroundColor " + aConnectionID, "sr");

        TTNetworkMessageColor aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageColor>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eBackgroundColor, aMessage);
    }

    void OnServerReceivedAimTrailCreate(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AimTrailCreate " + aConnectionID, "sr");

        TTNetworkMessageAimTrailCreate aMessage = theNetworkMessage.ReadMessage< TTNetworkMessageAimTrailCreate>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAimTrailCreate, aMessage);
    }

    void OnServerReceivedAimTrailDestroy(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AimTrailDestroy " + aConnectionID, "sr");

        TTNetworkMessageAimTrailDestroy aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageAimTrailDestroy>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAimTrailDestroy, aMessage);
    }

    void OnServerReceivedAimTrailSetPosition(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_AimTrailSetPosition " + aConnectionID, "sr");

        TTNetworkMessageAimTrailSetPosition aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageAimTrailSetPosition>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eAimTrailSetPosition, aMessage);
    }

    void OnServerReceivedLayerSetPointCount(NetworkMessage theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_LayerSetPointCount " + aConnectionID, "sr");

        TTNetworkMessageLayerSetPointCount aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageLayerSetPointCount>();
        SendToAllExcept(aConnectionID, TTNetworkMessageType.eLayerSetPointCount, aMessage);
    }

    // big data relay to other clients
    void OnServerReceivedBigDataHeader_C2C(NetworkMessage theNetworkMessage)
    {
        // For eC2C the message names its recipient in itsConnectionIDTarget. The sender's
        // connection ID is passed along but is not used on this direct path.
        TTNetworkMessageBigDataHeader aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageBigDataHeader>();

        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2C_SendBigDataHeader from: " + aConnectionID, "sr");

        // forward to target client
        SendBigDataHeader(aMessage, false, aConnectionID);
    }

    // big data relay to other clients
    void OnServerReceivedBigDataHeader_C2S(NetworkMessage theNetworkMessage)
    {
        // An eC2S header goes to every registered client except the sender, through each
        // recipient's big data queue.
        TTNetworkMessageBigDataHeader aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageBigDataHeader>();

        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_SendBigDataHeader from: " + aConnectionID, "sr");

        // forward to all clients
        SendBigDataHeader(aMessage, true, aConnectionID);
    }

    // big data relay to other clients
    void OnServerReceivedBigDataChunk_C2C(NetworkMessage theNetworkMessage)
    {
        TTNetworkMessageBigDataChunk aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageBigDataChunk>();

        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2C_SendBigDataChunk from: " + aConnectionID, "sr");

        // forward to target client
        SendBigDataChunk(aMessage, false, aConnectionID);
    }

    // big data relay to other clients
    void OnServerReceivedBigDataChunk_C2S(NetworkMessage theNetworkMessage)
    {
        // Chunks take the same queue as headers. Each recipient therefore gets headers and chunks
        // in the order the server received them.
        TTNetworkMessageBigDataChunk aMessage = theNetworkMessage.ReadMessage<TTNetworkMessageBigDataChunk>();

        int aConnectionID;
        aConnectionID = theNetworkMessage.conn.connectionId;

        Log("Received C2S_SendBigDataChunk from: " + aConnectionID, "sr");

        // forward to all clients
        SendBigDataChunk(aMessage, true, aConnectionID);

        //  send back a "received" message
        TTNetworkMessageReceived aNetworkMessage = new TTNetworkMessageReceived();
        Log("Sent S2C_MessageReceived to " + aConnectionID, "ss");
        // The acknowledgement goes straight to the sender, outside the queues. The sender can
        // therefore learn the chunk was accepted while that chunk is still queued for other
        // clients.
        NetworkServer.SendToClient(aConnectionID, TTNetworkMessageType.eSendMessageReceived, aNetworkMessage);
    }

    /// <summary>
    /// Starts discovery broadcasting and then the host. The local NetworkClient returned by
    /// StartHost is handed to TTNetworkClient, so the host also acts as a client of its own server.
    /// The network type is marked as host last.
    /// </summary>
    public void StartSession()
    {
        itsNetworkDiscovery.Initialize();
        itsNetworkDiscovery.StartAsServer();

        NetworkClient aNetworkClient;
        aNetworkClient = itsNetworkManager.StartHost();

        TTNetworkClient aTTNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        aTTNetworkClient.InitClient(aNetworkClient);

        itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eHost);
    }

    /// <summary>
    /// Only the names table is cleared here. IDs and queues are emptied by HandleEventServerStop.
    /// </summary>
    public void StopSession()
    {
        itsNetworkDiscovery.StopBroadcast();
        itsNetworkManager.StopHost();
        itsNetworkNames.Clear();
        itsNetwork.SetNetworkType(TTNetwork.eNetworkType.eNone);
    }

    /// <summary>
    /// Appends the host's network name to the client's "name,id" string, so "Tablet,42" goes out as
    /// "Tablet,42," followed by the host name.
    /// </summary>
    public void SendClientConnected(string theNetworkID)
    {
        TTNetworkMessageString aStringMessage = new TTNetworkMessageString();

        aStringMessage.itsString = theNetworkID + "," + itsNetwork.GetNetworkName();

        Log("Sent S2AC_ClientConnected:" + theNetworkID, "ss");

        // send to all clients
        NetworkServer.SendToAll(TTNetworkMessageType.eS2AC_ClientConnected, aStringMessage);
    }

    /// <summary>
    /// theMessage is the "name,id" pair built in HandleEventServerDisconnect.
    /// </summary>
    public void SendClientDisconnected(string theMessage)
    {
        TTNetworkMessageString aStringMessage = new TTNetworkMessageString();
        aStringMessage.itsString = theMessage;

        Log("Sent S2AC_ClientDisconnected:" + theMessage, "ss");

        // send to all clients
        NetworkServer.SendToAll(TTNetworkMessageType.eS2AC_ClientDisconnected, aStringMessage);
    }

    /// <summary>
    /// Builds "connectionID;name" pairs, each followed by a comma. Names {1:"Host", 3:"Tablet"}
    /// produce "1;Host,3;Tablet,".
    /// </summary>
    public void SendClientList(int theConnectionID)
    {
        TTNetworkMessageString aStringMessage = new TTNetworkMessageString();
        aStringMessage.itsString = string.Empty;

        foreach (KeyValuePair<int, string> entry in itsNetworkNames)
        {
            aStringMessage.itsString += entry.Key;
            aStringMessage.itsString += ";";
            aStringMessage.itsString += entry.Value;
            aStringMessage.itsString += ",";
        }

        // Drops the trailing comma, turning "1;Host,3;Tablet," into "1;Host,3;Tablet". The string
        // must be non-empty here, which the registration check in
        // OnServerReceivedRequestClientList guarantees.
        aStringMessage.itsString = aStringMessage.itsString.Remove(aStringMessage.itsString.Length - 1);

        Log("Sent S2C_SendClientList to" + theConnectionID + ": " + aStringMessage.itsString, "ss");

        // send to client who asked
        NetworkServer.SendToClient(theConnectionID, TTNetworkMessageType.eS2C_SendClientList, aStringMessage);
    }

    /// <summary>
    /// theConnectionID is the sender and is used only to exclude it when broadcasting. The direct
    /// path uses the target stored in the message.
    /// </summary>
    public void SendBigDataHeader(TTNetworkMessageBigDataHeader theNetworkMessage, bool theSendToAllClients, int theConnectionID)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.itsConnectionIDTarget;

        if (theSendToAllClients)
        {
            SendToAllExcept(theConnectionID, TTNetworkMessageType.eSendBigDataHeader, theNetworkMessage);
        }
        else
        {
            SendTo(aConnectionID, TTNetworkMessageType.eSendBigDataHeader, theNetworkMessage);
        }

    }

    /// <summary>
    /// Same routing as SendBigDataHeader. Because of the chunk message type, it always lands in the
    /// recipients' big data queues.
    /// </summary>
    public void SendBigDataChunk(TTNetworkMessageBigDataChunk theNetworkMessage, bool theSendToAllClients, int theConnectionID)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.itsConnectionIDTarget;

        if (theSendToAllClients)
        {
            SendToAllExcept(theConnectionID, TTNetworkMessageType.eSendBigDataChunk, theNetworkMessage);
        }
        else
        {
            SendTo(aConnectionID, TTNetworkMessageType.eSendBigDataChunk, theNetworkMessage);
        }
    }

    /// <summary>
    /// Sends straight to the message's target without queueing, so it can arrive ahead of relays
    /// still queued for that client.
    /// </summary>
    public void SendMessageReceived(TTNetworkMessageReceived theNetworkMessage)
    {
        int aConnectionID;
        aConnectionID = theNetworkMessage.itsConnectionIDTarget;

        Log("Sent C2C_MessageReceived to " + aConnectionID, "ss");
        NetworkServer.SendToClient(aConnectionID, TTNetworkMessageType.eSendMessageReceived, theNetworkMessage);
    }

    /// <summary>
    /// Queues rather than sends. Each registered connection other than theConnectionID gets the
    /// same message object appended to one queue: the big data queue for header and chunk types,
    /// the realtime queue for all other types. Null slots in NetworkServer.connections and
    /// connections that have not registered are skipped.
    /// </summary>
    private void SendToAllExcept(int theConnectionID, short theType, MessageBase theMessage)
    {
        foreach (NetworkConnection aConnection in NetworkServer.connections)
        {
            if (aConnection != null)
            {
                if (aConnection.connectionId != theConnectionID && itsBigDataMessages.ContainsKey(aConnection.connectionId))
                {
                    if ((theType == TTNetworkMessageType.eSendBigDataHeader) ||
                        (theType == TTNetworkMessageType.eSendBigDataChunk))

                    {
                        itsBigDataMessages[aConnection.connectionId].Add(theMessage);
                        itsBigDataTypes[aConnection.connectionId].Add(theType);
                    }
                    else
                    {
                        itsRealtimeDataMessages[aConnection.connectionId].Add(theMessage);
                        itsRealtimeDataTypes[aConnection.connectionId].Add(theType);
                    }
                    // UpdateMethod runs once per queued recipient, and each run sends at most one
                    // message to every connection. Example: relaying one message to clients B and
                    // C triggers two runs. The first run sends B's queue head, and also C's head
                    // if C already had messages queued. The second run continues from there.
                    UpdateMethod();

                }
            }
        }
    }

    /// <summary>
    /// Queues the same way as SendToAllExcept, but only for the connection whose ID equals
    /// theConnectionID. An unknown or unregistered target receives nothing, and no error is raised.
    /// </summary>
    private void SendTo(int theConnectionID, short theType, MessageBase theMessage)
    {
        foreach (NetworkConnection aConnection in NetworkServer.connections)
        {
            if (aConnection != null)
            {
                if (aConnection.connectionId == theConnectionID && itsBigDataMessages.ContainsKey(aConnection.connectionId))
                {
                    if ((theType == TTNetworkMessageType.eSendBigDataHeader) ||
                        (theType == TTNetworkMessageType.eSendBigDataChunk))

                    {
                        itsBigDataMessages[aConnection.connectionId].Add(theMessage);
                        itsBigDataTypes[aConnection.connectionId].Add(theType);
                    }
                    else
                    {
                        itsRealtimeDataMessages[aConnection.connectionId].Add(theMessage);
                        itsRealtimeDataTypes[aConnection.connectionId].Add(theType);
                    }
                    UpdateMethod();

                }
            }
        }
    }

    // replacement method for Update(). sends network commands from queue, prioritizes big data / big messages
    public void UpdateMethod()
    {

        // Within this class it is called only after a message is queued, so queues drain one
        // message per connection per call. A connection with a non-empty big data queue gets no
        // realtime message until that queue is empty. Example: a connection holding two chunks and
        // then one transform sync receives chunk, chunk, then the sync over three calls.
        foreach (int aConnectionId in itsBigDataMessages.Keys)
        {

            List<MessageBase> aMessageBigDataList = itsBigDataMessages[aConnectionId];
            List<short> aTypeBigDataList = itsBigDataTypes[aConnectionId];

            if (aMessageBigDataList.Count != 0)
            {
                // Sends the head, then removes index 0 from both parallel lists so types stay
                // aligned with their messages.
                NetworkServer.SendToClient(aConnectionId, aTypeBigDataList[0], aMessageBigDataList[0]);
                aTypeBigDataList.RemoveAt(0);
                aMessageBigDataList.RemoveAt(0);
            }
            else
            {
                List<MessageBase> aMessageRealtimeList = itsRealtimeDataMessages[aConnectionId];
                List<short> aTypeRealtimeList = itsRealtimeDataTypes[aConnectionId];

                // Reached only when this connection's big data queue was empty on this call. The
                // realtime head is sent in the same first-in, first-out order.
                if (aMessageRealtimeList.Count != 0)
                {
                    NetworkServer.SendToClient(aConnectionId, aTypeRealtimeList[0], aMessageRealtimeList[0]);
                    aTypeRealtimeList.RemoveAt(0);
                    aMessageRealtimeList.RemoveAt(0);
                }

            }
        }
    }

}
