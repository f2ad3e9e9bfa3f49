// Stand-in for Unity's per-frame network update (UNetStaticUpdate, NetworkServer/NetworkClient/NetworkDiscovery updates): Poll runs once a frame (an Engine frame hook, added when networking starts) to send due discovery datagrams and to run, on the frame loop, what the socket threads and the host's own client queued.
using System;
using System.Collections.Concurrent;

namespace UnityEngine.Networking
{
	public static class NetworkTransportPump
	{
		private const int kMaxActionsPerPoll = 100000;

		private static ConcurrentQueue<Action> itsQueue = new ConcurrentQueue<Action>();

		// called when a server, client or discovery starts
		internal static void Hook()
		{
			Engine.AddFrameHook(Poll);
		}

		internal static void Enqueue(Action theAction)
		{
			itsQueue.Enqueue(theAction);
		}

		// the play ends (Engine.Reset): every socket closes and nothing queued for the old scene runs
		internal static void Reset()
		{
			NetworkDiscovery.StopAll();
			NetworkClient.ShutdownAll();
			NetworkServer.Shutdown();
			itsQueue = new ConcurrentQueue<Action>();
		}

		public static void Poll()
		{
			NetworkDiscovery.SendDueBroadcasts();

			Action aAction;
			int aCount = 0;
			while (aCount < kMaxActionsPerPoll && itsQueue.TryDequeue(out aAction))
			{
				aCount++;
				try
				{
					aAction();
				}
				catch (Exception e)
				{
					// as Unity: logged, and the next message goes on
					Engine.Exceptions.Add(e);
					Debug.LogException(e);
				}
			}
		}
	}
}
