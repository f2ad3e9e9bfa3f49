/*
 * Help menu page that routes its buttons to other pages through the menu manager: the header goes
 * back to the main menu, and two buttons open the welcome screens and the credits page. The
 * community button instead opens an external web page through Application.OpenURL, leaving the
 * menus as they are.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// ##################################################
public class TTGuiMenuHelp : TTGuiControl
{
	// ##################################################

	private TTGuiMenuManager itsMenuManager;

	public TTGuiButton itsButtonHeader;
	public TTGuiButton itsButtonWelcomeScreens;
	public TTGuiButton itsButtonCommunity;
	public TTGuiButton itsButtonCredits;

	// ##################################################

	public override void StartInternal()
	{
		// ##################################################
		base.StartInternal();
		// The menu handlers dereference this without a null check, so it must be set before any
		// button release arrives.
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

		// ##################################################
		itsButtonHeader.EventReleased += this.HandleButtonHeaderReleased;
		itsButtonWelcomeScreens.EventReleased += this.HandleButtonWelcomeScreensReleased;
		itsButtonCommunity.EventReleased += this.HandleButtonCommunityReleased;
		itsButtonCredits.EventReleased += this.HandleEventButtonCreditsReleased;
	}

	private void HandleEventButtonCreditsReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuCredits(true);
	}

	private void HandleButtonWelcomeScreensReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuWelcome(true);
	}

	private void HandleButtonCommunityReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// Hands the address to the platform; the app's own menu state is not changed.
		Application.OpenURL("https://www.drawing-community.example/");
	}

	private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuMain(true);
	}
}
