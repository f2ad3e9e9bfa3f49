using UnityEngine;

/// <summary>
/// Logging of the DORRATEC framework: messages go to Debug.Log*, prefixed by their category when one is given.
/// </summary>
public static class DORRATECDebug
{
	#region PRIVATE

	private static string Format(string theMessage, string theCategory)
	{
		if (string.IsNullOrEmpty(theCategory))
		{
			return theMessage;
		}
		return "[" + theCategory + "] " + theMessage;
	}

	#endregion

	#region PUBLIC

	public static void LogInfo(string theMessage, string theCategory = null)
	{
		Debug.Log(Format(theMessage, theCategory));
	}

	public static void LogWarning(string theMessage, string theCategory = null)
	{
		Debug.LogWarning(Format(theMessage, theCategory));
	}

	public static void LogError(string theMessage, string theCategory = null)
	{
		Debug.LogError(Format(theMessage, theCategory));
	}

	#endregion
}
