/*
 * Drives the paint inspector, which connects the brush size control, colour palette, colour
 * chooser, aim button and colour pick button to the brush state in TTData. Size events carry a
 * delta that SetBrushSize adds and clamps. Palette colours are converted from RGB to HSL before
 * being stored, and brush colour changes in TTData are fed back into the chooser. UpdateSimpleMode
 * swaps between a palette layout without IsPro and a chooser layout with IsPro, and it runs at
 * start and whenever IsPro changes.
 */
using DORRATEC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class TTGuiPanelInspectorPaint : TTGuiControl
{
    public TTGuiBrushometer     itsBrushometer;
    TTData                      itsData;

    public GameObject           itsPanelLayerArea;
    public TTGuiColorPalette    itsColorPalette;
    public TTGuiColorChooser    itsColorChooser;
    public TTGuiButton          itsButtonAim;
    public TTGuiButtonLongEvent itsButtonColorPick;
    public TTGuiButton          itsButtonEraser;
    public RectTransform        itsPanelColorArea;
    public RectTransform        itsLineHorizontal1;
    public RectTransform        itsLineHorizontal2;

    /// <summary>
    /// GUI events are wired in DORRATECAwake, but itsData is fetched only in Start, so the handlers
    /// that use it depend on Start having run.
    /// </summary>
    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();

        itsColorPalette.EventColorChanged += HandleEventColorPaletteColorChanged;

        itsBrushometer.EventBrushSizeChanged += HandleEventBrushSizeChanged;

        itsColorChooser.EventBrushSizeChanged += HandleEventBrushSizeChanged;
        itsColorChooser.EventColorChanged += HandleEventColorChooserColorChanged;

        itsButtonAim.EventPressed += HandleEventButtonAimPressed;
        itsButtonAim.EventReleased += HandleEventButtonAimReleased;

        itsButtonColorPick.EventPressed += HandleEventButtonColorPickPressed;
        itsButtonColorPick.EventReleased += HandleEventButtonColorPickReleased;
    }

    void Start()
    {
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventBrushColorChanged += HandleEventBrushColorChanged;

        // The brush starts at 0.75 of its normalized range.
        SetBrushSize(0.75f);
    }
    
    public override void StartInternal()
    {
        base.StartInternal();

        UpdateSimpleMode();
    }

    /// <summary>
    /// GLRing is rendered over the whole screen, and should not be used if any other gui overlaps
    /// </summary>
    public void HideNonGuiControls(bool theHide)
    {
        if (theHide)
        {
            itsBrushometer.RenderGLRing(false);
        }
        else
        {
            itsBrushometer.RenderGLRing(true);
        }
    }

    void HandleEventButtonAimPressed(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetAimingStart();
    }

    void HandleEventButtonAimReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetAimingEnd();
    }

    void HandleEventButtonColorPickPressed(TTGuiButton theButton, PointerEventData theData)
    {
        // Colour picking starts only with pro, while releasing always ends it.
        if (TTGlobals.GetIsPro())
        {
            itsData.SetColorPickingStart();
        }
    }

    void HandleEventButtonColorPickReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetColorPickingEnd();
    }

    void HandleEventColorPaletteColorChanged(Color theColor)
    {
        // The palette delivers RGB, but TTData stores HSLA, so the colour is converted and its
        // alpha forced to 1.
        Color aColorHSL = DORRATECUtility.RGB_to_HSL(theColor);
        aColorHSL.a = 1;
        itsData.SetBrushColorHSLA(aColorHSL);
    }

    void HandleEventColorChooserColorChanged(Color theColor)
    {
        itsData.SetBrushColorHSLA(theColor);
    }

    /// <summary>
    /// The event passes a change, not a size, so it is added to the current normalized size. For
    /// example, 0.95 plus 0.1 gives 1.05, which SetBrushSize clamps to 1.
    /// </summary>
    void HandleEventBrushSizeChanged(float theDifference)
    {
        float aNewSize = itsData.GetBrushSizeNormalized() + theDifference;
        SetBrushSize(aNewSize);
    }

    void HandleEventBrushColorChanged()
    {
        // Copies the stored HSLA colour into the chooser's colour and alpha, each with false as
        // the second argument.
        Color aHSLA = itsData.GetBrushColorHSLA(true);
        itsColorChooser.SetColorHSL(aHSLA, false);
        itsColorChooser.SetAlpha(aHSLA.a, false);
    }

    public void SetBrushSize(float theBrushSize)
    {
        // The size is kept between TTData's minimum and 1 before it is stored and shown.
        theBrushSize = Mathf.Clamp(theBrushSize, itsData.GetBrushSizeMin(), 1);
        itsData.SetBrushSize(theBrushSize);

        itsBrushometer.SetSize(theBrushSize);
    }

    protected override void HandleEventSettingsChanged(System.Object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);

        if (arg2 == TTSetting.IsPro)
        {
            UpdateSimpleMode();
        }
    }

    void UpdateSimpleMode()
    {
        // Both layouts fill the same 1111 units below the top: without pro, the brushometer takes
        // 432 and the colour area 679, and with pro they take 346 and 765. The 2-unit line sits
        // just above the colour area, one unit into the brushometer's span.
        Mask aMask = itsPanelColorArea.GetComponent<Mask>();
        if (!TTGlobals.GetIsPro())
        {
            aMask.enabled = true;
            itsBrushometer.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 432);
            itsLineHorizontal1.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 431, 2);

            itsPanelColorArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 432, 679);
            itsColorPalette.gameObject.SetActive(true);
            itsColorChooser.gameObject.SetActive(false);
            // The world rect of the chooser is recalculated after each layout change in both
            // branches.
            itsColorChooser.CalculateWorldRect();

            // Pressing the palette's default button applies a palette colour when switching to the
            // simple layout.
            itsColorPalette.GetComponent<TTGuiScrollView>().PressButtonDefault();
        }
        else {
            aMask.enabled = false;
            itsBrushometer.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 346);
            itsLineHorizontal1.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 345, 2);

            itsPanelColorArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 346, 765);
            itsColorPalette.gameObject.SetActive(false);
            itsColorChooser.gameObject.SetActive(true);
            itsColorChooser.CalculateWorldRect();

            // On switching to pro, the brush colour is reset to HSLA (0, 1, 1, 1).
            itsData.SetBrushColorHSLA(new Color(0, 1, 1, 1));
        }
    }
}
