namespace DORRATEC.Network
{
	using System;
	using System.Net;

	/// <summary>
	/// How much of a paket's body has arrived from a remote host.
	/// </summary>
	public class ClientProgressEventArgs : EventArgs
	{
		public readonly IPAddress Remote;
		public readonly long Current;
		public readonly long Total;

		public ClientProgressEventArgs(IPAddress theRemote, long theCurrent, long theTotal)
		{
			Remote = theRemote;
			Current = theCurrent;
			Total = theTotal;
		}
	}
}
