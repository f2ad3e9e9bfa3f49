/*
 * Runs shared sessions between hosts on a local network. Neighbourhood discovery advertises each
 * host's participant ID, user name and session name as a status message, and a connection server
 * carries SessionServerPaket packets between hosts. The participant with the lowest ID acts as
 * session owner. Joining means sending enter requests to the hosts that advertise a session, then
 * waiting up to three seconds for a session-info packet that lists the participants. A growable
 * byte store holds session data: the owner sends a full copy to each newcomer, and client diffs
 * are appended and relayed to the other participants.
 */
namespace DORRATEC.Network {
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Net;
using System.Timers;
using System.Net.NetworkInformation;
public class SessionServer {
	/// <summary>
	/// IsDiff false means Data is a full snapshot that replaced the local store; true means Data
	/// was appended to it.
	/// </summary>
	public class DataEventArgs : EventArgs {
		public readonly bool IsDiff;
		public readonly byte[] Data;

		public DataEventArgs(bool theIsDiff, byte[] theData) {
			IsDiff = theIsDiff;
			Data = theData;
		}
	}

	public class UserDataEventArgs : EventArgs {
		public readonly byte[] Data;
		public UserDataEventArgs(byte[] theData) {
			Data = theData;
		}
	}

	/// <summary>
	/// HostID is a session participant ID; HandleHostDisconnected passes 255 when the lost address
	/// was not a participant.
	/// </summary>
	public class HostEventArgs : EventArgs {
		public readonly byte HostID;
		public HostEventArgs(byte theHostID) {
			HostID = theHostID;
		}
	}

	public event Action<object, DataEventArgs> EventReceivedData;
	public event Action<object, UserDataEventArgs> EventReceivedPaket;

	public event Action<object, HostEventArgs> EventClientConnect;
	public event Action<object, HostEventArgs> EventClientConnected;
	public event Action<object, HostEventArgs> EventClientDisConnected;

	public event Action<object, HostEventArgs> EventConnectedToSessionOwner;
	public event Action<object, string> EventConnectedToSessionOwnerStarted;
	public event Action<object, string> EventConnectedToSessionOwnerFailed;

	public event Action<object, EventArgs> EventAvailableSessionsChanged;
	public event Action<object, EventArgs> EventUsersChanged;
	public event Action<object, string> EventUserJoinedSession;
	public event Action<object, string> EventUserLeftSession;

	public event Action<object, ClientProgressEventArgs> EventReceivePaketProgress;

	public event Action<object> EventNetworkReset;

	public event Action<object> EventSessionTimeUpdated;

	public event Action<object, string, Exception> EventNDError;

	#region privat read only

	/// <summary>
	/// Its status message always holds this host's encoded SSHostInfo, refreshed by
	/// UpdateStatusMessage.
	/// </summary>
	private NeighbourhoodDiscovery itsND;
	private ConnectionServer<SessionServerPaket> itsCS;
	#endregion

	/// <summary>
	/// Maps participant ID to address; the lowest key is the owner. It is empty while this host is
	/// alone in a session, and the dictionary itself serves as the lock object.
	/// </summary>
	private Dictionary<byte, IPAddress> itsSessionParticipants = new Dictionary<byte, IPAddress>();

	/// <summary>
	/// Non-null while a join is pending; this makes SessionUsable false and makes EnterSession
	/// return early.
	/// </summary>
	private string itsWaitingForSessionInfoPaketOnSession;
	/// <summary>
	/// Seconds; EnterSession multiplies by 1000 for the timer interval.
	/// </summary>
	private const float itsWaitingForSessionInfoPaketOnSessionTimeout = 3.0f;
	private byte itsSessionParticipantID;

	/// <summary>
	/// Only the first itsDataStoreIndex bytes are valid; the rest is spare capacity.
	/// </summary>
	private byte[] itsDataStore;
	private int itsDataStoreIndex;
	private readonly object itsDataStoreLock = new object();

	private string itsUserName;
	private string itsSessionName;
	private string[] itsListSessions = new string[0];
	private string[] itsListUsers = new string[0];
	private string[] itsListUsersInSession = new string[0];

	private DateTime itsSessionStartTime;

	/// <summary>
	/// Rebuilt from discovery results on every UpdateUserSessionLists call; keyed by session name.
	/// </summary>
	private Dictionary<string, SessionInfo> itsDictSessionInfos = new Dictionary<string, SessionInfo>();

