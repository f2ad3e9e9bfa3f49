/*
 * Switches developer options from a menu of toggle buttons. StartInternal wires each button's
 * release event to a handler that reads the button's toggled state. Most handlers write that state
 * to a global setting; the Pro toggle goes to the purchase manager and the paint toggle starts or
 * stops the input simulator. OnEnable does the reverse, copying current settings back into the
 * toggles and showing or hiding the debug info and debugger objects, so the buttons match values
 * changed elsewhere.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuDebug : TTGuiControl
{
    /// <summary>
    /// Objects shown or hidden directly by the debug-info and debugger toggles.
    /// </summary>
    public GameObject  itsDORRATECDebug;
    public GameObject  itsDebugInfo;
    
    public TTGuiButton  itsButtonShowDebugInfo;
    public TTGuiButton  itsButtonShowDebugger;
    public TTGuiButton  itsButtonSimulateExternalDisplays;
    public TTGuiButton itsButtonSimulatePaint;
    public TTGuiButton itsButtonUseRasterGraphics;
    public TTGuiButton itsButtonEnableFavourites;
    public TTGuiButton itsButtonEnablePro;
    public TTGuiButton itsButtonEnableViewports;
    public TTGuiButton itsButtonEnableConnectByIP;
    public TTGuiButton itsButtonEnableCatmullRom;
    public TTGuiButton itsButtonEnableVideoRecording;
    public TTGuiButton itsButtonEnablePlayerMode;
    
    private TTIAPManager  itsIAPManager;
    private TTGuiMenuManager itsMenuManager;

    //////

    public override void StartInternal()
    {
        base.StartInternal();
        itsButtonShowDebugInfo.EventReleased += HandleButtonShowDebugInfoReleased;
        itsButtonShowDebugger.EventReleased += HandleButtonShowDebuggerReleased;
        itsButtonSimulateExternalDisplays.EventReleased += HandleButtonSimulateExternalDisplaysReleased;
        itsButtonSimulatePaint.EventReleased += HandleButtonSimulatePaintReleased;
        itsButtonUseRasterGraphics.EventReleased += HandleButtonUseRasterGraphicsReleased;
        itsButtonEnableFavourites.EventReleased += HandleButtonEnableFavouritesReleased;
        itsButtonEnablePro.EventReleased += HandleButtonEnableProReleased;
        itsButtonEnableViewports.EventReleased += HandleButtonEnableViewports;
        itsButtonEnableConnectByIP.EventReleased += HandleButtonEnableConnectByIP;
        itsButtonEnableCatmullRom.EventReleased += HandleButtonCatmullRom;
        itsButtonEnableVideoRecording.EventReleased += HandleButtonEnableVideoRecording;
        itsButtonEnablePlayerMode.EventReleased += HandleButtonEnablePlayerMode;

        itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
        // Used only by the Pro and player-mode handlers.
        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
    }

    //////

    ///
    /// buttons
    ///
    private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {
    }                


    private void HandleButtonShowDebugInfoReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The object's active state is read back from the stored setting rather than from the
        // button, so it matches whatever TTGlobals kept.
        bool aShow = itsButtonShowDebugInfo.GetToggled();
        TTGlobals.SetSettingShowDebugInfo(aShow);
        itsDebugInfo.SetActive(TTGlobals.GetSettingShowDebugInfo());
    }        

    private void HandleButtonShowDebuggerReleased(TTGuiButton theButton, PointerEventData theData)
    {
        bool aShow = itsButtonShowDebugger.GetToggled();
        TTGlobals.SetSettingShowDebugger(aShow);
        itsDORRATECDebug.SetActive(TTGlobals.GetSettingShowDebugger());
    }

    private void HandleButtonSimulateExternalDisplaysReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // Only the setting changes; nothing else in this menu reacts to it.
        TTGlobals.SetSettingSimulateExternalDisplays(itsButtonSimulateExternalDisplays.GetToggled());
    }

    private void HandleButtonSimulatePaintReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // The simulator is looked up on each press rather than cached.
        TTInputSimulator aSimulator = DORRATECAccessor.GetObject<TTInputSimulator>();
        bool aSimulating = itsButtonSimulatePaint.GetToggled();
        // Toggled on starts the simulation and toggled off stops it; OnEnable does not restore
        // this button, unlike the other eleven toggles.
        if (aSimulating)
        {
            aSimulator.StartSimulation();
        }
        else
        {
            aSimulator.StopSimulation();
        }
    }

    private void HandleButtonUseRasterGraphicsReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // This handler and the following setting handlers each mirror one toggle into one
        // TTSetting with no further action.
        TTGlobals.SetSetting(TTSetting.UseRasterGraphics, itsButtonUseRasterGraphics.GetToggled());
    }

    private void HandleButtonEnableFavouritesReleased(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.UseFavourites, itsButtonEnableFavourites.GetToggled());
    }

    private void HandleButtonEnableProReleased(TTGuiButton theButton, PointerEventData theData)
    {
        // Pro is not written as a setting here; the toggled state goes to the purchase manager,
        // and OnEnable reads it through TTGlobals.GetIsPro.
        bool aPurchasedPro = itsButtonEnablePro.GetToggled();
        itsIAPManager.SetPurchasedPro(aPurchasedPro);
    }


    private void HandleButtonEnableViewports(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.EnableViewports, itsButtonEnableViewports.GetToggled());
    }

    private void HandleButtonEnableConnectByIP(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.EnableConnectByIP, itsButtonEnableConnectByIP.GetToggled());
    }

    private void HandleButtonCatmullRom(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.EnableCatmullRom, itsButtonEnableCatmullRom.GetToggled());
    }

    private void HandleButtonEnableVideoRecording(TTGuiButton theButton, PointerEventData theData)
    {
        TTGlobals.SetSetting(TTSetting.EnableVideoRecording, itsButtonEnableVideoRecording.GetToggled());
    }

    private void HandleButtonEnablePlayerMode(TTGuiButton theButton, PointerEventData theData)
    {
        // Enabling player mode also opens the player menu; disabling only clears the setting.
        TTGlobals.SetSetting(TTSetting.PlayerMode, itsButtonEnablePlayerMode.GetToggled());
        if (itsButtonEnablePlayerMode.GetToggled())
        {
            itsMenuManager.OpenMenuPlayer(true);
        }
    }




    //////

    protected override void OnEnable()
    {
        // Settings may have changed while the menu was hidden, so each toggle and both debug
        // objects are realigned with them here.
        itsButtonShowDebugInfo.SetToggled(TTGlobals.GetSettingShowDebugInfo());
        itsDebugInfo.SetActive(TTGlobals.GetSettingShowDebugInfo());
        itsButtonShowDebugger.SetToggled(TTGlobals.GetSettingShowDebugger());
        itsDORRATECDebug.SetActive(TTGlobals.GetSettingShowDebugger());
        itsButtonSimulateExternalDisplays.SetToggled(TTGlobals.GetSettingSimulateExternalDisplays());
        itsButtonUseRasterGraphics.SetToggled(TTGlobals.GetSetting(TTSetting.UseRasterGraphics));
        itsButtonEnableFavourites.SetToggled(TTGlobals.GetSetting(TTSetting.UseFavourites));
        itsButtonEnablePro.SetToggled(TTGlobals.GetIsPro());
        itsButtonEnableViewports.SetToggled(TTGlobals.GetSetting(TTSetting.EnableViewports));
        itsButtonEnableConnectByIP.SetToggled(TTGlobals.GetSetting(TTSetting.EnableConnectByIP));
        itsButtonEnableCatmullRom.SetToggled(TTGlobals.GetSetting(TTSetting.EnableCatmullRom));
        itsButtonEnableVideoRecording.SetToggled(TTGlobals.GetSetting(TTSetting.EnableVideoRecording));
        itsButtonEnablePlayerMode.SetToggled(TTGlobals.GetSetting(TTSetting.PlayerMode));
    }
}
