using System;
using System.Collections.Generic;

/// <summary>
/// A deck: a named, ordered collection of deck items. Saved by TTDeckList with BinaryFormatter as "data.dat" in the deck's folder.
/// The items are saved in their own folders and added again when the decks are loaded, so they are not part of the deck's data,
/// nor are the selection and the actions (their targets are components).
/// </summary>
[Serializable]
public class TTDeck
{
	#region FIELDS

	public string itsID;
	public string itsName;
	private int itsOrder;

	[NonSerialized]
	private bool itsSelected;
	[NonSerialized]
	private List<TTDeckItem> itsDeckItems;

	[NonSerialized]
	public Action<TTDeck> ActionSelect;
	[NonSerialized]
	public Action<TTDeck> ActionDestroy;

	#endregion

	#region CONSTRUCTORS

	public TTDeck()
	{
		itsID = string.Empty;
		itsName = string.Empty;
		itsDeckItems = new List<TTDeckItem>();
	}

	#endregion

	#region PUBLIC

	public string GetName()
	{
		return itsName;
	}

	public void SetName(string theName)
	{
		itsName = theName;
	}

	public int GetOrder()
	{
		return itsOrder;
	}

	public void SetOrder(int theOrder)
	{
		itsOrder = theOrder;
	}

	public List<TTDeckItem> GetDeckItems()
	{
		// BinaryFormatter runs no constructor, so a loaded deck starts without a list
		if (itsDeckItems == null)
		{
			itsDeckItems = new List<TTDeckItem>();
		}
		return itsDeckItems;
	}

	public void SetSelected()
	{
		itsSelected = true;
		ActionSelect?.Invoke(this);
	}

	public void SetDeselected()
	{
		itsSelected = false;
	}

	public bool GetSelected()
	{
		return itsSelected;
	}

	public void Destroy()
	{
		ActionDestroy?.Invoke(this);
	}

	#endregion
}
