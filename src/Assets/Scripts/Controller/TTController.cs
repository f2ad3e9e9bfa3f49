/*
 * Unity component that sets screen behaviour and reads command-line flags into TTGlobals during
 * DORRATECAwake. In Start it looks up TTData, TTDataStore and TTSceneGraph and subscribes to
 * TTData's events. Those events drive layer deletion through draw commands, the switch into and
 * out of fullscreen GUI mode, and opening the picture library or the camera. The gallery and
 * camera paths share one callback, which reads the chosen file, deletes it and hands the bytes to
 * EventImageChosen subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class TTController : DORRATECObject
{
  public TTDeckList itsDeckList;
  string[] itsCommandLineArgs;
  TTDataStore itsDataStore;
  TTData itsData;
  public TTSceneGraph itsSceneGraph;

  /// <summary>
  /// Holds the GUI mode saved when fullscreen starts, which is restored when it ends; it keeps its
  /// default value until the first fullscreen start.
  /// </summary>
  public TTData.eGuiMode itsModeBeforeFullscreen;

  /// <summary>
  /// Static, so subscribers get image bytes from any controller instance; it is raised only after
  /// the chosen file has been read.
  /// </summary>
  public static event Action<byte[]> EventImageChosen;

  private void AdaptScreenSettings()
  {
    // Always keep the screen on. Progress bar is there if nothing happens.
    Screen.sleepTimeout = SleepTimeout.NeverSleep;

    itsCommandLineArgs = Environment.GetCommandLineArgs();


  }

  protected override void DORRATECAwake()
  {
    base.DORRATECAwake();

    // Fills itsCommandLineArgs, which the flag loop below reads, so this call must come before
    // that loop or the loop would hit a null array.
    AdaptScreenSettings();
    Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
    // Always keep the screen on. Progress bar is there if nothing happens.
    Screen.sleepTimeout = SleepTimeout.NeverSleep;
    Screen.orientation = ScreenOrientation.AutoRotation;
    Screen.autorotateToLandscapeLeft = true;
    Screen.autorotateToLandscapeRight = true;
    Screen.autorotateToPortrait = false;
    Screen.autorotateToPortraitUpsideDown = false;

    // Flags are matched exactly and may come in any order; unknown arguments are skipped, and a
    // repeated flag just writes the same value again.
    for (int i = 0; i < itsCommandLineArgs.Length; i++)
    {
      if (itsCommandLineArgs[i] == "-v")
      {
        TTGlobals.SetSetting(TTSetting.EnableViewports, true);
      }
      else if (itsCommandLineArgs[i] == "-p")
      {
        TTGlobals.SetCommandLineArg(eCommandLineArgs.eIsPro, true);
      }
      else if (itsCommandLineArgs[i] == "-f")
      {
        TTGlobals.SetCommandLineArg(eCommandLineArgs.eStartFullscreen, true);
        // Besides the in-memory flag, -f also writes the welcome-screen setting to PlayerPrefs, so
        // it stays off on later runs.
        TTGlobals.SetSetting(TTSetting.ShowWelcomeScreen, false);
      }
      else if (itsCommandLineArgs[i] == "-h")
      {
        TTGlobals.SetCommandLineArg(eCommandLineArgs.eStartAsHost, true);
        // -h may take the next argument as host name: "-h Studio -f" stores Studio, while "-h -f"
        // or a trailing "-h" stores none; the next pass still visits that argument as a flag of
        // its own.
        string aName = (i + 1 < itsCommandLineArgs.Length) ? itsCommandLineArgs[i + 1] : string.Empty;
        if (aName != "-f" && aName != string.Empty)
        {
          TTGlobals.SetCommandLineArg(eCommandLineArgs.eHostName, aName);
        }
      }
    }
  }

  private void Start()
  {
    itsData = DORRATECAccessor.GetObject<TTData>();
    itsData.EventNodeDelete += HandleEventDeleteLayer;
    itsData.EventFullScreenStart += HandleEventFullScreenStart;
    itsData.EventFullScreenEnd += HandleEventFullScreenEnd;
    itsData.EventOpenPictureLibrary += HandleEventOpenPictureLibrary;
    itsData.EventActivateCamera += HandleEventActivateCamera;
  
    Application.runInBackground = true;


    // Both objects are fetched here, so the delete handler depends on Start having run before
    // TTData raises its events.
    itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
    itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();

  }

  private void HandleImageChosenUniversalPlatform(string thePath)
  {

    //import image
    byte[] imageBytes = File.ReadAllBytes(thePath);

    //delete file
    try
    {
      // A failed delete is only logged, and the bytes are still delivered.
      File.Delete(thePath);
    }
    catch (Exception e)
    {
      Debug.Log("cannot delte file: " + e);
    }

    if (EventImageChosen != null) EventImageChosen(imageBytes);
    

  }

  private void HandleImageChooserCancelledUniversalPlatform()
  {
    Debug.LogWarning("universal image chooser cancelled.");
  }

  private void HandleEventDeleteLayer()
  {
    List<TTSceneGraphNode> aRootNodesSelected = itsSceneGraph.GetSceneGraphRootNodesSelected();
    // The count is taken once before the loop, so the number of delete commands matches the
    // selection size at the start.
    int c = aRootNodesSelected.Count;
    for (int i = 0; i < c; i++)
    {
      TTSceneGraphNode aTTSceneGraphNode = aRootNodesSelected[0];
      TTDrawCommandNodeDelete aTTDrawCommandNodeDelete = new TTDrawCommandNodeDelete();
      aTTDrawCommandNodeDelete.Init(aTTSceneGraphNode.GetID(), true);
      itsDataStore.AddDrawCommand(aTTDrawCommandNodeDelete, false, true, false);
    }
  }

  private void HandleEventFullScreenStart(bool theShowCloseButton)
  {
    // Saved so that HandleEventFullScreenEnd can restore it; a second start while already in
    // fullscreen would save eFullScreen itself.
    itsModeBeforeFullscreen = itsData.GetGuiMode();

    // cave: use exclusive set, do not just call ToggleFullscreen, which will also toggle into itsModeBeforeFullscreen
    itsData.SetGuiMode(TTData.eGuiMode.eFullScreen, true);
  }

  private void HandleEventFullScreenEnd()
  {
    itsData.SetGuiMode(itsModeBeforeFullscreen, true);
  }

  private void HandleEventOpenPictureLibrary()
  {
    OpenGallery();
  }

  private void HandleEventActivateCamera()
  {
    TakePicture();
  }

  public void OpenGallery()
  {
    // The gallery path and the camera path hand the same success and cancel callbacks to
    // PictureLibrary.
    PictureLibrary.ChooseImage(HandleImageChosenUniversalPlatform, HandleImageChooserCancelledUniversalPlatform);
  }

  public void TakePicture()
  {
    PictureLibrary.TakePicture(HandleImageChosenUniversalPlatform, HandleImageChooserCancelledUniversalPlatform);
  }
}
