namespace DORRATEC
{
	/// <summary>
	/// Translation of GUI texts for the language of TTGlobals' setting. The project ships no translation
	/// data, so every text is its own translation.
	/// </summary>
	public static class GetText
	{
		#region PUBLIC

		public static string GetTranslation(string theText)
		{
			return theText;
		}

		#endregion
	}
}