	public class SessionInfo {
		public byte itsSessionOwnerID = 0;
		public Dictionary<byte,string> itsUsers = new Dictionary<byte, string>();
		public string itsSessionOwner = "";
	}

	private System.Timers.Timer itsTimerNetworkConnectTimeout = new Timer();

	/// <summary>
	/// IPv4 addresses in string form, compared by GetIsLocalIP.
	/// </summary>
	List<string> itsIPsLocal = new List<string>();

	/// <summary>
	/// Entries are only added or overwritten, so a user who has left discovery can still be named
	/// in a left event.
	/// </summary>
	Dictionary<IPAddress, string> itsDictIPToUserName = new Dictionary<IPAddress, string>();

	/// <summary>
	/// Participant addresses from the previous list rebuild, compared with the current ones to find
	/// joins and leaves.
	/// </summary>
	List<IPAddress> itsListIPsInSession = new List<IPAddress>();

	public SessionServer(int thePortDiscovery, int thePortConnections,int theDataStoreSize) {
		// One-shot timer: it fires once per EnterSession join attempt.
		itsTimerNetworkConnectTimeout.AutoReset = false;
		itsTimerNetworkConnectTimeout.Elapsed += HandleTimerNetworkConnectionTimeout;

		itsUserName = "Unnamed";
		itsSessionName = "NewSession";

		// The local address list must exist before the status message and GetIsLocalIP are used
		// below.
		RefreshLocalIPList();

		itsND = new NeighbourhoodDiscovery(thePortDiscovery,2);
		itsND.EventNeighbourAppeared += HandleNeighbourhoodChanged;
		itsND.EventNeighbourRefreshed += HandleNeighbourhoodChanged;
		itsND.EventNeighbourDisappeared += HandleNeighbourhoodChanged;
		itsND.EventError += HandleNDError;

		// With the defaults this advertises "0@Unnamed@NewSession".
		UpdateStatusMessage();

		itsCS = new ConnectionServer<SessionServerPaket>(thePortConnections);
		itsCS.EventPaketReceived += HandlePaketReceived;
		itsCS.EventHostDisconnected += HandleHostDisconnected;
		itsCS.EventReceiveProgress += HandleReceiveProgress;
		itsCS.EventNetworkReset += HandleNetworkReset;
		// The connection server's own address also counts as local, even when it does not belong
		// to a Wi-Fi or Ethernet adapter.
		itsIPsLocal.Add(itsCS.LocalAddress.ToString());
		itsND.LocalAddress = itsCS.LocalAddress;

		// Initial capacity only; AddDataToStore grows the array as needed.
		itsDataStore = new byte[theDataStoreSize];
	}

	private void HandleReceiveProgress(object theSender, ClientProgressEventArgs theArgs) {
		if(EventReceivePaketProgress != null) {
			EventReceivePaketProgress.Invoke( this,theArgs );
		}
	}

	void HandleNeighbourhoodChanged(object theSender, NeighbourhoodDiscovery.NeighbourhoodDiscoveryEventArgs theArgs) {
		UpdateUserSessionLists();
	}

	/// <summary>
	/// Removes the participant whose address string matches the lost host, then rebuilds the lists,
	/// which can raise a left event, before reporting the disconnect.
	/// </summary>
	void HandleHostDisconnected(object theSender,IPAddress theHost) {
		itsND.Refresh();

		byte? anID = null;
		lock(itsSessionParticipants) {
			foreach(byte anIter in itsSessionParticipants.Keys) {
				if(itsSessionParticipants[anIter].ToString() == theHost.ToString()) {
					anID = anIter;
				}
			}
			if(anID != null) {
				itsSessionParticipants.Remove(anID.Value);

			}
		}
		UpdateUserSessionLists();

		if(EventClientDisConnected != null) {
			if(anID != null) {
				EventClientDisConnected(this,new HostEventArgs(anID.Value));
			}else {
				//we don't know which session this was
				EventClientDisConnected(this,new HostEventArgs(255));
			}
		}
		
	}

	private void HandleNetworkReset(object theSender) {
		ExitAllSessions();
		if(EventNetworkReset != null) {
			EventNetworkReset(this);
		}
	}

