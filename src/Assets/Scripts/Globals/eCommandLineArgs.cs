/// <summary>
/// The command-line arguments TTController reads (bool values, a string for eHostName).
/// </summary>
public enum eCommandLineArgs
{
  eIsPro,
  eStartFullscreen,
  eStartAsHost,
  eHostName
}
