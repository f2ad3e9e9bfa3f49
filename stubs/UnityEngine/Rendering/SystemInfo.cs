// Stand-in for Unity's SystemInfo: the device is this machine.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceName
		{
			get { return Environment.MachineName; }
		}
	}
}
