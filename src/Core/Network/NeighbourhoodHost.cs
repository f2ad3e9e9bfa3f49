namespace DORRATEC.Network
{
	using System;
	using System.Net;

	/// <summary>
	/// A host heard by NeighbourhoodDiscovery: its address, its last status message, where it hears direct datagrams and when it was last heard.
	/// </summary>
	public class NeighbourhoodHost
	{
		public IPAddress Remote;
		public string Message;

		internal IPEndPoint itsEndPoint;
		internal DateTime itsLastSeen;

		public NeighbourhoodHost(IPAddress theRemote, string theMessage)
		{
			Remote = theRemote;
			Message = theMessage;
		}
	}
}
