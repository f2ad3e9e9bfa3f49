/*
 * Shows a learning-mode panel whose title, image and description follow the current GUI mode, and
 * decides when it is visible and where it sits. StartInternal subscribes to menu, message,
 * GUI-mode and close-button events. Each handler calls UpdateState, which gates visibility on the
 * LearningMode setting and on open menus, and most also call UpdatePosition, which rebuilds the
 * panel's rectangle from the screen aspect and the space side panels take. ResetToDefaultValues
 * fills in translated defaults for paint or animation mode, and Init lets a caller set the
 * contents directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class TTGuiLearningModePanel : TTGuiControl
{
    public string  itsDefaultTitlePM       = "Paint mode";
    public string  itsDefaultTitleAM       = "Animation mode";
    [TextArea(4,100)]
    public string  itsDefaultDescriptionPM = "Paint mode description";
    [TextArea(4, 100)]
    public string  itsDefaultDescriptionAM = "Animation mode description";
    public Sprite  itsDefaultImagePM;
    public Sprite  itsDefaultImageAM;
    // data
    private TTGuiMenuManager  itsMenuManager;
    private TTGuiMessageSystem  itsMessageSystem;
    private TTData  itsData;

    public Image    itsTitleImage;
    public Text     itsTitle;
    public Text     itsDescription;
    public TTGuiButton itsButtonClose;

    //////

    public override void StartInternal()
    {
        base.StartInternal();
        // UpdateState, UpdatePosition and ResetToDefaultValues dereference the three objects
        // fetched here, so none of them may be called before StartInternal has run.
        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
        itsMenuManager.EventMenuOpen += HandleEventMenuOpen;
        itsMenuManager.EventMenuClose += HandleEventMenuClose;
        itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
        itsMessageSystem.EventMessageStatusChanged += HandleEventMessageStatusChanged;
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
        itsButtonClose.EventPressed += HandleEventPressButtonClose;
    }

    public override System.Collections.Generic.List<string> GetTexts()
    {
        // Appends the four default strings to the base list; they are the same keys
        // ResetToDefaultValues passes to GetTranslation.
        System.Collections.Generic.List<string> aList = base.GetTexts();
        aList.Add(itsDefaultTitlePM);
        aList.Add(itsDefaultTitleAM);
        aList.Add(itsDefaultDescriptionPM);
        aList.Add(itsDefaultDescriptionAM);

        return aList;
    }

    /// <summary>
    /// Sets the contents exactly as given, with no translation, unlike ResetToDefaultValues.
    /// </summary>
    public void Init(Sprite theTitleImage, string theTitle, string theDescription)
    {
        itsTitleImage.sprite = theTitleImage;
        itsTitle.text = theTitle;
        itsDescription.text = theDescription;
    }

    public void ResetToDefaultValues()
    {
        // Only animation and paint mode have defaults; in any other mode, such as full screen, the
        // current contents stay as they are.
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            itsTitle.text = DORRATEC.GetText.GetTranslation(itsDefaultTitleAM);
            itsTitleImage.sprite = itsDefaultImageAM;
            itsDescription.text = DORRATEC.GetText.GetTranslation(itsDefaultDescriptionAM);
        }
        else if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            itsTitle.text = DORRATEC.GetText.GetTranslation(itsDefaultTitlePM);
            itsTitleImage.sprite = itsDefaultImagePM;
            itsDescription.text = DORRATEC.GetText.GetTranslation(itsDefaultDescriptionPM);            
        }
    }

    private void HandleEventMenuOpen(bool thePanelMenuPanels)
    {
        // When the argument is true the visibility is left unchanged; otherwise the panel hides.
        // Position is recomputed in both cases because UpdatePosition depends on whether the
        // panels menu is open.
        if (!thePanelMenuPanels)
        {
            UpdateState(false);
        }
        UpdatePosition();
    }

    private void HandleEventMenuClose()
    {
        // Closing a menu only asks to reopen; UpdateState still keeps the panel hidden for an open
        // welcome or buy menu, full screen or a cleared LearningMode setting.
        UpdateState(true);
        UpdatePosition();
    }

    private void HandleEventMessageStatusChanged()
    {
        // Hidden while a message is shown; asks to reappear once it is gone.
        UpdateState(!itsMessageSystem.GetIsShowingMessage());
    }

    private void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        // Contents reset to the mode defaults only while no selection is active, so contents set
        // during a selection survive the mode change.
        if (!itsData.GetSelectActive())
        {
            ResetToDefaultValues();

        }
        // Full-screen GUI mode hides the panel; every other mode requests it shown.
        UpdateState(!(itsData.GetGuiMode() == TTData.eGuiMode.eFullScreen));
        UpdatePosition();        
    }

    private void HandleEventPressButtonClose(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        // Once LearningMode is cleared, every later UpdateState(true) deactivates the panel, since
        // UpdateState copies this setting into the active state.
        TTGlobals.SetSetting(TTSetting.LearningMode, false);
    }


    //////

     protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);
        if (arg2 == TTSetting.LearningMode)
        {
            // Re-evaluates visibility so turning LearningMode on or off shows or hides the panel,
            // still subject to the other conditions in UpdateState.
            UpdateState(true);
        }
        else if (arg2 == TTSetting.ShowMeta ||
            arg2 == TTSetting.ShowDeck ||
            arg2 == TTSetting.IsPro)
        {
            // These settings change which side elements take space, and UpdatePosition reads them
            // for the top inset and right margin.
            UpdatePosition();
        }
    }

    //////
    private void UpdateState(bool theOpen)
    {
        // Showing needs an open request, no welcome menu, no buy menu and no full screen; even
        // then the panel is active only if LearningMode is set.
        if (theOpen &&
            !itsMenuManager.GetIsWelcomeMenuOpened() &&
            !itsMenuManager.GetIsBuyMenuOpened() &&
            !itsData.GetFullScreen())
        {
            gameObject.SetActive(TTGlobals.GetSetting(TTSetting.LearningMode));
        }
        else
        {
            gameObject.SetActive(false);

        }
    }

    //////
    private void UpdatePosition()
    {
        // Width in canvas units is the reference height times the screen aspect: a 1920x1080
        // screen with reference height 1080 gives 1.778 * 1080 = 1920.
        float anRatio = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
        float aWidth = itsCanvasScaler.referenceResolution.y * anRatio;
        float aLeftSide = 520;
        float aRightSide = 10;
        bool aPanelMenuIsOpen = itsMenuManager.GetIsPanelsMenuOpened();
        if (aPanelMenuIsOpen)
        {
            aRightSide = 180;
            // The size passed along the left edge is the horizontal extent between both margins:
            // 1920 - 520 - 180 = 1220 units.
            float aBottom = aWidth - aLeftSide - aRightSide;
            GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 95, 100);
            GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aLeftSide, aBottom);
        }
        else
        {
            // Top inset is 95 when the top area is taken (for Pro only with ShowMeta on in
            // animation mode, otherwise in any animation mode), else 10; the height is 100 in
            // every case.
            if (TTGlobals.GetSetting(TTSetting.IsPro))
            {
                if (TTGlobals.GetSetting(TTSetting.ShowMeta) &&
                    (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation))
                {
                    GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 95, 100);
                }
                else
                {
                    GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 10, 100);
                }
            }
            else
            {
                if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
                {
                    GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 95, 100);
                }
                else
                {
                    GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 10, 100);
                }
            }

            // The right margin grows to 180 for Pro only with ShowDeck on, animation mode and no
            // active selection, and for non-Pro in every animation mode.
            if (TTGlobals.GetSetting(TTSetting.IsPro))
            {
                if (TTGlobals.GetSetting(TTSetting.ShowDeck) &&
                    (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation) &&
                    !itsData.GetSelectActive())
                {
                    aRightSide = 180;
                }
            }
            else
            {
                if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
                {
                    aRightSide = 180;
                }
            }
            // Example with the default right margin: 1920 - 520 - 10 = 1390 units wide.
            float aBottom = aWidth - aLeftSide - aRightSide;
            GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aLeftSide, aBottom);
        }
    }
    //////
}
