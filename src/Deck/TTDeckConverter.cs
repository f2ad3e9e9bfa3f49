using UnityEngine;

/// <summary>
/// Brings decks saved by older Tagtool versions into the folder layout TTDeckList reads ("decks/name_id/itemID/...").
/// TTDeckList starts it once, on the first start, before it creates "My Deck". The older format is not part of this
/// repository and no such files exist here, so there is nothing to bring over: it only reports that it ran.
/// </summary>
public class TTDeckConverter : DORRATECObject
{
	#region PUBLIC

	public void StartConversion()
	{
		Debug.Log("TTDeckConverter: no decks of an older format to convert");
	}

	#endregion
}
