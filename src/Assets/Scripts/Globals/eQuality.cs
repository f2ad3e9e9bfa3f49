/// <summary>
/// The quality presets of TTGlobals.SetSettingQuality.
/// </summary>
public enum eQuality
{
  eLow,
  eMedium,
  eHigh
}
