/// <summary>
/// Screenshot size in pixels.
/// </summary>
public enum eScreenshotResolution
{
  e1024 = 1024,
  e2048 = 2048,
  e4096 = 4096,
  e8192 = 8192
}
