// Stand-in for Unity's UNet NetworkServer: listens on TCP, keeps the connections (index = connectionId, 0 = the host's own client, gaps are null) and runs handlers on the frame loop.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
	public static class NetworkServer
	{
		private static List<NetworkConnection> itsConnections = new List<NetworkConnection>();
		private static ReadOnlyCollection<NetworkConnection> itsConnectionsReadOnly = itsConnections.AsReadOnly();
		private static Dictionary<short, NetworkMessageDelegate> itsHandlers = new Dictionary<short, NetworkMessageDelegate>();
		private static TcpListener itsListener;
		private static int itsGeneration;
		private static int itsMaxConnections;
		private static bool itsIsActive;

		public static ReadOnlyCollection<NetworkConnection> connections
		{
			get { return itsConnectionsReadOnly; }
		}

		internal static bool active
		{
			get { return itsIsActive; }
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			itsHandlers[msgType] = handler;
		}

		public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
		{
			if (connectionId >= 0 && connectionId < itsConnections.Count && itsConnections[connectionId] != null)
			{
				return itsConnections[connectionId].Send(msgType, msg);
			}
			Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
			return false;
		}

		public static bool SendToAll(short msgType, MessageBase msg)
		{
			bool aResult = true;
			foreach (NetworkConnection aConnection in itsConnections.ToArray())
			{
				if (aConnection != null)
				{
					aResult &= aConnection.Send(msgType, msg);
				}
			}
			return aResult;
		}

		#region transport
		/// <summary>
		/// This listens with a plain TCP listener on every IPv4 address and accepts on a background
		/// thread, whereas Unity's NetworkServer.Listen opens a host through the UDP-based
		/// NetworkTransport.
		/// </summary>
		internal static bool Listen(int thePort, int theMaxConnections)
		{
			TcpListener aListener;
			try
			{
				aListener = new TcpListener(IPAddress.Any, thePort);
				aListener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError("NetworkServer Listen on port " + thePort + " failed: " + e.Message);
				return false;
			}
			itsListener = aListener;
			itsMaxConnections = theMaxConnections;
			itsIsActive = true;
			itsGeneration++;
			if (itsConnections.Count == 0)
			{
				itsConnections.Add(null);
			}
			int aGeneration = itsGeneration;
			Thread aThread = new Thread(() => AcceptLoop(aListener, aGeneration));
			aThread.IsBackground = true;
			aThread.Name = "UNet accept " + thePort;
			aThread.Start();
			return true;
		}

		// socket thread: only accepts and enqueues
		private static void AcceptLoop(TcpListener theListener, int theGeneration)
		{
			try
			{
				while (true)
				{
					TcpClient aSocket = theListener.AcceptTcpClient();
					aSocket.NoDelay = true;
					NetworkTransportPump.Enqueue(() => AddRemoteConnection(aSocket, theGeneration));
				}
			}
			catch (Exception)
			{
			}
		}

		private static void AddRemoteConnection(TcpClient theSocket, int theGeneration)
		{
			int aCount = 0;
			int aFreeID = -1;
			for (int i = 1; i < itsConnections.Count; i++)
			{
				if (itsConnections[i] != null)
				{
					aCount++;
				}
				else if (aFreeID < 0)
				{
					aFreeID = i;
				}
			}
			if (!itsIsActive || theGeneration != itsGeneration || aCount >= itsMaxConnections)
			{
				theSocket.Close();
				return;
			}
			if (aFreeID < 0)
			{
				aFreeID = itsConnections.Count;
				itsConnections.Add(null);
			}

			IPAddress aAddress = ((IPEndPoint)theSocket.Client.RemoteEndPoint).Address;
			if (aAddress.IsIPv4MappedToIPv6)
			{
				aAddress = aAddress.MapToIPv4();
			}
			NetworkConnection aConnection = null;
			aConnection = new NetworkConnection(aFreeID, "::ffff:" + aAddress, itsHandlers, () => RemoveConnection(aConnection));
			itsConnections[aFreeID] = aConnection;
			aConnection.AttachSocket(theSocket);
			aConnection.InvokeHandler(MsgType.Connect, null);
		}

		// the server end of the host's own client: connection 0
		internal static NetworkConnection AddLocalConnection()
		{
			if (itsConnections.Count == 0)
			{
				itsConnections.Add(null);
			}
			NetworkConnection aConnection = null;
			aConnection = new NetworkConnection(0, "localClient", itsHandlers, () => RemoveConnection(aConnection));
			itsConnections[0] = aConnection;
			return aConnection;
		}

		private static void RemoveConnection(NetworkConnection theConnection)
		{
			int aID = theConnection.connectionId;
			if (aID < itsConnections.Count && itsConnections[aID] == theConnection)
			{
				itsConnections[aID] = null;
				theConnection.Disconnect();
				theConnection.InvokeHandler(MsgType.Disconnect, null);
			}
		}

		internal static void Shutdown()
		{
			itsIsActive = false;
			itsGeneration++;
			if (itsListener != null)
			{
				itsListener.Stop();
				itsListener = null;
			}
			foreach (NetworkConnection aConnection in itsConnections.ToArray())
			{
				if (aConnection != null)
				{
					aConnection.Disconnect();
				}
			}
			itsConnections.Clear();
			itsHandlers = new Dictionary<short, NetworkMessageDelegate>();
		}
		#endregion
	}
}
