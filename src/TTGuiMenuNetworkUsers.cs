/*
 * Shows the other clients in the current session as buttons and sends the selected deck items to
 * the one tapped. The client list arrives through EventReceivedClientList as comma-separated
 * "id;name" entries. These are split and rebuilt into buttons, skipping the entry whose id equals
 * the own connection id. OnEnable asks the server for the list when connected, and the rows are
 * rebuilt when the reply event arrives; when not connected, the rows are cleared at once. A tap
 * reads the connection id back from the stored entry. Each selected deck item is then sent as
 * screenshot bytes followed by command bytes, with a header that holds the screenshot length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class TTGuiMenuNetworkUsers: TTGuiControl
{
	//references

	private TTNetworkClient itsNetworkClient;
	private TTGuiDeckItems itsGuiDeckItems;
	private TTDeckList itsDeckList;
	private TTGuiMenuManager itsPanelTop;

	//gui

	public TTGuiButton itsButtonHeader;
	public GameObject itsInfo;
	public TTGuiButton itsButtonOpenNetworkSettings;

	public RectTransform itsContainer;
	public TTGuiButton itsButtonTemplate;
	
	/// <summary>
	/// Maps each user button to its full raw entry, for example "3;Guest", which the tap handler
	/// splits again.
	/// </summary>
	private Dictionary<TTGuiButton, string> itsButtons = new Dictionary<TTGuiButton, string>();

    public override void StartInternal()
    {
        base.StartInternal();
        itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedClientList += HandleEventReceivedClientList;
        itsGuiDeckItems = DORRATECAccessor.GetObject<TTGuiDeckItems>();
        itsDeckList = DORRATECAccessor.GetObject<TTDeckList>();
        itsPanelTop = DORRATECAccessor.GetObject<TTGuiMenuManager>();
        itsButtonOpenNetworkSettings.EventTap += HandleEventButtonOpenNetworkSettingsTap;
    }
	void HandleEventReceivedClientList (string theClientList)
	{
        // For example, "1;Host,3;Guest" becomes two entries.
        string[] tValues = theClientList.Split(',');
        this.RefreshButtons(tValues);
	}
    
    void HandleEventButtonOpenNetworkSettingsTap(object theObject, PointerEventData theData) 
	{
        itsPanelTop.OpenMenuNetwork(true);
    }
    
    /// <summary>
    /// Every entry needs at least two semicolon fields and a numeric id, otherwise the indexing or
    /// int.Parse throws. tButtonNumber counts only the buttons actually created, so the own entry
    /// does not count.
    /// </summary>
    public void RefreshButtons(string[] theListOfClientIDs)
    {
        //remove all buttons
        foreach (TTGuiButton tKey in itsButtons.Keys) 
        {
            Destroy(tKey.gameObject);
        }
        itsButtons.Clear();

        //add buttons
        int tButtonNumber = 0;

        foreach(string tString in theListOfClientIDs)
        {
            //check if user is own
            string[] tValues = tString.Split(';');
            string tClientID = tValues[0];
            string tNetworkNmae = tValues[1];
            // For example, with own id 1 and list "1;Host,3;Guest", only Guest gets a button and
            // the count ends at 1.
            if(itsNetworkClient.GetConnectionID() == int.Parse(tClientID))
                continue;


            //create button
            TTGuiButton tButton = Instantiate(this.itsButtonTemplate);
            tButton.StartInternal();
            tButton.gameObject.SetActive(true);
            tButton.EventTap += HandleEventButtonUserReleased;

            // The name is wrapped in a rich-text colour tag using itsColorOthers.
            string tText = "<color=#"+TTSceneGraphColorManager.itsColorOthers+">" + tNetworkNmae + "</color>";
            tButton.SetText(tText);
            
            tButtonNumber ++;
            
            //parent button to container
            RectTransform tRectTransform = tButton.gameObject.GetComponent<RectTransform>();
            tRectTransform.SetParent(itsContainer, false);
            tRectTransform.SetAsFirstSibling();
            tRectTransform.SetLPZ(0);
            
            itsButtons.Add(tButton, tString);
        }

        // Moved after the user buttons so the header sits above all of them.
        this.itsButtonHeader.GetRectTransform().SetAsFirstSibling();

        //enable preview if there are no users
        this.itsInfo.SetActive(tButtonNumber==0);
        this.itsButtonOpenNetworkSettings.gameObject.SetActive(tButtonNumber==0);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    
        if (itsNetworkClient != null)
        {
            if (itsNetworkClient.GetIsConnected())
            {
                // The rows are not rebuilt here; they change when the requested list arrives
                // through HandleEventReceivedClientList.
                itsNetworkClient.SendRequestConnectedClientIDs();
            }
            else
                this.RefreshButtons(new string[0]);
        }
    }
	
	void HandleEventButtonUserReleased(object theObject, PointerEventData theData) 
	{
        TTGuiButton tButton = theObject as TTGuiButton;

        if (itsButtons.ContainsKey(tButton))
        {
            string tKey = itsButtons[tButton];
            string[] tValues = tKey.Split(';');
            int tConnectionID = int.Parse(tValues[0]);

            //send selected decks
            List<TTGuiDeckItem> tDeckItems = itsGuiDeckItems.GetDeckItemsSelected();
            foreach (var tItem in tDeckItems)
            {
                TTDeckItem tDeckItem = tItem.GetDeckItem();
                string tCommandsRoot = tDeckItem.itsRootCommandID.ToString();
                byte[] tDataCommands = itsDeckList.LoadDeckItemCommands(tDeckItem.GetDeck(), tDeckItem);
                byte[] tDataPng = itsDeckList.LoadScreenshot(tDeckItem.GetDeck(), tDeckItem);

                //combine byte array
                byte[] tDataCombined = new byte[tDataPng.Length + tDataCommands.Length];
                tDataPng.CopyTo(tDataCombined, 0);
                tDataCommands.CopyTo(tDataCombined, tDataPng.Length);

                //create header string
                string tHeader = String.Empty;
                tHeader += tDeckItem.itsID;
                tHeader += ";";
                tHeader += tCommandsRoot;
                tHeader += ";";
                tHeader += tDataPng.Length.ToString();
                
                itsNetworkClient.SendBigData(TTNetworkMessageBigDataHeader.eBigDataType.eDeckItem, tConnectionID, tDataCombined, tHeader, false, true);
            }
        }
        
        // The menus close even when the button is unknown or no deck item is selected.
        itsPanelTop.CloseAll();
    }
}