	/// <summary>
	/// KeepAlive and unknown commands are ignored.
	/// </summary>
	void HandlePaketReceived(object theSender,ConnectionServerPaketEventArgs<SessionServerPaket> theArgs) {
		switch(theArgs.Paket.Command) {
			case SessionServerPaket.ePaketCommand.EnterSession: ReceivedPaketEnterSession(theArgs.LocalIP,theArgs.RemoteIP, theArgs.Paket); break;
			case SessionServerPaket.ePaketCommand.SessionInfo: ReceivedPaketSessionInfo(theArgs.Paket); break;
			case SessionServerPaket.ePaketCommand.DataFull:
			case SessionServerPaket.ePaketCommand.DataDiff: ReceivedPaketData(theArgs.RemoteIP, theArgs.Paket); break;
			case SessionServerPaket.ePaketCommand.User: ReceivedPaketUser(theArgs.Paket); break;
		}
	}

	private void ReceivedPaketUser(SessionServerPaket thePaket) {
		if(EventReceivedPaket != null) {
			EventReceivedPaket(this, new UserDataEventArgs(thePaket.Data));
		}
	}

	/// <summary>
	/// Handles a join request. A host that is alone first registers itself, under its current ID (0
	/// after EnterSessionInternal), with the address the request arrived on. Only the owner goes on
	/// to admit the newcomer.
	/// </summary>
	void ReceivedPaketEnterSession(IPAddress theLocalIP, IPAddress theRemoteIP, SessionServerPaket thePaket) {
		lock(itsSessionParticipants) {
			if(itsSessionParticipants.Count == 0) {
				itsSessionParticipants[itsSessionParticipantID] = theLocalIP;
				UpdateMyParticipantID();
			}
		}
		if(GetIsSessionOwner()) {
			byte anID = 0;
			lock(itsSessionParticipants) {
				// The new ID is one above the highest in use: with {0, 1, 3} the newcomer gets 4.
				anID = (byte)(GetSessionParticipantMaxID() + 1);
				itsSessionParticipants[anID] = theRemoteIP;
			}

			lock(itsSessionParticipants) {
				foreach(IPAddress anIP in itsSessionParticipants.Values) {
					if(!GetIsLocalIP(anIP)) {
						// Every remote participant, the newcomer included, gets the updated
						// ID-to-address table and the elapsed session time.
						itsCS.SendPaket(anIP,SessionServerPaket.CreateSessionInfo(itsSessionName,itsSessionParticipants, GetSessionTimeTicks()));
					}
				}
			}
			if(EventClientConnect != null) {
				EventClientConnect(this,new HostEventArgs(anID));
			}

			// EventClientConnect handlers run before this snapshot is taken, so data they add to
			// the store reaches the newcomer.
			itsCS.SendPaket(theRemoteIP,SessionServerPaket.CreateData(false,GetCurrentData()));
			if(EventClientConnected != null) {
				EventClientConnected(this,new HostEventArgs(anID));
			}
		}
	}

	private void HandleNDError(object theSender, string theError, Exception theException) {
		if(EventNDError != null) {
			EventNDError(this, theError, theException);
		}
	}

	/// <summary>
	/// While joining, it accepts only a packet for the awaited session, and only if this host is
	/// not already in a session of that name. Otherwise it just refreshes the participant table of
	/// the current session.
	/// </summary>
	private void ReceivedPaketSessionInfo(SessionServerPaket thePaket) {
		if(itsWaitingForSessionInfoPaketOnSession != null) {
			if(itsSessionName != thePaket.SessionName && itsWaitingForSessionInfoPaketOnSession == thePaket.SessionName) {
				EnterSessionInternal(itsWaitingForSessionInfoPaketOnSession);

				// Back-dates the start time so GetSessionTimeTicks matches the owner: if the owner
				// reports 10 s of ticks, the start becomes now minus 10 s.
				itsSessionStartTime = DateTime.Now - new TimeSpan(thePaket.SessionTime);

				ReplaceSessionParticipants(thePaket.Hosts);
				// This host's ID is the one whose address in the owner's table is local.
				UpdateMyParticipantID();
			
				// No joined or left events fire for the initial participant set, but the snapshot
				// is taken so later changes are diffed against it.
				UpdateUserSessionLists(false);

				itsWaitingForSessionInfoPaketOnSession = null;
				itsTimerNetworkConnectTimeout.Stop();
				if(EventConnectedToSessionOwner != null) {
					EventConnectedToSessionOwner(this,new HostEventArgs(GetSessionParticipantMinID()));
				}
				if(EventSessionTimeUpdated != null) {
					EventSessionTimeUpdated(this);
				}
			}
		}else {
			if(itsSessionParticipants.Count > 0 && thePaket.SessionName == itsSessionName) {
				if(itsWaitingForSessionInfoPaketOnSession == null) {
					ReplaceSessionParticipants(thePaket.Hosts);
					UpdateMyParticipantID();
				}
			}
		}
	}

