// Stand-in for Unity's UNet NetworkConnection: one end of a link, a TCP socket framed as [ushort length][short msgType][payload], or the host's own client inside this process.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int connectionId;
		public string address;
		public bool isReady;

		// the owner's handlers (NetworkServer's or a NetworkClient's)
		private Dictionary<short, NetworkMessageDelegate> itsHandlers;

		// tcp link
		private TcpClient itsSocket;
		private NetworkStream itsStream;
		private object itsWriteLock = new object();

		// link inside this process (the host's own client): the other end, and whether messages to it wait for the frame loop
		private NetworkConnection itsLocalPeer;
		private bool itsLocalPeerIsQueued;

		// raised on the frame loop when the link goes down
		private Action itsHandleClosed;
		private bool itsIsClosed;

		internal NetworkConnection(int theConnectionID, string theAddress, Dictionary<short, NetworkMessageDelegate> theHandlers, Action theHandleClosed)
		{
			connectionId = theConnectionID;
			address = theAddress;
			itsHandlers = theHandlers;
			itsHandleClosed = theHandleClosed;
		}

		internal bool IsClosed
		{
			get { return itsIsClosed; }
		}

		public bool SetChannelOption(int channelId, ChannelOption option, int value)
		{
			return true;
		}

		public bool Send(short msgType, MessageBase msg)
		{
			NetworkWriter aWriter = new NetworkWriter();
			msg.Serialize(aWriter);
			return SendBytes(msgType, aWriter.ToArray());
		}

		#region transport
		// the client end sends to the server at once, the server end's messages wait for the frame loop
		internal static void LinkLocal(NetworkConnection theClientEnd, NetworkConnection theServerEnd)
		{
			theClientEnd.itsLocalPeer = theServerEnd;
			theClientEnd.itsLocalPeerIsQueued = false;
			theServerEnd.itsLocalPeer = theClientEnd;
			theServerEnd.itsLocalPeerIsQueued = true;
		}

		internal bool SendBytes(short theMsgType, byte[] thePayload)
		{
			if (itsIsClosed)
			{
				return false;
			}
			if (thePayload.Length > ushort.MaxValue)
			{
				Debug.LogError("NetworkConnection Send: message " + theMsgType + " is too large (" + thePayload.Length + " bytes)");
				return false;
			}
			if (itsLocalPeer != null)
			{
				NetworkConnection aPeer = itsLocalPeer;
				if (itsLocalPeerIsQueued)
				{
					NetworkTransportPump.Enqueue(() => aPeer.Receive(theMsgType, thePayload));
				}
				else
				{
					aPeer.Receive(theMsgType, thePayload);
				}
				return true;
			}
			if (itsStream == null)
			{
				return false;
			}
			byte[] aFrame = new byte[4 + thePayload.Length];
			BinaryPrimitives.WriteUInt16LittleEndian(aFrame, (ushort)thePayload.Length);
			BinaryPrimitives.WriteInt16LittleEndian(new Span<byte>(aFrame, 2, 2), theMsgType);
			Buffer.BlockCopy(thePayload, 0, aFrame, 4, thePayload.Length);
			try
			{
				lock (itsWriteLock)
				{
					itsStream.Write(aFrame, 0, aFrame.Length);
				}
			}
			catch (Exception)
			{
				// the receive thread reports the closed link
				itsSocket.Close();
				return false;
			}
			return true;
		}

		// runs a received message's handler (on the frame loop)
		internal void Receive(short theMsgType, byte[] thePayload)
		{
			if (itsIsClosed)
			{
				return;
			}
			InvokeHandler(theMsgType, thePayload);
		}

		internal void InvokeHandler(short theMsgType, byte[] thePayload)
		{
			NetworkMessageDelegate aHandler;
			if (!itsHandlers.TryGetValue(theMsgType, out aHandler))
			{
				Debug.LogError("Unknown message ID " + theMsgType + " connId:" + connectionId);
				return;
			}
			NetworkMessage aMessage = new NetworkMessage();
			aMessage.conn = this;
			aMessage.reader = new NetworkReader(thePayload);
			aHandler(aMessage);
		}

		internal void AttachSocket(TcpClient theSocket)
		{
			itsSocket = theSocket;
			itsStream = theSocket.GetStream();
			NetworkStream aStream = itsStream;
			Thread aThread = new Thread(() => ReceiveLoop(aStream));
			aThread.IsBackground = true;
			aThread.Name = "UNet receive " + address;
			aThread.Start();
		}

		// socket thread: only reads and enqueues
		private void ReceiveLoop(NetworkStream theStream)
		{
			byte[] aHeader = new byte[4];
			try
			{
				while (ReadFully(theStream, aHeader))
				{
					ushort aLength = BinaryPrimitives.ReadUInt16LittleEndian(aHeader);
					short aMsgType = BinaryPrimitives.ReadInt16LittleEndian(new ReadOnlySpan<byte>(aHeader, 2, 2));
					byte[] aPayload = new byte[aLength];
					if (!ReadFully(theStream, aPayload))
					{
						break;
					}
					NetworkTransportPump.Enqueue(() => Receive(aMsgType, aPayload));
				}
			}
			catch (Exception)
			{
			}
			NetworkTransportPump.Enqueue(itsHandleClosed);
		}

		private static bool ReadFully(Stream theStream, byte[] theBuffer)
		{
			int aOffset = 0;
			while (aOffset < theBuffer.Length)
			{
				int aRead = theStream.Read(theBuffer, aOffset, theBuffer.Length - aOffset);
				if (aRead <= 0)
				{
					return false;
				}
				aOffset += aRead;
			}
			return true;
		}

		// closes the link from this end; the other end learns it on its frame loop
		internal void Disconnect()
		{
			if (itsIsClosed)
			{
				return;
			}
			itsIsClosed = true;
			if (itsSocket != null)
			{
				itsSocket.Close();
			}
			if (itsLocalPeer != null && !itsLocalPeer.itsIsClosed && itsLocalPeer.itsHandleClosed != null)
			{
				NetworkTransportPump.Enqueue(itsLocalPeer.itsHandleClosed);
			}
		}
		#endregion
	}
}
