/*
 * Shows the deck inspector only while at least one deck item is selected. Its insert and delete
 * buttons act on the selected items through TTGuiDeckItems, and share opens the network users
 * menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiInspectorDecks : TTGuiControl {

	private TTData itsData;
	private TTGuiDeckItems itsGuiDeckItems;
	private TTGuiMenuManager itsPanelTop;
	public TTGuiButton itsButtonInsert;
	public TTGuiButton itsButtonShare;
	public TTGuiButton itsButtonDelete;

    public override void StartInternal () {
		base.StartInternal ();
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsData.EventChangeDeckItems += HandleEventDeckItemsChanged;
		itsGuiDeckItems = DORRATECAccessor.GetObject<TTGuiDeckItems>();
		itsPanelTop = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsButtonInsert.EventTap += HandleEventButtonInsert;
		itsButtonShare.EventTap += HandleEventButtonShare;
		itsButtonDelete.EventTap += HandleEventButtonDelete;
    }

	private void HandleEventButtonInsert(object theObject, PointerEventData theData) {
		itsGuiDeckItems.LoadSelectedDeckItems ();
	}
	
	private void HandleEventButtonShare(object theObject, PointerEventData theData) {
		itsPanelTop.OpenMenuNetworkUsers (true);
	}

	private void HandleEventButtonDelete(object theObject, PointerEventData theData) {
		itsGuiDeckItems.DeleteSelectedDeckItems ();
	}

	/// <summary>
	/// Runs on every deck item change: one or more selected items show the inspector, and none hide
	/// it.
	/// </summary>
	private void HandleEventDeckItemsChanged() {
		if (itsGuiDeckItems.GetDeckItemsSelected ().Count > 0) {
			gameObject.SetActive (true);
		} else {
			gameObject.SetActive (false);
		}
	}
}
