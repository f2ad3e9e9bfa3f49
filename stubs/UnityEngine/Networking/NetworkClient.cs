// Stand-in for Unity's UNet NetworkClient: a TCP link to a server, or the host's own client (connection 0) inside this process; handlers run on the frame loop.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		private Dictionary<short, NetworkMessageDelegate> itsHandlers = new Dictionary<short, NetworkMessageDelegate>();
		private NetworkConnection itsConnection;
		private bool itsIsConnected;
		private bool itsIsShutdown;
		private static List<NetworkClient> itsAllClients = new List<NetworkClient>();

		public NetworkClient()
		{
			itsAllClients.Add(this);
		}

		public NetworkConnection connection
		{
			get { return itsConnection; }
		}

		public bool isConnected
		{
			get { return itsIsConnected; }
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			itsHandlers[msgType] = handler;
		}

		public bool Send(short msgType, MessageBase msg)
		{
			if (itsConnection == null)
			{
				Debug.LogError("NetworkClient Send with no connection");
				return false;
			}
			if (!itsIsConnected)
			{
				Debug.LogError("NetworkClient Send when not connected to a server");
				return false;
			}
			return itsConnection.Send(msgType, msg);
		}

		#region transport
		// theAddress may be UNet's discovery form "::ffff:a.b.c.d"
		internal void Connect(string theAddress, int thePort)
		{
			string aHost = theAddress;
			if (aHost.StartsWith("::ffff:", StringComparison.OrdinalIgnoreCase))
			{
				aHost = aHost.Substring(7);
			}
			NetworkConnection aConnection = null;
			aConnection = new NetworkConnection(1, theAddress, itsHandlers, () => HandleClosed(aConnection));
			itsConnection = aConnection;

			// The TCP socket is opened on a background thread and its success or failure reaches
			// the handlers only through NetworkTransportPump on the frame loop, whereas Unity's
			// NetworkClient.Connect goes through the UDP-based NetworkTransport.
			Thread aThread = new Thread(() =>
			{
				try
				{
					TcpClient aSocket = new TcpClient();
					aSocket.NoDelay = true;
					aSocket.Connect(aHost, thePort);
					NetworkTransportPump.Enqueue(() => HandleConnected(aConnection, aSocket));
				}
				catch (Exception e)
				{
					Debug.LogWarning("NetworkClient connect to " + aHost + ":" + thePort + " failed: " + e.Message);
					NetworkTransportPump.Enqueue(() => HandleClosed(aConnection));
				}
			});
			aThread.IsBackground = true;
			aThread.Name = "UNet connect " + aHost;
			aThread.Start();
		}

		// the host's own client: connection 0 on both ends; the server learns it at once, this client on the frame loop
		internal void ConnectLocalServer()
		{
			NetworkConnection aServerEnd = NetworkServer.AddLocalConnection();
			NetworkConnection aConnection = null;
			aConnection = new NetworkConnection(0, "localServer", itsHandlers, () => HandleClosed(aConnection));
			NetworkConnection.LinkLocal(aConnection, aServerEnd);
			itsConnection = aConnection;
			itsIsConnected = true;
			aServerEnd.InvokeHandler(MsgType.Connect, null);
			NetworkTransportPump.Enqueue(() =>
			{
				if (!itsIsShutdown && itsConnection == aConnection && !aConnection.IsClosed)
				{
					aConnection.InvokeHandler(MsgType.Connect, null);
				}
			});
		}

		private void HandleConnected(NetworkConnection theConnection, TcpClient theSocket)
		{
			if (itsIsShutdown || itsConnection != theConnection || theConnection.IsClosed)
			{
				theSocket.Close();
				return;
			}
			theConnection.AttachSocket(theSocket);
			itsIsConnected = true;
			theConnection.InvokeHandler(MsgType.Connect, null);
		}

		private void HandleClosed(NetworkConnection theConnection)
		{
			if (itsIsShutdown || itsConnection != theConnection || theConnection.IsClosed)
			{
				return;
			}
			itsIsConnected = false;
			theConnection.Disconnect();
			theConnection.InvokeHandler(MsgType.Disconnect, null);
		}

		internal static void ShutdownAll()
		{
			foreach (NetworkClient aClient in itsAllClients.ToArray())
			{
				aClient.Shutdown();
			}
			itsAllClients.Clear();
		}

		internal void Shutdown()
		{
			itsIsShutdown = true;
			itsIsConnected = false;
			if (itsConnection != null)
			{
				itsConnection.Disconnect();
			}
		}
		#endregion
	}
}
