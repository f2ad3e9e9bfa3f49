/*
 * A welcome menu whose start and close buttons both close all menus and turn off
 * ShowWelcomeScreen. That stored flag is copied into itsIsActiveOnStart before the base start
 * runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuWelcome : TTGuiControl 
{
  private TTGuiMenuManager itsMenuManager;

  public TTGuiButton itsButtonStart;
  public TTGuiButton itsButtonClose;
  public ScrollSnapRect itsSnapRect;

  public TTGuiMenuWelcome()
  {
    
  }

  public override void StartInternal()
  {
    itsIsActiveOnStart = TTGlobals.GetSetting(TTSetting.ShowWelcomeScreen, 1);
    // OnEnable only resets the pages once this field is set, so any enable before StartInternal
    // leaves the pager alone.
    itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
    base.StartInternal();

    itsButtonStart.EventReleased += HandleEventReleaseStart;
    itsButtonClose.EventReleased += HandleEventReleaseClose;
  }
  private void HandleEventReleaseStart(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.CloseAll();
    TTGlobals.SetSetting(TTSetting.ShowWelcomeScreen, false);
  }
  private void HandleEventReleaseClose(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.CloseAll();
    TTGlobals.SetSetting(TTSetting.ShowWelcomeScreen, false);
  }
  protected override void OnEnable()
  {
    base.OnEnable();
    if(itsMenuManager != null)
    {
      // Each later enable sends the pager back to the first page and selects that page.
      itsSnapRect.SetPage(0);
      itsSnapRect.SetPageSelection(itsSnapRect.GetNearestPage());
    }
  }
}
