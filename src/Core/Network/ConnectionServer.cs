/*
 * SendPaket reuses any connection to the address, incoming or outgoing, or else creates an
 * outgoing one, and only queues the bytes; each connection's writer thread connects if needed,
 * starts its reader thread and sends the queue in order. The reader decodes pakets one after
 * another and hands them to Raise, which puts all events under one lock. A failure on either
 * thread closes the whole connection, and the server drops it from its list, reporting a
 * disconnect only when no other connection to that address is left. The constructor already binds,
 * so Start only begins accepting, and a Start after Stop binds the same local address again.
 */
namespace DORRATEC.Network
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using UnityEngine;

	/// <summary>
	/// TCP connections to other hosts on one port: it listens for them and connects to them on demand (one connection per remote address),
	/// sends pakets as their ToBytes and reads them back as a header of GetHeaderSize bytes and a body of GetBodySize bytes.
	/// Events come from the socket threads, one at a time. Connections ended by KillAllConnections or Stop raise no events.
	/// The local address comes from the setting TAGTOOL_SESSION_ADDRESS (default 127.0.0.1). On a loopback address the first one from it
	/// whose port is free is taken, so that several instances on one machine each have an address of their own.
	/// </summary>
	public class ConnectionServer<T> where T : IPaket, new()
	{
		#region EVENTS

		public event Action<object, ConnectionServerPaketEventArgs<T>> EventPaketReceived;
		public event Action<object, IPAddress> EventHostDisconnected;
		public event Action<object, ClientProgressEventArgs> EventReceiveProgress;
		public event Action<object> EventNetworkReset;

		#endregion

		#region FIELDS

		/// <summary>
		/// Outgoing connects that take longer than three seconds fail and close the connection.
		/// </summary>
		private const int itsConnectTimeoutMilliseconds = 3000;
		/// <summary>
		/// A body is read in slices of at most this size, with a progress event after each: a
		/// 200000-byte body gives at least four, the last with Current equal to Total.
		/// </summary>
		private const int itsProgressChunkSize = 65536;
		private const int itsLoopbackAddressesTried = 64;

		private int itsPort;
		private IPAddress itsLocalAddress;
		private Socket itsListener;
		private bool itsIsRunning;
		private List<Connection> itsConnections = new List<Connection>();
		/// <summary>
		/// Separate from the list lock, so a slow event handler does not hold up sending or
		/// accepting.
		/// </summary>
		private object itsEventLock = new object();

		#endregion

		#region CONSTRUCTORS

		public ConnectionServer(int thePort)
		{
			itsPort = thePort;
			// Binding here means a busy port can throw from the constructor, and LocalAddress is
			// known before Start.
			itsListener = CreateListener();
		}

		#endregion

		#region PUBLIC

		/// <summary>
		/// The address this server listens on and connects from: what the other hosts see as its address.
		/// </summary>
		public IPAddress LocalAddress
		{
			get { return itsLocalAddress; }
		}

		public void Start()
		{
			Socket aListener;
			lock (itsConnections)
			{
				if (itsIsRunning)
				{
					return;
				}
				// Only after Stop or a failed accept: the listener is rebuilt on the address
				// chosen before, without searching again.
				if (itsListener == null)
				{
					itsListener = CreateListenerOn(itsLocalAddress);
				}
				aListener = itsListener;
				itsIsRunning = true;
			}
			// The loop gets this exact listener so it can tell later whether it is still the
			// current one.
			Thread aThread = new Thread(() => AcceptLoop(aListener));
			aThread.IsBackground = true;
			aThread.Name = "ConnectionServer accept " + itsLocalAddress + ":" + itsPort;
			aThread.Start();
		}

		public void Stop()
		{
			Socket aListener;
			lock (itsConnections)
			{
				itsIsRunning = false;
				aListener = itsListener;
				itsListener = null;
			}
			if (aListener != null)
			{
				aListener.Close();
			}
			KillAllConnections();
		}

		public void SendPaket(IPAddress theRemote, T thePaket)
		{
			byte[] aData = thePaket.ToBytes();
			IPAddress aRemote = theRemote.IsIPv4MappedToIPv6 ? theRemote.MapToIPv4() : theRemote;
			lock (itsConnections)
			{
				Connection aConnection = itsConnections.Find(aConnectionIter => aConnectionIter.itsRemote.Equals(aRemote));
				if (aConnection == null)
				{
					aConnection = new Connection(this, aRemote);
					itsConnections.Add(aConnection);
					aConnection.Start();
				}
				// The bytes wait in the queue while an outgoing connection is still being made,
				// and go out in the order queued.
				aConnection.Enqueue(aData);
			}
		}

		public void KillAllConnections()
		{
			List<Connection> aConnections;
			lock (itsConnections)
			{
				// Copied and cleared under the lock; each Close then runs outside it and finds
				// nothing left to remove.
				aConnections = new List<Connection>(itsConnections);
				itsConnections.Clear();
			}
			foreach (Connection aConnection in aConnections)
			{
				aConnection.Close(true);
			}
		}

		#endregion

		#region PRIVATE

		// binds and listens on the address from the setting, on a loopback address the first one whose port is free
		private Socket CreateListener()
		{
			IPAddress anAddress;
			if (!IPAddress.TryParse(Environment.GetEnvironmentVariable("TAGTOOL_SESSION_ADDRESS"), out anAddress))
			{
				anAddress = IPAddress.Loopback;
			}
			if (!IPAddress.IsLoopback(anAddress))
			{
				itsLocalAddress = anAddress;
				return CreateListenerOn(anAddress);
			}
			byte[] aBytes = anAddress.GetAddressBytes();
			for (int anIndex = 0; ; anIndex++)
			{
				try
				{
					itsLocalAddress = new IPAddress(aBytes);
					return CreateListenerOn(itsLocalAddress);
				}
				catch (SocketException)
				{
					if (anIndex >= itsLoopbackAddressesTried || aBytes[3] >= 254)
					{
						throw;
					}
					aBytes[3]++;
				}
			}
		}

		private Socket CreateListenerOn(IPAddress theAddress)
		{
			Socket aSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				if (OperatingSystem.IsLinux())
				{
					// On Linux only the address is reused, not the port, so two instances cannot
					// listen on one port.
					NeighbourhoodDiscovery.SetReuseAddress(aSocket);
				}
				aSocket.Bind(new IPEndPoint(theAddress, itsPort));
				aSocket.Listen(16);
			}
			catch (SocketException)
			{
				aSocket.Close();
				throw;
			}
			return aSocket;
		}

		private void AcceptLoop(Socket theListener)
		{
			while (true)
			{
				Socket aSocket;
				try
				{
					// Blocks until a host connects; closing the listener makes it throw, which
					// ends the loop.
					aSocket = theListener.Accept();
				}
				catch (Exception e)
				{
					bool anIsReset;
					lock (itsConnections)
					{
						// Stop clears itsIsRunning and itsListener before closing the socket, so a
						// throw caused by Stop, or by a listener already replaced, ends quietly;
						// only an unexpected failure resets and raises EventNetworkReset.
						anIsReset = itsIsRunning && itsListener == theListener;
						if (anIsReset)
						{
							itsIsRunning = false;
							itsListener = null;
						}
					}
					if (anIsReset)
					{
						Debug.LogError("ConnectionServer: listening on " + itsLocalAddress + ":" + itsPort + " failed: " + e.Message);
						theListener.Close();
						Raise(null, () =>
						{
							if (EventNetworkReset != null)
							{
								EventNetworkReset(this);
							}
						});
					}
					return;
				}
				aSocket.NoDelay = true;
				Connection aConnection = new Connection(this, aSocket);
				lock (itsConnections)
				{
					itsConnections.Add(aConnection);
				}
				// Added before starting, so the connection is in the list before its threads can
				// close and remove it.
				aConnection.Start();
			}
		}

		// events one at a time, none from a connection that was killed, and a failing handler does not end the socket thread
		private void Raise(Connection theConnection, Action theAction)
		{
			lock (itsEventLock)
			{
				// Checked under the event lock: an event already running finishes, but none starts
				// once the connection is marked killed.
				if (theConnection != null && theConnection.itsIsKilled)
				{
					return;
				}
				try
				{
					theAction();
				}
				catch (Exception e)
				{
					Debug.LogError("ConnectionServer: an event handler failed: " + e);
				}
			}
		}

		private void HandleConnectionClosed(Connection theConnection, bool theIsKilled)
		{
			bool anIsLast;
			lock (itsConnections)
			{
				itsConnections.Remove(theConnection);
				anIsLast = !itsConnections.Exists(aConnectionIter => aConnectionIter.itsRemote.Equals(theConnection.itsRemote));
			}
			if (!theIsKilled && anIsLast)
			{
				Raise(theConnection, () =>
				{
					if (EventHostDisconnected != null)
					{
						EventHostDisconnected(this, theConnection.itsRemote);
					}
				});
			}
		}

		#endregion

		#region CONNECTION

		// one TCP connection: a writer thread (which first connects, for an outgoing one) and a reader thread
		private class Connection
		{
			internal readonly IPAddress itsRemote;
			/// <summary>
			/// Volatile because Raise reads it on other threads without taking the connection's
			/// lock.
			/// </summary>
			internal volatile bool itsIsKilled;

			private ConnectionServer<T> itsServer;
			private Socket itsSocket;
			private IPAddress itsLocal;
			private bool itsIsClosed;
			private BlockingCollection<byte[]> itsQueue = new BlockingCollection<byte[]>();

			public Connection(ConnectionServer<T> theServer, Socket theSocket)
			{
				itsServer = theServer;
				itsSocket = theSocket;
				// Mapped to IPv4 so they compare equal to the addresses SendPaket looks up.
				itsRemote = ((IPEndPoint)theSocket.RemoteEndPoint).Address.MapToIPv4();
				itsLocal = ((IPEndPoint)theSocket.LocalEndPoint).Address.MapToIPv4();
			}

			public Connection(ConnectionServer<T> theServer, IPAddress theRemote)
			{
				itsServer = theServer;
				itsRemote = theRemote;
			}

			public void Start()
			{
				Thread aThread = new Thread(WriteLoop);
				aThread.IsBackground = true;
				aThread.Name = "ConnectionServer write " + itsRemote;
				aThread.Start();
			}

			public void Enqueue(byte[] theData)
			{
				try
				{
					itsQueue.Add(theData);
				}
				catch (InvalidOperationException)
				{
					// closed already: the paket is lost like on a broken connection
				}
			}

			public void Close(bool theIsKilled)
			{
				Socket aSocket;
				lock (this)
				{
					// Marked killed even when already closed, so threads still running raise no
					// more events.
					if (theIsKilled)
					{
						itsIsKilled = true;
					}
					if (itsIsClosed)
					{
						return;
					}
					itsIsClosed = true;
					aSocket = itsSocket;
				}
				// Ends the writer's loop once the queue is empty, and closing the socket makes a
				// blocked Receive or Send throw.
				itsQueue.CompleteAdding();
				if (aSocket != null)
				{
					aSocket.Close();
				}
				itsServer.HandleConnectionClosed(this, theIsKilled);
			}

			private void WriteLoop()
			{
				try
				{
					// Only outgoing connections come without a socket; connecting here keeps
					// SendPaket from blocking.
					if (itsSocket == null)
					{
						Socket aSocket = Connect();
						lock (this)
						{
							// Close may have run while connecting; the new socket is then dropped
							// instead of stored.
							if (itsIsClosed)
							{
								aSocket.Close();
								return;
							}
							itsSocket = aSocket;
						}
					}
					Thread aThread = new Thread(ReadLoop);
					aThread.IsBackground = true;
					aThread.Name = "ConnectionServer read " + itsRemote;
					aThread.Start();
					foreach (byte[] aData in itsQueue.GetConsumingEnumerable())
					{
						itsSocket.Send(aData);
					}
				}
				catch (Exception e)
				{
					if (!itsIsClosed)
					{
						Debug.LogWarning("ConnectionServer: sending to " + itsRemote + " failed: " + e.Message);
					}
					Close(false);
				}
			}

			private Socket Connect()
			{
				Socket aSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					if (!itsServer.itsLocalAddress.Equals(IPAddress.Any))
					{
						aSocket.Bind(new IPEndPoint(itsServer.itsLocalAddress, 0));
					}
					if (!aSocket.ConnectAsync(new IPEndPoint(itsRemote, itsServer.itsPort)).Wait(itsConnectTimeoutMilliseconds))
					{
						throw new TimeoutException("no answer from " + itsRemote + ":" + itsServer.itsPort);
					}
					aSocket.NoDelay = true;
					itsLocal = ((IPEndPoint)aSocket.LocalEndPoint).Address.MapToIPv4();
					return aSocket;
				}
				catch (Exception)
				{
					aSocket.Close();
					throw;
				}
			}

			private void ReadLoop()
			{
				try
				{
					while (true)
					{
						T aPaket = new T();
						byte[] aHeader = new byte[aPaket.GetHeaderSize()];
						if (!Read(aHeader, false))
						{
							break;
						}
						aPaket.DecodeHeader(aHeader);
						int aBodySize = aPaket.GetBodySize();
						// A negative size from a header ends the connection through the catch
						// below.
						if (aBodySize < 0)
						{
							throw new InvalidOperationException("paket with a body of " + aBodySize + " bytes");
						}
						byte[] aBody = new byte[aBodySize];
						if (!Read(aBody, true))
						{
							break;
						}
						aPaket.DecodeBody(aBody);
						ConnectionServerPaketEventArgs<T> anArgs = new ConnectionServerPaketEventArgs<T>(aPaket, itsLocal, itsRemote);
						itsServer.Raise(this, () =>
						{
							if (itsServer.EventPaketReceived != null)
							{
								itsServer.EventPaketReceived(itsServer, anArgs);
							}
						});
					}
				}
				catch (Exception e)
				{
					if (!itsIsClosed)
					{
						Debug.LogWarning("ConnectionServer: receiving from " + itsRemote + " failed: " + e.Message);
					}
				}
				// The end of reading, clean or not, closes the whole connection, writer included.
				Close(false);
			}

			// false when the remote closed the connection before all bytes came
			private bool Read(byte[] theBuffer, bool theIsBody)
			{
				int aRead = 0;
				while (aRead < theBuffer.Length)
				{
					int aCount = itsSocket.Receive(theBuffer, aRead, Math.Min(itsProgressChunkSize, theBuffer.Length - aRead), SocketFlags.None);
					if (aCount == 0)
					{
						return false;
					}
					aRead += aCount;
					if (theIsBody)
					{
						ClientProgressEventArgs anArgs = new ClientProgressEventArgs(itsRemote, aRead, theBuffer.Length);
						itsServer.Raise(this, () =>
						{
							if (itsServer.EventReceiveProgress != null)
							{
								itsServer.EventReceiveProgress(itsServer, anArgs);
							}
						});
					}
				}
				return true;
			}
		}

		#endregion
	}
}
