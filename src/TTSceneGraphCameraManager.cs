/*
 * Creates the Unity cameras behind scene graph cameras for real or simulated displays and gives
 * each one a render layer from a fixed pool. The pool is a static dictionary, emptied and refilled
 * in Start, that maps nine render layers to the scene graph camera holding each one.
 * GetFreeCameraLayer returns a layer whose entry is null, and ReserveCameraLayer fills an entry.
 * CreateCamera builds a camera and uses the display ID to decide whether and where it renders. It
 * then takes a free layer and registers a new TTSceneGraphCamera with the scene graph.
 * UpdateMethod lets each registered scene graph camera update its viewport.
 */
using DORRATEC;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TTSceneGraphCameraManager : DORRATECObject
{
    /// <summary>
    /// Canvas rects marking where the two simulated displays appear on screen; they become the
    /// viewport rects of the matching cameras.
    /// </summary>
    public RectTransform itsRectTransformSimulatedDisplay1;
    public RectTransform itsRectTransformSimulatedDisplay2;
    Camera itsSimulatedDisplay1Camera;
    Camera itsSimulatedDisplay2Camera;
    TTSceneGraph itsSceneGraph;
    TTSceneGraphColorManager itsSceneGraphColorManager;
    TTUniverse itsUniverse;
    TTCameraManager itsCameraManager;
    /// <summary>
    /// Static, so all instances share one pool. Start clears it and then adds the nine layers with
    /// null entries, which means free.
    /// </summary>
    static Dictionary<int, TTSceneGraphCamera> itsCameraLayers = new Dictionary<int, TTSceneGraphCamera>();
    public LayerMask itsExternalDisplayLayers;
    TTGUI itsTTGui;
    TTData itsData;
    TTDisplayManager itsDisplayManager;
    // Use this for initialization
    void Start()
    {
        // Cache references
        // ============================    
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventClientRectChanged += HandleEventClientRectChanged;
        itsTTGui = DORRATECAccessor.GetObject<TTGUI>();
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsSceneGraphColorManager = DORRATECAccessor.GetObject<TTSceneGraphColorManager>();
        itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();
        itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
        itsDisplayManager = DORRATECAccessor.GetObject<TTDisplayManager>();
        // ============================

        itsCameraLayers.Clear();
        // Add throws if two of these layer constants are equal, because dictionary keys must be
        // unique.
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera0, null);
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera1, null);
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera2, null);
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera3, null);
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera4, null);
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera5, null);
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera6, null);
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera7, null);
        itsCameraLayers.Add(TTSceneGraphLayerManager.itsRenderLayerCamera8, null);
    }

    public void SetBackgroundColor(Color theColor)
    {
        // Recolors every registered scene graph camera, and does nothing while the scene graph
        // returns no camera collection.
        if (itsSceneGraph.GetSceneGraphCameras() != null)
        {
            foreach (TTSceneGraphCamera aCamera in itsSceneGraph.GetSceneGraphCameras().Values)
            {
                aCamera.SetBackgroundColor(theColor);
            }
        }

    }

    /// <summary>
    /// Scale factor applied to half the world height in CreateCamera to get a new camera's
    /// orthographic size.
    /// </summary>
    public float GetWorldSizeMultiplier()
    {
        return 0.25f;
    }
    public int? GetFreeCameraLayer()
    {
        // Returns the first null entry the enumeration yields, or null when all nine layers are
        // held. A layer counts as taken only once ReserveCameraLayer has stored a non-null camera
        // for it.
        foreach (KeyValuePair<int, TTSceneGraphCamera> aI in itsCameraLayers)
        {
            if (aI.Value == null)
            {
                return aI.Key;
            }
        }
        return null;
    }
    public static void ReserveCameraLayer(int theLayer, TTSceneGraphCamera theCamera)
    {
        // Indexer assignment adds the key if it is missing; passing null frees the layer again.
        itsCameraLayers[theLayer] = theCamera;
    }
    public void CreateCamera(Guid theID, int theWidth, int theHeight, string theDisplayID, int theDisplayIndex, float theDepth)
    {
        GameObject newGO = new GameObject("CameraExternalDisplay: " + theID);
        newGO.transform.parent = this.transform;
        newGO.transform.localPosition = new Vector3(0f, 0f, -100.0f);
        newGO.transform.localRotation = Quaternion.identity;
        newGO.transform.localScale = Vector3.one;

        var newCamera = newGO.AddComponent<Camera>();
        newCamera.enabled = false;
        // Default depth -20; simulated-display cameras are raised to 3 below.
        newCamera.depth = -20f;
        newCamera.cullingMask = itsExternalDisplayLayers.value;
        TTUniverse aUniverse = DORRATECAccessor.GetObject<TTUniverse>();
        newCamera.orthographic = true;
        // Example: a world height of 40 gives an orthographic size of 40 / 2 * 0.25 = 5.
        newCamera.orthographicSize = aUniverse.WorldSize.y / 2f * GetWorldSizeMultiplier();
        newCamera.clearFlags = CameraClearFlags.SolidColor;
        newCamera.backgroundColor = itsSceneGraphColorManager.GetBackgroundColor();
        newCamera.nearClipPlane = itsCameraManager.GetCameraGraphics().GetCamera().nearClipPlane;
        newCamera.farClipPlane = itsCameraManager.GetCameraGraphics().GetCamera().farClipPlane;
        newCamera.rect = new Rect(0f, 0f, 1f, 1f);
        newCamera.tag = "MainCamera";
        // The float cast keeps the fraction, so 1920x1080 gives 1.78 and not the integer 1.
        newCamera.aspect = theWidth / (float)theHeight;
        // Set target display
        // Enable based on display id
        // =====================================
        
        Display aDisplay = null;
        // The "none" ID leaves the camera disabled. A simulated ID draws it into that display's
        // canvas rect. Any other ID enables it only if the display manager returns a Display for
        // that ID.
        if (theDisplayID == TTDisplayManager.itsDisplayIDNone)
        {
            newCamera.enabled = false;
        }
        else if (theDisplayID == TTDisplayManager.itsDisplayIDSimulated1)
        {
            newCamera.enabled = true;
            // The canvas rect is converted to screen pixels and then, through ScreenToCameraRect,
            // to the form assigned to Camera.rect.
            Rect aRect = itsTTGui.CanvasToScreenRect(itsRectTransformSimulatedDisplay1);
            aRect = itsTTGui.ScreenToCameraRect(aRect);
            newCamera.rect = aRect;
            newCamera.depth = 3f;
            // Kept so RecalculateRectanglesForSimulatedDisplays can refit this camera later.
            itsSimulatedDisplay1Camera = newCamera;
        }
        else if (theDisplayID == TTDisplayManager.itsDisplayIDSimulated2)
        {
            newCamera.enabled = true;
            Rect aRect = itsTTGui.CanvasToScreenRect(itsRectTransformSimulatedDisplay2);
            aRect = itsTTGui.ScreenToCameraRect(aRect);
            newCamera.rect = aRect;
            newCamera.depth = 3f;
            itsSimulatedDisplay2Camera = newCamera;
        }
        else
        {
            aDisplay = itsDisplayManager.GetDisplay(theDisplayID);
            if (aDisplay != null)
            {
                newCamera.enabled = true;
            }
        }

        // When all layers are taken, the GameObject is destroyed and no scene graph camera is
        // registered. Unity defers Destroy until the end of the frame.
        int? aCameraLayer = GetFreeCameraLayer();
        if (!aCameraLayer.HasValue)
        {
            DORRATECDebug.LogError("Cannot get free renderlayer for camera!", "TTSceneGraphCameraManager");
            Destroy(newGO);
            return;
        }

        // Set layer for all objects that should be rendered on that camera
        newCamera.cullingMask = newCamera.cullingMask | (1 << (int)aCameraLayer);

        AddEffectsToCamera(newCamera);
        // New scene graph node camera        
        TTSceneGraphCamera aSceneGraphCamera = new TTSceneGraphCamera(theID, string.Format("camera", theID),aDisplay, theDisplayID, theDisplayIndex, newCamera, (int)aCameraLayer, itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphCamera(aSceneGraphCamera);
    }

    void AddEffectsToCamera(Camera theCamera)
    {
        var aFXAA = theCamera.gameObject.AddComponent<FXAA>();        
        // FXAA is attached but disabled, so it has no effect until something enables it.
        aFXAA.enabled = false;
    }

    void HandleEventClientRectChanged()
    {
    }
    IEnumerator RecalculateRectanglesForSimulatedDisplays()
    {
        // Resumes after the frame has rendered. It then recomputes each simulated camera's aspect
        // from its on-screen rect and refits its rect, skipping cameras that were never created.
        yield return new WaitForEndOfFrame();
        if (itsSimulatedDisplay1Camera != null)
        {
            Rect aRect = itsTTGui.CanvasToScreenRect(itsRectTransformSimulatedDisplay1);
            itsSimulatedDisplay1Camera.aspect = aRect.width / aRect.height;
            aRect = itsTTGui.ScreenToCameraRect(aRect);
            itsSimulatedDisplay1Camera.rect = aRect;
        }
        if (itsSimulatedDisplay2Camera != null)
        {
            Rect aRect = itsTTGui.CanvasToScreenRect(itsRectTransformSimulatedDisplay2);
            itsSimulatedDisplay2Camera.aspect = aRect.width / aRect.height;
            aRect = itsTTGui.ScreenToCameraRect(aRect);
            itsSimulatedDisplay2Camera.rect = aRect;
        }
    }
    public void UpdateMethod()
    {
        // Forwards the per-frame update to every registered scene graph camera.
        foreach (TTSceneGraphCamera aSceneGraphCamera in itsSceneGraph.GetSceneGraphCameras().Values)
        {
            aSceneGraphCamera.UpdateViewport();
        }
    }
}
