/*
 * Shows a scrollable skin chooser. RefreshButtons destroys the previous entries, clones one entry
 * per skin from a template into the scroll content, registers those entries and the fixed default
 * entry in the toggle group, and sizes the menu and scroll areas to fit. Releasing any entry marks
 * its skin as selected. The add button raises EventCreateSkin and closing raises EventClosed for
 * listeners. Opening and closing also switch the control-lock panel through the shared TTGUI
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiMenuSkins : TTGuiControl 
{
  private List<TTGuiButtonSkinMenuEntry> itsButtons = new List<TTGuiButtonSkinMenuEntry>();

  public System.Action EventClosed;
  public System.Action EventCreateSkin;

  public TTGuiButton itsButtonAddSkin;
  public TTGuiButtonSkinMenuEntry itsButtonDefault;
  public RectTransform itsRectTransformMenu;
  public RectTransform itsRectTransformButtonTrash;
  public RectTransform itsRectTransformFooter;
  private TTGuiToggleGroup itsToggleGroup;
  public TTGuiButtonSkinMenuEntry itsButtonTemplate;
  public RectTransform itsRectTransformScrollview;
  public RectTransform itsRectTransformScrollviewContent;
  public TTGuiScrollRect itsScrollRect;
  public Scrollbar itsScrollbar;
  /// <summary>
  /// The number of rows the visible menu grows to before it stops growing; the default entry counts
  /// as one row.
  /// </summary>
  public int itsMaxEntries = 3;
  private TTGUI itsTTGui;

  public TTGuiMenuSkins()
  {

  }

  public override void StartInternal()
  {
    base.StartInternal();

    itsButtonDefault.EventReleased += HandleEventButtonSkinReleased;
    itsButtonAddSkin.EventReleased += HandleEventButtonAddSkinReleased;

    itsTTGui = DORRATECAccessor.GetObject<TTGUI>();
  }
  public void RefreshButtons(List<TTGuiSkin> theListOfSkins, TTGuiSkin theSelectedSkin)
  {
    // Remove previous skins
    foreach (TTGuiButtonSkinMenuEntry theButton in itsButtons)
    {
      Destroy(theButton.gameObject);
    }
    // Entries are rebuilt from scratch on every refresh, so the list and the toggle group are
    // emptied before new entries are added.
    itsButtons.Clear();
    itsToggleGroup = GetComponent<TTGuiToggleGroup>();
    itsToggleGroup.ClearButtons();


    // Add ScrollView Content
    float theButtonTrashSize = itsRectTransformButtonTrash.sizeDelta.y;
    float theButtonHeight = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;
    float theButtonWidth = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.x;
    int theIndex = 0;
    foreach (TTGuiSkin theSkin in theListOfSkins)
    {
      TTGuiButtonSkinMenuEntry theButton = Instantiate<TTGuiButtonSkinMenuEntry>(itsButtonTemplate);
      theButton.StartInternal();
      theButton.gameObject.SetActive(true);
      theButton.SetScrollRect(itsScrollRect);
      theButton.SetSkin(theSkin);
      if(theSkin == theSelectedSkin)
      {
        theButton.SetToggled(true);
      }

      theButton.EventReleased += HandleEventButtonSkinReleased;

      RectTransform theRect = theButton.gameObject.GetComponent<RectTransform>();
      theRect.SetParent(itsRectTransformScrollviewContent, false);
      // Entries stack downward below a gap the height of the trash button. With a gap of 128 and
      // rows of 100, entry 0 sits at inset 128 and entry 2 at inset 328.
      theRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, theButtonTrashSize + theButtonHeight * theIndex, theButtonHeight);
      theRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, theButtonWidth);
      DORRATECUtility.SetScaleRecursively(theRect, Vector3.one);
      DORRATECUtility.SetLPZ(theRect, 0);

      itsButtons.Add(theButton);
      itsToggleGroup.AddButton(theButton);

      theIndex++;
    }

    // Update SkinDefault
    itsButtonDefault.SetScrollRect(itsScrollRect);
    // The default entry is not in itsButtons, so it survives the destroy loop and is added again
    // to the cleared toggle group on each refresh.
    itsToggleGroup.AddButton(itsButtonDefault);
    if (itsButtonDefault.GetSkin() == theSelectedSkin)
    {
      itsButtonDefault.SetToggled(true);
    }


    // Update Scrollbar
    if (theListOfSkins.Count + 1 > itsMaxEntries)
    {
      itsScrollbar.gameObject.SetActive(true);
    }
    else
    {
      itsScrollbar.gameObject.SetActive(false);
    }

    // theIndex now equals the number of skin entries created.
    ResizeMenu(theIndex);
  }
  public void ScrollToTop()
  {
    itsScrollRect.verticalNormalizedPosition = 1;
    // itsButtons must hold at least one entry here. The last entry created, which sits lowest in
    // the list, is put into rename mode.
    itsButtons[itsButtons.Count-1].HandleButtonRenameReleased(null, null);
  }
  public void SetSkinDefault(TTGuiSkin theSkinDefault)
  {
    itsButtonDefault.SetSkin(theSkinDefault);
  }
  public void OpenMenu(List<TTGuiSkin> theListOfSkins, TTGuiSkin theSelectedSkin)
  {
    OpenMenu(true, itsRectTransformMenu);
    RefreshButtons(theListOfSkins, theSelectedSkin);
  }
  private void ResizeMenu(int theNumberOfButtons)
  {
    float theFooterSize = itsRectTransformFooter.sizeDelta.y;
    float theElementSize = itsButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;
    float theButtonTrashSize = 128;

    int theMenuNumberOfEntries = itsMaxEntries;
    // The visible row count is the entries plus the default entry, capped at itsMaxEntries. With
    // one skin and a cap of 3 the menu shows 2 rows; with five skins it shows 3 rows and the
    // content holds 6 rows to scroll through.
    if (theNumberOfButtons+1 < itsMaxEntries)
    {
      theMenuNumberOfEntries = theNumberOfButtons + 1;
    }

    float theSize = theFooterSize + theButtonTrashSize + theMenuNumberOfEntries * theElementSize;
    itsRectTransformMenu.sizeDelta = new Vector2(itsRectTransformMenu.sizeDelta.x, theSize);

    itsRectTransformScrollview.sizeDelta = new Vector2(itsRectTransformScrollview.sizeDelta.x, theMenuNumberOfEntries * theElementSize);
    itsRectTransformScrollviewContent.sizeDelta = new Vector2(itsRectTransformScrollviewContent.sizeDelta.x, (theNumberOfButtons+1) * theElementSize);
  }
  public void CloseMenu(bool theSendEvent = true)
  {
    OpenMenu(false, itsRectTransformMenu);

    // Callers pass false to close the menu without notifying EventClosed listeners.
    if(theSendEvent && EventClosed != null)
    {
      EventClosed();
    }
  }
  private void OpenMenu(bool theOpen, RectTransform theRectTransformMenu)
  {
    itsTTGui.ActivatePanelLockControls(theOpen);
    gameObject.SetActive(theOpen);
  }

  private void HandleEventButtonSkinReleased(TTGuiButton theButton, PointerEventData theData)
  {
    // This handles both the template clones and the default entry, which are all
    // TTGuiButtonSkinMenuEntry instances.
    TTGuiButtonSkinMenuEntry theButtonSkin = theButton as TTGuiButtonSkinMenuEntry;

    TTGuiSkin theSkin = theButtonSkin.GetSkin();
    theSkin.SetSelected();
  }
  private void HandleEventButtonAddSkinReleased(TTGuiButton theButton, PointerEventData theData)
  {
    if (EventCreateSkin != null)
    {
      EventCreateSkin();
    }
  }
}
