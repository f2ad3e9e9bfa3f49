/*
 * Defines the packet SessionServer exchanges: a header of version, command and body length, then a
 * body whose layout depends on the command. Factory methods build outgoing packets, and ToBytes
 * serializes them. On receipt, DecodeHeader must run before DecodeBody, because the body is
 * interpreted by the command the header sets.
 */
namespace DORRATEC.Network {
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;
class SessionServerPaket : IPaket{
	private byte itsVersion = 1;

	public enum ePaketCommand {
		KeepAlive,
		EnterSession,
		SessionInfo,
		DataFull,
		DataDiff,
		User,
	}

	private byte itsCommand;
	private int itsBodySize;
	private long itsSessionTime;

	private Dictionary<byte,IPAddress> itsSessionHosts = new Dictionary<byte,IPAddress>();
	private string itsSessionName = string.Empty;

	private byte[] itsData;

	public SessionServerPaket() {

	}

	public byte[] ToBytes() {
		// The body size is always recomputed here from itsData, overriding whatever a factory
		// method set.
		if(itsData == null) {
			itsBodySize = 0;
		}else {
			itsBodySize = itsData.Length;
		}
		NetworkDataConverter anNDC = new NetworkDataConverter();
		anNDC.Add(itsVersion);
		anNDC.Add(itsCommand);
		anNDC.Add(itsBodySize);

		byte[] aHeaderData = anNDC.GetBytes();
		if(itsBodySize > 0) {
			byte[] aData = new byte[aHeaderData.Length + itsData.Length];
			Buffer.BlockCopy(aHeaderData,0,aData,0,aHeaderData.Length);
			Buffer.BlockCopy(itsData,0,aData,aHeaderData.Length,itsData.Length);
			return aData;
		}else {
			return aHeaderData;
		}
	}

	public int GetHeaderSize() {
		// One byte of version, one of command and four for the body length, matching what ToBytes
		// writes.
		return 1+1+4;
	}

	public int GetBodySize() {
		return itsBodySize;
	}

	public void DecodeHeader(byte[] theData) {
		NetworkDataConverter anNDC = new NetworkDataConverter(theData);
		itsVersion = anNDC.ReadByte();
		itsCommand = anNDC.ReadByte();
		itsBodySize = anNDC.ReadInt();
	}

	/// <summary>
	/// KeepAlive and EnterSession carry no body. Session info holds the name, elapsed ticks, a
	/// one-byte count and then ID/IPv4 pairs. Data and user bodies keep the received array as it
	/// is.
	/// </summary>
	public void DecodeBody(byte[] theData) {
		NetworkDataConverter anNDC = new NetworkDataConverter(theData);
		switch(Command) {
			case ePaketCommand.KeepAlive: break;
			case ePaketCommand.EnterSession: break;
			case ePaketCommand.SessionInfo:
				itsSessionName = anNDC.ReadString();
				itsSessionTime = anNDC.ReadLong();
				// The count is a single byte, matching the byte cast in CreateSessionInfo, so at
				// most 255 hosts fit.
				byte aCount = anNDC.ReadByte();
				itsSessionHosts = new Dictionary<byte,IPAddress>();
				for(int anIndex=0;anIndex<aCount;anIndex++) {
					byte anID = anNDC.ReadByte();
					IPAddress anIP = anNDC.ReadIPAddress4();
					itsSessionHosts[anID] = anIP;
				}
				break;
			case ePaketCommand.DataFull:
			case ePaketCommand.DataDiff:
			case ePaketCommand.User:
				itsData =theData;
				break;
		}
	}

	#region accesors

	public ePaketCommand Command {
		get { 
			return (ePaketCommand)itsCommand; 
		}
	}

	public Dictionary<byte,IPAddress> Hosts {
		get {
			return itsSessionHosts;
		}
	}

	public string SessionName {
		get {
			return itsSessionName;
		}
	}

	public long SessionTime {
		get {
			return itsSessionTime;
		}
	}

	public bool IsDiff {
		get {
			if(Command == ePaketCommand.DataDiff) {
				return true;
			}
			return false;
		}
	}

	public byte[] Data {
		get {
			return itsData;
		}
	}
	#endregion

	#region factory methods
	public static SessionServerPaket CreateEnterRequest() {
		return new SessionServerPaket() { itsCommand = (byte)ePaketCommand.EnterSession,itsBodySize = 0};
	}
	public static SessionServerPaket CreateSessionInfo(string theSessionName,Dictionary<byte,IPAddress> theHosts, long theSessionTime) {
		NetworkDataConverter anNDC = new NetworkDataConverter();
		anNDC.Add(theSessionName);
		anNDC.Add(theSessionTime);
		anNDC.Add((byte)theHosts.Count);
		foreach(byte anID in theHosts.Keys) {
			anNDC.Add(anID);
			anNDC.Add(theHosts[anID]);
		}

		// itsData holds the encoded body for ToBytes, while name, hosts and time are also set so
		// the accessors work on the sending side.
		return new SessionServerPaket() { itsCommand = (byte)ePaketCommand.SessionInfo, itsSessionHosts=theHosts,itsSessionName=theSessionName,itsSessionTime = theSessionTime,
			itsData=anNDC.GetBytes(), itsBodySize=anNDC.GetBytes().Length};
	}
	public static SessionServerPaket CreateData(bool theIsDiff, byte[] theData) {
		SessionServerPaket aSSP = new SessionServerPaket();
		if(theIsDiff) {
			aSSP.itsCommand = (byte)ePaketCommand.DataDiff;
		}else {
			aSSP.itsCommand = (byte)ePaketCommand.DataFull;
		}		
		aSSP.itsData = theData;
		// ToBytes derives the real body size from itsData.
		aSSP.itsBodySize = 0;
		return aSSP;
	}

	public static SessionServerPaket CreateUser(byte[] theData) {
		// The body is the caller's bytes; ToBytes sets the body size.
		return new SessionServerPaket() { itsCommand = (byte)ePaketCommand.User, itsData = theData};
	}
	#endregion
}
}