	/// <summary>
	/// The owner drops full snapshots, because its own store is authoritative. A client clears its
	/// store before a full snapshot so the snapshot replaces it. Diffs are appended, and the owner
	/// relays them to everyone except the sender.
	/// </summary>
	private void ReceivedPaketData(IPAddress theRemoteIP, SessionServerPaket thePaket) {
		if(GetIsSessionOwner() && thePaket.IsDiff == false) {
			return;
		}
		if(GetIsSessionOwner() == false && thePaket.IsDiff == false) {
			ClearDataStore();
		}
		AddDataToStore(thePaket.Data);	
		if(GetIsSessionOwner() && thePaket.IsDiff) {
			DistributeData(thePaket.Data,theRemoteIP);
		}
		if(EventReceivedData != null) {
			EventReceivedData(this,new DataEventArgs(thePaket.IsDiff, thePaket.Data));
		}
	}

	void UpdateStatusMessage() {
		// The format is "ID@user@session", for example "2@Guest@Lobby".
		itsND.StatusMessage = new SSHostInfo(itsSessionParticipantID,itsUserName,itsSessionName).Encode();
	}

	/// <summary>
	/// Drops all connections and moves to the first "unusedN" name not seen in discovery: if
	/// "unused0" and "unused1" exist, it enters "unused2".
	/// </summary>
	void ExitAllSessions() {
		Debug.Log("ExitAllSessions()");
		itsCS.KillAllConnections();
		int anIndex = 0;
		while(DORRATECUtility.ContainsItem(itsListSessions,"unused"+anIndex)) {
			anIndex++;
		}
		EnterSessionInternal("unused"+anIndex);
	}


	/// <summary>
	/// Collects IPv4 addresses of Wi-Fi and Ethernet adapters only. If enumeration throws, the list
	/// may be partial or empty and the error is logged.
	/// </summary>
	void RefreshLocalIPList() {
		try {
			itsIPsLocal.Clear();

			foreach(NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces()) {
				if(iface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || iface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) {
					foreach(UnicastIPAddressInformation ipi in iface.GetIPProperties().UnicastAddresses) {
						if(ipi.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
							itsIPsLocal.Add(ipi.Address.ToString());
						}
					}
				}
			}
		} catch(Exception e) {
			Debug.LogError("SessionServer: if this exception happens on device, please inform jordan! (REMEMBER WHAT YOU DID!!!)" + e);
		}
	}

	/// <summary>
	/// Synchronized locks on this instance, so discovery callbacks arriving on different threads
	/// rebuild the lists one at a time.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	private void UpdateUserSessionLists(bool theSendLeftJoinedEvents = true) {
		List<string> aListSessions = new List<string>();
		List<string> aListUsers = new List<string>();
		List<string> aListUsersInSession = new List<string>();

		itsDictSessionInfos.Clear();

		// Hosts with an empty message or one that does not decode are skipped. aListUsers is not
		// deduplicated, while itsUsers is keyed by host ID, so a repeated ID in a session keeps
		// the last name.
		foreach(NeighbourhoodHost anIter in itsND.GetNeighbourhood()) {
			if(string.IsNullOrEmpty( anIter.Message) == false) {
				SSHostInfo aCurrentHost = SSHostInfo.Decode(anIter.Message);
				if(aCurrentHost != null) {
					itsDictIPToUserName[anIter.Remote] = aCurrentHost.UserName;
					if(!aListSessions.Contains(aCurrentHost.SessionName)) {
						aListSessions.Add(aCurrentHost.SessionName);
					}
					aListUsers.Add(aCurrentHost.UserName);

					if(itsDictSessionInfos.ContainsKey(aCurrentHost.SessionName) == false) {
						itsDictSessionInfos[aCurrentHost.SessionName] = new SessionInfo();
					}
					itsDictSessionInfos[aCurrentHost.SessionName].itsUsers[aCurrentHost.ID] = aCurrentHost.UserName;
				}
			}
		}

		// Each session entry was created together with at least one user, so an owner is always
		// found; for users {3:"A", 1:"B"} the owner is ID 1, "B".
		foreach(string anIter in itsDictSessionInfos.Keys) {
			SessionInfo aSessionInfo = itsDictSessionInfos[anIter];
			aSessionInfo.itsSessionOwnerID = System.Byte.MaxValue;
			aSessionInfo.itsSessionOwner = string.Empty;
			foreach(byte userID in aSessionInfo.itsUsers.Keys) {
				if(userID < aSessionInfo.itsSessionOwnerID) {
					aSessionInfo.itsSessionOwnerID = userID;
					aSessionInfo.itsSessionOwner = aSessionInfo.itsUsers[userID];
				}
			}
		}

