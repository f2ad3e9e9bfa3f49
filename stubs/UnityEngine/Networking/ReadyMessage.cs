// Stand-in for Unity's UNet NetworkSystem.ReadyMessage: the empty message ClientScene.Ready sends to the server.
namespace UnityEngine.Networking.NetworkSystem
{
	public class ReadyMessage : MessageBase
	{
	}
}
