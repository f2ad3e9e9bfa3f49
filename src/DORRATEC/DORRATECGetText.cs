using UnityEngine;

/// <summary>
/// Conversions between Unity's SystemLanguage and ISO 639-1 codes for the languages the app offers.
/// </summary>
public static class DORRATECGetText
{
	#region PUBLIC

	public static string SystemLanguageToISO639_1(SystemLanguage theLanguage)
	{
		switch (theLanguage)
		{
			case SystemLanguage.German:
				return "de";
			case SystemLanguage.Chinese:
				return "zh";
			default:
				return "en";
		}
	}

	public static SystemLanguage ISO639_1ToSystemLanguage(string theCode)
	{
		switch (theCode)
		{
			case "de":
				return SystemLanguage.German;
			case "zh":
				return SystemLanguage.Chinese;
			default:
				return SystemLanguage.English;
		}
	}

	#endregion
}
