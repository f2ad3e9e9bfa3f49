// Stand-in for Unity's UNet NetworkManager: starts and stops the server, the host's own client and remote clients, and raises UNet's virtual callbacks with UNet's base behaviour.
using System;

namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		public string networkAddress = "localhost";
		public int networkPort = DefaultPort();
		public int maxConnections = 4;
		public NetworkClient client;

		public ConnectionConfig connectionConfig { get; } = new ConnectionConfig();

		// setting TAGTOOL_NETWORK_PORT, else UNet's 7777
		private static int DefaultPort()
		{
			int aPort;
			if (int.TryParse(Environment.GetEnvironmentVariable("TAGTOOL_NETWORK_PORT"), out aPort))
			{
				return aPort;
			}
			return 7777;
		}

		#region start and stop
		public NetworkClient StartHost()
		{
			NetworkTransportPump.Hook();
			OnStartHost();
			if (StartServer())
			{
				NetworkClient aClient = new NetworkClient();
				client = aClient;
				RegisterClientMessages(aClient);
				aClient.ConnectLocalServer();
				OnStartClient(aClient);
				return aClient;
			}
			return null;
		}

		public bool StartServer()
		{
			NetworkTransportPump.Hook();
			if (!NetworkServer.Listen(networkPort, maxConnections))
			{
				return false;
			}
			RegisterServerMessages();
			OnStartServer();
			return true;
		}

		public NetworkClient StartClient()
		{
			NetworkTransportPump.Hook();
			NetworkClient aClient = new NetworkClient();
			client = aClient;
			RegisterClientMessages(aClient);
			if (string.IsNullOrEmpty(networkAddress))
			{
				Debug.LogError("Must set the Network Address field in the manager");
				return null;
			}
			aClient.Connect(networkAddress, networkPort);
			OnStartClient(aClient);
			return aClient;
		}

		public void StopHost()
		{
			OnStopHost();
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (!NetworkServer.active)
			{
				return;
			}
			OnStopServer();
			NetworkServer.Shutdown();
		}

		/// <summary>
		/// Unity's StopClient also disconnects the client before Shutdown and destroys the client's
		/// scene objects; this stub only shuts the client down.
		/// </summary>
		public void StopClient()
		{
			OnStopClient();
			if (client != null)
			{
				client.Shutdown();
				client = null;
			}
		}

		public bool IsClientConnected()
		{
			return client != null && client.isConnected;
		}

		private void RegisterServerMessages()
		{
			NetworkServer.RegisterHandler(MsgType.Connect, theMessage => OnServerConnect(theMessage.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, theMessage => OnServerDisconnect(theMessage.conn));
			NetworkServer.RegisterHandler(MsgType.Ready, theMessage => OnServerReady(theMessage.conn));
		}

		private void RegisterClientMessages(NetworkClient theClient)
		{
			theClient.RegisterHandler(MsgType.Connect, theMessage => OnClientConnect(theMessage.conn));
			theClient.RegisterHandler(MsgType.Disconnect, theMessage => OnClientDisconnect(theMessage.conn));
		}
		#endregion

		#region server callbacks
		public virtual void OnServerConnect(NetworkConnection conn)
		{
		}

		/// <summary>
		/// Empty in this stub, while Unity's base destroys the connection's players.
		/// </summary>
		public virtual void OnServerDisconnect(NetworkConnection conn)
		{
		}

		public virtual void OnServerReady(NetworkConnection conn)
		{
			// Unity's base calls NetworkServer.SetClientReady, which also spawns objects for that
			// client; here only the flag is set.
			conn.isReady = true;
		}

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
		}

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
		{
		}

		public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
		}

		public virtual void OnServerError(NetworkConnection conn, int errorCode)
		{
		}

		public virtual void OnServerSceneChanged(string sceneName)
		{
		}
		#endregion

		#region client callbacks
		public virtual void OnClientConnect(NetworkConnection conn)
		{
			// Unity's base also adds a player when autoCreatePlayer is set; this stub only marks
			// the connection ready.
			ClientScene.Ready(conn);
		}

		public virtual void OnClientDisconnect(NetworkConnection conn)
		{
			StopClient();
		}

		public virtual void OnClientError(NetworkConnection conn, int errorCode)
		{
		}

		public virtual void OnClientNotReady(NetworkConnection conn)
		{
		}
		#endregion

		#region start and stop callbacks
		public virtual void OnStartHost()
		{
		}

		public virtual void OnStartServer()
		{
		}

		public virtual void OnStartClient(NetworkClient client)
		{
		}

		public virtual void OnStopServer()
		{
		}

		public virtual void OnStopClient()
		{
		}

		public virtual void OnStopHost()
		{
		}
		#endregion
	}
}
