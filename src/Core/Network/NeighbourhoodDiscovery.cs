namespace DORRATEC.Network
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	/// <summary>
	/// Finds the other hosts on the network by UDP datagrams on one port: every interval each host sends its status message to the address
	/// from the setting TAGTOOL_DISCOVERY_ADDRESS (default 127.0.0.1) and to every host it knows.
	/// All hosts listen on the port with SO_REUSEADDR. Where a unicast datagram reaches only one of them (several instances on one machine),
	/// that one answers the sender and passes the datagram on to the hosts it knows, so that all hear each other.
	/// A datagram is: int token of the instance, the sender's IPv4 address, int port of its own socket, string status (NetworkDataConverter).
	/// Hosts not heard for three intervals disappear. The neighbourhood holds this host too, as its own datagrams would on a broadcast.
	/// </summary>
	public class NeighbourhoodDiscovery
	{
		public class NeighbourhoodDiscoveryEventArgs : EventArgs
		{
		}

		#region EVENTS

		public event Action<object, NeighbourhoodDiscoveryEventArgs> EventNeighbourAppeared;
		public event Action<object, NeighbourhoodDiscoveryEventArgs> EventNeighbourRefreshed;
		public event Action<object, NeighbourhoodDiscoveryEventArgs> EventNeighbourDisappeared;
		public event Action<object, string, Exception> EventError;

		#endregion

		#region FIELDS

		private int itsPort;
		private int itsIntervalMilliseconds;
		private int itsToken = new Random().Next();
		private string itsStatusMessage = string.Empty;
		private IPAddress itsLocalAddress = IPAddress.Any;

		private bool itsIsRunning;
		private Socket itsSocketShared;
		private Socket itsSocketOwn;
		private IPEndPoint itsTarget;
		private ManualResetEvent itsStopSignal;

		private Dictionary<IPAddress, NeighbourhoodHost> itsHosts = new Dictionary<IPAddress, NeighbourhoodHost>();
		private object itsEventLock = new object();

		#endregion

		#region CONSTRUCTORS

		public NeighbourhoodDiscovery(int thePort, int theIntervalSeconds)
		{
			itsPort = thePort;
			itsIntervalMilliseconds = Math.Max(1, theIntervalSeconds) * 1000;
		}

		#endregion

		#region PUBLIC

		/// <summary>
		/// What this host tells the others; a change is sent at once.
		/// </summary>
		public string StatusMessage
		{
			set
			{
				itsStatusMessage = value ?? string.Empty;
				SendStatus();
			}
		}

		/// <summary>
		/// The address the others know this host by (its ConnectionServer's); Any means the address the datagrams come from.
		/// </summary>
		public IPAddress LocalAddress
		{
			set { itsLocalAddress = value; }
		}

		public void Start()
		{
			IPAddress aTarget;
			if (!IPAddress.TryParse(Environment.GetEnvironmentVariable("TAGTOOL_DISCOVERY_ADDRESS"), out aTarget))
			{
				aTarget = IPAddress.Loopback;
			}
			Socket aSocketOwn = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			Socket aSocketShared = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			lock (itsHosts)
			{
				if (itsIsRunning)
				{
					return;
				}
				try
				{
					aSocketOwn.Bind(new IPEndPoint(itsLocalAddress, 0));
					SetReuseAddress(aSocketShared);
				}
				catch (SocketException e)
				{
					aSocketOwn.Close();
					aSocketShared.Close();
					RaiseError("NeighbourhoodDiscovery: could not open a socket", e);
					return;
				}
				itsSocketOwn = aSocketOwn;
				itsTarget = new IPEndPoint(aTarget, itsPort);
				itsStopSignal = new ManualResetEvent(false);
				itsIsRunning = true;
			}
			StartThread(() => ReceiveLoop(aSocketOwn, false), "own");
			// the host that hears the port now answers this one before this one takes the port over
			SendStatus();
			try
			{
				aSocketShared.Bind(new IPEndPoint(IPAddress.Any, itsPort));
			}
			catch (SocketException e)
			{
				aSocketShared.Close();
				Stop();
				RaiseError("NeighbourhoodDiscovery: could not listen on port " + itsPort, e);
				return;
			}
			lock (itsHosts)
			{
				itsSocketShared = aSocketShared;
			}
			StartThread(() => ReceiveLoop(aSocketShared, true), "shared");
			ManualResetEvent aStopSignal = itsStopSignal;
			StartThread(() => IntervalLoop(aStopSignal), "interval");
		}

		public void Stop()
		{
			Socket aSocketOwn;
			Socket aSocketShared;
			lock (itsHosts)
			{
				if (!itsIsRunning)
				{
					return;
				}
				itsIsRunning = false;
				aSocketOwn = itsSocketOwn;
				aSocketShared = itsSocketShared;
				itsSocketOwn = null;
				itsSocketShared = null;
				itsStopSignal.Set();
				itsHosts.Clear();
			}
			aSocketOwn.Close();
			if (aSocketShared != null)
			{
				aSocketShared.Close();
			}
		}

		/// <summary>
		/// Sends this host's status at once, so that the others see it is still there.
		/// </summary>
		public void Refresh()
		{
			SendStatus();
		}

		public IEnumerable<NeighbourhoodHost> GetNeighbourhood()
		{
			List<NeighbourhoodHost> aList = new List<NeighbourhoodHost>();
			lock (itsHosts)
			{
				if (itsIsRunning)
				{
					aList.Add(new NeighbourhoodHost(itsLocalAddress, itsStatusMessage));
					aList.AddRange(itsHosts.Values);
				}
			}
			return aList;
		}

		#endregion

		#region INTERNAL

		/// <summary>
		/// SO_REUSEADDR alone: .NET's ReuseAddress also sets SO_REUSEPORT on Linux, which shares unicast datagrams and lets two listen on one TCP port.
		/// </summary>
		internal static void SetReuseAddress(Socket theSocket)
		{
			if (OperatingSystem.IsLinux())
			{
				theSocket.SetRawSocketOption(1, 2, BitConverter.GetBytes(1));
			}
			else
			{
				theSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			}
		}

		#endregion

		#region PRIVATE

		private void StartThread(ThreadStart theLoop, string theName)
		{
			Thread aThread = new Thread(theLoop);
			aThread.IsBackground = true;
			aThread.Name = "NeighbourhoodDiscovery " + theName + " " + itsPort;
			aThread.Start();
		}

		private static byte[] CreateDatagram(int theToken, IPAddress theAddress, int thePort, string theMessage)
		{
			NetworkDataConverter anNDC = new NetworkDataConverter();
			anNDC.Add(theToken);
			anNDC.Add(theAddress);
			anNDC.Add(thePort);
			anNDC.Add(theMessage);
			return anNDC.GetBytes();
		}

		private void SendStatus()
		{
			Socket aSocket;
			List<IPEndPoint> anEndPoints = new List<IPEndPoint>();
			lock (itsHosts)
			{
				if (!itsIsRunning)
				{
					return;
				}
				aSocket = itsSocketOwn;
				anEndPoints.Add(itsTarget);
				foreach (NeighbourhoodHost aHost in itsHosts.Values)
				{
					anEndPoints.Add(aHost.itsEndPoint);
				}
			}
			byte[] aDatagram = CreateDatagram(itsToken, itsLocalAddress, ((IPEndPoint)aSocket.LocalEndPoint).Port, itsStatusMessage);
			SendTo(aSocket, aDatagram, anEndPoints);
		}

		private void SendTo(Socket theSocket, byte[] theDatagram, List<IPEndPoint> theEndPoints)
		{
			foreach (IPEndPoint anEndPoint in theEndPoints)
			{
				try
				{
					theSocket.SendTo(theDatagram, anEndPoint);
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (SocketException)
				{
					// a host that went away: it disappears when its interval is over
				}
			}
		}

		private void IntervalLoop(ManualResetEvent theStopSignal)
		{
			while (!theStopSignal.WaitOne(itsIntervalMilliseconds))
			{
				SendStatus();
				List<NeighbourhoodHost> aGone = new List<NeighbourhoodHost>();
				lock (itsHosts)
				{
					foreach (NeighbourhoodHost aHost in itsHosts.Values)
					{
						if ((DateTime.UtcNow - aHost.itsLastSeen).TotalMilliseconds > 3 * itsIntervalMilliseconds)
						{
							aGone.Add(aHost);
						}
					}
					foreach (NeighbourhoodHost aHost in aGone)
					{
						itsHosts.Remove(aHost.Remote);
					}
				}
				foreach (NeighbourhoodHost aHost in aGone)
				{
					Raise(EventNeighbourDisappeared);
				}
			}
		}

		private void ReceiveLoop(Socket theSocket, bool theIsShared)
		{
			byte[] aBuffer = new byte[65536];
			while (true)
			{
				EndPoint aFrom = new IPEndPoint(IPAddress.Any, 0);
				int aCount;
				try
				{
					aCount = theSocket.ReceiveFrom(aBuffer, ref aFrom);
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (SocketException e)
				{
					lock (itsHosts)
					{
						if (theSocket != itsSocketOwn && theSocket != itsSocketShared)
						{
							return;
						}
					}
					if (e.SocketErrorCode == SocketError.ConnectionReset)
					{
						continue;
					}
					RaiseError("NeighbourhoodDiscovery: receiving on port " + itsPort + " failed", e);
					return;
				}
				byte[] aDatagram = new byte[aCount];
				Buffer.BlockCopy(aBuffer, 0, aDatagram, 0, aCount);
				HandleDatagram(aDatagram, (IPEndPoint)aFrom, theIsShared);
			}
		}

		private void HandleDatagram(byte[] theDatagram, IPEndPoint theFrom, bool theIsShared)
		{
			int aToken;
			IPAddress aRemote;
			int aPort;
			string aMessage;
			try
			{
				NetworkDataConverter anNDC = new NetworkDataConverter(theDatagram);
				aToken = anNDC.ReadInt();
				aRemote = anNDC.ReadIPAddress4();
				aPort = anNDC.ReadInt();
				aMessage = anNDC.ReadString();
			}
			catch (Exception)
			{
				return; // not one of ours
			}
			if (aToken == itsToken)
			{
				return;
			}
			if (aRemote.Equals(IPAddress.Any))
			{
				aRemote = theFrom.Address.MapToIPv4();
			}
			bool anIsNew = false;
			bool anIsChanged = false;
			NeighbourhoodHost aHost;
			Socket aSocket;
			List<IPEndPoint> anOthers = new List<IPEndPoint>();
			lock (itsHosts)
			{
				if (!itsIsRunning)
				{
					return;
				}
				aSocket = itsSocketOwn;
				if (!itsHosts.TryGetValue(aRemote, out aHost))
				{
					aHost = new NeighbourhoodHost(aRemote, aMessage);
					itsHosts[aRemote] = aHost;
					anIsNew = true;
				}
				else if (aHost.Message != aMessage)
				{
					aHost.Message = aMessage;
					anIsChanged = true;
				}
				aHost.itsEndPoint = new IPEndPoint(aRemote, aPort);
				aHost.itsLastSeen = DateTime.UtcNow;
				if (theIsShared)
				{
					foreach (NeighbourhoodHost anOther in itsHosts.Values)
					{
						if (anOther != aHost)
						{
							anOthers.Add(anOther.itsEndPoint);
						}
					}
				}
			}
			if (anOthers.Count > 0)
			{
				SendTo(aSocket, CreateDatagram(aToken, aRemote, aPort, aMessage), anOthers);
			}
			if (anIsNew)
			{
				SendStatus();
				Raise(EventNeighbourAppeared);
			}
			else if (anIsChanged)
			{
				Raise(EventNeighbourRefreshed);
			}
		}

		// events one at a time, and a failing handler does not end the socket thread
		private void Raise(Action<object, NeighbourhoodDiscoveryEventArgs> theEvent)
		{
			lock (itsEventLock)
			{
				try
				{
					if (theEvent != null)
					{
						theEvent(this, new NeighbourhoodDiscoveryEventArgs());
					}
				}
				catch (Exception e)
				{
					RaiseError("NeighbourhoodDiscovery: an event handler failed", e);
				}
			}
		}

		private void RaiseError(string theError, Exception theException)
		{
			lock (itsEventLock)
			{
				try
				{
					if (EventError != null)
					{
						EventError(this, theError, theException);
					}
					else
					{
						UnityEngine.Debug.LogError(theError + ": " + theException);
					}
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError("NeighbourhoodDiscovery: an error handler failed: " + e);
				}
			}
		}

		#endregion
	}
}
