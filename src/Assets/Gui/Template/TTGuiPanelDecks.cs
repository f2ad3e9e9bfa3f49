/*
 * Runs the deck side panel: it shows the selected deck's items, adds the current scene selection
 * as a new deck item, reorders items and creates decks. It reacts to events from TTData, the deck
 * list, the scene graph and its own buttons, and most of them end in AdaptButtonState, which sizes
 * the scroll view and enables the add button. Without a pro purchase, adding works only in My Deck
 * and only while it holds fewer than 10 items. Without the IsPro setting, the selection is forced
 * back to My Deck. Visibility follows the IsPro, ShowDeck, GUI mode and select state.
 */
using System;
using System.Collections.Generic;
using DORRATEC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiPanelDecks : TTGuiControl 
{
    public Action                       EventMenuOpen;

    TTGuiMessageSystem                  itsMessageSystem;
    TTSceneGraph                        itsSceneGraph;
    TTGuiMenuManager                    itsMenuManager;
    TTData                              itsData;
    public TTGuiMenuDecks               itsMenuDecks;
    public TTGuiMenuManager             itsPanelTop;
    public RectTransform                itsPanelScrollview;
    public TTGuiButton                  itsToggleDecks;
    public GameObject                   itsLineBeneathToggleDecks;
    public TTGuiButton                  itsButtonAddItem;
    public GameObject                   itsIconPro;
    public TTGuiButton                  itsButtonEditDeck;
    /// <summary>
    /// Only read and cleared in this class; PressLastPressedButtonAgain replays it when it is set.
    /// </summary>
    TTGuiButton                         itsLastPressedButton;
    public TTDeckList                   itsTTDeckList;
    /// <summary>
    /// Numbers the default names of new decks; it starts at 0, so the first created deck is named
    /// "New Deck 0".
    /// </summary>
    int                                 itsDeckIndex;
    public TTGuiDeckItems               itsDeckItems;

    public override void StartInternal()
    {
        base.StartInternal();

        itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();

        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventSaveNode += HandleEventSaveNode;
        itsData.EventFinishLine += HandleEventFinishLine;
        itsData.EventSelectEnd += HandleEventSelectEnd;

        itsTTDeckList.EventDecksChanged += HandleDeckChange;
        itsTTDeckList.EventDeckSelectionChanged += HandleDeckSelectionChanged;
        itsTTDeckList.EventDecksItemsChanged += HandleDeckItemsChanged;

        itsToggleDecks.EventTap += HandleEventButtonDecksTapped;

        itsMenuDecks.EventClosed += HandleEventMenuDecksClosed;
        itsMenuDecks.EventCreateDeck += HandleEventMenuCreateDeck;

        itsButtonAddItem.EventTap += HandleEventButtonAddItemTap;

        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;

        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;

        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

        // Open last deck, if premium purchased. Or try My Deck. Or select My Deck
        string aLastDeck = itsTTDeckList.GetLastOpenedDeckID();
        // An empty ID skips this block; Init then stores My Deck's ID as the last selected one. A
        // stored ID whose deck no longer exists also falls back to My Deck.
        if (aLastDeck != string.Empty)
        {
            TTDeck aDeckLast = itsTTDeckList.GetDeckWithID(aLastDeck);

            if (aDeckLast != null && TTGlobals.GetSetting(TTSetting.PurchasedPro))
            {
                aDeckLast.SetSelected();
            }
            else
            {
                aDeckLast = itsTTDeckList.GetMyDeck();
                aDeckLast.SetSelected();
            }
        }

        // Init runs after the selection above, so it opens the items of the deck whose ID is
        // stored as last opened.
        Init();
    }

    void UpdateIconPro()
    {
        if (GetIsAddingPossibleByVersion())
            itsIconPro.SetActive(false);
        else {
            itsIconPro.SetActive(true);
        }
    }

    /// <summary>
    /// Returns true whenever a pro purchase exists. Otherwise it returns true only for My Deck with
    /// fewer than 10 items: 9 items give true and 10 give false. Any other deck gives false.
    /// </summary>
    bool GetIsAddingPossibleByVersion()
    {
        if(TTGlobals.GetSetting(TTSetting.PurchasedPro))
            return true;

        TTDeck aSelectedDeck = itsTTDeckList.GetSelectedDeck();
        if(aSelectedDeck == itsTTDeckList.GetMyDeck())
        {
            if (aSelectedDeck.GetDeckItems().Count >= 10)
                return false;
            else
                return true;
        }
        else
        {
            return false;
        }
    }
    
    void HandleEventSelectionChanged(int theCount)
    {
        AdaptButtonState();
    }

    protected override void HandleEventSettingsChanged(System.Object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);

        if(arg2 == TTSetting.ShowDeck)
        {
            RefreshVisibility();
        }
        else if (arg2 == TTSetting.IsPro)
        {
            // Only the switch to non-pro acts here. The panel visibility is recomputed, and My
            // Deck is selected because it is the only deck allowed without pro.
            if(!TTGlobals.GetSetting(TTSetting.IsPro))
            {
                RefreshVisibility();

                // Change to My Deck, because where you don't have a pro account you can only select My Deck
                TTDeck aMyDeck = itsTTDeckList.GetMyDeck();
                aMyDeck.SetSelected();
                AdaptButtonState();
            }
        }
    }

    void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        RefreshVisibility();
        AdaptButtonState();
    }

    void RefreshVisibility()
    {
        gameObject.SetActive(GetIsPanelDeckOpened());
    }

    /// <summary>
    /// With IsPro, the panel shows only when ShowDeck is on, the GUI is in animation mode and no
    /// selection is active. Without IsPro, it shows in every mode except painting.
    /// </summary>
    public bool GetIsPanelDeckOpened()
    {
        if (TTGlobals.GetSetting(TTSetting.IsPro))
        {
            return TTGlobals.GetSetting(TTSetting.ShowDeck) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsData.GetSelectActive();
        }
        else
        {
            // In painting mode simple deck is off
            if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
                return false;
            else
                return true;
        }
    }

    void AdaptButtonState()
    {
        UpdateIconPro();

        // The panel height is taken from the canvas reference height, and the scroll view gets
        // what is left after the top area and 170 units reserved below it. With a reference height
        // of 1536, it is 1196 with a pro purchase and 1366 without, since the top area and deck
        // toggle are dropped then.
        float aPanelSize = itsCanvasScaler.referenceResolution.y;

        float aButtonDecksSize = 170;
        float aButtonAddSize = 170;
        float aTopSize = 170;

        if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
        {
            itsToggleDecks.gameObject.SetActive(true);
            itsLineBeneathToggleDecks.SetActive(true);
        }
        else
        {
            aTopSize = 0;
            itsToggleDecks.gameObject.SetActive(false);
			itsLineBeneathToggleDecks.SetActive(false);
        }

        float aScrollviewSize = aPanelSize - aTopSize - aButtonDecksSize;
        itsPanelScrollview.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, aTopSize, aScrollviewSize);

        List<TTSceneGraphNode> aNodeList = itsSceneGraph.GetSceneGraphRootNodesSelected();

        // Disable adding item when only not yet named layers are selected
        bool aIsClear = true;
        // The loop stops at the first layer that has content or the first empty node, since one
        // such node is enough to allow adding. Other node types leave aIsClear unchanged.
        foreach(TTSceneGraphNode aNode in aNodeList)
        {
            // Empty layers mean adding not possible
            TTSceneGraphLayer aLayer = aNode as TTSceneGraphLayer;
            if(aLayer != null)
            {
                if(aLayer.GetHasContent())
                {
                    aIsClear = false;
                    break;
                }
            }

            TTSceneGraphEmpty aEmpty = aNode as TTSceneGraphEmpty;
            if (aEmpty != null)
            {
                aIsClear = false;
                break;
            }
        }

        // An empty selection also disables the button, because aIsClear then stays true.
        if (aNodeList.Count > 0 && !aIsClear)
            itsButtonAddItem.SetInteractable(true);
        else
        {
            itsButtonAddItem.SetInteractable(false);
        }
    }

    void HandleDeckChange()
    {
        AdaptButtonState();
    }

    void HandleDeckSelectionChanged()
    {
        TTDeck aDeck = itsTTDeckList.GetSelectedDeck();
        itsDeckItems.OpenDeckItems(aDeck, false);

        PressLastPressedButtonAgain();

        AdaptButtonState();
    }

    /// <summary>
    /// Orders are 1-based, so the moved item sits at index order minus one. The items with a
    /// smaller order than the target come first, then the moved item, then the rest, and all are
    /// renumbered from 1 and saved. With items 1 to 5, moving 4 before 2 gives the sequence 1, 4,
    /// 2, 3, 5, renumbered 1 to 5.
    /// </summary>
    void HandleEventDeckItemOrderChanged(int theDeckItemSelectedOrder, int theDeckItemToInsertBeforeOrder)
    {
        TTDeck aDeck = itsTTDeckList.GetSelectedDeck();
        List<TTDeckItem> aList = aDeck.GetDeckItems();

        TTDeckItem aDeckItemSelected = aList[theDeckItemSelectedOrder - 1];
        aList.RemoveAt(theDeckItemSelectedOrder - 1);

        // Remove all deckItems that have order bigger than theDeckItemToInsertBeforeOrder and insert the theDeckItemSelected at correct position
        List<TTDeckItem> aListToRemove = new List<TTDeckItem>();
        foreach(TTDeckItem aItem in aList)
        {
            if(aItem.GetOrder() < theDeckItemToInsertBeforeOrder)
            {
                aListToRemove.Add(aItem);
            }
        }
        foreach(TTDeckItem aItem in aListToRemove)
        {
            aList.Remove(aItem);
        }

        aListToRemove.Add(aDeckItemSelected);
        foreach(TTDeckItem aItem in aList)
        {
            aListToRemove.Add(aItem);
        }

        // The list returned by GetDeckItems is emptied and refilled in the new sequence, while
        // each item's new order is written through SaveDeckItemData.
        aList.Clear();
        int aOrder = 1;
        foreach(TTDeckItem aItem in aListToRemove)
        {
            aItem.SetOrder(aOrder);
            itsTTDeckList.SaveDeckItemData(aItem);

            aList.Add(aItem);
            aOrder++;
        }

        itsDeckItems.OpenDeckItems(aDeck, true);
    }

    /// <summary>
    /// UpdateIconPro runs here because adding or deleting items can cross the 10-item limit of My
    /// Deck.
    /// </summary>
    void HandleDeckItemsChanged(bool theDeckItemWasDeleted)
    {
        TTDeck aDeck = itsTTDeckList.GetSelectedDeck();
        itsDeckItems.OpenDeckItems(aDeck, theDeckItemWasDeleted);

        UpdateIconPro();
    }

    void HandleEventButtonDecksTapped(System.Object theObject, PointerEventData theData)
    {
        itsMenuManager.OpenMenuDecks(true);
    }

    /// <summary>
    /// The callback from itsData.SaveNode, which is triggered by the add button, creates the item
    /// in the selected deck. If no deck is selected, My Deck is selected first, so the item always
    /// has a deck.
    /// </summary>
    void HandleEventSaveNode()
    {
        // Select MyDeck when selected deck is null
        TTDeck aThisDeck = itsTTDeckList.GetSelectedDeck();
        if (aThisDeck == null)
        {
            aThisDeck = itsTTDeckList.GetMyDeck();
            aThisDeck.SetSelected();
        }

        itsTTDeckList.CreateDeckItem(itsTTDeckList.GetSelectedDeck());
        itsDeckItems.OpenDeckItems(itsTTDeckList.GetSelectedDeck(), false);
    }

    void HandleEventFinishLine()
    {
        AdaptButtonState();
    }

    void HandleEventSelectEnd()
    {
        RefreshVisibility();
    }

    void HandleEventYes()
    {
    }

    void HandleEventButtonAddItemTap(System.Object theObject, PointerEventData theData)
    {
        // Without the right to add, a pro upgrade message is shown instead. Its wording depends on
        // whether My Deck hit its 10-item limit or another deck is selected.
        if (GetIsAddingPossibleByVersion())
        {
            itsData.SaveNode();
        } else
        {
            if (itsTTDeckList.GetSelectedDeck() == itsTTDeckList.GetMyDeck())
            {
                itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to add more than 10 items to your deck!");
            }
            else
            {
                itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to add items to your deck!");
            }
        }
    }

    void HandleEventMenuDecksClosed()
    {
        PressLastPressedButtonAgain();
    }

    void HandleEventMenuCreateDeck()
    {
        // ScrollToTop runs after CreateDeck, and the counter is increased afterwards, so each
        // created deck gets the next number.
        itsTTDeckList.CreateDeck("New Deck " + itsDeckIndex);
        itsMenuDecks.ScrollToTop();
        itsDeckIndex++;
    }

    /// <summary>
    /// Replays a full press by calling OnPointerDown and OnPointerUp with null data, then clears
    /// the field, so each stored button is replayed at most once.
    /// </summary>
    public void PressLastPressedButtonAgain()
    {
        if(itsLastPressedButton != null)
        {
            itsLastPressedButton.OnPointerDown(null);
            itsLastPressedButton.OnPointerUp(null);

            itsLastPressedButton = null;
        }
    }

    public void Init()
    {        
        string aDeckID = itsTTDeckList.GetLastOpenedDeckID();
        // Without a stored deck ID, My Deck becomes the default and its ID is saved as the last
        // selected one, so later lookups by ID find it.
        if (aDeckID == string.Empty)
        {
            TTDeck aMyDeckDefault = itsTTDeckList.GetMyDeck();
            aDeckID = aMyDeckDefault.itsID;
            itsTTDeckList.SetLastSelectedDeckID(aDeckID);
        }

        TTDeck aDeck = itsTTDeckList.GetDeckWithID(aDeckID);
        itsDeckItems.OpenDeckItems(aDeck, false);

        // The reorder handler is added here rather than in StartInternal, and each call to Init
        // adds it again.
        itsDeckItems.EventChangeDeckitemOrder += HandleEventDeckItemOrderChanged;

        AdaptButtonState();
    }
}
