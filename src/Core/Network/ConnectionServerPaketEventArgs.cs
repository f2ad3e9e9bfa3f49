namespace DORRATEC.Network
{
	using System;
	using System.Net;

	/// <summary>
	/// A paket that arrived on a connection, with the connection's local and remote address.
	/// </summary>
	public class ConnectionServerPaketEventArgs<T> : EventArgs where T : IPaket
	{
		public readonly T Paket;
		public readonly IPAddress LocalIP;
		public readonly IPAddress RemoteIP;

		public ConnectionServerPaketEventArgs(T thePaket, IPAddress theLocalIP, IPAddress theRemoteIP)
		{
			Paket = thePaket;
			LocalIP = theLocalIP;
			RemoteIP = theRemoteIP;
		}
	}
}
