// Stand-in for Unity's Screen: size from TAGTOOL_SCREEN_WIDTH / TAGTOOL_SCREEN_HEIGHT (default 2048x1536); orientation and sleep kept as data.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, width and height never follow a real window, and setting orientation or
	/// sleepTimeout only stores the value.
	/// </summary>
	public static class Screen
	{
		private static int itsWidth = -1;
		private static int itsHeight = -1;

		public static int width
		{
			get
			{
				if (itsWidth < 0)
				{
					itsWidth = ReadSetting("TAGTOOL_SCREEN_WIDTH", 2048);
				}
				return itsWidth;
			}
		}

		public static int height
		{
			get
			{
				if (itsHeight < 0)
				{
					itsHeight = ReadSetting("TAGTOOL_SCREEN_HEIGHT", 1536);
				}
				return itsHeight;
			}
		}

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;

		private static int ReadSetting(string theName, int theDefault)
		{
			int aValue;
			string aText = Environment.GetEnvironmentVariable(theName);
			return int.TryParse(aText, out aValue) && aValue > 0 ? aValue : theDefault;
		}

		// Reads the size settings again (Engine.Reset).
		internal static void Reset()
		{
			itsWidth = -1;
			itsHeight = -1;
		}
	}
}
