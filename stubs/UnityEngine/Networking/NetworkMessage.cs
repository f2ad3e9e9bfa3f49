// Stand-in for Unity's UNet NetworkMessage: one received message handed to a handler.
namespace UnityEngine.Networking
{
	public class NetworkMessage
	{
		public NetworkConnection conn;
		public NetworkReader reader;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			TMsg aMessage = new TMsg();
			aMessage.Deserialize(reader);
			return aMessage;
		}
	}
}
