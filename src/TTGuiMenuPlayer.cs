/*
 * Player menu: edit the network name through the shared input panel, start a session as server,
 * open the player settings, and show the version. A hidden debug menu opens after three taps on
 * the version button, but only when itsEnableDebugMenu is set. The version text is built once in
 * StartInternal and copied to the label each time the menu is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class TTGuiMenuPlayer: TTGuiControl
{
    public bool itsEnableDebugMenu;

	private TTGuiPanelInput itsPanelInput;
	private TTGuiMenuManager itsMenuManager;
	private TTGuiSpriteManager itsSpriteManager;
	private TTGUI itsTTGui;
	private TTFileIO itsFileIO;

    public TTGuiControl itsHeader;

    public TTGuiButton itsButtonSessionName;
    public TTGuiButton itsButtonStartSession;
    public TTGuiButton itsButtonSettings;
    public TTGuiButton itsButtonVersion;
    public Text itsLabelVersion;
    private TTNetwork itsNetwork;
	private TTNetworkServer itsNetworkServer;
	/// <summary>
	/// Counts taps on the version button and returns to 0 on the third tap.
	/// </summary>
	private int itsButtonVersionCounter;
	/// <summary>
	/// Stays "0" until StartInternal builds "version bBuild"; for example, version 2.1 and build 42
	/// give "2.1 b42".
	/// </summary>
	private string itsVersion = "0";
	
	public override void StartInternal ()
	{
        base.StartInternal();
        itsButtonSessionName.EventReleased += HandleButtonSessionNameReleased;
        itsButtonStartSession.EventReleased += HandleButtonStartSessionReleased;
        itsButtonSettings.EventReleased += HandleButtonSettingsReleased;
        itsButtonVersion.EventReleased += HandleButtonVersionEventReleased;

        itsPanelInput = DORRATECAccessor.GetObject<TTGuiPanelInput>();
        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsSpriteManager = DORRATECAccessor.GetObject<TTGuiSpriteManager>();
		itsTTGui = DORRATECAccessor.GetObject<TTGUI>();
		itsFileIO = DORRATECAccessor.GetObject<TTFileIO>();

        string tVersion = String.Empty;
		tVersion += itsFileIO.GetVersion();
		tVersion += " b";
		tVersion += itsFileIO.GetBuildNumber().ToString();
		this.itsVersion = tVersion;
        itsNetwork = DORRATECAccessor.GetObject<TTNetwork>();
        itsNetworkServer = DORRATECAccessor.GetObject<TTNetworkServer>();
	}
	
	public void HandleButtonSessionNameReleased(TTGuiButton theButton, PointerEventData theData)
	{
        // Subscribes on every open; the handler unsubscribes after one finished input.
        itsPanelInput.EventFinishedInput += HandleEventPanelInputFinishedInput;
        itsPanelInput.Open(itsSpriteManager.GetSpritePerson(), itsNetwork.GetNetworkName(), "Please enter your name", true);
    }
    void HandleEventPanelInputFinishedInput (string theString)
	{
        itsNetwork.SetNetworkName(theString);
        itsPanelInput.EventFinishedInput -= HandleEventPanelInputFinishedInput;
	}
	
	
	private void HandleButtonStartSessionReleased(TTGuiButton theButton, PointerEventData theData)
	{
        // Starts the session, then closes the menus and leaves fullscreen.
        itsNetworkServer.StartSession();
        itsMenuManager.CloseAll();
        itsTTGui.SetFullscreen(false);
    }

    private void HandleButtonSettingsReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuPlayerSettings(true);
	}


	protected override void OnEnable()
	{
		base.OnEnable();

        // A non-null itsMenuManager means StartInternal has run and itsVersion is built.
        if(itsMenuManager != null)
            this.itsLabelVersion.text = itsVersion;
    }

	private void HandleButtonVersionEventReleased(TTGuiButton theButton, PointerEventData theData)
	{
        this.itsButtonVersionCounter++;
        
        // For example, taps one and two do nothing, and tap three opens the debug menu if it is
        // enabled; the counter resets either way.
        if (itsButtonVersionCounter == 3)
        {
        	if (this.itsEnableDebugMenu)
            {
                itsMenuManager.OpenMenuDebug (true);
            }
            itsButtonVersionCounter = 0;
		}
	}
}
