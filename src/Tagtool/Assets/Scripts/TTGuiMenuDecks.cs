/*
 * Lists the user's decks as toggle buttons in a scroll view, sizes the menu to the deck count and
 * offers a button to add a deck. On enable or on a deck-list change, the decks are sorted by order
 * value and RefreshButtons rebuilds every entry from a template, registering each with the scroll
 * view and toggle group. Tapping an entry selects its deck. Tapping the add button raises
 * EventCreateDeck for Pro buyers or shows a Pro message otherwise. Disabling the menu raises
 * EventClosed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class TTGuiMenuDecks : TTGuiControl
{
    public GameObject itsIconPro;
    public System.Action EventClosed;
    public System.Action EventCreateDeck;

    public TTGuiButton itsButtonAddDeck;
    public RectTransform itsRectTransformMenu;
    private TTGuiToggleGroup itsToggleGroup;
    public TTGuiButtonDeckMenuEntry itsButtonTemplate;

    public RectTransform itsRectTransformScrollview;
    public RectTransform itsRectTransformScrollviewContent;
    public TTGuiScrollRect itsScrollRect;
    private TTGuiScrollViewDecks itsScrollviewDecks;
    private TTGuiMessageSystem itsMessageSystem;
    public Scrollbar itsScrollbar;

    private TTDeckList itsDeckList;

    /// <summary>
    /// Most rows visible before the list scrolls.
    /// </summary>
    public int itsMaxEntries = 3;

    /// <summary>
    /// Entry buttons owned by this menu; RefreshButtons destroys and replaces all of them.
    /// </summary>
    private List<TTGuiButtonDeckMenuEntry> itsButtons = new List<TTGuiButtonDeckMenuEntry>();

    //////

    public override void StartInternal()
    {
        base.StartInternal();

        itsButtonAddDeck.EventTap += HandleEventButtonAddDeckReleased;

        itsDeckList = DORRATECAccessor.GetObject<TTDeckList>();
        itsDeckList.EventDecksChanged += HandleDeckChange;

        itsScrollviewDecks = itsScrollRect.GetComponent<TTGuiScrollViewDecks>();
        itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
    }

    private void UpdateIconPro()
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
        {
            itsIconPro.SetActive(false);
        }
        else
        {
            itsIconPro.SetActive(true);
        }
    }
    //////

    public void RefreshButtons(List<TTDeck> theListOfDeck, TTDeck theSelectedDeck)
    {
        // clear buttons
        foreach (TTGuiButtonDeckMenuEntry anEntry in itsButtons)
        {
            // Old entries are dropped from this list, the scroll view and the toggle group before
            // new ones are built, so no container keeps a destroyed button.
            Destroy(anEntry.gameObject);
        }
        itsButtons.Clear();
        itsScrollviewDecks.ClearButtons();
        itsToggleGroup = GetComponent<TTGuiToggleGroup>();
        itsToggleGroup.ClearButtons();


        float anOffset = 0f;

        float anHeight = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;
        float aWidth = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.x;      
       
        int aNumber = 0;

        foreach (TTDeck aDeck in theListOfDeck)
        {            
            TTGuiButtonDeckMenuEntry aButton = Instantiate(itsButtonTemplate);
            aButton.StartInternal();
            aButton.gameObject.SetActive(true);
            aButton.SetDeck(aDeck);
            aButton.SetScrollRect(itsScrollRect);
            if (aDeck == theSelectedDeck)
            {
                aButton.SetToggled(true);
            }
            
            aButton.EventTap += HandleEventButtonDeckReleased;
            
            RectTransform aButtonRectransform = aButton.gameObject.GetComponent<RectTransform>();
            aButtonRectransform.SetParent(itsRectTransformScrollviewContent, false);
            // Rows stack upward from the bottom of the content: with a template height of 80, the
            // deck at index 2 sits 160 above the bottom, so later decks in the sorted list appear
            // higher.
            aButtonRectransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, anOffset + anHeight * aNumber, anHeight);
            aButtonRectransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aWidth);
            
            DORRATECUtility.SetScaleRecursively(aButtonRectransform, Vector3.one);
            DORRATECUtility.SetLPZ(aButtonRectransform, 0);
            
            itsButtons.Add(aButton);
            itsScrollviewDecks.AddButton(aButton);
            itsToggleGroup.AddButton(aButton);
            
            aNumber++;
        }

        // The count includes one extra slot: with itsMaxEntries 3, two decks give 3 and hide the
        // scrollbar, while three decks give 4 and show it.
        if (theListOfDeck.Count + 1 > itsMaxEntries)
        {
            itsScrollbar.gameObject.SetActive(true);
        }
        else
        {
            itsScrollbar.gameObject.SetActive(false);
        }

        ResizeMenu(aNumber);
    }

    //////

    public void ScrollToTop()
    {
        itsScrollRect.verticalNormalizedPosition = 1;
        // Starts renaming on the last entry, the topmost row after sorting, so at least one button
        // must exist.
        itsButtons[itsButtons.Count - 1].HandleButtonRenameReleased(null, null);
    }


    //////

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateIconPro();
        // itsDeckList is set only in StartInternal; an earlier OnEnable updates the Pro icon but
        // builds no buttons.
        if (itsDeckList == null)
        {
            return;
        }
        List<TTDeck> aListOfDecks = itsDeckList.GetDecks();
        aListOfDecks.Sort(SortDecks);
        TTDeck aSelectedDeck = itsDeckList.GetDeckWithID(itsDeckList.GetLastOpenedDeckID());
        // If the last opened ID matches no deck, the user's own deck is selected and its ID is
        // stored as the last selected one.
        if (aSelectedDeck == null)
        {
            aSelectedDeck = itsDeckList.GetMyDeck();
            itsDeckList.SetLastSelectedDeckID(aSelectedDeck.itsID);

        }

        RefreshButtons(aListOfDecks, aSelectedDeck);
    }

    //////

    private int SortDecks(TTDeck theItem1, TTDeck theItem2)
    {
        // Ascending by GetOrder, so the lowest order ends up in the bottom row.
        return theItem1.GetOrder().CompareTo(theItem2.GetOrder());
    }

    //////
    private void ResizeMenu(int theNumberOfButtons)
    {
        float anHeight = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;
        float anOffset = 170;

        // Visible rows are capped at itsMaxEntries. With 5 decks, height 80 and the default 3:
        // menu height 170 + 3 * 80 = 410, viewport 240, content 5 * 80 = 400.
        int aNumber = itsMaxEntries;
        if (theNumberOfButtons < itsMaxEntries)
        {
            aNumber = theNumberOfButtons;
        }

        float aChangeInHeight = anOffset + aNumber * anHeight;

        itsRectTransformMenu.sizeDelta = new Vector2(itsRectTransformMenu.sizeDelta.x, aChangeInHeight);
        itsRectTransformScrollview.sizeDelta = new Vector2(itsRectTransformScrollview.sizeDelta.x, aNumber * anHeight);
        itsRectTransformScrollviewContent.sizeDelta = new Vector2(itsRectTransformScrollviewContent.sizeDelta.x, theNumberOfButtons * anHeight);
    }

    //////

    private void OnDisable()
    {
        if (EventClosed != null)
        {
            EventClosed();
        }
    }

    //////

    private void HandleEventButtonDeckReleased(object theObject, PointerEventData theData)
    {
        // The sender is taken as a deck entry, and that entry's deck becomes selected.
        TTGuiButtonDeckMenuEntry anEntry = theObject as TTGuiButtonDeckMenuEntry;
        TTDeck aDeck = anEntry.GetDeck();
        aDeck.SetSelected();
    }

    private void HandleEventButtonAddDeckReleased(object theObject, PointerEventData theData)
    {
       if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
       {
            if (EventCreateDeck != null)
            {
                EventCreateDeck();
            }
        }
       else
        {
            itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to create more decks!");
        }

    }




    //////

    private void HandleEventYes()
    {
    }

    //////

    private void HandleDeckChange()
    {
        List<TTDeck> aListOfDecks = itsDeckList.GetDecks();
        aListOfDecks.Sort(SortDecks);
        // Unlike OnEnable, this has no fallback to the user's own deck; the lookup result is
        // passed on as it is.
        TTDeck aSelectedDeck = itsDeckList.GetDeckWithID(itsDeckList.GetLastOpenedDeckID());
        RefreshButtons(aListOfDecks, aSelectedDeck);
    }




}
