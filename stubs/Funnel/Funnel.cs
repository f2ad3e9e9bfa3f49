// Stand-in for the Funnel asset (Syphon output on macOS): no Syphon host here, the component only holds its settings.
using UnityEngine;

namespace Funnel
{
	public class Funnel : MonoBehaviour
	{
		public int screenWidth = 1280;
		public int screenHeight = 720;
		public int antiAliasing = 1;
	}
}