		// Lists the other participants by name, excluding this host's ID; addresses without a
		// known name appear as "Unknown".
		foreach(byte anIndex in itsSessionParticipants.Keys) {
			if(anIndex == GetMySessionParticipantID()) {
				//skip self
				continue;
			}
			IPAddress anIP = itsSessionParticipants[anIndex];
			string aName = "Unknown";
			if(itsDictIPToUserName.ContainsKey(anIP)) {
				aName = itsDictIPToUserName[anIP];
			}
			aListUsersInSession.Add(aName);
		}


		List<string> aUsersWhoJoinedSession = new List<string>();
		// Only addresses with a known user name produce joined or left entries.
		foreach(IPAddress anIP in itsSessionParticipants.Values) {
			if(itsDictIPToUserName.ContainsKey(anIP) && DORRATECUtility.ContainsItem(itsListIPsInSession,anIP) == false) {
				aUsersWhoJoinedSession.Add(itsDictIPToUserName[anIP]);
			}
		}


		List<string> aUsersWhoLeftSession = new List<string>();
		for(int anIndex=0;anIndex<itsListIPsInSession.Count;anIndex++) {
			IPAddress anIP = itsListIPsInSession[anIndex];
			if(itsDictIPToUserName.ContainsKey(anIP) && itsSessionParticipants.ContainsValue(anIP) == false) {
				aUsersWhoLeftSession.Add(itsDictIPToUserName[anIP]);
			}
		}
		// The snapshot is replaced even when events are suppressed, so those changes are never
		// reported later.
		itsListIPsInSession.Clear();
		itsListIPsInSession.AddRange(itsSessionParticipants.Values);

		itsListSessions = aListSessions.ToArray();
		itsListUsers = aListUsers.ToArray();
		itsListUsersInSession = aListUsersInSession.ToArray();
		// Events fire after all lists are replaced, so handlers read the new state.
		if(EventAvailableSessionsChanged != null) {
			EventAvailableSessionsChanged(this,EventArgs.Empty);
		}
		if(EventUsersChanged != null) {
			EventUsersChanged(this,EventArgs.Empty);
		}
		if(theSendLeftJoinedEvents) {
			if(EventUserJoinedSession != null) {
				for(int anIndex=0;anIndex< aUsersWhoJoinedSession.Count;anIndex++) {
					EventUserJoinedSession(this,aUsersWhoJoinedSession[anIndex]);
				}
			}
			if(EventUserLeftSession != null) {
				for(int anIndex=0;anIndex< aUsersWhoLeftSession.Count;anIndex++) {
					Debug.Log("user left the session." + aUsersWhoLeftSession[anIndex]);
					EventUserLeftSession(this,aUsersWhoLeftSession[anIndex]);
				}
			}
		}
	}

	/// <summary>
	/// Throws if there are no participants; every caller first ensures more than one.
	/// </summary>
	private IPAddress GetSessionOwnerIP() {
		return itsSessionParticipants[GetSessionParticipantMinID()];
	}

	/// <summary>
	/// Returns 255 when there are no participants.
	/// </summary>
	private byte GetSessionParticipantMinID() {
		byte anID = System.Byte.MaxValue;//you may only have 255 participants
		foreach(byte aKey in itsSessionParticipants.Keys ) {
			if(anID > aKey) {
				anID = aKey;
			}
		}
		return anID;
	}

	/// <summary>
	/// Returns 0 when there are no participants.
	/// </summary>
	private byte GetSessionParticipantMaxID() {
		byte anID = 0;
		foreach(byte aKey in itsSessionParticipants.Keys ) {
			if(anID < aKey) {
				anID = aKey;
			}
		}
		return anID;
	}



	#region data
	/// <summary>
	/// Only the length is reset; the capacity and old bytes remain.
	/// </summary>
	private void ClearDataStore() {
		lock(itsDataStoreLock) {
			itsDataStoreIndex = 0;
		}
	}

