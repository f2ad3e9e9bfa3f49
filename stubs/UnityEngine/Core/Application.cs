// Stand-in for Unity's Application: folders from TAGTOOL_DATA_PATH / TAGTOOL_CACHE_PATH / TAGTOOL_STREAMING_ASSETS; OpenURL logs; Quit ends the player.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isPlaying
		{
			get { return true; }
		}

		public static RuntimePlatform platform
		{
			// Always LinuxPlayer, whatever the host runs; Unity reports the platform the player is
			// actually running on.
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool runInBackground { get; set; }

		public static string identifier
		{
			get { return "com.example.tagtool"; }
		}

		public static string persistentDataPath
		{
			get { return Folder("TAGTOOL_DATA_PATH", Path.Combine(Directory.GetCurrentDirectory(), "data")); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("TAGTOOL_CACHE_PATH", Path.Combine(persistentDataPath, "cache")); }
		}

		public static string streamingAssetsPath
		{
			get
			{
				string aPath = Environment.GetEnvironmentVariable("TAGTOOL_STREAMING_ASSETS");
				return string.IsNullOrEmpty(aPath) ? Path.Combine(AppContext.BaseDirectory, "StreamingAssets") : Path.GetFullPath(aPath);
			}
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		// The folder from the setting (or the default), created if missing, without a trailing separator.
		private static string Folder(string theSetting, string theDefault)
		{
			string aPath = Environment.GetEnvironmentVariable(theSetting);
			aPath = Path.GetFullPath(string.IsNullOrEmpty(aPath) ? theDefault : aPath).TrimEnd('/', '\\');
			Directory.CreateDirectory(aPath);
			return aPath;
		}

		/// <summary>
		/// Only logs the URL here; Unity's OpenURL hands it to the operating system to open.
		/// </summary>
		public static void OpenURL(string theURL)
		{
			Debug.Log("Application.OpenURL: " + theURL);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.IsQuitRequested = true;
		}
	}
}
