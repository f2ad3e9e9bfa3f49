/*
 * A tablet display settings menu with two toggles. One writes the full device resolution flag; the
 * other switches antialiasing between e4 and none through TTGlobals. Both toggles are reloaded
 * from stored settings on every enable, and Back returns to the advanced settings menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuTabletDisplay : TTGuiControl 
{
  private TTGuiMenuManager itsPanelTop;
  
  public TTGuiButton itsButtonBack;
  public TTGuiButton itsButtonHighResolution;
  public TTGuiButton itsButtonAntialiasing;

  public TTGuiMenuTabletDisplay()
  {

  }

  public override void StartInternal()
  {
    base.StartInternal();

    itsPanelTop = DORRATECAccessor.GetObject<TTGuiMenuManager>();

    itsButtonBack.EventReleased += HandleButtonBackReleased;
    itsButtonHighResolution.EventReleased += HandleButtonHighResolutionReleased;
    itsButtonAntialiasing.EventReleased += HandleButtonAntialiasingReleased;
  }
  private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsPanelTop.OpenMenuSettingsAdvanced(true);
  }
  private void HandleButtonHighResolutionReleased(TTGuiButton theButton, PointerEventData theData)
  {
    TTGlobals.SetSettingFullDeviceResolution(theButton.GetToggled());
  }
  private void HandleButtonAntialiasingReleased(TTGuiButton theButton, PointerEventData theData)
  {
    // Only two states are offered here. A stored level of e2 or e8 shows as on, and turning the
    // toggle on always writes e4.
    if(itsButtonAntialiasing.GetToggled())
    {
      TTGlobals.SetSettingDeviceAntialiasing(eAntialiasing.e4);
    }
    else
    {
      TTGlobals.SetSettingDeviceAntialiasing(eAntialiasing.eNone);
    }
  }
  protected override void OnEnable()
  {
    base.OnEnable();
    itsButtonHighResolution.SetToggled(TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution, 1));
    if(TTGlobals.GetSettingDeviceAntialiasing() == eAntialiasing.eNone)
    {
      itsButtonAntialiasing.SetToggled(false);
    }
    else
    {
      itsButtonAntialiasing.SetToggled(true);
    }
  }
}
