/*
 * The top-level settings menu, whose four buttons only navigate: quality, advanced and language
 * open their submenus through the shared menu manager, and the header returns to the main menu. It
 * keeps no state besides the menu manager, which is fetched in StartInternal, so StartInternal
 * must run before any button is released.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuSettings : TTGuiControl 
{
  private TTGuiMenuManager itsMenuManager;

  public TTGuiButton itsButtonHeader;
  public TTGuiButton itsButtonQuality;
  public TTGuiButton itsButtonAdvanced;
  public TTGuiButton itsButtonLanguage;

  public TTGuiMenuSettings()
  {

  }
  public override void StartInternal()
  {
    base.StartInternal();

    itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

    itsButtonHeader.EventReleased += HandleButtonHeaderReleased;
    itsButtonQuality.EventReleased += HandleButtonQualityReleased;
    itsButtonAdvanced.EventReleased += HandleButtonAdvancedReleased;
    itsButtonLanguage.EventReleased += HandleButtonLanguageReleased;
  }
  private void HandleButtonQualityReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuQuality(true);
  }
  private void HandleButtonAdvancedReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuSettingsAdvanced(true);
  }
  private void HandleButtonLanguageReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuLanguage(true);
  }
  /// <summary>
  /// The header acts as the back button.
  /// </summary>
  private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.OpenMenuMain(true);
  }
}
