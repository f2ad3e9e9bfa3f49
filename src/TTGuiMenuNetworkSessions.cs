/*
 * Lists the network sessions the client has found as tappable buttons, and lets the user join one
 * or type a server address by hand. StartInternal looks up shared objects through DORRATECAccessor
 * and subscribes to the client's found-sessions event. Each time that event fires, the rows are
 * rebuilt from the client's session dictionary. Each session button keeps its dictionary key and a
 * build number parsed from the broadcast text. A tap compares that build number with the local one
 * and either joins using the key or posts a version message. Enabling the menu clears the rows,
 * and disabling it stops the session search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class TTGuiMenuNetworkSessions: TTGuiControl
{
	//references

	private TTNetworkClient itsNetworkClient;
	private TTGuiSpriteManager itsSpriteManager;
	private TTFileIO itsFileIO;
	private TTGuiMenuManager itsPanelTop;

	//gui

	public TTGuiButton itsButtonHeader;
	public TTGuiButton itsButtonEnterIP;
	public TTGuiControl itsSearchingForSessions;

	public RectTransform itsContainer;
	public TTGuiButton itsButtonTemplate;
	
	/// <summary>
	/// Maps each cloned session button to the key of its broadcast entry, which is handed to
	/// JoinSession on tap; emptied and refilled on every refresh.
	/// </summary>
	private Dictionary<TTGuiButton, string> itsButtons = new Dictionary<TTGuiButton, string>();
	/// <summary>
	/// Holds the build number of each session button, keyed by the same buttons as itsButtons;
	/// compared with the local build on tap.
	/// </summary>
	private Dictionary<TTGuiButton, int> itsBuildNumbers = new Dictionary<TTGuiButton, int>();

    /// <summary>
    /// OnEnable and OnDisable test itsNetworkClient for null because they can run before this has
    /// resolved it.
    /// </summary>
    public override void StartInternal()
    {
        base.StartInternal();
        this.itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        this.itsNetworkClient.EventFoundSessionsChanged += HandleEventFoundSessionsChanged;
        this.itsFileIO = DORRATECAccessor.GetObject<TTFileIO>();
        this.itsSpriteManager = DORRATECAccessor.GetObject<TTGuiSpriteManager>();
        this.itsPanelTop = DORRATECAccessor.GetObject<TTGuiMenuManager>();
        this.itsButtonHeader.EventTap += HandleEventButtonHeaderTap;
        this.itsButtonEnterIP.EventTap += HandleEventButtonEnterIPTap;
    }
	void HandleEventFoundSessionsChanged ()
	{
        this.RefreshButtons(itsNetworkClient.GetFoundSessions());
	}
    void HandleEventButtonHeaderTap(object theObject, PointerEventData theData) 
    {
        itsPanelTop.OpenMenuNetwork(true);
    }

    void HandleEventButtonEnterIPTap(object theObject, PointerEventData theData) 
    {
        itsPanelTop.CloseAll();
        TTGuiPanelInput tPanelInput = DORRATECAccessor.GetObject<TTGuiPanelInput>();
        // Removing before adding keeps a single subscription even if the IP button is tapped again
        // before input finishes.
        tPanelInput.EventFinishedInput -= HandleEventPanelInputFinishedInput;
        tPanelInput.EventFinishedInput += HandleEventPanelInputFinishedInput;
        tPanelInput.Open(itsSpriteManager.GetSpritePerson(), "192.168.0.10", "Please enter server ip", true);
    }

    /// <summary>
    /// Unsubscribes itself so one entry triggers one join; the typed text goes to JoinSession
    /// unchanged.
    /// </summary>
    void HandleEventPanelInputFinishedInput(string theText)
    {
        TTGuiPanelInput tPanelInput = DORRATECAccessor.GetObject<TTGuiPanelInput>();
        if (tPanelInput != null)
            tPanelInput.EventFinishedInput -= HandleEventPanelInputFinishedInput;
        itsNetworkClient.JoinSession(theText);
    }

    /// <summary>
    /// The null check covers a disable that happens before StartInternal ran.
    /// </summary>
    void OnDisable()
    {
        if (itsNetworkClient != null)
            itsNetworkClient.StopFindingSessions();
    }

    /// <summary>
    /// Destroy only removes the old objects at the end of the frame; the dictionaries are cleared
    /// at once, so the tap handler ignores old buttons. SetAsFirstSibling moves a row to the top of
    /// its parent, so the row moved last ends up first. Among siblings, sessions A then B end as
    /// header, B, A, searching indicator, IP button. A null argument leaves only the fixed rows.
    /// </summary>
    public void RefreshButtons(Dictionary<string, string> theBroadcastMessages)
    {   
        //remove all buttons
        foreach (TTGuiButton tKey in itsButtons.Keys) 
        {
            Destroy(tKey.gameObject);
        }
        itsButtons.Clear();
        itsBuildNumbers.Clear();

        //add ip-connection button
        this.itsButtonEnterIP.gameObject.SetActive(false);
        if (TTGlobals.GetSetting(TTSetting.EnableConnectByIP))
        {
            this.itsButtonEnterIP.gameObject.SetActive(true);
            this.itsButtonEnterIP.GetRectTransform().SetAsFirstSibling();
        }

        this.itsSearchingForSessions.GetRectTransform().SetAsFirstSibling();

        //add buttons
        int tButtonNumber = 1;
        if (theBroadcastMessages != null)
        {
            foreach(KeyValuePair<string, string> tKPV in theBroadcastMessages)
            {
                //create button
                TTGuiButton tButton = Instantiate(this.itsButtonTemplate);
                // The clone is initialised explicitly before its tap event is subscribed and its
                // text is set.
                tButton.StartInternal();
                tButton.gameObject.SetActive(true);
                tButton.EventTap += HandleEventButtonSessionJoinReleased;

                // Each broadcast value needs at least three semicolon fields: field 1 is the build
                // number and field 2 the shown name, so "x;42;Stage" gives build 42 and label
                // "Stage"; field 0 is not read.
                string[] tValues = tKPV.Value.Split(';');
                string tBuildNumberString = tValues[1];
                string tNetworkName = tValues[2];

                tButton.SetText (tNetworkName);
                
                tButtonNumber ++;
                
                //parent button to container
                RectTransform tRectTransform = tButton.gameObject.GetComponent<RectTransform>();
                // With worldPositionStays false, the clone keeps the template's local layout
                // values under the container.
                tRectTransform.SetParent(itsContainer, false);
                tRectTransform.SetAsFirstSibling();
                tRectTransform.SetLPZ(0);
                
                itsButtons.Add(tButton, tKPV.Key);
                // int.Parse throws on a non-numeric build field.
                itsBuildNumbers.Add(tButton, int.Parse(tBuildNumberString));
            }   
        }

        this.itsButtonHeader.GetRectTransform().SetAsFirstSibling();
    }
	
	/// <summary>
	/// Buttons not found in itsButtons are ignored. A known button always closes the menus, whether
	/// it joined or showed the message.
	/// </summary>
	void HandleEventButtonSessionJoinReleased(object theObject, PointerEventData theData) 
	{
        TTGuiButton tButton = theObject as TTGuiButton;

        if (itsButtons.ContainsKey(tButton))
        {
            string tKey = itsButtons[tButton];
            int tServerBuildNumber = itsBuildNumbers[tButton];

            // For example, a server build of 42 against a local build of 43 posts the red message
            // and skips the join.
            if (tServerBuildNumber != itsFileIO.GetBuildNumber())
            {
                TTGuiMessage tMessage = new TTGuiMessage();
                tMessage.itsMessage = "<color=#" + TTSceneGraphColorManager.itsColorRed + ">Server has a different software version.</color>";
                tMessage.itsTexture = itsSpriteManager.itsSpriteWlan.texture;

                TTGuiMessageSystem.AddMessageStatic(tMessage);
            }
            else
                itsNetworkClient.JoinSession(tKey);            

            itsPanelTop.CloseAll();
        }        
    }

    /// <summary>
    /// Passing null clears the session rows and keeps the fixed ones; on the first enable
    /// itsNetworkClient is still null, so this is skipped.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if (itsNetworkClient != null)
            this.RefreshButtons(null);
    }
}
