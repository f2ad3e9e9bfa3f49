/*
 * Import menu page whose two buttons forward taps to the menu manager's photo and image handlers,
 * which do the actual work.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// ##################################################
public class TTGuiMenuImport : TTGuiControl
{
	// ##################################################

	private TTGuiMenuManager itsMenuManager;

	public TTGuiButton itsButtonTakePhoto;
	public TTGuiButton itsButtonImportPicture;

	// ##################################################

	public override void StartInternal()
	{
		// ##################################################
		base.StartInternal();
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

		// ##################################################
		itsButtonTakePhoto.EventTap += this.HandleEventButtonTakePhoto;
		itsButtonImportPicture.EventTap += this.HandleEventButtonImportPicture;
	}

	private void HandleEventButtonTakePhoto(System.Object theObject, PointerEventData theData)
	{
		// The sender is replaced with null, so the manager's handler cannot tell this page from
		// other callers; only the pointer data is passed on.
		itsMenuManager.HandleEventButtonAddPhoto(null, theData);
	}

	private void HandleEventButtonImportPicture(System.Object theObject, PointerEventData theData)
	{
		itsMenuManager.HandleEventAddImage(null, theData);
	}
}
