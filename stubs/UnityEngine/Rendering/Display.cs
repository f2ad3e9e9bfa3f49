// Stand-in for Unity's Display: the device's own display (main, as large as the Screen setting) and the external displays the
// player connects and disconnects at run time, as plugging a cable would; each keeps the size it renders at.
using System.Linq;

namespace UnityEngine
{
	public class Display
	{
		#region Statics
		public static Display main { get; } = new Display(0, 0);
		public static Display[] displays { get; private set; } = new Display[] { main };

		public static void Connect(int theWidth, int theHeight)
		{
			displays = displays.Append(new Display(theWidth, theHeight)).ToArray();
		}

		public static void Disconnect(Display theDisplay)
		{
			displays = displays.Where(d => d != theDisplay).ToArray();
		}

		// A new play: the device's display alone, rendering at its own size.
		internal static void Reset()
		{
			displays = new Display[] { main };
			main.SetRenderingResolution(0, 0);
		}
		#endregion

		// 0: the Screen size (main) or the system size (rendering)
		private readonly int itsWidth;
		private readonly int itsHeight;
		private int itsRenderingWidth;
		private int itsRenderingHeight;

		private Display(int theWidth, int theHeight)
		{
			itsWidth = theWidth;
			itsHeight = theHeight;
		}

		public int systemWidth
		{
			get { return itsWidth > 0 ? itsWidth : Screen.width; }
		}

		public int systemHeight
		{
			get { return itsHeight > 0 ? itsHeight : Screen.height; }
		}

		public int renderingWidth
		{
			get { return itsRenderingWidth > 0 ? itsRenderingWidth : systemWidth; }
		}

		public int renderingHeight
		{
			get { return itsRenderingHeight > 0 ? itsRenderingHeight : systemHeight; }
		}

		public void Activate()
		{
		}

		public void SetRenderingResolution(int theWidth, int theHeight)
		{
			itsRenderingWidth = theWidth;
			itsRenderingHeight = theHeight;
		}
	}
}
