/*
 * Offers the external-display options: buttons go back to the advanced settings menu or into the
 * resolution and antialiasing submenus, and a toggle writes the DemoMode setting. OnEnable
 * refreshes the toggles from current settings each time the menu appears.
 */
using UnityEngine.EventSystems;

public class TTGuiMenuExternalDisplay : TTGuiControl
{
    private TTGuiMenuManager       itsMenuManager;
    public TTGuiButton    itsButtonBack;
    public TTGuiButton    itsButtonResolution;
    public TTGuiButton    itsButtonAntialiasing;
    public TTGuiButton itsButtonShowUI;
    //////

    public override void StartInternal()
    {
        base.StartInternal();
        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
        itsButtonBack.EventReleased += HandleButtonBackReleased;
        itsButtonResolution.EventReleased += HandleButtonDisplayResolutionReleased;
        itsButtonAntialiasing.EventReleased += HandleButtonAntialiasingReleased;
        itsButtonShowUI.EventReleased += HandleButtonShowUIReleased;
    }

    //////

    ///
    /// buttons
    ///
    private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuSettingsAdvanced(true);
    }                

    private void HandleButtonDisplayResolutionReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuExternalDisplayResolution(true);
    }
              


    private void HandleButtonAntialiasingReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsMenuManager.OpenMenuExternalDisplayAntialiasing(true);
    }

    private void HandleButtonShowUIReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The Show UI button's toggled state is stored directly as DemoMode.
        TTGlobals.SetSetting(TTSetting.DemoMode, itsButtonShowUI.GetToggled());
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Pressing the antialiasing button only opens a submenu, but its toggle state mirrors the
        // AntialiasingExternalDisplay setting.
        itsButtonAntialiasing.SetToggled(TTGlobals.GetSetting(TTSetting.AntialiasingExternalDisplay));
        itsButtonShowUI.SetToggled(TTGlobals.GetSetting(TTSetting.DemoMode));
        // Each enable passes a null sender and ExternalDisplayResolution to
        // HandleEventSettingsChange.
        HandleEventSettingsChange(null, TTSetting.ExternalDisplayResolution);
    }
}
