/*
 * A screenshot settings menu. Back goes to the advanced settings menu, the resolution button opens
 * the resolution menu, and the transparent background toggle is written straight to TTGlobals on
 * release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuScreenshots : TTGuiControl 
{
  private TTGuiMenuManager itsPanelTop;

  public TTGuiButton itsButtonBack;
  public TTGuiButton itsButtonScreenshotResolution;
  public TTGuiButton itsButtonTransparentBackground;
  
  public TTGuiMenuScreenshots()
  {

  }

  public override void StartInternal()
  {
    base.StartInternal();

    itsPanelTop = DORRATECAccessor.GetObject<TTGuiMenuManager>();

    itsButtonBack.EventReleased += HandleButtonBackReleased;
    itsButtonScreenshotResolution.EventReleased += HandleButtonScreenshotResolutionReleased;
    itsButtonTransparentBackground.EventReleased += HandleButtonTransparentBackgroundReleased;
  }
  private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsPanelTop.OpenMenuSettingsAdvanced(true);
  }
  private void HandleButtonTransparentBackgroundReleased(TTGuiButton theButton, PointerEventData theData)
  {
    // The toggle's state at the moment of release is what gets stored.
    TTGlobals.SetSetting(TTSetting.TransparentBackground, itsButtonTransparentBackground.GetToggled());
  }
  private void HandleButtonScreenshotResolutionReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsPanelTop.OpenMenuScreenshotResolution(true);
  }
  protected override void OnEnable()
  {
    base.OnEnable();
    // Read again on every enable, so the toggle shows the stored setting even if it was changed
    // elsewhere.
    itsButtonTransparentBackground.SetToggled(TTGlobals.GetSetting(TTSetting.TransparentBackground, 0));
  }
}
