// Stand-in for Unity's UNet MsgType: the engine's own message ids (user ids start at 48).
namespace UnityEngine.Networking
{
	public class MsgType
	{
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Ready = 35;
	}
}
