/*
 * Shows the items of a deck as a vertical list of toggle buttons inside a scroll view, keeps track
 * of which ones are selected, and lets the user drag one out as a half-transparent clone. The
 * clone can be dropped back into the list to reorder the deck or dropped on the workspace to
 * insert the item there. OpenDeckItems reverses the deck's item list and hands it to
 * RefreshButtons, which rebuilds every button and clears the selection. During a gesture,
 * OnPointerDown remembers the pressed item and OnDrag creates and moves the clone and draws an
 * insert line. Update auto-scrolls while the clone sits over the top or bottom strip, and
 * OnPointerUp toggles the item under the pointer and resolves the drop. Every selection change is
 * reported through itsData.ChangeDeckItems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiDeckItems : TTGuiButton
{
    /// <summary>
    /// Raised when a dragged clone is dropped inside the list, with the dragged item's order and
    /// the order it should be placed before. The in-list drop branch only runs when a handler is
    /// attached.
    /// </summary>
    public System.Action<int, int> EventChangeDeckitemOrder;
    /// <summary>
    /// Screen areas that start auto-scrolling while the drag clone's last pointer position lies
    /// inside them; Update checks the top strip first.
    /// </summary>
    public RectTransform itsScrollStarterTop;
    public RectTransform itsScrollStarterBottom;
    /// <summary>
    /// Thin marker placed at the computed insert position while dragging over the list; hidden at
    /// start and on every pointer release.
    /// </summary>
    public RectTransform itsLineInsertPosition;
    /// <summary>
    /// Every deck item button is added to the not-to-lock control lists of both select buttons, and
    /// removed again before it is destroyed.
    /// </summary>
    public TTGuiButton itsButtonSelectBasic;
    public TTGuiButton itsButtonSelect;

    private TTData itsData;

    private TTSceneGraph itsSceneGraph;

    private TTGuiWorkspaceDraw itsWorkspaceDraw;

    public TTGuiDeckItem itsDeckItemTemplate;

    public TTGuiControl itsRectTransformScrollviewContent;
    

    public TTGuiScrollRect itsScrollRect;
    private TTGUI itsTTGui;
    /// <summary>
    /// Item under the pointer at the last press; null if the press hit no item. It is the source
    /// for the drag clone.
    /// </summary>
    private TTGuiDeckItem itsSelectedDeckItem;
    /// <summary>
    /// Non-null only from the moment a drag leaves this control's rect until the drop is resolved;
    /// Update, OnDrag and OnPointerUp all branch on it.
    /// </summary>
    private TTGuiDeckItem itsClone;
    /// <summary>
    /// Last drag position in screen pixels, read by Update for the auto-scroll test.
    /// </summary>
    private Vector2 itsClonePositionInScreenSpace;
    public TTGuiControl itsDropZone;
    /// <summary>
    /// Set by GetInsertLineInset on each drag; null means the pointer is above the middle of the
    /// first row.
    /// </summary>
    private TTGuiDeckItem itsDeckItemToInsertBefore;

    /// <summary>
    /// Buttons in display order, which is the reverse of the deck's own item order.
    /// </summary>
    private List<TTGuiDeckItem> itsDeckItems = new List<TTGuiDeckItem>();

    private List<TTGuiDeckItem> itsDeckItemsSelected= new List<TTGuiDeckItem>();


    /// <summary>
    /// Resolves the shared data, scene graph, workspace and GUI objects and subscribes to their
    /// selection and touch events, so it must run before any other method here.
    /// </summary>
    public override void StartInternal()
    {
        base.StartInternal();
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
        itsWorkspaceDraw = DORRATECAccessor.GetObject<TTGuiWorkspaceDraw>();
        itsWorkspaceDraw.EventTouchCountChanged += HandleEventTouchCountChanged;
        itsTTGui = DORRATECAccessor.GetObject<TTGUI>();
        itsLineInsertPosition.gameObject.SetActive(false);
    }

    /// <summary>
    /// Auto-scroll at 0.5 normalized units per second: with the clone held over a strip, the whole
    /// content scrolls through in 2 seconds. A normalized position of 1 is the top, so the top
    /// strip scrolls up.
    /// </summary>
    void Update()
    {
        if (itsClone != null)
        {
            float speed = 0.5f;
            if (RectTransformUtility.RectangleContainsScreenPoint(itsScrollStarterTop, itsClonePositionInScreenSpace, itsTTGui.GetCamera())) {
                itsScrollRect.verticalNormalizedPosition += Time.deltaTime*speed;
            } else if (RectTransformUtility.RectangleContainsScreenPoint(itsScrollStarterBottom, itsClonePositionInScreenSpace, itsTTGui.GetCamera())) {
                itsScrollRect.verticalNormalizedPosition -= Time.deltaTime*speed;
            }
            // Clamping keeps repeated additions from drifting outside the 0..1 range that the
            // scroll rect expects.
            itsScrollRect.verticalNormalizedPosition = Mathf.Clamp(itsScrollRect.verticalNormalizedPosition, 0, 1);

        }
    }

    public void RefreshButtons(List<TTDeckItem> theListOfDeckItems, bool theKeepPosition = false)
    {
        // Captured before the rebuild, because destroying buttons and resizing the content moves
        // the scroll position.
        float scrollrectposition = itsScrollRect.verticalNormalizedPosition;

        // Destroy all deck items that are still around
        foreach (TTGuiDeckItem aDeckItem in itsDeckItems)
        {
            // Old buttons are taken out of all three not-to-lock lists first, so no list keeps a
            // reference to a destroyed control.
            if (itsButtonToNotLock.Contains(aDeckItem))
            {
                itsButtonToNotLock.Remove(aDeckItem);
                itsButtonSelect.GetControlsNotToLock().Remove(aDeckItem);
                itsButtonSelectBasic.GetControlsNotToLock().Remove(aDeckItem);
            }
            Destroy(aDeckItem.gameObject);
        }
        itsDeckItems.Clear();

        // Create all the new deck items relative to the given list 
        float spacing = 0;
        float currentPosition = spacing;
        // The template's width is used as the row height, so the rows come out square. Example:
        // width 100 and spacing 0 put the rows at top insets 0, 100, 200 and so on.
        float sizeDelta = itsDeckItemTemplate.GetComponent<RectTransform>().rect.width;
       
        int counter = 0;
        foreach (TTDeckItem theDeckItem in theListOfDeckItems)
        {
            TTGuiDeckItem aGuiDeckItem = Instantiate(itsDeckItemTemplate);
            // StartInternal is called by hand before the clone is used, because the setup calls
            // below depend on it.
            aGuiDeckItem.StartInternal();
            aGuiDeckItem.gameObject.SetActive(true);
            aGuiDeckItem.SetScrollRect(itsScrollRect);
            aGuiDeckItem.SetDeckItem(theDeckItem);   
            RectTransform aRectTransform = aGuiDeckItem.gameObject.GetComponent<RectTransform>();
            aRectTransform.SetParent(itsRectTransformScrollviewContent.GetRectTransform(),false);
            // Pins the row to the content's top edge at the running offset, with a fixed height.
            aRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, currentPosition, sizeDelta);
            // Reset after reparenting so the clone takes no scale or depth from the template or
            // the new parent.
            DORRATECUtility.SetScaleRecursively(aRectTransform, Vector3.one);
            DORRATECUtility.SetLPZ(aRectTransform, 0);
            itsDeckItems.Add(aGuiDeckItem);

            counter++;
            currentPosition += sizeDelta+spacing;

            itsButtonToNotLock.Add(aGuiDeckItem);
            itsButtonSelect.GetControlsNotToLock().Add(aGuiDeckItem);
            itsButtonSelectBasic.GetControlsNotToLock().Add(aGuiDeckItem);
        }

        // Example: 5 items of 100 with spacing 0 give 500. The content is never shorter than this
        // control's own height, so short lists still fill the view.
        float totalHeight = theListOfDeckItems.Count * sizeDelta + (theListOfDeckItems.Count + 1) * spacing;
        if (totalHeight > GetRectTransform().rect.height)
        {
            itsRectTransformScrollviewContent.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, totalHeight);
        }
        else
        {
            itsRectTransformScrollviewContent.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, GetRectTransform().rect.height);
        }

        // Also notifies the data object, so each rebuild reports an empty selection.
        DeselectAllDeckItems();
        if(theKeepPosition)
        {
            itsScrollRect.verticalNormalizedPosition = scrollrectposition;
        }
    }

    /// <summary>
    /// Untoggles every button, empties the selection list and always calls ChangeDeckItems, even
    /// when nothing was selected.
    /// </summary>
    private void DeselectAllDeckItems()
    {
        foreach (TTGuiDeckItem aGuiDeckItem in itsDeckItems)
        {
            aGuiDeckItem.SetToggled(false);
        }

        itsDeckItemsSelected.Clear();
        itsData.ChangeDeckItems();
    }

    /// <summary>
    /// Only clears and notifies when something is selected, so a touch with nothing selected sends
    /// no ChangeDeckItems call.
    /// </summary>
    private void HandleEventTouchCountChanged(int theTouchCount)
    {
        if (itsDeckItemsSelected.Count!=0)
        {
            DeselectAllDeckItems();
        }
    }

    /// <summary>
    /// Any scene-graph selection change drops the whole deck item selection.
    /// </summary>
    private void HandleEventSelectionChanged(int theCount)
    {
        DeselectAllDeckItems();
    }

    /// <summary>
    /// Flips the released item's toggle. Outside select mode the selection is limited to one item:
    /// the others are untoggled and the list is emptied first, so Remove may find nothing to
    /// remove. Both paths end by notifying the data object.
    /// </summary>
    private void HandleEventDeckItemReleased(TTGuiDeckItem theGuiDeckItem)
    {
        if (itsData.GetSelectActive()==false)
        {//If opened as actual page and NOT as editor page/stop action page
            //Deselect all other deck items
            foreach (TTGuiDeckItem aGuiDeckItem in itsDeckItems)
            {
                if (aGuiDeckItem!=theGuiDeckItem)
                {
                    aGuiDeckItem.SetToggled(false);
                }
            }
            itsDeckItemsSelected.Clear();
        }

        if(theGuiDeckItem.GetToggled())
        {
            theGuiDeckItem.SetToggled(false);
            itsDeckItemsSelected.Remove(theGuiDeckItem);
        }
        else
        {
            theGuiDeckItem.SetToggled(true);
            itsDeckItemsSelected.Add(theGuiDeckItem);

            //If not select-mode, deselect nodes when pressing deckitem to avoid loading node and deckite at once
            itsSceneGraph.DeselectNodesSelected();
        }
        itsData.ChangeDeckItems();
    }

    public void ScrollToTop()
    {
        // In the scroll rect's normalized position, 1 is the top edge.
        itsScrollRect.verticalNormalizedPosition = 1;
    }

    public void OpenDeckItems(TTDeck theSelectedDeck, bool theKeepPosition = false)
    {
        if (theSelectedDeck!=null)
        {
            // The deck's list is copied before reversing, so the deck's own order stays untouched.
            List<TTDeckItem> aTTDeckItemSequenceList = new List<TTDeckItem>(theSelectedDeck.GetDeckItems());
            aTTDeckItemSequenceList.Reverse();//Invert order of items
            RefreshButtons(aTTDeckItemSequenceList, theKeepPosition);
        }
        else
        {
            // A null deck only logs an error; the existing buttons stay as they are.
            Debug.LogError("Selected Deck is null");
        }   
    }
    
    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);
        // Reset on every press; if several rows contain the point, the last one in the list wins.
        itsSelectedDeckItem = null;
        foreach (TTGuiDeckItem aGuiDeckItem in itsDeckItems)
        {
            RectTransform aDeckItemRecttransform = aGuiDeckItem.GetRectTransform();
            bool aIsInsideScreenSpace = RectTransformUtility.RectangleContainsScreenPoint(aDeckItemRecttransform, theData.position, itsTTGui.GetCamera());
            if (aIsInsideScreenSpace)
            {
                itsSelectedDeckItem = aGuiDeckItem;
            }
        }
    }

    /// <summary>
    /// Returns true if a point half an item width to the left or right of the pointer lies inside
    /// this control. The width is converted from reference units to pixels by scaling with
    /// Screen.height over the reference height. Example: width 100, reference height 1080 and a
    /// 2160-pixel screen give 200 pixels, so the points sit 100 pixels on each side.
    /// </summary>
    private bool GetElementInsideScrollview(PointerEventData theData)
    {
        float aDeckItemXDimension = itsDeckItemTemplate.GetRectTransform().rect.width;
        Vector2 aPointRight = theData.position;
        Vector2 aPointLeft = theData.position;
        float aDifference = aDeckItemXDimension / itsCanvasScaler.referenceResolution.y * Screen.height;
        aPointRight.x += aDifference / 2;
        aPointLeft.x -= aDifference / 2;
        bool aLeftVisible = RectTransformUtility.RectangleContainsScreenPoint(GetRectTransform(), aPointLeft, itsTTGui.GetCamera());
        bool aRightVisible = RectTransformUtility.RectangleContainsScreenPoint(GetRectTransform(), aPointRight, itsTTGui.GetCamera());
        if (aLeftVisible || aRightVisible)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Order of steps: hide the insert line; toggle the item under the pointer, or clear the
    /// selection if no item is hit; then resolve any clone drop; finally re-enable the scroll rect
    /// that CreateClone turned off.
    /// </summary>
    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);
        itsLineInsertPosition.gameObject.SetActive(false);
        bool wasElementClicked = false;
        foreach(TTGuiDeckItem aGuiDeckItem in itsDeckItems)
        {
            RectTransform aDeckItemRecttransform = aGuiDeckItem.GetRectTransform();
            bool aIsInsideScreenSpace = RectTransformUtility.RectangleContainsScreenPoint(aDeckItemRecttransform, theData.position, itsTTGui.GetCamera());
            if (aIsInsideScreenSpace)
            {
                HandleEventDeckItemReleased(aGuiDeckItem);
                wasElementClicked = true;
            }
        }

        //If index out of bounds in dragging - deselect
        if (!wasElementClicked)
        {
            DeselectAllDeckItems();
        }


        // Tested up front, but used only when the drop is not inside the list.
        bool aIsInWorkspace = RectTransformUtility.RectangleContainsScreenPoint(itsDropZone.GetRectTransform(), theData.position, itsTTGui.GetCamera());

        if (itsClone != null)
        {
            if(GetElementInsideScrollview(theData))
            {
                TTDeckItem aSelectedItem = itsSelectedDeckItem.GetDeckItem();

                if(EventChangeDeckitemOrder != null)
                {
                    // Fallback target when the drop lies above the first row's midpoint.
                    int aOrderIndexInsertBeforeThis = itsDeckItems.Count+1;
                    if (itsDeckItemToInsertBefore != null)
                    {
                        TTDeckItem aDeckItemBefore = itsDeckItemToInsertBefore.GetDeckItem();
                        aOrderIndexInsertBeforeThis = aDeckItemBefore.GetOrder();
                    }
                    EventChangeDeckitemOrder(aSelectedItem.GetOrder(), aOrderIndexInsertBeforeThis);
                    Destroy(itsClone.gameObject);
                    itsClone = null;
                    DeselectAllDeckItems();
                }

            }
            else if (aIsInWorkspace)
            {
                TTCameraManager aCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
                // The drop's screen point is turned into a world point with the graphics camera,
                // so the item is inserted where it was released.
                Vector3 iconDimensionInWorldSpace = aCameraManager.GetCameraGraphics().GetCamera().ScreenToWorldPoint(theData.position);
               
                itsSelectedDeckItem.GetDeckItem().Select(iconDimensionInWorldSpace,TTDataStore.eLoadType.eInsertAtPosition);
                Destroy(itsClone.gameObject);
                itsClone = null;

            }
            else
            {
                // A drop outside both the list and the drop zone discards the clone and clears the
                // selection.
                Destroy(itsClone.gameObject);
                itsClone = null;
                DeselectAllDeckItems();
            }
        }
        // Undoes the disable done in CreateClone.
        TTGuiScrollRect theScrollRect = GetComponent<TTGuiScrollRect>();
        theScrollRect.enabled = true;
    }

    /// <summary>
    /// Takes a distance from the top of the content and finds the last row whose midpoint lies
    /// above it. It returns that row's lower edge and stores the row as the insert target. Example
    /// with a row height of 100 and position 230: the thresholds 50 and 150 pass and 250 fails, so
    /// it returns 200 and the target is itsDeckItems[1]. Positions up to 50 return 0 with no
    /// target.
    /// </summary>
    private float GetInsertLineInset(float thePosition)
    {
        float aDeckItemYDimension = itsDeckItemTemplate.GetRectTransform().rect.height;
        int aDeckItemCount = itsDeckItems.Count;
        float aInsetReturn = 0;
        itsDeckItemToInsertBefore = null;
        for(int i = 0; i < aDeckItemCount;i++)
        {
            if(thePosition > (i+1)*aDeckItemYDimension-aDeckItemYDimension/2)
            {
                aInsetReturn = (i+1)*aDeckItemYDimension;
                itsDeckItemToInsertBefore = itsDeckItems[i];
            }
        }
        return aInsetReturn;
    }

    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);
        // The insert line is shown only while a clone exists, the pointer is at least half inside
        // the list, and the list has rows.
        if (itsClone != null && GetElementInsideScrollview(theData) && itsDeckItems.Count!=0)
        {
            itsLineInsertPosition.gameObject.SetActive(true);
            Vector3 aPointOnInsetFile = GetNormalizedControlSpacePosition(theData.position);
            // Turns the normalized y, which counts from the bottom, into a distance from the
            // control's top edge.
            float aY_Element = (1-aPointOnInsetFile.y)*GetRectTransform().rect.height;
            // The distance is shifted by the content's anchored offset and height so that it can
            // be compared with row positions inside the scrolled content.
            float aPositionDifference = Mathf.Abs(itsRectTransformScrollviewContent.GetRectTransform().anchoredPosition.y) - itsRectTransformScrollviewContent.GetRectTransform().rect.height;
            float result = aY_Element - aPositionDifference;
            float aInsetLine = GetInsertLineInset(result);
            // Drawn 2 units high at the returned inset.
            itsLineInsertPosition.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, aInsetLine, 2);
        }
        else
        {
            itsLineInsertPosition.gameObject.SetActive(false);
        }
        bool aIsInsideScreenSpace = RectTransformUtility.RectangleContainsScreenPoint(GetRectTransform(), theData.position, itsTTGui.GetCamera());

        // The clone is created once the pointer first leaves this control while a pressed item
        // exists; later calls do nothing because CreateClone checks for an existing clone.
        if (aIsInsideScreenSpace == false && itsSelectedDeckItem!=null)
        {
            CreateClone(itsSelectedDeckItem);
        }

        if (itsClone != null)
        {
            // The clone follows the pointer in canvas world space, and its screen position is
            // stored for Update's auto-scroll.
            Vector2 aPointInGuiSpace = TransformPointToGui(theData.position);
            Vector3 aPositionOfElement = aPointInGuiSpace;
            itsClone.transform.position = aPositionOfElement;
            DORRATECUtility.SetLPZ(itsClone.GetRectTransform(), 0);
            itsClonePositionInScreenSpace = theData.position;
        }
    }

     /// <summary>
     /// Converts a screen point into a local point on the canvas rect and then into world space,
     /// because the clone is positioned through transform.position.
     /// </summary>
     Vector2 TransformPointToGui(Vector2 thePoint)
    {
        Vector2 aLocalPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(itsTTGui.GetCanvas().GetComponent<RectTransform>(), thePoint, itsTTGui.GetCamera(), out aLocalPoint);
        aLocalPoint = itsTTGui.GetCanvas().transform.TransformPoint(aLocalPoint);
        return aLocalPoint;
    }

    /// <summary>
    /// Disables this object's scroll rect so the drag moves the clone and not the list. The clone
    /// is first parented to the source row and pinned to its bottom-left corner, then moved to the
    /// canvas keeping its world position, so it starts over the row. Its alpha is set to 0.5.
    /// </summary>
    void CreateClone(TTGuiDeckItem theDeckItem)
    {
        if (itsClone == null)
        {
            TTGuiScrollRect theScrollRect = GetComponent<TTGuiScrollRect>();
            theScrollRect.enabled = false;
            itsClone = Instantiate(itsDeckItemTemplate);
            itsClone.transform.SetParent(theDeckItem.transform);
            itsClone.transform.localScale = Vector3.one;
            itsClone.gameObject.SetActive(true);
            itsClone.StartInternal();
            itsClone.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, itsClone.GetRectTransform().sizeDelta.x);
            itsClone.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, itsClone.GetRectTransform().sizeDelta.y);
            itsClone.transform.SetParent(itsTTGui.GetCanvas().transform);
            itsClone.gameObject.SetActive(true);
            itsClone.SetDeckItem(itsSelectedDeckItem.GetDeckItem());
            Color aColor = itsClone.GetColor();
            aColor.a = 0.5f;
            itsClone.SetColor(aColor);

        }
    }

    private void OnDisable() {
        

    }

    public List<TTGuiDeckItem> GetDeckItemsSelected()
    {
        // Returns the live selection list, not a copy.
        return itsDeckItemsSelected;
    }

    public void DeleteSelectedDeckItems()
    {
        // Works on a copy so the loop cannot break if the selection list changes while items are
        // being destroyed.
        List<TTGuiDeckItem> dubList = new List<TTGuiDeckItem>(itsDeckItemsSelected);
        foreach (TTGuiDeckItem aDeckItem in dubList)
        {
            aDeckItem.GetDeckItem().Destroy();
        }
    }

    public void LoadSelectedDeckItems()
    {
        List<TTGuiDeckItem> dubList = new List<TTGuiDeckItem>(itsDeckItemsSelected);
        foreach (TTGuiDeckItem aDeckItem in dubList)
        {
            // Selected items are loaded with a zero position and the original-insert load type,
            // unlike a drag drop, which uses the release point.
            aDeckItem.GetDeckItem().Select(Vector2.zero, TTDataStore.eLoadType.eInsertOriginal);
        }
    }
}
