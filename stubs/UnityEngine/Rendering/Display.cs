// Stand-in for Unity's Display: the machine's one display, as large as the Screen setting; no external displays.
namespace UnityEngine
{
	public class Display
	{
		#region Statics
		public static Display main { get; } = new Display();
		public static Display[] displays { get; } = new Display[] { main };
		#endregion

		private Display()
		{
		}

		public bool active { get; private set; } = true;

		public int systemWidth
		{
			get { return Screen.width; }
		}

		public int systemHeight
		{
			get { return Screen.height; }
		}

		public void Activate()
		{
			active = true;
		}

		public void SetRenderingResolution(int theWidth, int theHeight)
		{
		}
	}
}
