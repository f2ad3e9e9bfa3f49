/*
 * Sets up and drives the Unity cameras of the scene: it gives them fixed depths, builds a hidden
 * selection camera, and borrows cameras for fullscreen, recording and Syphon output. Start does
 * the setup. It orders the cameras by depth, looks up the shared objects through the accessor and
 * subscribes to data, settings and capture events. Only then does it build the selection camera,
 * which reads the graphics camera's z position. Event handlers attach the fullscreen, recording
 * and Syphon cameras to the main viewport's camera on start and put them back under this object on
 * stop. Selection is used through CameraSelectionMove, then CameraSelectionRender, then
 * GetCameraSelectionTexture.
 */
using DORRATEC;
using System;
using UnityEngine;

public class TTCameraManager : DORRATECObject
{
    /// <summary>
    /// Raised with the texture from the GUI-rect capture camera once it reports that capturing has
    /// finished; the capture itself is started by CaptureGuiRect.
    /// </summary>
    public Action<Texture2D> EventCapturedGuiRect;
    /// <summary>
    /// Width and height in pixels of the square selection render texture and its readback texture.
    /// It is read once in CameraSelectionCreate, so changing it after Start has no effect.
    /// </summary>
    public int itsSelectionCameraResolution = 32;
    TTSceneGraph itsSceneGraph;
    TTSceneGraphColorManager itsColorManager;
    TTSceneGraphViewportManager itsViewportManager;
    TTData itsData;
    // Renderer
    Rect itsScreenArea;
    // Selection camera to identify clicked objects
    // ==============================
    public LayerMask itsCameraSelectionLayers;
    /// <summary>
    /// Built in code by CameraSelectionCreate rather than assigned in the inspector. It stays
    /// disabled and draws only when CameraSelectionRender calls Render into
    /// itsCameraSelectionRenderTexture.
    /// </summary>
    Camera itsCameraSelection;
    Transform itsCameraSelectionTransform;
    RenderTexture itsCameraSelectionRenderTexture;
    Texture2D itsCameraSelectionTexture;
    // ===============================
    public static float itsCameraDepthClear = -20.0f;
    public LayerMask itsCameraGraphicsLayers; // used to define which layers are affected by the depth of camera, e.g. particle
    public Transform itsCameraGraphicsTransform;
    public Camera itsCameraClear;
    public TTCameraGraphics itsCameraGraphics;
    public static float itsCameraDepthGraphics;
    public static float itsCameraDepthLayercards = 5.0f;
    public Camera itsCameraLayercards;
    public static float itsCameraDepthFullscreen = 10.0f;
    public Camera itsCameraFullscreen;
    public static float itsCameraDepthGUI = 15.0f;
    public Camera itsCameraGui;
    public static float itsCameraDepthScreenshot;
    public static float itsCameraDepthExternalDisplay;
    public TTCameraCaptureGuiRect itsCameraCaptureGuiRect;
    public TTCameraRecording itsCameraRecording;
    public TTCameraSyphon itsCameraSyphon;
    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();

    }

    public TTCameraGraphics GetCameraGraphics()
    {
        return itsCameraGraphics;
    }
    public Camera GetCameraGui()
    {
        return itsCameraGui;
    }
    // Use this for initialization
    void Start()
	{
        // Depths are assigned before any lookups or subscriptions, so the camera stack is ordered
        // as soon as Start has run.
        itsCameraClear.depth = itsCameraDepthClear;
        itsCameraGraphics.Init();
        itsCameraGraphics.SetDepth(itsCameraDepthGraphics);
        itsCameraLayercards.depth = itsCameraDepthLayercards;
        itsCameraFullscreen.depth = itsCameraDepthFullscreen;
        itsCameraGui.depth = itsCameraDepthGUI;

        // cache references
        // ========================== 
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsColorManager = DORRATECAccessor.GetObject<TTSceneGraphColorManager>();
        itsViewportManager = DORRATECAccessor.GetObject<TTSceneGraphViewportManager>();
        itsData = DORRATECAccessor.GetObject<TTData>();
        // ===========================================================

        // subscribe to events
        // ========================================
        itsData.EventClientRectChanged += HandleEventClientRectChanged;
        itsData.EventFullScreenStart += HandleEventFullScreenStart;
        itsData.EventFullScreenEnd += HandleEventFullScreenEnd;
        itsData.EventEraserStart += HandleEventEraserStart;
        itsData.EventEraserEnd += HandleEventEraserEnd;
        itsData.EventRecordingStart += HandleEventRecordingStart;
        itsData.EventRecordingStop += HandleEventRecordingStop;
        itsData.EventSyphonStart += HandleEventSyphonStart;
        itsData.EventSyphonStop += HandleEventSyphonStop;
        // The graphics camera clears to a solid color, so the backgroundColor set by
        // SetBackgroundColor and the eraser handlers actually shows.
        itsCameraGraphics.GetCamera().clearFlags = CameraClearFlags.SolidColor;

        // cache references
        itsCameraGraphicsTransform = itsCameraGraphics.transform;

        // subscribe to events
        itsCameraCaptureGuiRect.EventFinishedCapturing += HandleEventCameraCaptureGuiRect;

        // subscribe to events
        TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;

        // Must come after itsCameraGraphicsTransform is assigned above, because
        // CameraSelectionCreate reads its z position.
        CameraSelectionCreate();
    }
    public void SetScreenArea(Rect theRect)
    {
        itsScreenArea = theRect;
        // pixelRect is in screen pixels, so the graphics camera draws only inside the client
        // rectangle supplied by itsData.
        itsCameraGraphics.GetComponent<Camera>().pixelRect = itsScreenArea;
    }
    // ==========================
    public float GetOrthographicSize()
    {
        return itsCameraGraphics.GetOrthographicSize();
    }
    public Vector3 ScreenToWorldPoint(Vector3 theVector3)
    {
        return itsCameraGraphics.ScreenPointToWorld(theVector3);
    }
    public void SetBackgroundColor(Color theColor)
    {
        itsCameraGraphics.GetCamera().backgroundColor = theColor;
        // The graphics camera takes the passed color. The fullscreen, recording and Syphon cameras
        // instead get the color converted from the HSLA value stored in itsData.
        itsCameraFullscreen.backgroundColor = DORRATECUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true));
        itsCameraRecording.GetCamera().backgroundColor = DORRATECUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true));
        itsCameraSyphon.GetCamera().backgroundColor = DORRATECUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true));
    }
    // =================================================
    public void CameraSelectionCreate()
    {
        // create rendertexture
        // =================================
        itsCameraSelectionRenderTexture = new RenderTexture(itsSelectionCameraResolution, itsSelectionCameraResolution, 24);
        itsCameraSelectionRenderTexture.format = RenderTextureFormat.ARGB32;
        // =================================

        // CREATE TEXTURE
        // ===============================
        itsCameraSelectionTexture = new Texture2D(itsSelectionCameraResolution, itsSelectionCameraResolution, TextureFormat.ARGB32, false);
        // ===============================

        // CREATE CAMERA
        // ==============================
        GameObject newGO = new GameObject("CameraSelection");
        newGO.transform.parent = this.transform;
        // Puts the selection camera at the graphics camera's z, so the near and far planes copied
        // below cut the scene at the same depths.
        newGO.transform.localPosition = new Vector3(0, 0, itsCameraGraphicsTransform.position.z);
        newGO.transform.localRotation = Quaternion.identity;
        newGO.transform.localScale = Vector3.one;

        itsCameraSelection = newGO.AddComponent<Camera>();
        // Disabled so Unity never renders it on its own; it draws only on the explicit Render
        // call.
        itsCameraSelection.enabled = false;
        // Only the selection layers are drawn, over black, so any non-black pixel in the readback
        // comes from an object on those layers.
        itsCameraSelection.cullingMask = itsCameraSelectionLayers.value;
        itsCameraSelection.useOcclusionCulling = false;
        itsCameraSelection.orthographic = true;
        itsCameraSelection.orthographicSize = 1f;
        itsCameraSelection.clearFlags = CameraClearFlags.SolidColor;
        itsCameraSelection.backgroundColor = Color.black;
        itsCameraSelection.targetTexture = itsCameraSelectionRenderTexture;
        // Square view at first; CameraSelectionMove overwrites orthographicSize and aspect for
        // each query.
        itsCameraSelection.aspect = 1f;
        itsCameraSelection.rect = new Rect(0f, 0f, 1f, 1f);
        itsCameraSelection.nearClipPlane = itsCameraGraphics.GetCamera().nearClipPlane;
        itsCameraSelection.farClipPlane = itsCameraGraphics.GetCamera().farClipPlane;
        // ==============================

        // cache
        itsCameraSelectionTransform = itsCameraSelection.transform;
        // ==============================
    }
    public void CameraSelectionMove(Vector3 thePosition, float theWidth, float theHeight)
    {
        // Frames a region 5% larger than requested. Example: width 2 and height 1 give 2.1 by
        // 1.05, aspect 2 and orthographicSize 0.525, because orthographic size is half the visible
        // height. A height of 0 gives a non-finite aspect.
        float aSelectionCameraWidth = (theWidth) * 1.05f;
        float aSelectionCameraHeight = (theHeight) * 1.05f;
        float aSelectionCameraAspect = aSelectionCameraWidth / aSelectionCameraHeight;

        Vector3 aPos = thePosition;
        // Only x and y follow thePosition; z stays at the graphics camera's depth.
        aPos.z = itsCameraGraphicsTransform.position.z;
        itsCameraSelectionTransform.position = aPos;
        itsCameraSelection.orthographicSize = aSelectionCameraHeight / 2f;
        itsCameraSelection.aspect = aSelectionCameraAspect;
    }
    public void CameraSelectionRender()
    {
        itsCameraSelection.Render();
    }
    public Texture2D GetCameraSelectionTexture()
    {
        // ReadPixels copies from the active render texture, so the selection target is made active
        // for the read and reset to null after it. Call CameraSelectionRender first, or the pixels
        // are from the previous render. The same Texture2D is returned every time and is
        // overwritten by the next call.
        RenderTexture.active = itsCameraSelectionRenderTexture;
        Rect rect = new Rect(0, 0, itsCameraSelectionTexture.width, itsCameraSelectionTexture.height);
        itsCameraSelectionTexture.ReadPixels(rect, 0, 0);

        RenderTexture.active = null;
        return itsCameraSelectionTexture;
    }

    // Event handling
    // =====================
    void HandleEventClientRectChanged()
    {
        // Client rect changes and the SimulateExternalDisplay setting both reapply the rect from
        // itsData to the graphics camera.
        RecalculateCameraRectangles();
    }
    // ===============================
    void RecalculateCameraRectangles()
    {
        Rect aClientRect = itsData.GetClientRect();
        SetScreenArea(aClientRect);
    }
    void HandleEventSettingsChanged(object arg1, TTSetting theSetting)
    {
        // All other settings are ignored here.
        if (theSetting == TTSetting.SimulateExternalDisplay)
        {
            RecalculateCameraRectangles();
        }

    }

    public void HandleEventFullScreenStart(bool theShowFullscreenButton)
    {
        // get active camera
        TTSceneGraphViewport aActiveViewport = itsViewportManager.GetMainViewport();
        System.Guid aViewportCameraID = aActiveViewport.GetCameraID();
        TTSceneGraphCamera aViewportCamera = itsSceneGraph.GetSceneGraphCamera(aViewportCameraID);
        Camera aViewportUnityCamera = aViewportCamera.GetCamera();

        itsCameraFullscreen.transform.SetParent(aViewportUnityCamera.transform);
        itsCameraFullscreen.transform.localPosition = Vector3.zero;
        itsCameraFullscreen.transform.localRotation = Quaternion.identity;
        itsCameraFullscreen.transform.localScale = Vector3.one;

        itsCameraFullscreen.orthographicSize = aViewportUnityCamera.orthographicSize;
        itsCameraFullscreen.nearClipPlane = aViewportUnityCamera.nearClipPlane;
        itsCameraFullscreen.farClipPlane = aViewportUnityCamera.farClipPlane;
        // The aspect must be copied before AdaptFullScreenCameraAspectToScreenAspect runs, because
        // that method reads it to place the image.
        itsCameraFullscreen.aspect = aViewportUnityCamera.aspect;
        AdaptFullScreenCameraAspectToScreenAspect();

        itsCameraFullscreen.cullingMask = aViewportUnityCamera.cullingMask;
        if (theShowFullscreenButton)
        {
            // Adds the layer named "fullscreen" to the copied mask only when the button is
            // requested, so objects on that layer appear only then.
            itsCameraFullscreen.cullingMask = itsCameraFullscreen.cullingMask | (1 << LayerMask.NameToLayer("fullscreen"));
        }
        itsCameraFullscreen.enabled = true;
    }
    void HandleEventEraserStart()
    {
        Color aCurrColor = itsColorManager.GetBackgroundColor();
        // Lightens the background while erasing by adding 0.1 to each channel; for example (0.2,
        // 0.3, 0.4) becomes (0.3, 0.4, 0.5). Unity's color addition also adds the alpha values.
        Color aEraserColor = new Color(0.1f, 0.1f, 0.1f, 1);
        Color aColor = aCurrColor + aEraserColor;

        itsCameraGraphics.GetCamera().backgroundColor = aColor;
    }

    void HandleEventEraserEnd()
    {
        // Restores the color manager's background color, undoing the lightening from
        // HandleEventEraserStart.
        itsCameraGraphics.GetCamera().backgroundColor = itsColorManager.GetBackgroundColor();
    }

    void HandleEventRecordingStart()
    {
        TTSceneGraphViewport aActiveViewport = itsViewportManager.GetMainViewport();
        System.Guid aViewportCameraID = aActiveViewport.GetCameraID();
        TTSceneGraphCamera aViewportCamera = itsSceneGraph.GetSceneGraphCamera(aViewportCameraID);
        Camera aViewportUnityCamera = aViewportCamera.GetCamera();

        // The recording camera is attached to the main viewport's Unity camera before recording
        // starts.
        itsCameraRecording.AttachToCamera(aViewportUnityCamera);
        itsCameraRecording.StartRecording();


    }
    void HandleEventRecordingStop()
    {
        itsCameraRecording.StopRecording();
        // Puts the recording camera back under this object with an identity local transform and
        // disables its camera until the next recording.
        itsCameraRecording.transform.SetParent(this.transform);
        itsCameraRecording.transform.localPosition = Vector3.zero;
        itsCameraRecording.transform.localRotation = Quaternion.identity;
        itsCameraRecording.transform.localScale = Vector3.one;
        itsCameraRecording.GetCamera().enabled = false;
    }

    void HandleEventSyphonStart()
    {
        TTSceneGraphViewport aActiveViewport = itsViewportManager.GetMainViewport();
        System.Guid aViewportCameraID = aActiveViewport.GetCameraID();
        TTSceneGraphCamera aViewportCamera = itsSceneGraph.GetSceneGraphCamera(aViewportCameraID);
        Camera aViewportUnityCamera = aViewportCamera.GetCamera();

        // The Syphon camera receives the current background color, converted from the HSLA value
        // in itsData, when it attaches.
        itsCameraSyphon.AttachToCamera(aViewportUnityCamera, DORRATECUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true)));
        itsCameraSyphon.StartSyphon();
    }
    void HandleEventSyphonStop()
    {
        itsCameraSyphon.StopSyphon();
        // Puts the Syphon camera back under this object with an identity local transform.
        itsCameraSyphon.transform.SetParent(this.transform);
        itsCameraSyphon.transform.localPosition = Vector3.zero;
        itsCameraSyphon.transform.localRotation = Quaternion.identity;
        itsCameraSyphon.transform.localScale = Vector3.one;
    }


    void HandleEventCameraCaptureGuiRect()
    {
        // The delegate is null when nothing has subscribed, so the check avoids invoking it.
        if (EventCapturedGuiRect != null)
        {
            EventCapturedGuiRect(itsCameraCaptureGuiRect.GetCapturedTexture());
        }
    }
    public void CaptureGuiRect(RectTransform theRectTransform)
    {
        // Returns at once; the texture arrives later through EventFinishedCapturing and then
        // EventCapturedGuiRect.
        itsCameraCaptureGuiRect.Capture(theRectTransform);
    }
    void AdaptFullScreenCameraAspectToScreenAspect()
    {
        float aScreenAspect = Screen.width * 1f / Screen.height;

        // A screen narrower than the image keeps full width and adds bars above and below.
        // Example: a 1920x1080 screen (aspect 1.78) with camera aspect 2 gives height 960, y 60
        // and rect (0, 60, 1920, 960).
        if (aScreenAspect < itsCameraFullscreen.aspect)
        {
            //Black background above and below
            float aNewHeight = Screen.width / itsCameraFullscreen.aspect;
            float aMissingHeight = Screen.height - aNewHeight;
            float aNewY = aMissingHeight / 2f;
            itsCameraFullscreen.pixelRect = new Rect(0, aNewY, Screen.width, aNewHeight);
        }
        else
        {
            //Black side background
            float aNewWidth = Screen.height * itsCameraFullscreen.aspect;
            float aMissingWith = Screen.width - aNewWidth;
            float aNewX = aMissingWith / 2f;
            itsCameraFullscreen.pixelRect = new Rect(aNewX, 0, aNewWidth, Screen.height);
        }
    }
    public void HandleEventFullScreenEnd()
    {
        // Reverses HandleEventFullScreenStart: the camera returns under this object with an
        // identity local transform and stops rendering.
        itsCameraFullscreen.transform.SetParent(this.transform);
        itsCameraFullscreen.transform.localPosition = Vector3.zero;
        itsCameraFullscreen.transform.localRotation = Quaternion.identity;
        itsCameraFullscreen.transform.localScale = Vector3.one;
        itsCameraFullscreen.enabled = false;
    }
}
