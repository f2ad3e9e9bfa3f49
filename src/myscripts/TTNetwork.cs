/*
 * Holds this app's network state: the network type, an ID made fresh at each Start, and a display
 * name kept in PlayerPrefs. Start takes the network manager and discovery components from the same
 * GameObject and waits for file IO to finish reading. Only then is the discovery broadcast built,
 * as version, build number and network name joined by semicolons. The broadcast is rebuilt
 * whenever the name changes. Changes to the type and the name are announced through the two public
 * events.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System;

public class TTNetwork : DORRATECObject
{
	public  bool itsEnableLogging;
	
	/// <summary>
	/// Message IDs, grouped by prefix. C2S means client to server, S2C server to client, and C2C
	/// client to client. S2AC entries are each 300 above the C2S entry of the same name, from
	/// ClientConnect at 48 and 348 to LayerSetPointCount at 81 and 381. S2AC has no counterparts
	/// for the big-data or NodeDuplicate messages.
	/// </summary>
	public class NetworkMessageType
	{
		public const short C2S_ClientConnect 			= 48;
		public const short C2S_RequestClientList 		= 49;
		public const short C2S_AddDrawCommandAnimationAdd	= 50;
		public const short C2S_AddDrawCommandAnimationDelete 	= 51;
		public const short C2S_AddDrawCommandLineAddPoint 	= 52;
		public const short C2S_AddDrawCommandLineInit 		= 53;
		public const short C2S_AddDrawCommandLineFinish 	= 54;
		public const short C2S_AddDrawCommandNodeCreateLayer 	= 55;
		public const short C2S_AddDrawCommandNodeCreateGroup 	= 56;
		public const short C2S_AddDrawCommandNodeCreateImage 	= 57;
		public const short C2S_AddDrawCommandNodeCreateViewport	= 58;
		public const short C2S_AddDrawCommandNodeDelete 	= 59;
		public const short C2S_AddDrawCommandIncludeFile 	= 60;
		public const short C2S_NodeSyncTransform 		= 61;
		public const short C2S_NodeSyncAlpha 			= 62;
		public const short C2S_NodeSyncDepth 			= 63;
		public const short C2S_NodeSyncAnimationSpeed 		= 64;
		public const short C2S_NodeLock 			= 65;
		public const short C2S_NodeLockActive 			= 66;
		public const short C2S_NodeBake 			= 67;
		public const short C2S_TimeSync 			= 68;
		public const short C2S_AnimationTimesSync 		= 69;
		public const short C2S_AnimationsPlayPause 		= 70;
		public const short C2S_AnimationsOffset 		= 71;
		public const short C2S_AnimationStrengthLinear 		= 72;
		public const short C2S_AnimationManualControl 		= 73;
		public const short C2S_BackgroundColor 			= 74;
		public const short C2S_AimTrailCreate 			= 75;
		public const short C2S_AimTrailDestroy 			= 76;
		public const short C2S_AimTrailSetPosition 		= 77;
		public const short C2S_SendBigDataHeader 		= 78;
		public const short C2S_SendBigDataChunk 		= 79;
		public const short C2S_NodeDuplicate 			= 80;
		public const short C2S_LayerSetPointCount 		= 81; 
		
		public const short S2C_MessageReceived 			= 148;
		
		public const short C2C_SendBigDataHeader 		= 150;
		public const short C2C_SendBigDataChunk 		= 151;
		
		public const short S2C_ReplyClientList 			= 250;
		
	        public const short S2AC_ClientConnected 		= 348; 
		public const short S2AC_ClientDisconnected 		= 349; 
		public const short S2AC_AddDrawCommandAnimationAdd	= 350;
		public const short S2AC_AddDrawCommandAnimationDelete 	= 351;
		public const short S2AC_AddDrawCommandLineAddPoint 	= 352;
		public const short S2AC_AddDrawCommandLineInit 		= 353;
		public const short S2AC_AddDrawCommandLineFinish 	= 354;
		public const short S2AC_AddDrawCommandNodeCreateLayer 	= 355;
		public const short S2AC_AddDrawCommandNodeCreateGroup 	= 356;
		public const short S2AC_AddDrawCommandNodeCreateImage 	= 357;
		public const short S2AC_AddDrawCommandNodeCreateViewport = 358;
		public const short S2AC_AddDrawCommandNodeDelete 	= 359;
		public const short S2AC_AddDrawCommandIncludeFile 	= 360;
		public const short S2AC_NodeSyncTransform 		= 361;
		public const short S2AC_NodeSyncAlpha 			= 362;
		public const short S2AC_NodeSyncDepth 			= 363;
		public const short S2AC_NodeSyncAnimationSpeed 		= 364;
		public const short S2AC_NodeLock 			= 365;
		public const short S2AC_NodeLockActive 			= 366;
		public const short S2AC_NodeBake 			= 367;
		public const short S2AC_TimeSync 			= 368;
		public const short S2AC_AnimationsTimeSync 		= 369;
		public const short S2AC_AnimationPlayPause 		= 370;
		public const short S2AC_AnimationOffset 		= 371;
		public const short S2AC_AnimationStrengthLinear		= 372;
		public const short S2AC_AnimationManualControl 		= 373;
		public const short S2AC_BackgroundColor 		= 374;
		public const short S2AC_AimTrailCreate 			= 375;
		public const short S2AC_AimTrailDestroy 		= 376;
		public const short S2AC_AimTrailSetPosition 		= 377;
		public const short S2AC_LayerSetPointCount 		= 381;
	}
	
	public Action EventNetworkNameChanged;
	public Action<eNetworkType> EventChangedNetworkType;
	
	/// <summary>
	/// eServer and eOffline are aliases with eHost's value, so any check against eHost also matches
	/// them. A new instance starts as eNone.
	/// </summary>
	public enum eNetworkType
	{
		eHost,
		eClient,
		eNone,
		eServer = eHost,
		eOffline = eHost,
	}

	private TTNetworkManager	itsNetworkManager;
	private TTNetworkDiscovery 	itsNetworkDiscovery;
	
	public Texture2D itsWlanIcon;
	public Texture2D itsChainIcon;
	
	private TTFileIO 	itsFileIO;
	
	/// <summary>
	/// Static, so GetNetworkID works without an instance. It is null until Start runs, and each
	/// Start replaces it.
	/// </summary>
	private static string 	itsNetworkID;
	private eNetworkType  	itsNetworkType = eNetworkType.eNone;
	
	public bool GetEnableLogging()
	{
		return itsEnableLogging;
	}
	
	void Start () 
	{
		itsNetworkID 		= System.Guid.NewGuid().ToString();
		itsNetworkManager 	= GetComponent<TTNetworkManager>();
		itsNetworkManager.SetWlanIcon(itsWlanIcon);
		itsNetworkDiscovery 	= GetComponent<TTNetworkDiscovery>();
		
		itsFileIO 		= DORRATECAccessor.GetObject<TTFileIO>();
		// The broadcast data needs version and build numbers from file IO, so it is first built
		// only after all data has been read.
		itsFileIO.EventFinishedReadingAllData += HandleEventReadingAllData;
	}
	 
	void HandleEventReadingAllData()
	{
		RefreshBroadcastData();
	}
	
	/// <summary>
	/// Example payload: version, ";", build number, ";", then the name from GetNetworkName. When
	/// hosting, discovery is stopped and started again as server so the new payload is sent. In
	/// other modes only the stored string changes.
	/// </summary>
	void RefreshBroadcastData()
	{
		string broadcastData = itsFileIO.GetVersion();
		broadcastData += ";";
		broadcastData += itsFileIO.GetBuildNumber();;
		broadcastData += ";";
		broadcastData += GetNetworkName();
		
		itsNetworkDiscovery.broadcastData = broadcastData;
		
		if (GetNetworkType() == eNetworkType.eHost)
		{
			itsNetworkDiscovery.Stop();
			itsNetworkDiscovery.StartAsServer();
		}
	}
	
	static string itsPlayerPrefsNetworkName = "TagtoolNetworkID";
	
	public static string GetNetworkID()
	{
		return itsNetworkID;
	}
	
	public eNetworkType GetNetworkType()
	{
		return itsNetworkType;
	}
	
	/// <summary>
	/// Subscribers are called even when the new type equals the current one.
	/// </summary>
	public void SetNetworkType(eNetworkType theType)
	{
		itsNetworkType = theType;
		
		if (EventChangedNetworkType != null)
		{
			EventChangedNetworkType(itsNetworkType);
		}
	}
	
	/// <summary>
	/// The name is saved before the broadcast is rebuilt, because RefreshBroadcastData reads it
	/// back through GetNetworkName.
	/// </summary>
	public void SetNetworkName(string theNetworkName)
	{
		PlayerPrefs.SetString(itsPlayerPrefsNetworkName, theNetworkName);
		RefreshBroadcastData();
		
		if (EventNetworkNameChanged != null)
		{
			EventNetworkNameChanged();
		}
	}
	
	/// <summary>
	/// Falls back to the device name both when no name was ever saved and when an empty string was
	/// saved. Example: after SetNetworkName(""), this still returns SystemInfo.deviceName.
	/// </summary>
	public string GetNetworkName()
	{
		string defaultName = SystemInfo.deviceName;
			
		string networkName = PlayerPrefs.GetString(itsPlayerPrefsNetworkName, defaultName);
		
		if (networkName == string.Empty)
		{
			networkName = defaultName;
		}
		
		return networkName;
	}
	
	/// <summary>
	/// Uses the chain icon only on request and the wlan icon otherwise. The message is queued with
	/// the GUI message system, not shown directly.
	/// </summary>
	public void ShowGuiMessage(string theMessage, bool theUseChainIcon = false)
	{
		TTGuiMessage message = new TTGuiMessage();
		
		if (theUseChainIcon)
		{
			message.itsTexture = itsChainIcon;
		}
		else
		{
			message.itsTexture = itsWlanIcon;
		}
		
		message.itsMessage 	= theMessage;
		TTGuiMessageSystem.AddMessageStatic(message, false);
	}
	
	public bool GetIsClientConnected()
	{
		return itsNetworkManager.IsClientConnected();
	}
	
	public bool GetIsNetworkDiscoveryRunning()
	{
		return itsNetworkDiscovery.running;
	}
} 
