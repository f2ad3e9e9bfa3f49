using System;

/// <summary>
/// What TTDeckList keeps between runs besides the decks: the ID of the deck opened last. Saved with BinaryFormatter as "decks/savedata.dat".
/// </summary>
[Serializable]
public class TTDeckListSaveData
{
	#region FIELDS

	private string itsLastOpenedDeckID;

	#endregion

	#region CONSTRUCTORS

	public TTDeckListSaveData()
	{
		itsLastOpenedDeckID = string.Empty;
	}

	#endregion

	#region PUBLIC

	public string GetLastOpenedDeckID()
	{
		return itsLastOpenedDeckID;
	}

	public void SetLastOpenedDeckID(string theLastOpenedDeckID)
	{
		itsLastOpenedDeckID = theLastOpenedDeckID;
	}

	#endregion
}
