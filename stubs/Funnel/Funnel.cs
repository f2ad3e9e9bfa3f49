// Stand-in for the Funnel asset (Syphon output on macOS): no Syphon host here, the component holds its settings and
// reports when the output starts and stops (the camera's picture at screenWidth x screenHeight would be served).
using UnityEngine;

namespace Funnel
{
	public class Funnel : MonoBehaviour
	{
		public int screenWidth = 1280;
		public int screenHeight = 720;
		public int antiAliasing = 1;

		private bool itsIsServing;

		private void OnEnable()
		{
			itsIsServing = true;
			Debug.Log("[Funnel] Syphon server started: " + screenWidth + "x" + screenHeight + " (no Syphon host on this machine)");
		}

		private void OnDisable()
		{
			if (itsIsServing)
			{
				itsIsServing = false;
				Debug.Log("[Funnel] Syphon server stopped");
			}
		}
	}
}
