/*
 * Lets the user pick the recording size. 800 and 1280 are written directly through TTGlobals. 1920
 * is written only when the PurchasedPro setting is on; otherwise all menus close and a Pro message
 * is shown. The toggles are rebuilt from the stored size when a RecordingSize settings change is
 * handled, and both the toggles and the Pro icons are refreshed on every enable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiMenuRecordingResolution : TTGuiControl 
{
  private TTIAPManager itsIAPManager;
  private TTGuiMenuManager itsMenuManager;
  private TTGuiMessageSystem itsMessageSystem;

  public TTGuiButton itsButtonBack;
  public TTGuiButton itsButton800;
  public TTGuiButton itsButton1280;
  public TTGuiButton itsButton1920;
  public GameObject[] itsIconsPro;

  public TTGuiMenuRecordingResolution()
  {

  }

  public override void StartInternal()
  {
    base.StartInternal();

    itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
    itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
    itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();

    itsButtonBack.EventReleased += HandleButtonBackReleased;
    itsButton800.EventReleased += HandleButton800Released;
    itsButton1280.EventReleased += HandleButton1280Released;
    itsButton1920.EventReleased += HandleButton1920Released;
  }
  private void UpdateIconPro()
  {
    // Without the IAP manager, the icons keep whatever active state they already had.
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
    itsMenuManager.OpenMenuRecording(true);
  }
  private void HandleButton800Released(TTGuiButton theButton, PointerEventData theData)
  {
    TTGlobals.SetRecordingSize(eRecordingSize.e800);
  }
  private void HandleButton1280Released(TTGuiButton theButton, PointerEventData theData)
  {
    TTGlobals.SetRecordingSize(eRecordingSize.e1280);
  }
  private void HandleButton1920Released(TTGuiButton theButton, PointerEventData theData)
  {
    if (TTGlobals.GetSetting(TTSetting.PurchasedPro, 0))
    {
      TTGlobals.SetRecordingSize(eRecordingSize.e1920);
    }
    else
    {
      // The stored size is not written on this path.
      itsMenuManager.CloseAll();
      itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to use this resolution!");
    }
  }
  protected override void HandleEventSettingsChange(object arg1, TTSetting theSetting)
  {
    base.HandleEventSettingsChange(arg1, theSetting);
    if(theSetting == TTSetting.RecordingSize)
    {
      // The buttons are cleared first so that at most one is toggled; an unmatched stored size
      // leaves all three off.
      itsButton800.SetToggled(false);
      itsButton1280.SetToggled(false);
      itsButton1920.SetToggled(false);

      eRecordingSize eSize = TTGlobals.GetSettingRecordingSize();
      if(eSize == eRecordingSize.e800)
      {
        itsButton800.SetToggled(true);
      }
      else if(eSize == eRecordingSize.e1280)
      {
        itsButton1280.SetToggled(true);
      }
      else if(eSize == eRecordingSize.e1920)
      {
        itsButton1920.SetToggled(true);
      }
    }
  }
  protected override void OnEnable()
  {
    base.OnEnable();
    // A null sender simulates a RecordingSize change so the toggles match the stored size when the
    // menu opens.
    HandleEventSettingsChange(null, TTSetting.RecordingSize);
    UpdateIconPro();
  }
}
