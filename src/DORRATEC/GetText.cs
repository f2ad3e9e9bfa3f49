using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DORRATEC
{
	/// <summary>
	/// Translation of GUI texts for the language of TTGlobals' setting. The translations ship in StreamingAssets as
	/// translations/ISO639-1.txt, one "text=translation" a line; an untranslated text is its own translation.
	/// </summary>
	public static class GetText
	{
		#region PRIVATE

		private static string itsLanguage;
		private static Dictionary<string, string> itsTranslations = new Dictionary<string, string>();

		private static void ReadTranslations(string theLanguage)
		{
			itsLanguage = theLanguage;
			itsTranslations = new Dictionary<string, string>();
			string aPath = Path.Combine(TTFileIO.GetStreaminAssetPath(), "translations", theLanguage + ".txt");
			if (!File.Exists(aPath))
			{
				return;
			}
			foreach (string aLine in File.ReadAllLines(aPath))
			{
				int anIndex = aLine.IndexOf('=');
				if (anIndex > 0)
				{
					itsTranslations[aLine.Substring(0, anIndex).Replace("\\n", "\n")] = aLine.Substring(anIndex + 1).Replace("\\n", "\n");
				}
			}
		}

		#endregion

		#region PUBLIC

		public static string GetTranslation(string theText)
		{
			string aLanguage = DORRATECGetText.SystemLanguageToISO639_1(TTGlobals.GetSettingLanguage());
			if (aLanguage != itsLanguage)
			{
				ReadTranslations(aLanguage);
			}
			string aTranslation;
			if (theText != null && itsTranslations.TryGetValue(theText, out aTranslation))
			{
				return aTranslation;
			}
			return theText;
		}

		#endregion
	}
}
