using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

/// <summary>
/// Keeps the latest broadcast per sender address and drops any sender that stays silent for more
/// than itsTimeOut seconds.
/// </summary>
public class TTNetworkDiscovery : NetworkDiscovery 
{
	// list of received broadcast messages (address, key)
	private Dictionary<string, string> itsReceivedBroadcastMessages = new Dictionary<string, string>();

	// list of times the received broadcast messages where received (address, key)
	private Dictionary<string, float> itsReceivedBroadcastMessageTimes = new Dictionary<string, float>();

	// timeout until an address is deleted from the broadcast message list
	private int itsTimeOut = 3; // in seconds

	// list of messages to delete
	private List<string> itsMessagesToDelete = new List<string>();

	// events
	public System.Action EventBroadcastsChanged;
	public System.Action<string> EventServerIsNotBroadcastingAnymore;
	
	// called by unity
	public override void OnReceivedBroadcast (string fromAddress, string data)
	{
		base.OnReceivedBroadcast (fromAddress, data);

		// add to list when not already there
		if(itsReceivedBroadcastMessages.ContainsKey(fromAddress) == false)
		{
			// Both dictionaries are keyed by address and always get the same keys, so
			// CheckForTimeouts can remove from both by one key.
			itsReceivedBroadcastMessages.Add(fromAddress, data);
			itsReceivedBroadcastMessageTimes.Add(fromAddress, Time.time);
		}
		else
		{
			// overwrite
			itsReceivedBroadcastMessages[fromAddress] = data;
			// Refreshing the time on every broadcast keeps a server that is still broadcasting
			// from timing out.
			itsReceivedBroadcastMessageTimes[fromAddress] = Time.time;
		}

		// call event to update gui
		if(EventBroadcastsChanged != null)
		{
			EventBroadcastsChanged();
		}
	}

	// return list of messages
	public Dictionary<string, string> GetBroadcastMessages()
	{
		// This is the live dictionary, so callers see later additions and removals.
		return itsReceivedBroadcastMessages;
	}

	// check whether there are receivers that did not recently broadcast data
	public void CheckForTimeouts()
	{	
		// check all timers
		foreach(KeyValuePair<string, float> tempTimeOut in itsReceivedBroadcastMessageTimes)
		{
			// check for timeout
			if(Time.time > (tempTimeOut.Value + itsTimeOut))
			{
				// Removal happens in a second loop because a dictionary cannot be changed while it
				// is enumerated. A broadcast last received at Time.time 10 is dropped at the first
				// check after 13.
				itsMessagesToDelete.Add(tempTimeOut.Key);
			}
		}

		// delete timed out messages
		foreach(string tempDelete in itsMessagesToDelete)
		{
			ServerNotBroadcastingAnymore(tempDelete);
		}
		itsMessagesToDelete.Clear();
	}

	// remove msg
	private void ServerNotBroadcastingAnymore(string theMessage)
	{
		// remove from list
		itsReceivedBroadcastMessages.Remove(theMessage);
		itsReceivedBroadcastMessageTimes.Remove(theMessage);

		// inform gui
		if(EventBroadcastsChanged != null)
		{
			EventBroadcastsChanged();
		}

		// inform client that timed out
		if(EventServerIsNotBroadcastingAnymore != null)
		{
			EventServerIsNotBroadcastingAnymore(theMessage);
		}
	}

	// stop communication (when user exits discovery)
	public void Stop () 
	{
		// The lists are cleared so a later restart begins with no stale servers.
		base.StopBroadcast ();
		itsMessagesToDelete.Clear();
		itsReceivedBroadcastMessages.Clear();
		itsReceivedBroadcastMessageTimes.Clear();
	}
}
