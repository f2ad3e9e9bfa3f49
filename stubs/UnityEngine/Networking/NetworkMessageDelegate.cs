// Stand-in for Unity's UNet NetworkMessageDelegate: a message handler.
namespace UnityEngine.Networking
{
	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);
}
