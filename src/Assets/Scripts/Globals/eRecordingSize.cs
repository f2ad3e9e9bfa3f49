/// <summary>
/// Recording width in pixels.
/// </summary>
public enum eRecordingSize
{
  e800 = 800,
  e1280 = 1280,
  e1920 = 1920
}
