/*
 * An advanced settings menu that opens the antialiasing, external display, screenshots and
 * recording menus, while the header goes back to settings. It also keeps the PencilMode setting in
 * a toggle. On each enable it reloads the pencil toggle and shows the animated gif button only
 * when the EnableVideoRecording setting is on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuSettingsAdvanced : TTGuiControl 
{
  private TTGuiMenuManager itsMenuManager;
  
  public TTGuiButton itsButtonHeader;
  public TTGuiButton itsButtonTablet;
  public TTGuiButton itsButtonExternalDisplay;
  public TTGuiButton itsButtonScreenshots;
  public TTGuiButton itsButtonAnimatedGif;
  public TTGuiButton itsButtonPencilMode;

  public TTGuiMenuSettingsAdvanced()
  {

  }
  public override void StartInternal()
  {
    base.StartInternal();

    itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

    itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
    // The tablet button opens the antialiasing menu, and the animated gif button below opens the
    // recording menu.
    itsButtonTablet.EventReleased += HandleButtonAntialiasingReleased;
    itsButtonExternalDisplay.EventReleased += HandleButtonExternalDisplayResolutionReleased;
    itsButtonScreenshots.EventReleased += HandleButtonScreenshotsReleased;
    itsButtonAnimatedGif.EventReleased += HandleButtonRecordingReleased;
    itsButtonPencilMode.EventReleased += HandleButtonPencilModeReleased;
  }
  private void HandleButtonAntialiasingReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuAntialiasing(true);
  }
  private void HandleButtonExternalDisplayResolutionReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuExternalDisplay(true);
  }
  private void HandleButtonScreenshotsReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuScreenshots(true);
  }
  private void HandleButtonRecordingReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuRecording(true);
  }
  private void HandleButtonPencilModeReleased(TTGuiButton theButton, PointerEventData theData)
  {
    // Stores the toggle's state at the moment of release.
    TTGlobals.SetSetting(TTSetting.PencilMode, itsButtonPencilMode.GetToggled());
  }
  private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuSettings(true);
  }
  protected override void OnEnable()
  {
    base.OnEnable();

    itsButtonPencilMode.SetToggled( TTGlobals.GetSetting(TTSetting.PencilMode, 0) );
    // Visibility follows EnableVideoRecording on each enable, so a change to that setting takes
    // effect the next time this menu opens.
    itsButtonAnimatedGif.gameObject.SetActive(TTGlobals.GetSetting(TTSetting.EnableVideoRecording, 0));
  }
}
