/*
 * Recording settings menu: toggles for antialiasing, audio and watermark removal are written to
 * TTGlobals, and other buttons go to the resolution submenu or back. Audio and watermark removal
 * need PurchasedPro. Without it, the menus close and a pro message is shown instead of writing the
 * setting. OnEnable loads the three toggles from the settings and shows the pro icons only while
 * pro is not purchased.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiMenuRecording: TTGuiControl
{
    private TTIAPManager itsIAPManager;
    private TTGuiMessageSystem itsMessageSystem;
    private TTGuiMenuManager itsMenuManager;
    [Header("UI references")]
    public TTGuiButton itsButtonBack;
    public TTGuiButton itsButtonRecordingResolution;
    public TTGuiButton itsButtonAntialiasing;
    public TTGuiButton itsButtonRecordAudio;
    public TTGuiButton itsButtonRemoveWatermark;
    /// <summary>
    /// These icons are visible while PurchasedPro is false and hidden once it is true.
    /// </summary>
    public GameObject[] itsIconsPro;

    public override void StartInternal ()
	{
        base.StartInternal();

        this.itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
        this.itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
        itsButtonBack.EventReleased += HandleButtonBackReleased;
        itsButtonRecordingResolution.EventReleased += HandleButtonRecordingResolutionReleased;
        itsButtonAntialiasing.EventReleased += HandleButtonAntialiasingReleased;
        itsButtonRecordAudio.EventReleased += HandleButtonRecordAudioReleased;
        itsButtonRemoveWatermark.EventReleased += HandleButtonRemoveWatermark;
    }
    
    void UpdateIconPro()
	{
        // Skipped until StartInternal has set the IAP manager, so on an earlier enable the icons
        // keep their scene state.
        if(this.itsIAPManager == null) 
            return;

		//show pro buttons
		foreach (GameObject tGameObject in this.itsIconsPro)
		{
            tGameObject.SetActive(!TTGlobals.GetSetting(TTSetting.PurchasedPro));
		}
	}

    void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuSettingsAdvanced(true);
    }
	private void HandleButtonAntialiasingReleased(TTGuiButton theButton, PointerEventData theData)
	{
        // Stores the button's toggled state as read when the release event fires.
        TTGlobals.SetSetting(TTSetting.RecordingAntialiasing, this.itsButtonAntialiasing.GetToggled());
	}

	private void HandleButtonRecordAudioReleased(TTGuiButton theButton, PointerEventData theData)
	{
        // Without pro, RecordingAudio is left as it was and the pro message is shown.
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
        {
            TTGlobals.SetSetting(TTSetting.RecordingAudio, this.itsButtonRecordAudio.GetToggled());
        }
        else
        {
            this.itsMenuManager.CloseAll();
            this.itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to use audio recordig!");
        }
	}

    private void HandleButtonRecordingResolutionReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuRecordingResolution(true);
    }

    private void HandleButtonRemoveWatermark(TTGuiButton theButton, PointerEventData theData)
    {
        if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
        {
            TTGlobals.SetSetting(TTSetting.RecordingRemoveWatermark, this.itsButtonRemoveWatermark.GetToggled());
        }
        else
        {
            this.itsMenuManager.CloseAll();
            this.itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to remove the Tagtool watermark!");
        }
    }

    /// <summary>
    /// The toggles are loaded from the stored settings each time, so they reflect values written
    /// elsewhere.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        this.itsButtonAntialiasing.SetToggled(TTGlobals.GetSetting(TTSetting.RecordingAntialiasing));
        this.itsButtonRecordAudio.SetToggled(TTGlobals.GetSetting(TTSetting.RecordingAudio));
        this.itsButtonRemoveWatermark.SetToggled(TTGlobals.GetSetting(TTSetting.RecordingRemoveWatermark));

        this.UpdateIconPro();
    }
}
