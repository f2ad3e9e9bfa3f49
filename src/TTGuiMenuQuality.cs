/*
 * Quality preset menu: the low, medium and high buttons write a preset through
 * TTGlobals.SetSettingQuality. A custom button appears only when the current settings match none
 * of the presets. When notified of a Quality setting change, the handler reads seven individual
 * settings and compares them with three fixed combinations. The first full match toggles its
 * button; if none matches, the custom button is shown and toggled. OnEnable runs the same check
 * directly once StartInternal has run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiMenuQuality: TTGuiControl
{
    private TTGuiMenuManager itsMenuManager;
    private TTData itsData;
    [Header("UI references")]
    public TTGuiButton itsButtonBack;
    public TTGuiButton itsButtonLow;
    public TTGuiButton itsButtonMedium;
    public TTGuiButton itsButtonHigh;
    public TTGuiButton itsButtonCustom;

    public override void StartInternal ()
	{
        base.StartInternal();

        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsButtonBack.EventReleased += HandleButtonBackReleased;
        this.itsButtonLow.EventReleased += HandleButtonLowReleased;
        this.itsButtonMedium.EventReleased += HandleButtonMediumReleased;
        this.itsButtonHigh.EventReleased += HandleButtonButtonHighReleased;
        this.itsButtonCustom.EventReleased += HandleButtonCutomReleased;
    }

    void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuSettings(true);
    }
    private void HandleButtonLowReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingQuality(eQuality.eLow);
    }
    private void HandleButtonMediumReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingQuality(eQuality.eMedium);
    }
    private void HandleButtonButtonHighReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSettingQuality(eQuality.eHigh);
    }
    private void HandleButtonCutomReleased(TTGuiButton theButton, PointerEventData theData)
    {
    }

    /// <summary>
    /// Only the Quality setting triggers a recompute; other settings pass through to the base
    /// handler alone.
    /// </summary>
    protected override void HandleEventSettingsChange(object arg1, TTSetting theSetting)
    {
        base.HandleEventSettingsChange(arg1, theSetting);

        if (theSetting == TTSetting.Quality)
        {
            // All buttons are cleared and custom is hidden first, so exactly one button ends up
            // toggled.
            itsButtonLow.SetToggled(false);
            itsButtonMedium.SetToggled(false);
            itsButtonHigh.SetToggled(false);
            itsButtonCustom.SetToggled(false);
            this.itsButtonCustom.gameObject.SetActive (false);

            // A preset matches only if all seven values equal its combination. Medium and high
            // share device resolution, tablet antialiasing and the 2048 screenshot size, and
            // differ in display resolution, display AA, recording AA and recording size.
            bool tUseFullDeviceResolution = TTGlobals.GetSetting (TTSetting.UseFullDeviceResolution);
            bool tAntialisingTablet = TTGlobals.GetSetting(TTSetting.AntialiasingTablet);
            eExternalDisplayResolution tDisplayResolution = TTGlobals.GetSettingExternalDisplayResolution();
            eAntialiasing tDisplayAA =TTGlobals.GetSettingExternalDisplayAntialiasing();
            eScreenshotResolution tScreenshotResolution = TTGlobals.GetSettingScreenshotResolution();
            bool tRecordingAntialiasing = TTGlobals.GetSetting (TTSetting.RecordingAntialiasing);
            eRecordingSize tRecordingResolution = TTGlobals.GetSettingRecordingSize();

            //LOW quality
            if (tUseFullDeviceResolution == false &&
                tAntialisingTablet == false &&
                tDisplayResolution == eExternalDisplayResolution.e800 &&
                tDisplayAA == eAntialiasing.eNone &&
                tScreenshotResolution == eScreenshotResolution.e1024 &&
                tRecordingAntialiasing == false &&
                tRecordingResolution == eRecordingSize.e800
            )
            {
                itsButtonLow.SetToggled(true);
            }
            else
            //MEDIUM quality
            if (tUseFullDeviceResolution == true &&
                tAntialisingTablet == true &&
                tDisplayResolution == eExternalDisplayResolution.e1280 &&
                tDisplayAA == eAntialiasing.e4 &&
                tScreenshotResolution == eScreenshotResolution.e2048 &&
                tRecordingAntialiasing == false &&
                tRecordingResolution == eRecordingSize.e1280
            )
            {
                itsButtonMedium.SetToggled(true);
            }
            else
            //HIGH quality
            if (tUseFullDeviceResolution == true &&
                tAntialisingTablet == true &&
                tDisplayResolution == eExternalDisplayResolution.e1920 &&
                tDisplayAA == eAntialiasing.e8 &&
                tScreenshotResolution == eScreenshotResolution.e2048 &&
                tRecordingAntialiasing == true &&
                tRecordingResolution == eRecordingSize.e1920
            )
            {
                itsButtonHigh.SetToggled(true);
            }
            else
            //CUSTOM  quality
            {
                // For example, medium values but with display AA set to e8 match no preset, so
                // custom shows up.
                this.itsButtonCustom.gameObject.SetActive (true);
                itsButtonCustom.SetToggled(true);
            }

        }
    }

    /// <summary>
    /// The toggles are recomputed on enable, so they reflect settings changed while the menu was
    /// hidden.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        
        // itsMenuManager is set only by StartInternal, so this is skipped on an enable that comes
        // before it.
        if(itsMenuManager != null)
            this.HandleEventSettingsChange(null, TTSetting.Quality);
    }

}
