/*
 * Runs the network menu. It connects its buttons to the network server and client, lets the user
 * edit their network name through the shared input panel, and shows only the session buttons that
 * fit the current connection state. StartInternal subscribes the button handlers and resolves
 * every collaborator through DORRATECAccessor. OnEnable refreshes the button set, the Pro badge
 * and the name label each time the menu is shown. Handlers that move away from this menu hand
 * control to the menu manager, whose CloseAll hides the open panels first.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuNetwork : TTGuiControl
{
	private TTGuiPanelInput itsPanelInput;
	private TTGuiMessageSystem itsMessageSystem;
	private TTIAPManager itsIAPManager;
	private TTGuiMenuManager itsMenuManager;
	private TTGuiSpriteManager itsSpriteManager;

	public TTGuiControl itsHeader;
	public TTGuiButton itsButtonSessionName;
	public TTGuiButton itsButtonStartSession;
	public TTGuiButton itsButtonStopSession;
	public TTGuiButton itsButtonFindSessions;
	public TTGuiButton itsButtonExitSession;

	private TTNetwork itsNetwork;
	private TTNetworkClient itsNetworkClient;
	private TTNetworkServer itsNetworkServer;

	public GameObject itsIconPro;

	public TTGuiMenuNetwork()
	{
	}

	public override void StartInternal()
	{
		base.StartInternal();

		itsButtonSessionName.EventReleased += HandleButtonSessionNameReleased;
		itsButtonStartSession.EventReleased += HandleButtonStartSessionReleased;
		itsButtonStopSession.EventReleased += HandleButtonStopSessionReleased;
		itsButtonFindSessions.EventReleased += HandleButtonFindSessionsReleased;
		itsButtonExitSession.EventReleased += HandleButtonExitSessionReleased;

		itsPanelInput = DORRATECAccessor.GetObject<TTGuiPanelInput>();
		itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
		itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsSpriteManager = DORRATECAccessor.GetObject<TTGuiSpriteManager>();

		itsNetwork = DORRATECAccessor.GetObject<TTNetwork>();
		// Keeps the session-name label current while the menu is visible; OnEnable repeats the
		// refresh for changes made while it was hidden.
		itsNetwork.EventNetworkNameChanged += HandleNetworkIDChanged;
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
		itsNetworkServer = DORRATECAccessor.GetObject<TTNetworkServer>();
	}

	/// <summary>
	/// Returns early while the IAP manager reference is still unset, so calls from OnEnable before
	/// StartInternal has assigned it do nothing.
	/// </summary>
	private void UpdateIconPro()
	{
		if (itsIAPManager == null)
		{
			return;
		}

		// The Pro badge appears only for users without the PurchasedPro setting and is hidden once
		// it is set.
		if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
		{
			itsIconPro.SetActive(false);
		}
		else
		{
			itsIconPro.SetActive(true);
		}
	}

	public void HandleButtonSessionNameReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// One-shot subscription: HandleEventPanelInputFinishedInput removes itself after storing
		// the name, so each press handles exactly one finished input.
		itsPanelInput.EventFinishedInput += HandleEventPanelInputFinishedInput;
		// The field is prefilled with the current network name, so confirming without edits stores
		// the same name again.
		itsPanelInput.Open(itsSpriteManager.GetSpritePerson(), itsNetwork.GetNetworkName(), "Please enter your name", true);
	}

	private void HandleEventPanelInputFinishedInput(String theString)
	{
		// Setting the name presumably raises EventNetworkNameChanged, which reaches
		// HandleNetworkIDChanged and rewrites the button label.
		itsNetwork.SetNetworkName(theString);
		itsPanelInput.EventFinishedInput -= HandleEventPanelInputFinishedInput;
	}

	private void HandleNetworkIDChanged()
	{
		if (itsNetwork != null)
		{
			String txt = DORRATEC.GetText.GetTranslation("My name is ");
			// Only the leading phrase is translated; the name is wrapped in a rich-text color tag
			// with a space on each side, e.g. name "Host1" gives "My name is <color=#…> Host1
			// </color>" with the color taken from TTSceneGraphColorManager.itsColorUser.
			String toSet = txt + "<color=#" + TTSceneGraphColorManager.itsColorUser + "> " + itsNetwork.GetNetworkName() + " </color>";
			itsButtonSessionName.SetText(toSet);
		}
	}

	private void HandleButtonStartSessionReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// Hosting is gated on PurchasedPro; other users get the Tagtool Pro message instead of a
		// session.
		if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
		{
			itsNetworkServer.StartSession();
		}
		else
		{
			itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to create a network session!");
		}
		// Runs in both branches, so the menu closes whether or not a session was started.
		itsMenuManager.CloseAll();
	}

	private void HandleEventYes()
	{
	}

	private void HandleEventNo()
	{
	}

	private void HandleButtonStopSessionReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsNetworkServer.StopSession();
		// The menu stays open after stopping, so the buttons are refreshed in place to swap Stop
		// for Start and Find.
		UpdateButtonStates();
	}

	private void HandleButtonFindSessionsReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsNetworkClient.StartFindingSessions();
		// OpenMenuNetworkSessions calls CloseAll first, so this menu is hidden while the sessions
		// list is shown.
		itsMenuManager.OpenMenuNetworkSessions(true);
	}

	private void HandleButtonExitSessionReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsNetworkClient.ExitSession();
		// CloseAll inside OpenMenuNetwork hides the network panel first, so MenuOpen(true) finds
		// it inactive and activates it again instead of returning early.
		itsMenuManager.OpenMenuNetwork(true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Refreshes the state-dependent buttons, the Pro badge and the name label on every show,
		// since the network state may have changed while the menu was hidden.
		UpdateButtonStates();
		UpdateIconPro();
		HandleNetworkIDChanged();
	}

	/// <summary>
	/// Returns early until StartInternal has resolved itsNetwork, then hides all four session
	/// buttons and shows only the ones that match the current state.
	/// </summary>
	private void UpdateButtonStates()
	{
		if (itsNetwork == null)
		{
			return;
		}

		itsButtonStartSession.gameObject.SetActive(false);
		itsButtonStopSession.gameObject.SetActive(false);
		itsButtonFindSessions.gameObject.SetActive(false);
		itsButtonExitSession.gameObject.SetActive(false);

		// Three cases: a connected client sees only Exit; a running network discovery shows only
		// Stop; otherwise Start and Find are shown.
		if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eClient && itsNetwork.GetIsClientConnected())
		{
			itsButtonExitSession.gameObject.SetActive(true);
			itsButtonExitSession.GetRectTransform().SetAsFirstSibling();
		}
		else
		{
			if (itsNetwork.GetIsNetworkDiscoveryRunning())
			{
				itsButtonStopSession.gameObject.SetActive(true);
				itsButtonStopSession.GetRectTransform().SetAsFirstSibling();
			}
			else
			{
				itsButtonStartSession.gameObject.SetActive(true);
				itsButtonStartSession.GetRectTransform().SetAsFirstSibling();

				itsButtonFindSessions.gameObject.SetActive(true);
				itsButtonFindSessions.GetRectTransform().SetAsFirstSibling();
			}
		}
		// Each SetAsFirstSibling moves its button to index 0, so the last call ends up on top. In
		// the idle case the final order is header, session name, Find, Start.
		itsButtonSessionName.GetRectTransform().SetAsFirstSibling();
		itsHeader.GetRectTransform().SetAsFirstSibling();
	}
}
