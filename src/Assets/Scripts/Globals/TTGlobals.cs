/*
 * Static store for app settings. Boolean and enum settings live in Unity PlayerPrefs, keyed by the
 * TTSetting name; command-line values live in an in-memory dictionary; and a few tuning values are
 * read once from semicolon-separated settings text. Most setters write PlayerPrefs and then raise
 * EventSettingsChange followed by EventSettingsChanged, with a null sender. InitSettings reads
 * each setting with its default and writes it back, so the keys exist afterwards and listeners
 * hear about each one; the quality preset also rewrites several dependent settings. The tuning
 * getters expect ReadSettingsFile to have run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public static class TTGlobals
{
  private const string itsVersion = "1.0.2";
  /// <summary>
  /// Filled only by SetCommandLineArg and never saved, so its values last only for the current run.
  /// </summary>
  private static Dictionary<eCommandLineArgs, object> itsCommandLineArgs = new Dictionary<eCommandLineArgs, object>();

  public static bool GetIsPro()
  {
    // Reads the IsPro PlayerPrefs key with default 0 (false), not the eIsPro command-line flag
    // stored in the dictionary.
    return GetSetting(TTSetting.IsPro);
  }

  public static object GetCommandLineArg(eCommandLineArgs theArgument)
  {
    if (itsCommandLineArgs.ContainsKey(theArgument))
    {
      return itsCommandLineArgs[theArgument];
    }
    else
    {
      // A missing argument returns a boxed false rather than null, so a caller reading the
      // string-valued host name must handle a bool here too.
      return false;
    }
  }

  public static void InitSettings()
  {
    // Each pair reads the stored value with the given default and writes it back, so the key
    // exists afterwards and both setting events fire once per setting; defaults of 1 make the
    // setting true on first launch.
    bool aLeftHanded = TTGlobals.GetSetting(TTSetting.LeftHanded, 0);
    TTGlobals.SetSetting(TTSetting.LeftHanded, aLeftHanded);
    bool aTransparentBackground = TTGlobals.GetSetting(TTSetting.TransparentBackground, 1);
    TTGlobals.SetSetting(TTSetting.TransparentBackground, aTransparentBackground);
    bool aDemoMode = TTGlobals.GetSetting(TTSetting.DemoMode, 0);
    TTGlobals.SetSetting(TTSetting.DemoMode, aDemoMode);

    bool aIsServer = TTGlobals.GetSetting(TTSetting.IsServer, 0);
    TTGlobals.SetSetting(TTSetting.IsServer, aIsServer);
    bool aShowDebugInfo = TTGlobals.GetSetting(TTSetting.ShowDebugInfo, 0);
    TTGlobals.SetSetting(TTSetting.ShowDebugInfo, aShowDebugInfo);

    bool aSimulateExternalDisplay = TTGlobals.GetSetting(TTSetting.SimulateExternalDisplay, 0);
    TTGlobals.SetSetting(TTSetting.SimulateExternalDisplay, aSimulateExternalDisplay);

    bool aUseRasterGraphics = TTGlobals.GetSetting(TTSetting.UseRasterGraphics, 0);
    TTGlobals.SetSetting(TTSetting.UseRasterGraphics, aUseRasterGraphics);

    bool aUseFavourites = TTGlobals.GetSetting(TTSetting.UseFavourites, 0);
    TTGlobals.SetSetting(TTSetting.UseFavourites, aUseFavourites);

    bool aShowDebugger = TTGlobals.GetSetting(TTSetting.ShowDebugger, 0);
    TTGlobals.SetSetting(TTSetting.ShowDebugger, aShowDebugger);

    bool aEnableViewports = TTGlobals.GetSetting(TTSetting.EnableViewports, 0);
    TTGlobals.SetSetting(TTSetting.EnableViewports, aEnableViewports);

    bool aShowDeck = TTGlobals.GetSetting(TTSetting.ShowDeck, 0);
    TTGlobals.SetSetting(TTSetting.ShowDeck, aShowDeck);

    bool aShowAnimations = TTGlobals.GetSetting(TTSetting.ShowAnimations, 0);
    TTGlobals.SetSetting(TTSetting.ShowAnimations, aShowAnimations);

    bool aShowMeta = TTGlobals.GetSetting(TTSetting.ShowMeta, 0);
    TTGlobals.SetSetting(TTSetting.ShowMeta, aShowMeta);

    bool aShowButtonLabels = TTGlobals.GetSetting(TTSetting.ShowButtonLabels, 1);
    TTGlobals.SetSetting(TTSetting.ShowButtonLabels, aShowButtonLabels);

    bool aEnableConnectByIP = TTGlobals.GetSetting(TTSetting.EnableConnectByIP, 0);
    TTGlobals.SetSetting(TTSetting.EnableConnectByIP, aEnableConnectByIP);

    bool aIsPro = TTGlobals.GetSetting(TTSetting.IsPro, 0);
    TTGlobals.SetSetting(TTSetting.IsPro, aIsPro);

    bool aShowWelcomeScreen = TTGlobals.GetSetting(TTSetting.ShowWelcomeScreen, 1);
    TTGlobals.SetSetting(TTSetting.ShowWelcomeScreen, aShowWelcomeScreen);

    bool aLearningMode = TTGlobals.GetSetting(TTSetting.LearningMode, 1);
    TTGlobals.SetSetting(TTSetting.LearningMode, aLearningMode);

    bool aPurchasedPro = TTGlobals.GetSetting(TTSetting.PurchasedPro, 0);
    TTGlobals.SetSetting(TTSetting.PurchasedPro, aPurchasedPro);

    bool aRecordingAudio = TTGlobals.GetSetting(TTSetting.RecordingAudio, 1);
    TTGlobals.SetSetting(TTSetting.RecordingAudio, aRecordingAudio);

    bool aRecordingRemoveWatermark = TTGlobals.GetSetting(TTSetting.RecordingRemoveWatermark, 0);
    TTGlobals.SetSetting(TTSetting.RecordingRemoveWatermark, aRecordingRemoveWatermark);

    bool aPencilMode = TTGlobals.GetSetting(TTSetting.PencilMode, 0);
    TTGlobals.SetSetting(TTSetting.PencilMode, aPencilMode);

    bool aEnableCatmullRom = TTGlobals.GetSetting(TTSetting.EnableCatmullRom, 0);
    TTGlobals.SetSetting(TTSetting.EnableCatmullRom, aEnableCatmullRom);

    bool aEnableVideoRecording = TTGlobals.GetSetting(TTSetting.EnableVideoRecording, 0);
    TTGlobals.SetSetting(TTSetting.EnableVideoRecording, aEnableVideoRecording);

    // Reapplying the stored quality (eHigh when absent) also rewrites the resolution, antialiasing
    // and recording settings from its preset, which replaces any separately stored values for
    // those.
    eQuality aQuality = TTGlobals.GetSettingQuality();
    TTGlobals.SetSettingQuality(aQuality);

    bool aPlayerMode = TTGlobals.GetSetting(TTSetting.PlayerMode, 0);
    TTGlobals.SetSetting(TTSetting.PlayerMode, aPlayerMode);
    // The stored value is read and written first, and then this call sets PlayerMode to true
    // whatever was stored.
    TTGlobals.SetSetting(TTSetting.PlayerMode, true);
  }

  public static void SetCommandLineArg(eCommandLineArgs theArgument, object theValue)
  {
    // The value's ToString runs before storing, so a null value throws here and nothing is stored.
    DORRATECDebug.LogInfo(theArgument.ToString() + "=" + theValue.ToString(), "TTGlobals");
    itsCommandLineArgs[theArgument] = theValue;
  }


  public static float GetTapDuration()
  {
    return itsTapDuration;
  }

  private static float itsTapDuration = 0.2f;

  #region settings file


  /// <summary>
  /// Set to true only after ReadSettingsFile finishes parsing. Until then the getters below log an
  /// error but still return these defaults.
  /// </summary>
  private static bool itsSettingsFileRed = false;
  private static float itsSettingLineFilter = 0.66f;
  private static float itsSettingAnimationFilter = 0.3f;
  private static float itsSettingsScaleFilter = 0.3f;
  private static int itsSettingAnimationFrameRate = 20;
  private static float itsSettingTouchFilter = 0.05f;

  public static float GetSettingLineFilter()
  {
    if (!itsSettingsFileRed)
    {
      Debug.LogError("settings not initialized yet!");
    }
    // Mathf.Lerp clamps the file value to 0..1 and maps it inversely: 0 gives 0.66, 1 gives 0.02,
    // and the default 0.66 gives 0.66 - 0.64 * 0.66 = 0.2376.
    return Mathf.Lerp(0.66f, 0.02f, itsSettingLineFilter);
  }

  public static float GetSettingsMoveFilter()
  {
    if (!itsSettingsFileRed)
    {
      Debug.LogError("settings not initialized yet!");
    }
    // Same inverse mapping as the line filter: the default 0.3 gives 0.66 - 0.64 * 0.3 = 0.468.
    return Mathf.Lerp(0.66f, 0.02f, itsSettingAnimationFilter);
  }

  public static float GetSettingsScaleFilter()
  {
    if (!itsSettingsFileRed)
    {
      Debug.LogError("settings not initialized yet!");
    }
    return Mathf.Lerp(0.66f, 0.02f, itsSettingsScaleFilter);
  }

  public static int GetSettingsAnimationFrameRate()
  {
    if (!itsSettingsFileRed)
    {
      Debug.LogError("settings not initialized yet!");
    }
    // Frame rate and touch filter are returned as parsed, with no remapping.
    return itsSettingAnimationFrameRate;
  }

  public static float GetSettingsTouchFilter()
  {
    if (!itsSettingsFileRed)
    {
      Debug.LogError("settings not initialized yet!");
    }
    return itsSettingTouchFilter;
  }


  public static void ReadSettingsFile(string theFileContent)
  {
    // Only the first call that parses without an exception takes effect. If a parse throws, the
    // flag stays false, values parsed before the throw remain set, and a later call parses again.
    if (!itsSettingsFileRed)
    {
      string aSettingsContent = theFileContent;
      // Line breaks are removed rather than used as separators, so entries must be split by ';',
      // as in "linefilter:0.5;animationframerate:25".
      aSettingsContent = aSettingsContent.Replace("\n", string.Empty);
      aSettingsContent = aSettingsContent.Replace("\r", string.Empty);
      string[] aSettings = aSettingsContent.Split(new char[] {
      ';'
    });
      for (int i = 0; i < aSettings.Length; i++)
      {
        // Keys are matched case-sensitively and are not trimmed, so " linefilter" matches nothing.
        // An empty entry, such as the one after a trailing ';', is ignored, but a known key
        // without ':' throws on index 1.
        string[] aKeyAndValue = aSettings[i].Split(new char[] {
        ':'
      });
        if (aKeyAndValue[0].Equals("linefilter"))
        {
          // The invariant culture requires '.' as the decimal separator whatever the device
          // locale.
          itsSettingLineFilter = float.Parse(aKeyAndValue[1], CultureInfo.InvariantCulture);
        }
        if (aKeyAndValue[0].Equals("movefilter"))
        {
          itsSettingAnimationFilter = float.Parse(aKeyAndValue[1], CultureInfo.InvariantCulture);
        }
        if (aKeyAndValue[0].Equals("scalefilter"))
        {
          itsSettingsScaleFilter = float.Parse(aKeyAndValue[1], CultureInfo.InvariantCulture);
        }
        if (aKeyAndValue[0].Equals("animationframerate"))
        {
          itsSettingAnimationFrameRate = int.Parse(aKeyAndValue[1], CultureInfo.InvariantCulture);
        }
        if (aKeyAndValue[0].Equals("touchfilter"))
        {
          itsSettingTouchFilter = float.Parse(aKeyAndValue[1], CultureInfo.InvariantCulture);
        }
      }
      itsSettingsFileRed = true;
    }
  }

  #endregion

  public static eExternalDisplayResolution GetSettingExternalDisplayResolution()
  {
    // Each enum getter stores the enum as an int in PlayerPrefs and falls back to the given
    // default when the key is absent.
    return ((eExternalDisplayResolution)PlayerPrefs.GetInt(TTSetting.ExternalDisplayResolution.ToString(), (int)eExternalDisplayResolution.e1024));
  }

  public static eAntialiasing GetSettingExternalDisplayAntialiasing()
  {
    return ((eAntialiasing)PlayerPrefs.GetInt(TTSetting.AntialiasingExternalDisplay.ToString(), (int)eAntialiasing.e4));
  }

  public static eAntialiasing GetSettingDeviceAntialiasing()
  {
    return ((eAntialiasing)PlayerPrefs.GetInt(TTSetting.AntialiasingTablet.ToString(), (int)eAntialiasing.e4));
  }

  public static eScreenshotResolution GetSettingScreenshotResolution()
  {
    return ((eScreenshotResolution)PlayerPrefs.GetInt(TTSetting.ScreenshotResolution.ToString(), (int)eScreenshotResolution.e1024));
  }

  public static eQuality GetSettingQuality()
  {
    return ((eQuality)PlayerPrefs.GetInt(TTSetting.Quality.ToString(), (int)eQuality.eHigh));
  }

  public static void SetSettingExternalDisplayResolution(eExternalDisplayResolution theResolution)
  {
    PlayerPrefs.SetInt(TTSetting.ExternalDisplayResolution.ToString(), (int)theResolution);
    OnEventSettingChange(TTSetting.ExternalDisplayResolution);
    OnEventSettingChanged(TTSetting.ExternalDisplayResolution);
  }

  public static void SetSettingExternalDisplayAntialiasing(eAntialiasing theAntialiasing)
  {
    PlayerPrefs.SetInt(TTSetting.AntialiasingExternalDisplay.ToString(), (int)theAntialiasing);
    OnEventSettingChange(TTSetting.AntialiasingExternalDisplay);
    OnEventSettingChanged(TTSetting.AntialiasingExternalDisplay);
  }

  public static void SetSettingDeviceAntialiasing(eAntialiasing theAntialiasing)
  {
    PlayerPrefs.SetInt(TTSetting.AntialiasingTablet.ToString(), (int)theAntialiasing);
    OnEventSettingChange(TTSetting.AntialiasingTablet);
    OnEventSettingChanged(TTSetting.AntialiasingTablet);
  }

  public static void SetSettingQuality(eQuality theQuality)
  {
    // Presets: low turns off full device resolution and antialiasing and uses 800 sizes with 1024
    // screenshots; medium uses 4x antialiasing, 1280 sizes and 2048 screenshots; high adds 8x
    // external antialiasing, 1920 sizes and recording antialiasing. Each sub-setter raises its own
    // events before the Quality events below.
    if (theQuality == eQuality.eLow)
    {
      SetSettingFullDeviceResolution(false);
      SetSettingDeviceAntialiasing(eAntialiasing.eNone);
      SetSettingExternalDisplayResolution(eExternalDisplayResolution.e800);
      SetSettingExternalDisplayAntialiasing(eAntialiasing.eNone);
      SetSettingScreenshotResolution(eScreenshotResolution.e1024);
      SetSetting(TTSetting.RecordingAntialiasing, false);
      SetRecordingSize(eRecordingSize.e800);

    }
    else if (theQuality == eQuality.eMedium)
    {
      SetSettingFullDeviceResolution(true);
      SetSettingDeviceAntialiasing(eAntialiasing.e4);
      SetSettingExternalDisplayResolution(eExternalDisplayResolution.e1280);
      SetSettingExternalDisplayAntialiasing(eAntialiasing.e4);
      SetSettingScreenshotResolution(eScreenshotResolution.e2048);
      SetSetting(TTSetting.RecordingAntialiasing, false);
      SetRecordingSize(eRecordingSize.e1280);
}
    else if (theQuality == eQuality.eHigh)
    {
      SetSettingFullDeviceResolution(true);
      SetSettingDeviceAntialiasing(eAntialiasing.e4);
      SetSettingExternalDisplayResolution(eExternalDisplayResolution.e1920);
      SetSettingExternalDisplayAntialiasing(eAntialiasing.e8);
      SetSettingScreenshotResolution(eScreenshotResolution.e2048);
      SetSetting(TTSetting.RecordingAntialiasing, true);
      SetRecordingSize(eRecordingSize.e1920);
    }

  
    // Stored even when the value matches no preset, in which case no dependent setting changes.
    PlayerPrefs.SetInt(TTSetting.Quality.ToString(), (int)theQuality);
    OnEventSettingChange(TTSetting.Quality);
    OnEventSettingChanged(TTSetting.Quality);

  }

  public static void SetSettingScreenshotResolution(eScreenshotResolution theResolution)
  {
    PlayerPrefs.SetInt(TTSetting.ScreenshotResolution.ToString(), (int)theResolution);
    OnEventSettingChange(TTSetting.ScreenshotResolution);
    OnEventSettingChanged(TTSetting.ScreenshotResolution);
  }

  public static eRecordingSize GetSettingRecordingSize()
  {
    return ((eRecordingSize)PlayerPrefs.GetInt(TTSetting.RecordingSize.ToString(), (int)eRecordingSize.e800));
  }

  public static void SetRecordingSize(eRecordingSize theSize)
  {
    PlayerPrefs.SetInt(TTSetting.RecordingSize.ToString(), (int)theSize);
    OnEventSettingChange(TTSetting.RecordingSize);
    OnEventSettingChanged(TTSetting.RecordingSize);
  }

  public static SystemLanguage GetSettingLanguage()
  {
    // The language is stored as an ISO 639-1 string and converted in both directions, with English
    // as the fallback when nothing is stored.
    string aLang = PlayerPrefs.GetString(TTSetting.Language.ToString(), DORRATECGetText.SystemLanguageToISO639_1(SystemLanguage.English));
    Debug.Log("GetSettingLanguage: " + aLang);
    return DORRATECGetText.ISO639_1ToSystemLanguage(aLang);
  }

  public static void SetLanguage(SystemLanguage theLanguage)
  {
    Debug.Log("SetLanguage: " + theLanguage);
    PlayerPrefs.SetString(TTSetting.Language.ToString(), DORRATECGetText.SystemLanguageToISO639_1(theLanguage));
    OnEventSettingChange(TTSetting.Language);
    OnEventSettingChanged(TTSetting.Language);
  }

  public static bool GetSettingLeftHanded()
  {
    return !(PlayerPrefs.GetInt(TTSetting.LeftHanded.ToString(), 0) == 0);
  }

  public static void SetSettingLeftHanded(bool theLeftHanded)
  {
    PlayerPrefs.SetInt(TTSetting.LeftHanded.ToString(), (theLeftHanded ? 1 : 0));
    OnEventSettingChange(TTSetting.LeftHanded);
    OnEventSettingChanged(TTSetting.LeftHanded);
  }

  public static bool GetSettingTransparentBackground()
  {
    // Defaults to false here while InitSettings uses a default of 1; the two agree only after
    // InitSettings has written the key.
    return !(PlayerPrefs.GetInt(TTSetting.TransparentBackground.ToString(), 0) == 0);
  }

  public static bool GetSettingUIExternal()
  {
    // This getter and the setter below use the DemoMode key.
    return !(PlayerPrefs.GetInt(TTSetting.DemoMode.ToString(), 0) == 0);
  }

  public static void SetSettingUIExternal(bool theActive)
  {
    PlayerPrefs.SetInt(TTSetting.DemoMode.ToString(), (theActive ? 1 : 0));
    OnEventSettingChange(TTSetting.DemoMode);
    OnEventSettingChanged(TTSetting.DemoMode);
  }

  public static bool GetSetting(TTSetting theSetting, int theDefaultValue = 0)
  {
    // Any nonzero stored int counts as true.
    return (PlayerPrefs.GetInt(theSetting.ToString(), theDefaultValue) != 0);
  }

  public static void SetSetting(TTSetting theSetting, bool theValue)
  {
    PlayerPrefs.SetInt(theSetting.ToString(), (theValue ? 1 : 0));
    OnEventSettingChange(theSetting);
    OnEventSettingChanged(theSetting);
  }

  public static void SetSettingFullDeviceResolution(bool theSet)
  {
    PlayerPrefs.SetInt(TTSetting.UseFullDeviceResolution.ToString(), (theSet ? 1 : 0));
    // Raises only EventSettingsChange; EventSettingsChanged is not raised for this setting.
    OnEventSettingChange(TTSetting.UseFullDeviceResolution);
  }

  public static bool GetSettingSimulateExternalDisplays()
  {
    return !(PlayerPrefs.GetInt(TTSetting.SimulateExternalDisplay.ToString(), 0) == 0);
  }

  public static void SetSettingSimulateExternalDisplays(bool theSimulate)
  {
    PlayerPrefs.SetInt(TTSetting.SimulateExternalDisplay.ToString(), (theSimulate ? 1 : 0));
    OnEventSettingChange(TTSetting.SimulateExternalDisplay);
    OnEventSettingChanged(TTSetting.SimulateExternalDisplay);
  }

  public static bool GetSettingIsServer()
  {
    return !(PlayerPrefs.GetInt(TTSetting.IsServer.ToString(), 0) == 0);
  }

  public static bool GetSettingShowDebugInfo()
  {
    return !(PlayerPrefs.GetInt(TTSetting.ShowDebugInfo.ToString(), 0) == 0);
  }

  public static bool GetSettingShowDebugger()
  {
    return !(PlayerPrefs.GetInt(TTSetting.ShowDebugger.ToString(), 0) == 0);
  }

  public static void SetSettingIsServer(bool theIsServer)
  {
    PlayerPrefs.SetInt(TTSetting.IsServer.ToString(), (theIsServer ? 1 : 0));
    OnEventSettingChange(TTSetting.IsServer);
    OnEventSettingChanged(TTSetting.IsServer);
  }

  public static void SetSettingShowDebugInfo(bool theShow)
  {
    PlayerPrefs.SetInt(TTSetting.ShowDebugInfo.ToString(), (theShow ? 1 : 0));
    OnEventSettingChange(TTSetting.ShowDebugInfo);
    OnEventSettingChanged(TTSetting.ShowDebugInfo);
  }

  public static void SetSettingShowDebugger(bool theShow)
  {
    PlayerPrefs.SetInt(TTSetting.ShowDebugger.ToString(), (theShow ? 1 : 0));
    OnEventSettingChange(TTSetting.ShowDebugger);
    OnEventSettingChanged(TTSetting.ShowDebugger);
  }

  public static void ResetAllSettings()
  {
    // DeleteAll clears every PlayerPrefs key of the app, not only TTSetting keys. The command-line
    // dictionary and the parsed settings-file values are kept, and the getters return their
    // defaults until the keys are written again.
    PlayerPrefs.DeleteAll();
    // Both events fire for every TTSetting value, whether or not it had been stored.
    foreach (TTSetting aSetting in Enum.GetValues(typeof(TTSetting)))
    {
      OnEventSettingChange(aSetting);
      OnEventSettingChanged(aSetting);
    }
  }

  /// <summary>
  /// Raised before EventSettingsChanged in each setter that raises both; the sender argument is
  /// always null.
  /// </summary>
  public static event Action<object, TTSetting> EventSettingsChange;

  static void OnEventSettingChange(TTSetting theSetting)
  {
    if (EventSettingsChange != null)
    {
      EventSettingsChange(null, theSetting);
    }
  }

  public static event Action<object, TTSetting> EventSettingsChanged;

  /// <summary>
  /// Public, unlike OnEventSettingChange, so code outside this class can raise the second event for
  /// a setting.
  /// </summary>
  public static void OnEventSettingChanged(TTSetting theSetting)
  {
    if (EventSettingsChanged != null)
    {
      EventSettingsChanged(null, theSetting);
    }
  }
    
}
