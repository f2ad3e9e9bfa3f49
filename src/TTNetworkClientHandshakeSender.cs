using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

/// <summary>
/// Sends queued network messages in order. Big-data chunks are paced to itsTransferRate, and other
/// messages go out as soon as they reach the head of the queue.
/// </summary>
public class TTNetworkClientHandshakeSender : DORRATECObject
{
	// reference to the network object
	private TTNetworkClient itsNetworkClient;

	// download speed in bytes per second
	public int itsTransferRate = 65000; // bytes per second

	// calculated depending on the transfer rate
	private int itsPacketsPerSecond = 1; 

	// for calculating whether to send a new chunk
	private float itsLastPacketSendTime;
	private float itsTimePerPacket = 1f;

	// queue for messages that have to be sent
	private List<TTNetworkMessageBase> itsQueueMessage = new List<TTNetworkMessageBase>();
	/// <summary>
	/// The four queue lists are parallel. Every add appends to all four, nulls included, and
	/// FinishSendingMessage removes index 0 from all four, so each entry stays aligned with its
	/// message.
	/// </summary>
	private List<short> itsQueueMessageType = new List<short>();
	private List<string> itsQueueLog = new List<string>();
	private List<string> itsQueueLogCategory = new List<string>();

	// variables needed when sending packets in chunks
	private TTNetworkMessageBigDataHeader itsCurrentHeader;
	private MessageBase itsCurrentChunk;

	// events
	public System.Action EventStartTransfer;
	public System.Action EventTransferSuccessfull;
	public System.Action EventTransferFailed;

	// reset queue
	public void ClearQueue()
	{
		itsQueueMessage.Clear();
		itsQueueMessageType.Clear();
		itsQueueLog.Clear();
		itsQueueLogCategory.Clear();
		// itsCurrentHeader survives a clear.
		itsCurrentChunk = null;
	}
	
	// add a message to the queue (or send it immediately)
	public void AddMessage(short theMessageType, TTNetworkMessageBase theMessage, string theLogMessage, string theLogCategory, bool theLog = true)
	{
		// single message (no chunk) and queue is empty
		if (theMessage.GetType() != typeof(TTNetworkMessageBigDataChunk) && itsQueueMessage.Count == 0)
		{
			// backup header
			TTNetworkMessageBigDataHeader tempHeader = theMessage as TTNetworkMessageBigDataHeader;
			// The header is kept so that chunks sent after it can read its targets and progress.
			if(tempHeader != null)
			{
				itsCurrentHeader = tempHeader;
			}

			// send immediately
			if(theLog)
			{
				itsNetworkClient.SendMessage(theMessageType, theMessage, theLogMessage, theLogCategory);
			}
			else
			{
				itsNetworkClient.SendMessage(theMessageType, theMessage, null, null);
			}
		}

		// add to queue
		else 
		{
			itsQueueMessage.Add(theMessage);
			itsQueueMessageType.Add(theMessageType);
			if (theLog)
			{
				itsQueueLog.Add(theLogMessage);
				itsQueueLogCategory.Add(theLogCategory);
			}
			else
			{
				itsQueueLog.Add(null);
				itsQueueLogCategory.Add(null);
			}
		}
	}

	// Use this for initialization
	void Start () 
	{
		// calculate the packets per second depending on the transfer rate and per packet size
		itsPacketsPerSecond = Mathf.CeilToInt((float)itsTransferRate / (float)TTNetworkMessageBigDataHeader.itsChunkSize);
		itsTimePerPacket = 1f / itsPacketsPerSecond;
		Debug.Log("itsPacketsPerSecond: " + itsPacketsPerSecond);

		// retrieve net network object
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();

		// register to event
		itsNetworkClient.EventReceivedMessageReceived += HandleEventClientReceivedMessageReceived;
	}

	// handle the server answering with a confirmation that the message has been received
	private void HandleEventClientReceivedMessageReceived(TTNetworkMessageReceived theMessageReceived)
	{
	}
	
	// send queued messages and chunks
	public void UpdateMethod() 
	{
		// send packets in FPS rate
		if(Time.time > itsLastPacketSendTime + itsTimePerPacket)
		{
			// A chunk is sent when it is picked but stays at the queue head until its time slot
			// has passed. While it is set, nothing else leaves the queue.
			if(itsCurrentChunk != null)
			{
				itsLastPacketSendTime = Time.time;
				FinishSendingMessage();
				itsCurrentChunk = null;
			}
		}

		// send chunk
		if(itsCurrentChunk == null)
		{
			for (int n = 0; n < itsQueueMessage.Count; n++)
			{
				// prefer sending other messages over chunks
				TTNetworkMessageBigDataChunk tempChunk = itsQueueMessage[0] as TTNetworkMessageBigDataChunk;
				if(tempChunk != null)
				{
					// store chunk for timebased execution
					if(itsCurrentChunk == null)
					{
						itsCurrentChunk = tempChunk;
						// A header must already have been sent or dequeued, because
						// itsCurrentHeader is dereferenced here.
						itsNetworkClient.SendBigDataChunk(itsCurrentChunk as TTNetworkMessageBigDataChunk, itsCurrentHeader.itsSendToAllTargets, itsCurrentHeader.GetProgressString());
						itsCurrentHeader.IncreaseProgress();
						break;
					}
				}
				// planned message
				else
				{
					// when its a header, remember it
					TTNetworkMessageBigDataHeader tempHeader = itsQueueMessage[0] as TTNetworkMessageBigDataHeader;
					if(tempHeader != null)
					{
						itsCurrentHeader = tempHeader;
					}

					// send
					itsNetworkClient.SendMessage(itsQueueMessageType[0], itsQueueMessage[0], itsQueueLog[0], itsQueueLogCategory[0]);
					FinishSendingMessage();
				}
			}
		}
	}

	// remove message from queue (and everything set)
	private void FinishSendingMessage()
	{
		itsQueueMessageType.RemoveAt(0);
		itsQueueMessage.RemoveAt(0);
		itsQueueLog.RemoveAt(0);
		itsQueueLogCategory.RemoveAt(0);
	}
}
