// Stand-in for Unity's UNet ChannelOption: channel settings a connection accepts (the TCP stand-in needs none).
namespace UnityEngine.Networking
{
	public enum ChannelOption
	{
		MaxPendingBuffers = 1,
	}
}
