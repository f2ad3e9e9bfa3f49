/*
 * Shows and hides the app's menu panels and performs the add-layer, add-photo, add-image and
 * add-viewport actions. Every OpenMenuX(true) calls CloseAll before activating its own panel, so
 * opening through these methods leaves that panel as the only one shown, while OpenMenuX(false)
 * hides just that panel. All showing and hiding goes through MenuOpen, which switches on the
 * click-anywhere button and lock panel, hides non-GUI controls while a menu is up, and raises
 * EventMenuOpen or EventMenuClose. Start must run before any of these methods, because it resolves
 * itsData, itsTTGui, itsCameraManager and itsInspectorPaint, which MenuOpen and CloseAll use.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiMenuManager : DORRATECObject
{
	/// <summary>
	/// Raised after a panel becomes active; the argument is true only when that panel is
	/// itsPanelMenuPanels.
	/// </summary>
	public Action<bool> EventMenuOpen;
	/// <summary>
	/// Raised once for each panel that actually goes from active to inactive, before the GUI locks
	/// are released.
	/// </summary>
	public Action EventMenuClose;

	/// <summary>
	/// MenuOpen shows or hides each of these panel objects as a whole, and CloseAll hides every one
	/// of them.
	/// </summary>
	public GameObject itsPanelMenuBackground;
	public GameObject itsPanelMenuRecording;
	public GameObject itsPanelMenuRecordingResolution;
	public GameObject itsPanelMenuDecks;
	public GameObject itsPanelMenuMain;
	public GameObject itsPanelMenuWelcome;
	public GameObject itsPanelMenuQuality;
	public GameObject itsPanelMenuSettings;
	public GameObject itsPanelMenuSettingsAdvanced;
	public GameObject itsPanelMenuHelp;
	public GameObject itsPanelMenuCredits;
	public GameObject itsPanelMenuPanels;
	public GameObject itsPanelMenuYesNo;
	public GameObject itsPanelMenuBuy;
	public GameObject itsPanelMenuDebug;
	public GameObject itsPanelMenuNetwork;
	public GameObject itsPanelMenuNetworkSessions;
	public GameObject itsPanelMenuNetworkUsers;
	public GameObject itsPanelMenuWait;
	public GameObject itsPanelMenuSettingsExternalDisplay;
	public GameObject itsPanelMenuSettingsExternalDisplayResolution;
	public GameObject itsPanelMenuSettingsExternalDisplayAntialiasing;
	public GameObject itsPanelMenuAntialiasing;
	public GameObject itsPanelMenuSettingsScreenshots;
	public GameObject itsPanelMenuSettingsScreenshotResolution;
	public GameObject itsPanelMenuSettingsSupport;
	public GameObject itsPanelMenuSettingsSkins;
	public GameObject itsPanelMenuSettingsLanguage;
	public GameObject itsPanelMenuImport;

	public GameObject itsPanelMenuPlayer;
	public GameObject itsPanelMenuPlayerSettings;
	public GameObject itsPanelMenuPlayerSettingsAntialiasing;

	public RectTransform itsRectTransformMenuAdd;

	/// <summary>
	/// Its release handler is subscribed in Start and writes the server-mode setting.
	/// </summary>
	public TTGuiButton itsPanelMenuSettingsButtonServerMode;

	private TTData itsData;
	private TTGuiPanelInspectorPaint itsInspectorPaint;
	private TTGUI itsTTGui;
	private TTDataStore itsDataStore;
	private TTCameraManager itsCameraManager;
	private TTFileIO itsFileIO;

	public TTGuiMenuManager()
	{
	}

	// Use this for initialization
	public void Start ()
	{
		// Resolves the shared objects that MenuOpen, CloseAll and the add handlers depend on;
		// calling those before Start runs would hit null references.
		itsTTGui = DORRATECAccessor.GetObject<TTGUI>();
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsInspectorPaint = DORRATECAccessor.GetObject<TTGuiPanelInspectorPaint>();

		itsPanelMenuSettingsButtonServerMode.EventReleased += HandlePanelMenuSettingsButtonServerModeReleased;
	}

	/// <summary>
	/// Every OpenMenuX below follows this pattern: opening closes all panels first, while closing
	/// touches only the named panel.
	/// </summary>
	public void OpenMenuAntialiasing(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuAntialiasing);
		}
		else
		{
			MenuOpen(false, itsPanelMenuAntialiasing);
		}
	}

	public void OpenMenuExternalDisplay(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettingsExternalDisplay);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsExternalDisplay);
		}
	}

	public void OpenMenuExternalDisplayResolution(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettingsExternalDisplayResolution);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsExternalDisplayResolution);
		}
	}

	public void OpenMenuExternalDisplayAntialiasing(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettingsExternalDisplayAntialiasing);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsExternalDisplayAntialiasing);
		}
	}

	/// <summary>
	/// activeInHierarchy is also false when a parent object is inactive, so this reports what is
	/// actually visible, not the panel's own flag.
	/// </summary>
	public bool GetIsBackgroundMenuOpened()
	{
		return itsPanelMenuBackground.activeInHierarchy;
	}

	public void OpenMenuBackground(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuBackground);
		}
		else
		{
			MenuOpen(false, itsPanelMenuBackground);
		}
	}

	public void OpenMenuImport(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuImport);
		}
		else
		{
			MenuOpen(false, itsPanelMenuImport);
		}
	}

	public void OpenMenuPlayer(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuPlayer);
		}
		else
		{
			MenuOpen(false, itsPanelMenuPlayer);
		}
	}

	public void OpenMenuPlayerSettings(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuPlayerSettings);
		}
		else
		{
			MenuOpen(false, itsPanelMenuPlayerSettings);
		}
	}

	public void OpenMenuPlayerSettingsAntialiasing(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuPlayerSettingsAntialiasing);
		}
		else
		{
			MenuOpen(false, itsPanelMenuPlayerSettingsAntialiasing);
		}
	}

	public void OpenMenuDebug(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuDebug);
		}
		else
		{
			MenuOpen(false, itsPanelMenuDebug);
		}
	}

	public void OpenMenuNetwork(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuNetwork);
		}
		else
		{
			MenuOpen(false, itsPanelMenuNetwork);
		}
	}

	public void OpenMenuNetworkSessions(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuNetworkSessions);
		}
		else
		{
			MenuOpen(false, itsPanelMenuNetworkSessions);
		}
	}

	public void OpenMenuNetworkUsers(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuNetworkUsers);
		}
		else
		{
			MenuOpen(false, itsPanelMenuNetworkUsers);
		}
	}

	public void OpenMenuWait(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuWait);
		}
		else
		{
			MenuOpen(false, itsPanelMenuWait);
		}
	}

	public void OpenMenuBuy(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuBuy);
		}
		else
		{
			MenuOpen(false, itsPanelMenuBuy);
		}
	}

	public void OpenMenuDecks(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuDecks);
		}
		else
		{
			MenuOpen(false, itsPanelMenuDecks);
		}
	}

	public void OpenMenuRecording(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuRecording);
		}
		else
		{
			MenuOpen(false, itsPanelMenuRecording);
		}
	}

	public void OpenMenuRecordingResolution(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuRecordingResolution);
		}
		else
		{
			MenuOpen(false, itsPanelMenuRecordingResolution);
		}
	}

	public void OpenMenuMain(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuMain);
		}
		else
		{
			MenuOpen(false, itsPanelMenuMain);
		}
	}

	public bool GetIsWelcomeMenuOpened()
	{
		return itsPanelMenuWelcome.gameObject.activeInHierarchy;
	}

	public bool GetIsBuyMenuOpened()
	{
		return itsPanelMenuBuy.gameObject.activeInHierarchy;
	}

	public void OpenMenuWelcome(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuWelcome);
		}
		else
		{
			MenuOpen(false, itsPanelMenuWelcome);
		}
	}

	public void OpenMenuQuality(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuQuality);
		}
		else
		{
			MenuOpen(false, itsPanelMenuQuality);
		}
	}

	public void OpenMenuSettings(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettings);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettings);
		}
	}

	public void OpenMenuSettingsAdvanced(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettingsAdvanced);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsAdvanced);
		}
	}

	public void OpenMenuHelp(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuHelp);
		}
		else
		{
			MenuOpen(false, itsPanelMenuHelp);
		}
	}

	public void OpenMenuCredits(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuCredits);
		}
		else
		{
			MenuOpen(false, itsPanelMenuCredits);
		}
	}

	public void OpenMenuPanels(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuPanels);
		}
		else
		{
			MenuOpen(false, itsPanelMenuPanels);
		}
	}

	public bool GetIsPanelsMenuOpened()
	{
		return itsPanelMenuPanels.activeInHierarchy;
	}

	public void OpenMenuYesNo(bool theOpen, String theText, Action theEventYes, Action theEventNo = null)
	{
		if (theOpen)
		{
			Debug.Log("OpenMenuYesNo: ");
			CloseAll();

			// includeInactive is true because the yes/no panel is still hidden at this point and a
			// plain lookup would skip its components.
			TTGuiMenuYesNo menuYesNo = itsPanelMenuYesNo.GetComponentInChildren<TTGuiMenuYesNo>(true);
			menuYesNo.SetText(theText);
			// The callbacks are set before the panel is activated, so they are already in place
			// when it is first shown; a missing No callback is passed on as null.
			menuYesNo.SetEventYes(theEventYes);
			menuYesNo.SetEventNo(theEventNo);

			MenuOpen(true, itsPanelMenuYesNo);
		}
		else
		{
			MenuOpen(false, itsPanelMenuYesNo);
		}
	}

	public void OpenMenuScreenshots(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettingsScreenshots);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsScreenshots);
		}
	}

	public void OpenMenuScreenshotResolution(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettingsScreenshotResolution);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsScreenshotResolution);
		}
	}

	public void OpenMenuLanguage(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettingsLanguage);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsLanguage);
		}
	}

	public void OpenMenuSettingsSupport(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			MenuOpen(true, itsPanelMenuSettingsSupport);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsSupport);
		}
	}

	public void OpenMenuSkins(bool theOpen)
	{
		if (theOpen)
		{
			CloseAll();
			// The panel is activated before the skin list is handed to it.
			MenuOpen(true, itsPanelMenuSettingsSkins);
			
			TTGuiSkinManager skinManager = DORRATECAccessor.GetObject<TTGuiSkinManager>();
			List<TTGuiSkin> skins = skinManager.GetSkins();

			TTGuiSkin currentSkin = skinManager.GetCurrentSkin();
			// The first skin is treated as the default and taken out of the list passed to
			// OpenMenu; e.g. skins [A, B, C] give default A and list [B, C]. An empty skin list
			// throws ArgumentOutOfRangeException here.
			TTGuiSkin skinDefault = skins[0];
			skins.Remove(skinDefault);

			itsPanelMenuSettingsSkins.GetComponent<TTGuiMenuSkins>().OpenMenu(skins, currentSkin);
			itsPanelMenuSettingsSkins.GetComponent<TTGuiMenuSkins>().SetSkinDefault(skinDefault);
		}
		else
		{
			MenuOpen(false, itsPanelMenuSettingsSkins);
		}
	}

	public void HandleEventButtonAddLayer(TTGuiButton theButton, PointerEventData theData)
	{
		CloseAll();

		// A new layer is created in paint mode, so animation mode is left first; other modes stay
		// as they are.
		if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
		{
			itsData.SetGuiMode(TTData.eGuiMode.ePaint, true);
		}

		itsData.CreateNewLayer();
	}

	public void HandleEventButtonAddPhoto(TTGuiButton theButton, PointerEventData theData)
	{
		CloseAll();
		// The camera is activated before switching to animation mode.
		itsData.ActivateCamera();
		itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
	}

	public void HandleEventAddImage(TTGuiButton theButton, PointerEventData theData)
	{
		CloseAll();
		itsData.OpenPictureLibrary();
		itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
	}

	public void HandleEventButtonAddViewport(TTGuiButton theButton, PointerEventData theData)
	{
		CloseAll();
		itsData.SetGuiMode(TTData.eGuiMode.eAnimation);
		// Three fresh Guids identify the viewport node and its recording and animations nodes.
		Guid nodeID = Guid.NewGuid();
		Guid recordingNodeID = Guid.NewGuid();
		Guid animationsNodeID = Guid.NewGuid();

		TTDrawCommandNodeCreateViewport viewport = new TTDrawCommandNodeCreateViewport();
		// The viewport is placed at the origin with identity rotation, a 1024 by 768 size and no
		// assigned display; the other numbers are passed as given.
		viewport.Init(nodeID, recordingNodeID, animationsNodeID, Vector3.zero, 1.0f, Quaternion.identity, 0f, 1f, 1f, 1024, 768, TTDisplayManager.itsDisplayIDNone);
		// The viewport is queued as a draw command in the data store rather than built directly.
		itsDataStore.AddDrawCommand(viewport);
	}

	private void HandleEventSupport(TTGuiButton theButton, PointerEventData theData)
	{
		Application.OpenURL("http://www.maker.example/tagtool/support.html");
	}




	///////// GENERAL

	public void CloseAll()
	{
		// The background menu is closed first; in animation mode the camera background is then
		// reset to black.
		MenuOpen(false, itsPanelMenuBackground);
		if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
		{
			itsCameraManager.SetBackgroundColor(Color.black);
		}

		if (itsPanelMenuRecording.activeInHierarchy)
		{
			MenuOpen(false, itsPanelMenuRecording);
		}
		// Panels that are already hidden return early inside MenuOpen, so close events and GUI
		// unlocking happen only for panels that were actually open.
		MenuOpen(false, itsPanelMenuRecordingResolution);
		MenuOpen(false, itsPanelMenuDecks);
		MenuOpen(false, itsPanelMenuMain);
		MenuOpen(false, itsPanelMenuWelcome);
		MenuOpen(false, itsPanelMenuQuality);
		MenuOpen(false, itsPanelMenuSettings);
		MenuOpen(false, itsPanelMenuSettingsAdvanced);
		MenuOpen(false, itsPanelMenuHelp);
		MenuOpen(false, itsPanelMenuCredits);
		MenuOpen(false, itsPanelMenuPanels);
		MenuOpen(false, itsPanelMenuYesNo);
		MenuOpen(false, itsPanelMenuBuy);
		MenuOpen(false, itsPanelMenuDebug);
		MenuOpen(false, itsPanelMenuNetwork);
		MenuOpen(false, itsPanelMenuNetworkSessions);
		MenuOpen(false, itsPanelMenuNetworkUsers);
		MenuOpen(false, itsPanelMenuWait);
		MenuOpen(false, itsPanelMenuSettingsExternalDisplay);
		MenuOpen(false, itsPanelMenuSettingsExternalDisplayResolution);
		MenuOpen(false, itsPanelMenuSettingsExternalDisplayAntialiasing);
		MenuOpen(false, itsPanelMenuAntialiasing);
		MenuOpen(false, itsPanelMenuSettingsScreenshots);
		MenuOpen(false, itsPanelMenuSettingsScreenshotResolution);
		MenuOpen(false, itsPanelMenuSettingsSupport);
		MenuOpen(false, itsPanelMenuSettingsSkins);
		MenuOpen(false, itsPanelMenuImport);
		MenuOpen(false, itsPanelMenuSettingsLanguage);

		MenuOpen(false, itsPanelMenuPlayer);
		MenuOpen(false, itsPanelMenuPlayerSettings);
		MenuOpen(false, itsPanelMenuPlayerSettingsAntialiasing);
	}

	/// <summary>
	/// thePointerID is accepted but not read here.
	/// </summary>
	private void MenuOpen(bool theOpen, GameObject theMenuPanel, int? thePointerID = null)
	{
		// Asking for the state a panel is already in does nothing, which keeps the open and close
		// side effects from running twice.
		if (theOpen == theMenuPanel.activeInHierarchy)
		{
			return;
		}

		if (theOpen)
		{
			// Switching on the click-anywhere button and lock panel, and hiding non-GUI controls,
			// happens before the panel is shown.
			itsTTGui.ActivateButtonClickAnywhere(true);
			itsTTGui.ActivatePanelLockControls(true);
			itsInspectorPaint.HideNonGuiControls(true);

			theMenuPanel.SetActive(true);
			if (EventMenuOpen != null)
			{
				EventMenuOpen(theMenuPanel == itsPanelMenuPanels);
			}
        }
		else
		{
			// Closing runs in the reverse order: the panel is hidden and EventMenuClose raised
			// before the GUI controls are restored.
			theMenuPanel.SetActive(false);
			if (EventMenuClose != null)
			{
				EventMenuClose();
			}
			itsTTGui.ActivateButtonClickAnywhere(false);
			itsTTGui.ActivatePanelLockControls(false);
			itsInspectorPaint.HideNonGuiControls(false);
		}
	}

	private void HandlePanelMenuSettingsButtonServerModeReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// Only the toggled-on state writes the setting; releasing the button into the untoggled
		// state does not call TTGlobals.
		if (itsPanelMenuSettingsButtonServerMode.GetToggled())
		{
			TTGlobals.SetSettingIsServer(true);
		}
	}

}
