/// <summary>
/// Render width of an external display in pixels.
/// </summary>
public enum eExternalDisplayResolution
{
  e800 = 800,
  e1024 = 1024,
  e1280 = 1280,
  e1920 = 1920,
  e2048 = 2048,
  e4096 = 4096
}
