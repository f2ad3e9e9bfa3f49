/*
 * Runs the meta panel. Taps are forwarded to TTData (recording, syphon, screenshot), TTGUI
 * (fullscreen) or the menu manager (menus), and TTData events swap the matching start and stop
 * buttons. RefreshVisibility recomputes the panel's visibility and width when the GUI mode, the
 * selection or certain settings change. The recording start time is taken when TTData reports that
 * recording has begun. Update stops recording after itsVideoRecordingTimeDuration, and the stop
 * button is ignored during the first 3 seconds. StartInternal fetches the shared objects that
 * every handler uses, so it must run first.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class TTGuiPanelMeta : TTGuiControl
{
    public GameObject itsPanelMeta;
    public GameObject itsPanelMetaLine;
    private TTGUI itsGui;
    private TTData itsData;
    private TTGuiMenuManager itsMenuManager;
    public TTGuiButton itsButtonStartRecording;
    public TTGuiButton itsButtonStopRecording;
    public TTGuiButton itsButtonStartSyphon;
    public TTGuiButton itsButtonStopSyphon;
    public TTGuiButton itsButtonMainMenu;
    public TTGuiButton itsButtonNetwork;
    public TTGuiButton itsButtonFullscreen;
    public TTGuiButton itsButtonCaptureScreenshot;
    public TTGuiButton itsButtonBackground;
    /// <summary>
    /// Time.time at which TTData last reported that recording started. It stays 0 until that
    /// happens.
    /// </summary>
    private float itsVideoRecordingStartTime;
    /// <summary>
    /// Seconds after the start time at which Update stops recording. With the default of 5, a
    /// recording started at Time.time 10 is stopped on the first frame after 15.
    /// </summary>
    public float itsVideoRecordingTimeDuration = 5f;

    public override void StartInternal()
    {
        base.StartInternal();
        itsGui = DORRATECAccessor.GetObject<TTGUI>();
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
        itsData.EventSelectEnd += HandleEventSelectEnd;
        itsData.EventRecordingStart += HandleEventRecordingStart;
        itsData.EventRecordingStop += HandleEventRecordingStop;
        itsData.EventSyphonStart += HandleEventSyphonStart;
        itsData.EventSyphonStop += HandleEventSyphonStop;
        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
        itsButtonMainMenu.EventTap += HandleButtonMainMenuTap;
        itsButtonNetwork.EventTap += HandleButtonNetworkTap;
        itsButtonFullscreen.EventTap += HandleEventButtonFullscreenTap;
        itsButtonCaptureScreenshot.EventTap += HandleEventButtonCaptureScreenshotTap;
        itsButtonBackground.EventTap += HandleButtonBackgroundTap;
        itsButtonStartRecording.EventTap += HandleEventButtonStartRecording;
        itsButtonStopRecording.EventTap += HandleEventButtonStopRecording;
        itsButtonStartSyphon.EventTap += HandleEventButtonStartSyphon;
        itsButtonStopSyphon.EventTap += HandleEventButtonStopSyphon;
        // The start-syphon button starts out hidden and reappears only when HandleEventSyphonStop
        // runs.
        itsButtonStartSyphon.gameObject.SetActive(false);
    }

    private void HandleButtonBackgroundTap(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsMenuManager.CloseAll();
        itsMenuManager.OpenMenuBackground(true);
    }

    private void HandleEventButtonStartRecording(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        // The buttons are not swapped here. They change in HandleEventRecordingStart when TTData
        // raises its event.
        itsData.SetRecordingStart();
    }

    public void HandleEventButtonStopRecording(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        float time = 3f; //3 seconds

        // Taps close to the start are ignored. For a recording started at 10, a tap at 12 does
        // nothing and a tap at 13.5 stops it.
        if(Time.time - itsVideoRecordingStartTime > time)
            itsData.SetRecordingStop();
    }

    private void HandleEventButtonStartSyphon(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsData.SetSyphonStart();
    }

    public void HandleEventButtonStopSyphon(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsData.SetSyphonStop();
    }

    private void HandleEventRecordingStart()
    {
        itsButtonStopRecording.gameObject.SetActive(true);
        itsButtonStartRecording.gameObject.SetActive(false);
        // Both the stop button's 3-second guard and Update's automatic stop read this value.
        itsVideoRecordingStartTime = Time.time; //in seconds
    }

    private void HandleEventRecordingStop()
    {
        itsButtonStopRecording.gameObject.SetActive(false);
        itsButtonStartRecording.gameObject.SetActive(true);
    }

    private void HandleEventSyphonStart()
    {
        itsButtonStopSyphon.gameObject.SetActive(true);
        itsButtonStartSyphon.gameObject.SetActive(false);
    }

    private void HandleEventSyphonStop()
    {
        itsButtonStopSyphon.gameObject.SetActive(false);
        itsButtonStartSyphon.gameObject.SetActive(true);
    }

    private void HandleEventButtonCaptureScreenshotTap(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsData.CaptureScreenshot();
        itsMenuManager.CloseAll();
    }

    private void HandleEventButtonAnimatedGifTap(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsMenuManager.CloseAll();
    }

    private void HandleEventButtonFullscreenTap(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsGui.SetFullscreen(true);
    }

    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);
        // Only these settings affect what RefreshVisibility shows. All other settings go to the
        // base handler alone.
        if (arg2 == TTSetting.ShowMeta || arg2 == TTSetting.ShowDeck || arg2 == TTSetting.IsPro || arg2 == TTSetting.PurchasedPro || arg2 == TTSetting.EnableVideoRecording)
        {
            RefreshVisibility();
        }
    }

    private void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        RefreshVisibility();
    }

    private void HandleEventSelectEnd()
    {
        RefreshVisibility();
    }

    private void RefreshVisibility()
    {
        // Pro users see the panel only when ShowMeta is on, the mode is eAnimation and no
        // selection is active. Other users see it in every mode except ePaint.
        if (TTGlobals.GetIsPro())
        {
            itsPanelMeta.SetActive(TTGlobals.GetSetting(TTSetting.ShowMeta) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsData.GetSelectActive());
            itsPanelMetaLine.SetActive(TTGlobals.GetSetting(TTSetting.ShowMeta) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsData.GetSelectActive());
        }
        else
        {
            if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
            {
                itsPanelMeta.SetActive(false);
                itsPanelMetaLine.SetActive(false);
            }
            else
            {
                itsPanelMeta.SetActive(true);
                itsPanelMetaLine.SetActive(true);
            }
        }

        // This is applied on every refresh, whichever pro branch ran above.
        bool aFlag = TTGlobals.GetSetting(TTSetting.EnableVideoRecording);
        itsButtonStartRecording.gameObject.SetActive(aFlag);

        // The width is in canvas reference units: the reference height times the screen aspect.
        // For a 2048x1536 screen with reference height 1536, aSizeWidth is 2048. With the decks
        // panel closed the target is 2048 - 510 - (-1) = 1539; with it opened it is 2048 - 510 -
        // 169 = 1369.
        float aFactorResolution = (float)Screen.width / (float)Screen.height;
        float anAdditionalWidth = -1f;
        float aSizeWidth = itsCanvasScaler.referenceResolution.y * aFactorResolution;
        float aPanelDecksWidth = 510f;

        TTGuiPanelDecks aPanelDecks = DORRATECAccessor.GetObject<TTGuiPanelDecks>();
        if (aPanelDecks.GetIsPanelDeckOpened())
        {
            anAdditionalWidth = 169f;
        }

        float aTargetWidth = aSizeWidth - aPanelDecksWidth - anAdditionalWidth;

        // Pins the panel to the parent's left edge with zero inset and the computed width.
        itsPanelMeta.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aTargetWidth);
    }

    private void HandleButtonMainMenuTap(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsMenuManager.OpenMenuMain(true);
    }

    private void HandleButtonNetworkTap(object theObject, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsMenuManager.OpenMenuNetwork(true);
    }

    void Update()
    {
        // The null check covers frames before StartInternal has fetched itsData. After that,
        // recording stops once the duration since the stored start time has passed.
        if (itsData != null && itsData.GetRecording() && Time.time > (itsVideoRecordingStartTime + itsVideoRecordingTimeDuration))
        {
            itsData.SetRecordingStop();
        }
    }
}
