/*
 * Runs a shared clock that wraps at 100 seconds and advances only when something calls
 * UpdateMethod. A server broadcasts the clock every itsSyncInterval seconds, and any received
 * value overwrites the local clock.
 */
using UnityEngine;

public class TTTimeManager : DORRATECObject 
{
	public int itsSyncInterval = 10;

	private TTNetwork itsNetwork;
	private TTNetworkClient itsNetworkClient;

	private float itsLastSyncTime;
	private float itsTime;

	void Start() 
	{
		itsNetwork = DORRATECAccessor.GetObject<TTNetwork> ();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient> ();
		itsNetworkClient.EventReceivedMessageTimeSync += HandleEventReceivedTimeSync;
	}

	public void UpdateMethod()
	{
		itsTime += Time.deltaTime;
		// Wraps the clock, so 99.5 plus a 0.7 frame gives 100.2, which is stored as 0.2.
		itsTime %= 100.0f;

		if (Time.time > itsLastSyncTime + itsSyncInterval) 
		{
			itsLastSyncTime = Time.time;
			if (itsNetwork.GetNetworkType () == TTNetwork.eNetworkType.eServer) 
			{
				itsNetworkClient.SendTimeSync (itsTime);
			}
		}
	}

	public void SetTime(float theTime)
	{
		itsTime = theTime;
	}

	public float GetTime()
	{
		return itsTime;
	}

	private void HandleEventReceivedTimeSync(TTNetworkMessageFloat theMessage)
	{
		SetTime (theMessage.itsFloat);
	}
}