	/// <summary>
	/// Null or empty input is ignored.
	/// </summary>
	private void AddDataToStore(byte[] theDataDiff) {
		if(theDataDiff == null) {
			return;
		}
		if(theDataDiff.Length == 0) {
			return;
		}
		lock(itsDataStoreLock) {
			if(itsDataStoreIndex + theDataDiff.Length > itsDataStore.Length) {
				// Growth example: capacity 1024, index 1000, diff 100 needs 1100, so the new size
				// is (1024+100)*2 = 2248. Doubling the sum always fits because the index never
				// exceeds the length.
				int aNewDataSize = (itsDataStore.Length + theDataDiff.Length) * 2;
				Debug.Log("RESIZE datastore from " + itsDataStore.Length+ "B to " + aNewDataSize+ "B because of additional data request of " + theDataDiff.Length+ "B");
				Array.Resize<byte>(ref itsDataStore,aNewDataSize);
			}
			Buffer.BlockCopy(theDataDiff,0,itsDataStore,itsDataStoreIndex,theDataDiff.Length);
			itsDataStoreIndex += theDataDiff.Length;
		}
	}

	/// <summary>
	/// The owner sends the diff to every remote participant not in theIgnoreIP. A client sends it
	/// only to the owner, which relays it through ReceivedPaketData.
	/// </summary>
	private void DistributeData(byte[] theDataDiff,params IPAddress[] theIgnoreIP) {
		SessionServerPaket aPaket = SessionServerPaket.CreateData(true,theDataDiff);
		if(GetIsSessionOwner()) {
			lock(itsSessionParticipants) {
				foreach(IPAddress anIP in itsSessionParticipants.Values) {
					bool aDidIgnore = false;
					foreach(IPAddress anIgnoreIP in theIgnoreIP) {
						if(anIgnoreIP.ToString() == anIP.ToString()) {
							aDidIgnore = true;
							break;
						}
					}
					if(aDidIgnore) {
						continue;
					}

					if(!GetIsLocalIP(anIP)) {
						itsCS.SendPaket(anIP,aPaket);
					}
				}
			}
		}else {
			itsCS.SendPaket(GetSessionOwnerIP(),aPaket);
		}
	}
	#endregion

	#region session participants
	/// <summary>
	/// Compares string forms, so equal addresses held in different IPAddress instances match.
	/// </summary>
	private bool GetIsLocalIP(IPAddress theAddress) {
		return itsIPsLocal.Contains(theAddress.ToString());
	}

	/// <summary>
	/// Copies the entries, so this dictionary stays separate from the packet's own.
	/// </summary>
	private void ReplaceSessionParticipants(Dictionary<byte, IPAddress> theHosts) {
		lock(itsSessionParticipants) {
			itsSessionParticipants.Clear();
			foreach(KeyValuePair<byte, IPAddress> anEntry in theHosts) {
				itsSessionParticipants[anEntry.Key] = anEntry.Value;
			}
		}
	}

	/// <summary>
	/// If no participant address is local, the ID stays unchanged; if several are, the last one
	/// enumerated wins. Each match republishes the status so discovery advertises the new ID.
	/// </summary>
	private void UpdateMyParticipantID() {
		lock(itsSessionParticipants) {
			foreach(byte anID in itsSessionParticipants.Keys) {
				if(GetIsLocalIP(itsSessionParticipants[anID])) {
					itsSessionParticipantID = anID;
					UpdateStatusMessage();
				}
			}
		}
	}


	#endregion
	/// <summary>
	/// With null or empty input the store ends up empty.
	/// </summary>
	public void ResetDataStore(byte[] theData) {
		ClearDataStore();
		AddDataToStore(theData);
	}

	public int GetCurrentDataSize() {
		// Read without the store lock.
		return itsDataStoreIndex;
	}

	public int GetMaxDataSize() {
		return itsDataStore.Length;
	}

	public void Start() {
		itsND.Start();
		itsCS.Start();
	}

	public void Stop() {
		itsND.Stop();
		itsCS.Stop();
	}

	public bool SessionUsable {
		get { return itsWaitingForSessionInfoPaketOnSession == null; }
	}

	#region getter

	public byte GetMySessionParticipantID() {
		return itsSessionParticipantID;
	}

	public bool GetIsParticipantIDUsed(byte theID) {
		return itsSessionParticipants.ContainsKey(theID);
	}
	public bool GetIsNetworkSession() {
		// True only with more than one participant, so this host alone is not a network session.
		return itsSessionParticipants.Count > 1;
	}
	public bool GetIsSessionOwner() {
		// A lone host, or one with no participants yet, counts as its own owner.
		if(itsSessionParticipants.Count <= 1) {
			return true;
		}
		if(GetIsLocalIP(GetSessionOwnerIP())) {
			return true;
		}
		return false;
	}

