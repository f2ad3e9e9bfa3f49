/*
 * Lets the user pick one of four screenshot resolutions and keeps the toggles in step with the
 * stored setting. 1024 is written directly. 2048 and 4096 need the PurchasedPro setting; otherwise
 * they close all menus and show a Pro message. 8192 closes all menus and then writes its value
 * without a Pro check. The toggles and the Pro icons are refreshed on each enable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuScreenshotResolution : TTGuiControl 
{
  private TTIAPManager itsIAPManager;
  private TTGuiMenuManager itsPanelTop;
  private TTGuiMessageSystem itsMessageSystem;
  /// <summary>
  /// itsPanelTop and itsMenuManager are both fetched as the same accessor type. Back uses the
  /// first; the Pro and 8192 paths use the second.
  /// </summary>
  private TTGuiMenuManager itsMenuManager;

  public TTGuiButton itsButtonBack;
  public TTGuiButton itsButton1024;
  public TTGuiButton itsButton2048;
  public TTGuiButton itsButton4096;
  public TTGuiButton itsButton8192;
  public GameObject[] itsIconsPro;

  public TTGuiMenuScreenshotResolution()
  {

  }

  public override void StartInternal()
  {
    base.StartInternal();

    itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
    itsPanelTop = DORRATECAccessor.GetObject<TTGuiMenuManager>();
    itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
    itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

    itsButtonBack.EventReleased += HandleButtonBackReleased;
    itsButton1024.EventReleased += HandleButton1024Released;
    itsButton2048.EventReleased += HandleButton2048Released;
    itsButton4096.EventReleased += HandleButton4096Released;
    itsButton8192.EventReleased += HandleButton8192Released;
  }
  private void UpdateIconPro()
  {
    // Skipped when no IAP manager was found, which leaves the icons as they were.
    if(itsIAPManager == null)
      return;

    foreach (GameObject theIcon in itsIconsPro)
    {
      // Each icon is visible only while Pro has not been purchased.
      theIcon.SetActive(!TTGlobals.GetSetting(TTSetting.PurchasedPro, 0));
    }
  }
  private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
  {
    itsPanelTop.OpenMenuScreenshots(true);
  }
  private void HandleButton1024Released(TTGuiButton theButton, PointerEventData theData)
  {
    TTGlobals.SetSettingScreenshotResolution(eScreenshotResolution.e1024);
  }
  private void HandleButton2048Released(TTGuiButton theButton, PointerEventData theData)
  {
    if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
    {
      TTGlobals.SetSettingScreenshotResolution(eScreenshotResolution.e2048);
    }
    else
    {
      // The stored resolution stays unchanged on this path.
      itsMenuManager.CloseAll();
      itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to use this resolution!");
    }
  }
  private void HandleButton4096Released(TTGuiButton theButton, PointerEventData theData)
  {
    if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
    {
      TTGlobals.SetSettingScreenshotResolution(eScreenshotResolution.e4096);
    }
    else
    {
      itsMenuManager.CloseAll();
      itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to use this resolution!");
    }
  }
  private void HandleButton8192Released(TTGuiButton theButton, PointerEventData theData)
  {
    itsMenuManager.CloseAll();
    TTGlobals.SetSettingScreenshotResolution(eScreenshotResolution.e8192);
  }
  protected override void HandleEventSettingsChange(object arg1, TTSetting theSetting)
  {
    base.HandleEventSettingsChange(arg1, theSetting);
    if(theSetting == TTSetting.ScreenshotResolution)
    {
      // All four are cleared before the stored value picks one; an unmatched value leaves none of
      // them toggled.
      itsButton1024.SetToggled(false);
      itsButton2048.SetToggled(false);
      itsButton4096.SetToggled(false);
      itsButton8192.SetToggled(false);

      eScreenshotResolution eRes = TTGlobals.GetSettingScreenshotResolution();
      if(eRes == eScreenshotResolution.e1024)
      {
        itsButton1024.SetToggled(true);
      }
      else if(eRes == eScreenshotResolution.e2048)
      {
        itsButton2048.SetToggled(true);
      }
      else if(eRes == eScreenshotResolution.e4096)
      {
        itsButton4096.SetToggled(true);
      }
      else if(eRes == eScreenshotResolution.e8192)
      {
        itsButton8192.SetToggled(true);
      }
    }
  }
  protected override void OnEnable()
  {
    base.OnEnable();
    // A null sender simulates a ScreenshotResolution change so the toggles match the stored value
    // when the menu opens.
    HandleEventSettingsChange(null, TTSetting.ScreenshotResolution);
    UpdateIconPro();
  }
}
