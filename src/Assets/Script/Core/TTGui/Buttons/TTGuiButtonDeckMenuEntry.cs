/*
 * Builds one entry of the deck list menu, showing a deck's name with More, Trash and Rename
 * sub-buttons. SetDeck binds the deck, StartInternal wires the sub-buttons and looks up the sprite
 * manager, menu manager and GUI from the accessor, and each handler acts on the bound deck.
 * Pressing More expands this entry and collapses its siblings under the same parent. Rename goes
 * through the shared input panel and saves the result through the deck list. Trash asks for
 * confirmation in a yes/no menu while the controls are locked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;
using TinyTeam.UI;

public class TTGuiButtonDeckMenuEntry : TTGuiButton
{
	private TTGuiSpriteManager 	itsSpriteManager = null;
	private TTGuiMenuManager    itsMenuManager = null;

	public bool 	itsShowSubbuttons = true;
	public TTGuiButton	itsButtonMore;
	public TTGuiButton	itsButtonTrash;
	public TTGuiButton	itsButtonRename;

	TTDeck 		itsDeck;
	TTGUI		itsTTGui;
	TTGuiPanelInput	itsPanelDeckRename;

	/// <summary>
	/// Trash and Rename start hidden and their handlers are subscribed before the base setup runs.
	/// More stays visible unless sub-buttons are switched off, in which case all three are hidden.
	/// </summary>
	public override void StartInternal() 
	{
		itsButtonTrash.gameObject.SetActive(false);
		itsButtonTrash.EventReleased += this.HandleButtonTrashReleased;
		itsButtonRename.gameObject.SetActive(false);
		itsButtonRename.EventReleased += this.HandleButtonRenameReleased;
		itsButtonMore.EventReleased += this.HandleButtonMoreReleased;

		base.StartInternal();

		if( itsShowSubbuttons == false )
		{
			itsButtonMore.gameObject.SetActive(false);
			itsButtonTrash.gameObject.SetActive(false);
			itsButtonRename.gameObject.SetActive(false);
		}

		itsSpriteManager    = DORRATECAccessor.GetObject<TTGuiSpriteManager>();
		itsMenuManager      = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsTTGui			= DORRATECAccessor.GetObject<TTGUI>();
	}

	/// <summary>
	/// The input panel is shared, so this handler unsubscribes itself once it has run. Without
	/// that, a later rename started from another entry would also rename this deck. The deck list
	/// is told of the new name, the deck object takes it, the deck data is saved, and the label is
	/// updated.
	/// </summary>
	void		HandleEventPanelDeckRenameFinishedInput(string theText)
	{
		var aDeckList = DORRATECAccessor.GetObject<TTDeckList>();
		aDeckList.RenameDeck(itsDeck,theText);

		itsDeck.SetName(theText);
		aDeckList.SaveDeckData(itsDeck);
		itsPanelDeckRename.EventFinishedInput -= this.HandleEventPanelDeckRenameFinishedInput;

		this.SetText(theText);
	}

	/// <summary>
	/// Collapses every sibling entry and expands only this one, so at most one entry under the
	/// parent shows Trash and Rename.
	/// </summary>
	private void HandleButtonMoreReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData) 
	{
		var aParent = this.transform.parent;

		var aButtons = aParent.GetComponentsInChildren<TTGuiButtonDeckMenuEntry>();
	
		foreach(var aButton in aButtons)
		{
			if( aButton == this)
			{
				aButton.ExpandSubButtons(true);
			}
			else
			{
				aButton.ExpandSubButtons(false);
			}
		}
	}


	public void HandleButtonRenameReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData) 
	{
		itsPanelDeckRename = DORRATECAccessor.GetObject<TTGuiPanelInput>();
		itsPanelDeckRename.EventFinishedInput += this.HandleEventPanelDeckRenameFinishedInput;
		// The panel opens prefilled with the deck's current name.
		itsPanelDeckRename.Open(itsSpriteManager.GetSpriteDeck(),itsDeck.GetName(),"Please enter the deck name",false);
	}


	/// <summary>
	/// When sub-buttons are off, all three stay hidden no matter which way the entry is expanded.
	/// Otherwise expanding swaps More for Trash and Rename, and collapsing swaps them back.
	/// </summary>
	public void ExpandSubButtons(bool theExpand) 
	{
		if( itsShowSubbuttons == false )
		{
			itsButtonMore.gameObject.SetActive(false);
			itsButtonTrash.gameObject.SetActive(false);
			itsButtonRename.gameObject.SetActive(false);
		}
		else if (theExpand) 
		{
			itsButtonMore.gameObject.SetActive(false);
			itsButtonTrash.gameObject.SetActive(true);
			itsButtonRename.gameObject.SetActive(true);
		} 
		else 
		{
			itsButtonMore.gameObject.SetActive(true);
			itsButtonTrash.gameObject.SetActive(false);
			itsButtonRename.gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// Closes the deck menu and locks the controls before asking. Both answers unlock the controls
	/// again.
	/// </summary>
	private void HandleButtonTrashReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData) 
	{
		itsMenuManager.OpenMenuDecks(false);
		itsTTGui.ActivatePanelLockControls(true);

		string aMessage = "Really <color=#" + TTSceneGraphColorManager.itsColorRed +">delete</color> deck <color=#ffffff>" + itsDeck.GetName() + "</color> ?";
		itsMenuManager.OpenMenuYesNo(true, aMessage, this.HandleEventDeleteDeck, this.HandleEventDoNotDeleteDeck);
	}


	/// <summary>
	/// Unlocks the controls after the deck destroys itself.
	/// </summary>
	void HandleEventDeleteDeck() 
	{
		itsDeck.Destroy();
		itsTTGui.ActivatePanelLockControls(false);
	}


	void HandleEventDoNotDeleteDeck() 
	{
		itsTTGui.ActivatePanelLockControls(false);
	}


	/// <summary>
	/// For the deck whose ID equals the list's default deck ID, the flag is cleared as well as the
	/// buttons hidden. This keeps ExpandSubButtons from showing them again later.
	/// </summary>
	public void SetDeck(TTDeck theDeck)
	{
		itsDeck = theDeck;

		//Do not allow renaming or deleting the default mydeck for now
		if (theDeck.itsID == TTDeckList.itsMyDeckID) 
		{
			itsShowSubbuttons = false;
			itsButtonMore.gameObject.SetActive(false);
			itsButtonTrash.gameObject.SetActive(false);
			itsButtonRename.gameObject.SetActive(false);
		}

		itsLabel.text = itsDeck.GetName() ;
	}

	public TTDeck GetDeck()
	{
		return itsDeck;
	}
}
