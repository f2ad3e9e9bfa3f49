// Stand-in for Unity's UNet ClientScene: Ready tells the server this client is ready (the server then raises OnServerReady).
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public static class ClientScene
	{
		public static bool Ready(NetworkConnection conn)
		{
			if (conn == null)
			{
				Debug.LogError("Ready() called with invalid connection object: conn=null");
				return false;
			}
			// Checks this connection only; Unity checks one static ready flag.
			if (conn.isReady)
			{
				Debug.LogError("A connection has already been set as ready. There can only be one.");
				return false;
			}
			conn.isReady = true;
			return conn.Send(MsgType.Ready, new ReadyMessage());
		}
	}
}