	public string[] GetSessions() {
		return itsListSessions;
	}
	#endregion

	/// <summary>
	/// Ignored while a join is pending or when already in that session. Connections are dropped
	/// first. If no other host advertises the name, the session is created locally with this host
	/// as ID 0; otherwise enter requests go to every such host, and only the owner replies with
	/// session info.
	/// </summary>
	public void EnterSession(string theName) {
		if(itsWaitingForSessionInfoPaketOnSession != null) {
			return;//already waiting for session info paket on session
		}
		if(itsSessionName == theName) {
			return;
		}
		itsCS.KillAllConnections();

		bool aSessionExists = false;
		List<NeighbourhoodHost> aListOtherSessionOwners = new List<NeighbourhoodHost>();
		foreach(NeighbourhoodHost anIter in itsND.GetNeighbourhood()) {
			SSHostInfo aCurrentHost = SSHostInfo.Decode(anIter.Message);
			if(aCurrentHost != null && aCurrentHost.SessionName == theName && !GetIsLocalIP(anIter.Remote)) {
				aSessionExists = true;

				aListOtherSessionOwners.Add(anIter);
			}
		}

		if(aSessionExists == false) {
			EnterSessionInternal(theName);
		}else {
			itsWaitingForSessionInfoPaketOnSession = theName;
			itsTimerNetworkConnectTimeout.Interval = itsWaitingForSessionInfoPaketOnSessionTimeout*1000;
			itsTimerNetworkConnectTimeout.Start();
			if(EventConnectedToSessionOwnerStarted!=null) {
				EventConnectedToSessionOwnerStarted(this,theName);
			}
			foreach(NeighbourhoodHost anIter in aListOtherSessionOwners) {
				itsCS.SendPaket(anIter.Remote,SessionServerPaket.CreateEnterRequest());
			}
		}
	}

	/// <summary>
	/// Runs on a timer thread. If a session-info packet arrived in time, ReceivedPaketSessionInfo
	/// has already cleared the pending name and stopped the timer, so nothing is reported. On
	/// failure the session name stays as before, with connections already dropped by EnterSession.
	/// </summary>
	private void HandleTimerNetworkConnectionTimeout(object sender, ElapsedEventArgs e) {
		if(itsWaitingForSessionInfoPaketOnSession != null) {
			if(EventConnectedToSessionOwnerFailed != null) {
				EventConnectedToSessionOwnerFailed(this,itsWaitingForSessionInfoPaketOnSession);
			}
			itsWaitingForSessionInfoPaketOnSession = null;
		}
	}

	/// <summary>
	/// Resets the name, clock, data store and participants, restarts as ID 0, republishes the
	/// status and rebuilds the lists without joined or left events.
	/// </summary>
	private void EnterSessionInternal(string theName) {
		itsSessionName = theName;
		itsSessionStartTime = DateTime.Now;
		if(EventSessionTimeUpdated != null) {
			EventSessionTimeUpdated(this);
		}
		ClearDataStore();
		lock(itsSessionParticipants) {
			itsSessionParticipants.Clear();
		}
		itsSessionParticipantID = 0;
		UpdateStatusMessage();
		UpdateUserSessionLists(false);
	}

	public string GetCurrentSessionName() {
		return itsSessionName;
	}

	public string UserName {
		get { return itsUserName; }
		// The status is republished only when the name actually changes.
		set {
			if(itsUserName != value) {
				itsUserName = value;
				UpdateStatusMessage();
			}
		}
	}

	public string[] GetUsersInSameSession() {
		return itsListUsersInSession;
	}

	public string[] GetUsersInNetwork() {
		return itsListUsers;
	}

	public string[] GetUsersInSession(string theSessionName) {
		if(itsDictSessionInfos.ContainsKey(theSessionName)) {
			// Returns a copy, so callers cannot alter the cached session info.
			return new List<string>(itsDictSessionInfos[theSessionName].itsUsers.Values).ToArray();
		}
		return new string[0];
	}

	/// <summary>
	/// Returns the first session whose user names include theUser, or null if none does.
	/// </summary>
	public string GetSessionOfUser(string theUser) {
		foreach(string key in itsDictSessionInfos.Keys) {
			if(itsDictSessionInfos[key].itsUsers.ContainsValue(theUser)) {
				return key;
			}
		}
		return null;
	}

