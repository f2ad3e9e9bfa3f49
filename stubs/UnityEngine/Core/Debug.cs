// Stand-in for Unity's Debug: the log goes to standard error.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object theMessage)
		{
			Write("Log", theMessage);
		}

		public static void LogWarning(object theMessage)
		{
			Write("Warning", theMessage);
		}

		public static void LogError(object theMessage)
		{
			Write("Error", theMessage);
		}

		public static void LogException(Exception theException)
		{
			Write("Exception", theException);
		}

		private static void Write(string theKind, object theMessage)
		{
			Console.Error.WriteLine("[" + theKind + "] " + (theMessage == null ? "Null" : theMessage.ToString()));
		}
	}
}
