using System;
using UnityEngine;

/// <summary>
/// One saved picture in a deck: its ID (the name of its folder), the ID of the root node its commands recreate, order, version of the
/// command format and whether it is the deck's main item. Saved by TTDeckList with BinaryFormatter as "data.dat" in the item's folder;
/// preview texture, deck and actions are not part of the saved data.
/// </summary>
[Serializable]
public class TTDeckItem
{
	#region FIELDS

	public static int itsSerializerVersion = 1;

	public string itsID;
	public Guid itsRootCommandID;
	private int itsOrder;
	private int itsVersion;
	private bool itsIsMain;

	[NonSerialized]
	private Texture2D itsTexture;
	[NonSerialized]
	private TTDeck itsDeck;

	[NonSerialized]
	public Action<TTDeckItem> ActionDestroy;
	[NonSerialized]
	public Action<TTDeckItem, Vector2, TTDataStore.eLoadType> ActionSelect;
	[NonSerialized]
	public Action<TTDeckItem> ActionSetMain;

	#endregion

	#region CONSTRUCTORS

	public TTDeckItem()
	{
		itsID = string.Empty;
	}

	#endregion

	#region PUBLIC

	public int GetOrder()
	{
		return itsOrder;
	}

	public void SetOrder(int theOrder)
	{
		itsOrder = theOrder;
	}

	public int GetVersion()
	{
		return itsVersion;
	}

	public void SetVersion(int theVersion)
	{
		itsVersion = theVersion;
	}

	public bool GetIsMain()
	{
		return itsIsMain;
	}

	public void SetMain(bool theIsMain)
	{
		itsIsMain = theIsMain;
		if (theIsMain)
		{
			ActionSetMain?.Invoke(this);
		}
	}

	public Texture2D GetTexture()
	{
		return itsTexture;
	}

	public void SetTexture(Texture2D theTexture)
	{
		itsTexture = theTexture;
	}

	public TTDeck GetDeck()
	{
		return itsDeck;
	}

	public void SetDeck(TTDeck theDeck)
	{
		itsDeck = theDeck;
	}

	public void Select(Vector2 thePositionWorld, TTDataStore.eLoadType theLoadType)
	{
		ActionSelect?.Invoke(this, thePositionWorld, theLoadType);
	}

	public void Destroy()
	{
		ActionDestroy?.Invoke(this);
	}

	#endregion
}