	public string GetSessionOwnerName(string theSessionName) {
		if(itsDictSessionInfos.ContainsKey(theSessionName)) {
			return itsDictSessionInfos[theSessionName].itsSessionOwner;
		}else {
			// For a session not seen in discovery, this host's own user name is returned.
			return itsUserName;
		}
	}

	public byte GetSessionOwnerID(string theSessionName) {
		if(itsDictSessionInfos.ContainsKey(theSessionName)) {
			return itsDictSessionInfos[theSessionName].itsSessionOwnerID;
		}
		return 0;
	}

	/// <summary>
	/// Sends only from a client in a usable network session; the owner and lone hosts send nothing.
	/// </summary>
	public void SendToOwner(byte[] theData) {
		if(!SessionUsable) {
			return;
		}
		if(!GetIsNetworkSession()) {
			return;
		}
		if(GetIsSessionOwner()) {
			return;
		}
		itsCS.SendPaket(GetSessionOwnerIP(),SessionServerPaket.CreateUser(theData));
	}

	public void DistributeToClient(byte theHostID,byte[] theData) {
		if(!SessionUsable) {
			return;
		}

		if(!GetIsNetworkSession()) {
			return;
		}

		if(!GetIsSessionOwner()) {
			return;
		}

		// An unknown ID, or one that maps to a local address, sends nothing.
		if(itsSessionParticipants.ContainsKey(theHostID)) {
			IPAddress aHostIP = itsSessionParticipants[theHostID];
			if(GetIsLocalIP(aHostIP)==false) {
				itsCS.SendPaket(aHostIP,SessionServerPaket.CreateUser(theData));
			}
		}
	}

	public void DistributeToClients(byte[] theData) {
		if(!SessionUsable) {
			return;
		}

		if(!GetIsNetworkSession()) {
			return;
		}

		if(!GetIsSessionOwner()) {
			return;
		}

		lock(itsSessionParticipants) {
			foreach(IPAddress aHostIP in itsSessionParticipants.Values) {
				if(GetIsLocalIP(aHostIP)==false) {
					itsCS.SendPaket(aHostIP,SessionServerPaket.CreateUser(theData));
				}
			}
		}
	}

	/// <summary>
	/// Ignored while a join is pending. Otherwise the diff is stored locally first, then sent on
	/// through DistributeData.
	/// </summary>
	public void AddData(byte[] theDataDiff) {
		if(!SessionUsable) {
			return;
		}
		AddDataToStore(theDataDiff);
		DistributeData(theDataDiff);
	}

	/// <summary>
	/// Returns a copy of the valid bytes taken under the lock; it is an empty array when the store
	/// is empty.
	/// </summary>
	public byte[] GetCurrentData() {
		byte[] aData = null;
		lock(itsDataStoreLock) {
			aData = new byte[itsDataStoreIndex];
			Buffer.BlockCopy(itsDataStore,0,aData,0,itsDataStoreIndex);
		}
		return aData;
	}

	/// <summary>
	/// Ticks are 100-nanosecond units since the start time, which ReceivedPaketSessionInfo may
	/// back-date.
	/// </summary>
	public long GetSessionTimeTicks() {
		return (DateTime.Now - itsSessionStartTime).Ticks;
	}

	/// <summary>
	/// Encodes and decodes the discovery status message. The separator is replaced by a space in
	/// names, so Encode output always splits into exactly three parts.
	/// </summary>
	private class SSHostInfo {
		public readonly string UserName;
		public readonly string SessionName;
		public readonly byte ID;
		const char itsSeparator = '@';
		public SSHostInfo(byte theHostID,string theUserName, string theSessionName) {
			ID=theHostID;
			UserName = theUserName.Replace(itsSeparator,' ');
			SessionName = theSessionName.Replace(itsSeparator,' ');
		}
		/// <summary>
		/// "3@Guest@Lobby" decodes to ID 3. A wrong part count or an ID that is not a byte is
		/// logged, and null is returned.
		/// </summary>
		public static SSHostInfo Decode(string theData) {
			string[] aData = theData.Split(itsSeparator);
			if(aData.Length == 3) {
				byte anID = 0;
				if(byte.TryParse(aData[0],out anID)) {
					return new SSHostInfo(anID,aData[1],aData[2]);	
				}else {
					Debug.LogError("could not parse HostID in '" + aData[0]+ "'");
					return null;
				}
			}else {
				Debug.LogError("could not decode SSHostInfo:'" + theData+ "'");
				return null;
			}
		}
		public string Encode() {
			return ID +""+ itsSeparator+""+UserName+""+itsSeparator+""+SessionName;
		}
	}
}
}
