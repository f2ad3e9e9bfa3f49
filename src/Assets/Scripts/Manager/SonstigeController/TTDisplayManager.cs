/*
 * Keeps viewports in step with the physical displays Unity reports. Each extra display, leaving
 * out index 0 for the main one, gets a generated string ID and its index in two dictionaries, and
 * a viewport is created or deleted for it through draw commands on the data store. A fallback
 * viewport with no display is created once file data is read and whenever the last viewport is
 * destroyed. When another viewport is created, older fallbacks are deleted. Settings changes add
 * or remove two simulated display viewports and switch to half render resolution.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TTDisplayManager : DORRATECObject
{
    private TTGUI itsGUI;
    public TTFileIO itsFileIO;
    private TTDataStore itsDataStore;
    private TTNetwork itsNetwork;
    private TTNetworkClient itsNetworkClient;
    private TTSceneGraph itsSceneGraph;

    /// <summary>
    /// Set only by HandleFinishReadingAllData. Until then UpdateDisplays does nothing, so displays
    /// are not turned into viewports before file data is loaded.
    /// </summary>
    private bool itsReactToDisplayChanges = false;

    /// <summary>
    /// Both dictionaries are keyed by Display and are filled and emptied together. Neither holds
    /// the main display.
    /// </summary>
    private Dictionary<Display, int> itsConnectedDisplayIndizes = new Dictionary<Display, int>();
    private Dictionary<Display, string> itsConnectedDisplayIDs = new Dictionary<Display, string>();

    /// <summary>
    /// Native size of the main display, read in DORRATECAwake before ChangeResolution changes
    /// anything, so the halving works from the native size.
    /// </summary>
    private int itsMainDisplayNativeWidth = 1024;
    private int itsMainDisplayNativeHeight = 768;

    public static string itsDisplayIDNone = "no_display";
    /// <summary>
    /// Generated when the class is initialised, so the simulated displays keep their IDs across
    /// toggles of the setting.
    /// </summary>
    public static string itsDisplayIDSimulated1 = Guid.NewGuid().ToString();
    public static string itsDisplayIDSimulated2 = Guid.NewGuid().ToString();

    public static Guid itsSimulatedViewportID1;
    public static Guid itsSimulatedViewportID2;

    public Action EventNumberOfDisplaysChanged;

    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();

        // Subscribed in Awake, ahead of Start. This handler is what turns display tracking on.
        itsFileIO.EventFinishedReadingAllData += HandleFinishReadingAllData;

        itsMainDisplayNativeWidth = Display.main.systemWidth;
        itsMainDisplayNativeHeight = Display.main.systemHeight;
    }

    private void Start()
    {
        itsGUI = DORRATECAccessor.GetObject<TTGUI>();
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventNodeCreated += HandleEventNodeCreated;
        itsSceneGraph.EventNodeDestroyedViewport += HandleEventViewportDestroyed;
        itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
        itsNetwork = DORRATECAccessor.GetObject<TTNetwork>();
        itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();

        TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
        TTGlobals.EventSettingsChange += HandleEventSettingsChange;

        ChangeResolution();
    }

    private Guid itsDebugViewportID;

    public void UpdateMethod()
    {
        // debug hand display
        if(UnityEngine.Input.GetKeyDown(KeyCode.V))
        {
            // Only the newest debug viewport's ID is kept, so B deletes only the last viewport
            // made with V.
            itsDebugViewportID = Guid.NewGuid();
            Guid aViewportCameraID = Guid.NewGuid();
            Guid aViewportCameraOffsetID = Guid.NewGuid();
            TTDrawCommandNodeCreateViewport aDrawCommand = new TTDrawCommandNodeCreateViewport();
            aDrawCommand.Init(itsDebugViewportID, aViewportCameraID, aViewportCameraOffsetID,
                                new Vector3(0,0,0),
                                1,
                                Quaternion.identity,
                                0,
                                1,
                                1,
                                1920,
                                1200,
                                itsDisplayIDNone);

            itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
        }
        else if (UnityEngine.Input.GetKeyDown(KeyCode.B))
        {            
			TTDrawCommandNodeDelete aDrawCommand = new TTDrawCommandNodeDelete();
			aDrawCommand.Init(itsDebugViewportID, true);
			itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
        }
        

        // Display.displays includes the main display, which is never stored, hence the + 1: three
        // displays with two stored IDs means no change. While UpdateDisplays returns early, the
        // mismatch remains and the update is retried on every call.
        if (Display.displays.Length != itsConnectedDisplayIDs.Count + 1)
        {
            UpdateDisplays();
        }
    }

    // =========================================================================

    private void UpdateDisplays()
    {
        if(TTGlobals.GetSetting(TTSetting.DemoMode, 0) == true)
        {
            return;
        }


        if (itsReactToDisplayChanges == false)
        {
            return;
        }

        Debug.Log("UpdateDisplays: " + Display.displays.Length);

        int aConnectedDisplaysCount = itsConnectedDisplayIDs.Count;

        // alte displays entfernen
        Display[] aKnownDisplays = Display.displays;
        List<Display> aDisplaysToRemove = new List<Display>();
        // Stored displays missing from Display.displays are collected first and removed
        // afterwards, because a Dictionary can't be changed while its keys are being enumerated.
        foreach (Display aDisplay in itsConnectedDisplayIDs.Keys)
        {
            bool aDisplayKnown = false;
            foreach (Display aKnownDisplay in aKnownDisplays)
            {
                if (aDisplay == aKnownDisplay)
                {
                    aDisplayKnown = true;
                    continue;
                }
            }
            if (aDisplayKnown == false)
            {
                aDisplaysToRemove.Add(aDisplay);
            }
        }

        // Both dictionaries drop the display before its viewport is deleted.
        foreach (Display aDisplayToRemove in aDisplaysToRemove)
        {
            itsConnectedDisplayIDs.Remove(aDisplayToRemove);
            itsConnectedDisplayIndizes.Remove(aDisplayToRemove);

            DestroyViewportBelongingToDisplay(aDisplayToRemove);
        }

        for (int i = 0; i < aKnownDisplays.Length; i++)
        {
            if (i == 0) // ist main display, hat keine id und keine ex/import visu
            {
                continue;
            }

            // Each newly seen display gets a fresh random ID, so a display that was removed and
            // then reported again gets a new ID and a new viewport.
            Display aDisplay = aKnownDisplays[i];
            if (itsConnectedDisplayIDs.ContainsKey(aDisplay) == false)
            {
                string aDisplayID = Guid.NewGuid().ToString();
                itsConnectedDisplayIDs.Add(aDisplay, aDisplayID);
                itsConnectedDisplayIndizes.Add(aDisplay, i);
                CreateViewportBelongingToDisplay(aDisplay, aDisplayID);
            }
        }

        // The event fires only when the stored count changed. If one display is removed and
        // another added in the same call, the count stays equal and nothing is raised.
        if (aConnectedDisplaysCount != itsConnectedDisplayIDs.Count)
        {
            if (EventNumberOfDisplaysChanged != null)
            {
                EventNumberOfDisplaysChanged();
            }    
        }
    }

    // =========================================================================

    public void DestroyViewportBelongingToDisplay(Display theDisplay)
    {
        // Stops at the first viewport bound to the display, so at most one viewport is deleted per
        // call.
        List<TTSceneGraphViewport> aViewportsToDestroy = new List<TTSceneGraphViewport>();
        Dictionary<Guid, TTSceneGraphViewport> aViewports = itsSceneGraph.GetSceneGraphViewports();
        foreach (TTSceneGraphViewport aViewport in aViewports.Values)
        {
            Display aViewportDisplay = aViewport.GetDisplay();
            if (aViewportDisplay != null)
            {
                if (theDisplay == aViewportDisplay)
                {
                    aViewportsToDestroy.Add(aViewport);
                    break;
                }
            }
        }

        foreach (TTSceneGraphViewport aViewport in aViewportsToDestroy)
        {
            var aViewportCamera = itsSceneGraph.GetSceneGraphCamera(aViewport.GetCameraID());
            // The camera is used without a null check, so the viewport's camera node must exist
            // when this runs.
            aViewportCamera.GetCamera().enabled = false;


            TTDrawCommandNodeDelete aDrawCommand = new TTDrawCommandNodeDelete();
            aDrawCommand.Init(aViewport.GetID(), false); // no deferred deletion here
            itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
        }
    }

    // =========================================================================

    public void CreateViewportBelongingToDisplay(Display theDisplay, string theDisplayID)
    {
        Debug.Log("CreateViewportBelongingToDisplay: " + theDisplayID);

        // The display is activated before its viewport is requested. The viewport takes the
        // display's system resolution and carries theDisplayID, so GetDisplay can map it back.
        theDisplay.Activate();

        Guid aViewportId = Guid.NewGuid();
        Guid aViewportCameraID = Guid.NewGuid();
        Guid aViewportCameraOffsetID = Guid.NewGuid();

        TTDrawCommandNodeCreateViewport aDrawCommand = new TTDrawCommandNodeCreateViewport();
        
        aDrawCommand.Init(aViewportId, aViewportCameraID, aViewportCameraOffsetID,
                            new Vector3(0,0,0),
                            1,
                            Quaternion.identity,
                            0,
                            1,
                            1,
                            theDisplay.systemWidth,
                            theDisplay.systemHeight,
                            theDisplayID);

        itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
    }

    // =========================================================================

    private void HandleEventNodeCreated(Guid theNodeID)
    {
        List<TTSceneGraphViewport> aViewports = DORRATECUtility.ToDynList(itsSceneGraph.GetSceneGraphViewports().Values);

        TTSceneGraphViewport aViewport = itsSceneGraph.GetSceneGraphViewport(theNodeID);
        List<TTSceneGraphViewport> aViewportsToDestroy = new List<TTSceneGraphViewport>();
        // Runs only when the new node is a viewport. Every other viewport with no Display and the
        // no-display ID is then deleted, so any new viewport, display-bound or fallback, replaces
        // the existing fallbacks. A client, which is neither server nor unnetworked, deletes
        // nothing here.
        if (aViewport != null)
        {
            foreach (TTSceneGraphViewport aViewport2 in aViewports)
            {
                if (aViewport2 != aViewport
                    && aViewport2.GetDisplay() == null
                    && aViewport2.GetDisplayID() == itsDisplayIDNone)
                {
                    aViewportsToDestroy.Add(aViewport2);
                }
            }
        }

        foreach (TTSceneGraphViewport aViewport2 in aViewportsToDestroy)
        {
            TTDrawCommandNodeDelete aDrawCommand = new TTDrawCommandNodeDelete();
            aDrawCommand.Init(aViewport2.GetID(), false);
            if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eServer)
            {
                itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
            }
            else if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eNone)
            {
                itsDataStore.AddDrawCommand(aDrawCommand, false, false, false);
            }
            
        }
    }

    // =========================================================================

    private void HandleEventViewportDestroyed(Guid theNodeID)
    {
        List<TTSceneGraphViewport> aViewports = DORRATECUtility.ToDynList(itsSceneGraph.GetSceneGraphViewports().Values);

        // Recreates a fallback viewport when the last one is gone.
        if (aViewports.Count == 0)
        {
            CreateViewport();
        }
    }

    private void HandleEventSettingsChange(object arg1, TTSetting theSetting)
    {
        if (theSetting == TTSetting.UseFullDeviceResolution)
        {
            // Started by method name, so renaming ChangeDisplaySettings breaks this without a
            // compile error.
            StartCoroutine("ChangeDisplaySettings");
        }
    }


    private void HandleEventSettingsChanged(object arg1, TTSetting theSetting)
    {
        if (theSetting == TTSetting.SimulateExternalDisplay)
        {
            // Turning the setting on creates two simulated viewports, 1024x768 and 1024x576,
            // placed at (-10, 10) and (10, -10). Turning it off deletes both, but only if the
            // first one still exists in the data store.
            if (TTGlobals.GetSettingSimulateExternalDisplays() == true)
            {
                itsSimulatedViewportID1 = Guid.NewGuid();
                Guid aViewportCameraID = Guid.NewGuid();
                Guid aViewportCameraOffsetID = Guid.NewGuid();
                TTDrawCommandNodeCreateViewport aDrawCommand = new TTDrawCommandNodeCreateViewport();
                aDrawCommand.Init(itsSimulatedViewportID1, aViewportCameraID, aViewportCameraOffsetID,
                                    new Vector3(0, 0, 0),
                                    1,
                                    Quaternion.identity,
                                    0,
                                    1,
                                    1,
                                    1024,
                                    768,
                                    itsDisplayIDSimulated1);

                itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
                // aNode is used without a null check, so the scene graph node must exist by the
                // time AddDrawCommand returns.
                TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(itsSimulatedViewportID1);
                aNode.SetTransformGlobal(new Vector2(-10, 10), Quaternion.identity, 1, false);
                // The create command places the viewport at the origin, so the new position is set
                // afterwards and sent as a transform sync.
                itsNetworkClient.SendNodeSyncTransform(aNode);




                itsSimulatedViewportID2 = Guid.NewGuid();
                aViewportCameraID = Guid.NewGuid();
                aViewportCameraOffsetID = Guid.NewGuid();
                aDrawCommand = new TTDrawCommandNodeCreateViewport();

                aDrawCommand.Init(itsSimulatedViewportID2, aViewportCameraID, aViewportCameraOffsetID,
                                    new Vector3(0, 0, 0),
                                    1,
                                    Quaternion.identity,
                                    0,
                                    1,
                                    1,
                                    1024,
                                    576,
                                    itsDisplayIDSimulated2);

                itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
                aNode = itsSceneGraph.GetSceneGraphNode(itsSimulatedViewportID2);
                aNode.SetTransformGlobal(new Vector2(10, -10), Quaternion.identity, 1, false);
                itsNetworkClient.SendNodeSyncTransform(aNode);
            }

            else if (itsDataStore.GetNode(itsSimulatedViewportID1) != null)
            {
                // delete simulated viewport 
                TTDrawCommandNodeDelete aDrawCommand = new TTDrawCommandNodeDelete();
                aDrawCommand.Init(itsSimulatedViewportID1, false);
                itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network

                aDrawCommand = new TTDrawCommandNodeDelete();
                aDrawCommand.Init(itsSimulatedViewportID2, false);
                itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
            }
        }
    }

    // =========================================================================

    private void CreateViewport()
    {
        Guid aViewportId = Guid.NewGuid();
        Guid aViewportCameraID = Guid.NewGuid();
        Guid aViewportCameraOffsetID = Guid.NewGuid();

        TTDrawCommandNodeCreateViewport aDrawCommand = new TTDrawCommandNodeCreateViewport();

        aDrawCommand.Init(aViewportId, aViewportCameraID, aViewportCameraOffsetID,
                            new Vector3(0, 0, 0),
                            1,
                            Quaternion.identity,
                            0,
                            1,
                            1,
                            Screen.width,
                            Screen.height,
                            itsDisplayIDNone);

        // Only a server or an unnetworked instance creates the fallback; a client creates none.
        if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eServer)
        {
            itsDataStore.AddDrawCommand(aDrawCommand, false, true, false); // send over network
        }
        else if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eNone)
        {
            itsDataStore.AddDrawCommand(aDrawCommand, false,  false, false);
        }
    }

    // =========================================================================

    public int GetNumberOfConnectedDisplays()
    {
        return itsConnectedDisplayIDs.Count;
    }

    // =========================================================================

    public Display GetDisplay(string theDisplayID)
    {
        foreach (KeyValuePair<Display, string> aDisplayDisplayID in itsConnectedDisplayIDs)
        {
            if (aDisplayDisplayID.Value == theDisplayID)
            {
                return aDisplayDisplayID.Key;
            }
        }

        return null;
    }

    // =========================================================================

    public string GetDisplayID(Display theDisplay)
    {
        if (itsConnectedDisplayIDs.ContainsKey(theDisplay))
        {
            return itsConnectedDisplayIDs[theDisplay];
        }

        // Displays that are not stored, including the main display, give string.Empty.
        return string.Empty;
    }

    // =========================================================================

    public int GetDisplayIndex(Display theDisplay)
    {
        if (itsConnectedDisplayIndizes.ContainsKey(theDisplay))
        {
            return itsConnectedDisplayIndizes[theDisplay];
        }

        // 9999 marks a display that is not stored, such as the main display.
        return 9999;
    }

    // =========================================================================

    private void HandleFinishReadingAllData()
    {
        // Turns tracking on, so the next UpdateMethod call picks up displays whose count no longer
        // matches, then creates the fallback viewport.
        itsReactToDisplayChanges = true;
        CreateViewport();
    }

    // =========================================================================

    private  IEnumerator ChangeDisplaySettings()
    {
        // The screen stays black for 0.3 s on each side of the resolution change. The setting is
        // then announced again through OnEventSettingChanged, after the change has been applied.
        itsGUI.OpenBlackScreen();
        yield return new WaitForSeconds(0.3f);
        ChangeResolution();
        yield return new WaitForSeconds(0.3f);
        itsGUI.CloseBlackScreen();

        // Arrange Elementes
        TTGlobals.OnEventSettingChanged(TTSetting.UseFullDeviceResolution);
        yield break;
    }

    // =========================================================================

    private void ChangeResolution()
    {
        int aWidth = itsMainDisplayNativeWidth;
        int aHeight = itsMainDisplayNativeHeight;
        // When full resolution is off and the native width exceeds 1024, both sides are halved and
        // truncated: 2560x1440 renders at 1280x720 and 1366x768 at 683x384. A display exactly 1024
        // wide keeps its native size.
        if (TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution, 1) == false && aWidth > 1024)
        {
            aWidth = (int)(aWidth / 2f);
            aHeight = (int)(aHeight / 2f);
        }

        Display.main.SetRenderingResolution(aWidth, aHeight);
    }
}
