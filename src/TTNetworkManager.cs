/*
 * Extends Unity's NetworkManager so other code can react to connection lifecycle callbacks through
 * plain System.Action events instead of subclassing it. Each override first runs the base
 * behaviour and then logs, raises its matching event, or both. An event is raised only when a
 * handler is attached. Client connect, client error, client stop, server ready, server disconnect
 * and server stop are forwarded as events. The other overrides only log or add nothing. When a
 * client is not ready, a GUI message is posted using the icon handed in through SetWlanIcon.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TTNetworkManager : NetworkManager 
{
	// cache
	public TTGuiMessageSystem itsGuiMessageSystem;
	/// <summary>
	/// Texture placed in the client-not-ready GUI message; stays null until SetWlanIcon is called.
	/// </summary>
	private Texture2D itsWlanIcon;

	// events
	public System.Action EventClientConnect;
	/// <summary>
	/// Receives the raw error code passed to OnClientError.
	/// </summary>
	public System.Action<int> EventClientError;
	public System.Action EventClientStop;
	public System.Action EventServerStop;
	public System.Action EventServerReady;
	/// <summary>
	/// Receives the connectionId of the connection that dropped from the server.
	/// </summary>
	public System.Action<int> EventServerDisconnect;

	// Use this for initialization
	void Start () 
	{
		// init server connection
		connectionConfig.MaxSentMessageQueueSize =  8192 * 4;

		// Only logs the value; the initial bandwidth itself is left at its configured setting.
		Debug.Log("initial bandwidth: " + connectionConfig.InitialBandwidth);
	}

	public void SetWlanIcon(Texture2D theIcon)
	{
		itsWlanIcon = theIcon;
	}

	public override void OnClientConnect (NetworkConnection conn)
	{
		base.OnClientConnect (conn);
		Debug.Log("OnClientConnect");
		if(EventClientConnect != null)
		{
			EventClientConnect();
		}
	}

	public override void OnClientError (NetworkConnection conn, int errorCode)
	{
		base.OnClientError (conn, errorCode);
		Debug.Log("OnClientError");
		if(EventClientError != null)
		{
			EventClientError(errorCode);
		}
	}

	public override void OnClientDisconnect (NetworkConnection conn)
	{
		base.OnClientDisconnect (conn);
		Debug.Log("OnClientDisconnect");
	}

	/// <summary>
	/// Shows the connection's address in a GUI message; the texture is whatever itsWlanIcon holds
	/// at that moment, so it is null if SetWlanIcon was never called.
	/// </summary>
	public override void OnClientNotReady (NetworkConnection conn)
	{
		base.OnClientNotReady (conn);

		// build gui message
		TTGuiMessage tempMessage = new TTGuiMessage(){itsTexture = itsWlanIcon, itsMessage = "client not ready: " + conn.address};

		// add to gui
		TTGuiMessageSystem.AddMessageStatic(tempMessage, false);
	}

	public override void OnServerAddPlayer (NetworkConnection conn, short playerControllerId)
	{
		base.OnServerAddPlayer (conn, playerControllerId);
		Debug.Log("OnServerAddPlayer");
	}

	public override void OnServerAddPlayer (NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
	{
		base.OnServerAddPlayer (conn, playerControllerId, extraMessageReader);
		Debug.Log("OnServerAddPlayer");
	}

	public override void OnServerConnect (NetworkConnection conn)
	{
		base.OnServerConnect (conn);
		Debug.Log("OnServerConnect");
	}
	
	public override void OnServerDisconnect (NetworkConnection conn)
	{
		base.OnServerDisconnect (conn);
		if(EventServerDisconnect != null)
		{
			EventServerDisconnect(conn.connectionId);
		}
	}

	/// <summary>
	/// Only calls the base handler; unlike OnClientError, no event is raised for server errors.
	/// </summary>
	public override void OnServerError (NetworkConnection conn, int errorCode)
	{
		base.OnServerError (conn, errorCode);
	}
	
	public override void OnServerReady (NetworkConnection conn)
	{
		base.OnServerReady (conn);
		// Raised for each connection that becomes ready, but without saying which connection it
		// was.
		if (EventServerReady!= null)
		{
			EventServerReady();
		}
	}
	
	public override void OnServerRemovePlayer (NetworkConnection conn, PlayerController player)
	{
		base.OnServerRemovePlayer (conn, player);
		Debug.Log("OnServerRemovePlayer");
	}

	public override void OnServerSceneChanged (string sceneName)
	{
		base.OnServerSceneChanged (sceneName);
		Debug.Log("OnServerSceneChanged");
	}
	
	public override void OnStartClient (NetworkClient client)
	{
		base.OnStartClient (client);
		Debug.Log("OnStartClient");
	}

	public override void OnStartHost ()
	{
		base.OnStartHost ();
		Debug.Log("OnStartHost");
	}

	public override void OnStartServer ()
	{
		base.OnStartServer ();
		Debug.Log("OnStartServer");
	}
	
	public override void OnStopClient ()
	{
		base.OnStopClient ();
		Debug.Log("OnStopClient");
		if(EventClientStop != null)
		{
			EventClientStop();
		}
	}
	
	public override void OnStopHost ()
	{
		base.OnStopHost ();
		Debug.Log("OnStopHost");
	}
	
	public override void OnStopServer ()
	{
		base.OnStopServer ();
		Debug.Log("OnStopServer");
		if(EventServerStop != null)
		{
			EventServerStop();
		}
	}
}
