// Stand-in for Unity's UNet ConnectionConfig: settings held as data (the TCP stand-in has no queue limits).
namespace UnityEngine.Networking
{
	public class ConnectionConfig
	{
		public ushort MaxSentMessageQueueSize = 128;
		public uint InitialBandwidth = 0;
	}
}
