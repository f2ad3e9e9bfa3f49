/// <summary>
/// Antialiasing as the sample count that is handed to render textures (0 = off, as TTCameraMain sets it).
/// </summary>
public enum eAntialiasing
{
  eNone = 0,
  e2 = 2,
  e4 = 4,
  e8 = 8
}
