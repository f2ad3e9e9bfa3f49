// Stand-in for Unity's UNet NetworkDiscovery: a server sends its broadcastData as UDP datagrams to the address in TAGTOOL_DISCOVERY_ADDRESS (default 127.0.0.1, never a broadcast address) every broadcastInterval ms; a client listens on broadcastPort and gets OnReceivedBroadcast on the frame loop.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
	public class NetworkDiscovery : MonoBehaviour
	{
		public int broadcastPort = DefaultPort();
		public int broadcastKey = 2222;
		public int broadcastVersion = 1;
		public int broadcastSubVersion = 1;
		public int broadcastInterval = 1000;

		private string itsBroadcastData = "HELLO";
		private bool itsIsRunning;
		private Socket itsSocket;
		private IPEndPoint itsTarget;
		private long itsNextSendMilliseconds;

		private static List<NetworkDiscovery> itsRunningServers = new List<NetworkDiscovery>();
		private static List<NetworkDiscovery> itsRunning = new List<NetworkDiscovery>();
		private static Stopwatch itsClock = Stopwatch.StartNew();

		public string broadcastData
		{
			get { return itsBroadcastData; }
			set { itsBroadcastData = value; }
		}

		public bool running
		{
			get { return itsIsRunning; }
		}

		// setting TAGTOOL_DISCOVERY_PORT, else UNet's 47777
		private static int DefaultPort()
		{
			int aPort;
			if (int.TryParse(Environment.GetEnvironmentVariable("TAGTOOL_DISCOVERY_PORT"), out aPort))
			{
				return aPort;
			}
			return 47777;
		}

		// setting TAGTOOL_DISCOVERY_ADDRESS, else 127.0.0.1
		private static IPAddress DiscoveryAddress()
		{
			IPAddress aAddress;
			if (IPAddress.TryParse(Environment.GetEnvironmentVariable("TAGTOOL_DISCOVERY_ADDRESS"), out aAddress))
			{
				return aAddress;
			}
			return IPAddress.Loopback;
		}

		// a multicast setting (224.0.0.0/4) on this machine's loopback reaches every listening player, where unicast reaches only one
		private static bool IsMulticast(IPAddress theAddress)
		{
			byte[] aBytes = theAddress.GetAddressBytes();
			return aBytes.Length == 4 && aBytes[0] >= 224 && aBytes[0] <= 239;
		}

		/// <summary>
		/// Only the length check happens here, and the Start methods do not require it first.
		/// Unity's Initialize also sets up its transport host and copies broadcastData into its
		/// send buffer. This stub instead reads broadcastData again for every datagram, so a change
		/// made while running shows up in the next one.
		/// </summary>
		public bool Initialize()
		{
			if (itsBroadcastData.Length >= 1024)
			{
				Debug.LogError("NetworkDiscovery Initialize - data too large. max is 1024");
				return false;
			}
			return true;
		}

		public bool StartAsServer()
		{
			if (itsIsRunning)
			{
				Debug.LogWarning("NetworkDiscovery StartAsServer already started");
				return false;
			}
			NetworkTransportPump.Hook();
			IPAddress aAddress = DiscoveryAddress();
			itsSocket = new Socket(aAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
			if (IsMulticast(aAddress))
			{
				itsSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
			}
			itsTarget = new IPEndPoint(aAddress, broadcastPort);
			itsNextSendMilliseconds = 0;
			itsIsRunning = true;
			itsRunningServers.Add(this);
			return true;
		}

		public bool StartAsClient()
		{
			if (itsIsRunning)
			{
				Debug.LogWarning("NetworkDiscovery StartAsClient already started");
				return false;
			}
			NetworkTransportPump.Hook();
			Socket aSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				aSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				aSocket.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
				IPAddress aAddress = DiscoveryAddress();
				if (IsMulticast(aAddress))
				{
					aSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(aAddress, IPAddress.Loopback));
				}
			}
			catch (SocketException e)
			{
				Debug.LogError("NetworkDiscovery StartAsClient on port " + broadcastPort + " failed: " + e.Message);
				aSocket.Close();
				return false;
			}
			itsSocket = aSocket;
			itsIsRunning = true;
			itsRunning.Add(this);
			Thread aThread = new Thread(() => ReceiveLoop(aSocket));
			aThread.IsBackground = true;
			aThread.Name = "UNet discovery " + broadcastPort;
			aThread.Start();
			return true;
		}

		public void StopBroadcast()
		{
			// Stopping a discovery that is not running returns silently in this stub, whereas
			// Unity logs a message in that case.
			if (!itsIsRunning)
			{
				return;
			}
			itsRunningServers.Remove(this);
			itsRunning.Remove(this);
			itsSocket.Close();
			itsSocket = null;
			itsIsRunning = false;
		}

		internal static void StopAll()
		{
			foreach (NetworkDiscovery aDiscovery in itsRunning.ToArray())
			{
				aDiscovery.StopBroadcast();
			}
			foreach (NetworkDiscovery aDiscovery in itsRunningServers.ToArray())
			{
				aDiscovery.StopBroadcast();
			}
		}

		public virtual void OnReceivedBroadcast(string fromAddress, string data)
		{
		}

		#region transport
		// datagram: int key, int version, int subversion, then the data as UTF-8
		private byte[] BuildDatagram()
		{
			byte[] aData = Encoding.UTF8.GetBytes(itsBroadcastData ?? "");
			byte[] aDatagram = new byte[12 + aData.Length];
			BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(aDatagram, 0, 4), broadcastKey);
			BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(aDatagram, 4, 4), broadcastVersion);
			BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(aDatagram, 8, 4), broadcastSubVersion);
			Buffer.BlockCopy(aData, 0, aDatagram, 12, aData.Length);
			return aDatagram;
		}

		// frame loop: servers whose interval has passed send once
		internal static void SendDueBroadcasts()
		{
			long aNow = itsClock.ElapsedMilliseconds;
			foreach (NetworkDiscovery aDiscovery in itsRunningServers.ToArray())
			{
				if (aNow < aDiscovery.itsNextSendMilliseconds)
				{
					continue;
				}
				aDiscovery.itsNextSendMilliseconds = aNow + Math.Max(1, aDiscovery.broadcastInterval);
				try
				{
					aDiscovery.itsSocket.SendTo(aDiscovery.BuildDatagram(), aDiscovery.itsTarget);
				}
				catch (SocketException e)
				{
					Debug.LogWarning("NetworkDiscovery send to " + aDiscovery.itsTarget + " failed: " + e.Message);
				}
			}
		}

		// socket thread: only receives and enqueues
		private void ReceiveLoop(Socket theSocket)
		{
			byte[] aBuffer = new byte[65536];
			try
			{
				while (true)
				{
					EndPoint aFrom = new IPEndPoint(IPAddress.Any, 0);
					int aLength = theSocket.ReceiveFrom(aBuffer, ref aFrom);
					if (aLength < 12)
					{
						continue;
					}
					int aKey = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(aBuffer, 0, 4));
					int aVersion = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(aBuffer, 4, 4));
					int aSubVersion = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(aBuffer, 8, 4));
					if (aKey != broadcastKey || aVersion != broadcastVersion || aSubVersion != broadcastSubVersion)
					{
						continue;
					}
					string aData = Encoding.UTF8.GetString(aBuffer, 12, aLength - 12);
					IPAddress aAddress = ((IPEndPoint)aFrom).Address;
					if (aAddress.IsIPv4MappedToIPv6)
					{
						aAddress = aAddress.MapToIPv4();
					}
					string aFromAddress = "::ffff:" + aAddress;
					NetworkTransportPump.Enqueue(() =>
					{
						if (itsIsRunning && itsSocket == theSocket)
						{
							OnReceivedBroadcast(aFromAddress, aData);
						}
					});
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion
	}
}
