/*
 * A player settings menu that sends its header and quality buttons to other menus through the
 * shared menu manager, and starts or stops Syphon through the shared data object according to the
 * Syphon toggle. The Syphon toggle is synced again from the data object each time the menu is
 * enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuSettingsPlayer : TTGuiControl 
{
  private TTGuiMenuManager itsMenuManager;
  private TTData itsData;
  
  public TTGuiButton itsButtonHeader;
  public TTGuiButton itsButtonQuality;
  public TTGuiButton itsButtonSyphon;

  public TTGuiMenuSettingsPlayer()
  {

  }
  public override void StartInternal()
  {
    base.StartInternal();

    itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
    itsData = DORRATECAccessor.GetObject<TTData>();

    itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
    // The quality button opens the player antialiasing menu.
    itsButtonQuality.EventReleased += HandleButtonAntialiasingReleased;
    itsButtonSyphon.EventReleased += HandleButtonSyphonReleased;
  }
  private void HandleButtonAntialiasingReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuPlayerSettingsAntialiasing(true);
  }
  private void HandleButtonSyphonReleased(TTGuiButton theButton, PointerEventData theData)
  {
    if (itsButtonSyphon.GetToggled())
    {
      itsData.SetSyphonStart();
    }
    else
    {
      itsData.SetSyphonStop();
    }
  }
  private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuPlayer(true);
  }
  protected override void OnEnable()
  {
    base.OnEnable();
    // itsData is only assigned in StartInternal, so any enable before that skips the sync and
    // leaves the toggle as it was.
    if (itsData != null)
    {
      itsButtonSyphon.SetToggled(itsData.GetSyphonRunning());
    }
  }
}
