/*
 * Drives the graphics camera. UpdateMethod keeps the view inside the universe bounds and eases the
 * orthographic size toward a target set through SetOrthographicSizeTarget or ZoomOutMax, within a
 * minimum and maximum zoom. Culling masks switch between paint and animation layers with the GUI
 * mode, other modes deactivate the object, and a server renders none of these layers. After the
 * camera renders, every scene graph camera draws its rectangle. Init wires the mode and settings
 * events; Start fetches the universe and builds the masks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTCameraGraphics : TTCamera
{
    TTUniverse itsUniverse;
    TTSceneGraph itsSceneGraph;
    TTData itsData;

    int itsCullingMaskPaint;
    int itsCullingMaskAnimation;
    /// <summary>
    /// The wanted orthographic size; only UpdateMethod copies it to the camera, after bounding it.
    /// </summary>
    float itsTargetOrthographicSize = 0.0f;
    public float itsMinZoomSize = 14.0f;

    // Use this for initialization
    public void Init()
    {
        this.itsData = DORRATECAccessor.GetObject<TTData>();
        this.itsData.EventGuiModeChanged += HandleModeChanged;

        TTGlobals.EventSettingsChange += HandleSettingsChanged;
        SetDepth(TTCameraManager.itsCameraDepthGraphics);

        // Applies the current server setting immediately instead of waiting for a change event.
        HandleSettingsChanged(this, TTSetting.IsServer);
    }

    void Start()
    {
        itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();

        // Both masks share the in-progress, clone in-progress and main layers and differ only in
        // paint versus animation layers; each layer index becomes one bit.
        itsCullingMaskPaint = 1 << TTSceneGraphLayerManager.itsRenderLayerPaint | 1 << TTSceneGraphLayerManager.itsRenderLayerClonesPaint | 1 << TTSceneGraphLayerManager.itsRenderLayerInProgress | 1 << TTSceneGraphLayerManager.itsRenderLayerClonesInProgress  | 1 << TTSceneGraphLayerManager.itsRenderLayerMain;
        itsCullingMaskAnimation = 1 << TTSceneGraphLayerManager.itsRenderLayerAnimation | 1 << TTSceneGraphLayerManager.itsRenderLayerClonesAnimation | 1 << TTSceneGraphLayerManager.itsRenderLayerInProgress | 1 << TTSceneGraphLayerManager.itsRenderLayerClonesInProgress | 1 << TTSceneGraphLayerManager.itsRenderLayerMain;
        // This sets the paint mask regardless of the current mode or server setting; before Start
        // both masks are 0.
        SetCullingMask(itsCullingMaskPaint);

        gameObject.AddComponent<TTCameraPrerenderDesaturated>();

    }

    public float GetMaxZoomSize()
    {
        if (itsUniverse == null)
        {
            return 0;
        }
        // Half the world height times 1.7, so a world height of 100 gives 85; returns 0 until
        // Start has found the universe.
        return itsUniverse.WorldSize.y / 2.0f * 1.7f;
    }

    public void UpdateMethod()
    {

        // The position is clamped using the size applied last frame, before this frame's size
        // change.
        KeepCameraInsideWorld();
        float maxZoomSize = GetMaxZoomSize();
        
        if (itsTargetOrthographicSize < itsMinZoomSize)
        {
            // Below the minimum the target rises by one lerp step per frame: target 10, minimum 14
            // and deltaTime 0.02 give t 0.2 and a new target of 10.8. Above the maximum it eases
            // down at half that rate.
            float newSize = Mathf.Lerp(itsTargetOrthographicSize, itsMinZoomSize, Time.deltaTime * 10.0f);
            float diff = Mathf.Abs(itsTargetOrthographicSize - newSize);
            itsTargetOrthographicSize += diff;
        } else if (itsTargetOrthographicSize > maxZoomSize)
        {
            float newSize = Mathf.Lerp(itsTargetOrthographicSize, maxZoomSize, Time.deltaTime * 5.0f);
            float diff = Mathf.Abs(itsTargetOrthographicSize - newSize);
            itsTargetOrthographicSize -= diff;
        }
        // Hard cap at 110% of the maximum, so with a maximum of 85 the size never exceeds 93.5,
        // even while easing.
        if (itsTargetOrthographicSize > maxZoomSize * 1.1f)
        {
            itsTargetOrthographicSize = maxZoomSize * 1.1f;
        }
        
        itsCamera.orthographicSize = itsTargetOrthographicSize;
    }

    void SetCullingMask(int theCullingMask)
    {
        // Clearing and then OR-ing leaves the mask equal to theCullingMask.
        itsCamera.cullingMask = 0;
        itsCamera.cullingMask |= theCullingMask;
    }

    void HandleModeChanged(bool theVacuumLayers)
    {
        // theVacuumLayers is not read; only the current GUI mode decides.
        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            gameObject.SetActive(true);
            SetCullingMask(itsCullingMaskPaint);
        }
        else if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            gameObject.SetActive(true);
            SetCullingMask(itsCullingMaskAnimation); 
        }
        else
        {
            // Deactivating the object disables this camera in every mode other than paint and
            // animation.
            gameObject.SetActive(false);
        }
    }

    void HandleSettingsChanged(object theObject, TTSetting theSetting)
    {
        if (theSetting == TTSetting.IsServer)
        {
            bool isServer = TTGlobals.GetSettingIsServer();
            if (isServer) {
                // A server gets an empty mask, so none of these layers are drawn; a client
                // reapplies the mask for the current mode.
                SetCullingMask(0);
            }
            else {
                HandleModeChanged(true);
            }
        }
    }

    public void MoveRelativePixel(Vector2 thePixelDelta)
    {
        // The view is 2 × orthographic size world units tall across Screen.height pixels, so with
        // size 10 and height 1000 a 50-pixel drag moves 1 unit. The x axis also divides by height
        // because pixels map square, and the minus sign makes the scene follow the pointer.
        float deltaX = thePixelDelta.x / Screen.height * (itsCamera.orthographicSize * 2.0f);
        float deltaY = thePixelDelta.y / Screen.height * (itsCamera.orthographicSize * 2.0f);
        transform.Translate(-deltaX, -deltaY, 0.0f);
    }

    public void Center()
    {
        transform.localPosition = new Vector3(0.0f, 0.0f, transform.localPosition.z);
    }


	public override void SetOrthographicSizeTarget(float theSize)
	{
        // UpdateMethod applies this on its next call, bounded.
        itsTargetOrthographicSize = theSize;
    }


    public float GetOrthographicSizeTarget()
    {
        return itsTargetOrthographicSize;
    }

    void OnPostRender()
    {
        // Rectangles are drawn only while this camera is the one rendering.
        if (Camera.current != itsCamera)
        {
            return;
        }

        Dictionary<Guid, TTSceneGraphCamera> sceneGraphCameras = itsSceneGraph.GetSceneGraphCameras();
        foreach (KeyValuePair<Guid, TTSceneGraphCamera> sceneGraphCamera in sceneGraphCameras)
        {
            sceneGraphCamera.Value.DrawRect();
        }
    }
    void KeepCameraInsideWorld()
    {
        if (itsUniverse == null)
        {
            return;
        }

        Vector3 worldCenter = itsUniverse.WorldCenter;
        Vector3 worldSize = itsUniverse.WorldSize;
        float currentZoomSize = itsCamera.orthographicSize;
        // Visible half-width in world units.
        float aspectDiff = itsCamera.orthographicSize * itsCamera.aspect;
        // If the view is narrower than the world, its edges are pushed inside. With world center 0
        // and width 100 the edges are at ±50, so half-width 20 at x -40 moves the camera to -30. A
        // wider view is centered on the world. The same holds for y, with the orthographic size as
        // the half-height.
        if (aspectDiff < (worldSize.x / 2.0f))
        {
            if ((transform.position.x - aspectDiff) < (worldCenter.x - worldSize.x / 2.0f))
            {
                DORRATECUtility.SetPX(transform, (worldCenter.x - worldSize.x / 2.0f + aspectDiff));
            }
            if ((transform.position.x + aspectDiff) > (worldCenter.x + worldSize.x / 2.0f))
            {
                DORRATECUtility.SetPX(transform, (worldCenter.x + worldSize.x / 2.0f - aspectDiff));
            }
        }
        else
        {
            DORRATECUtility.SetPX(transform, (worldCenter.x));
        }
        if (currentZoomSize < (worldSize.y / 2.0f))
        {
            if ((transform.position.y - currentZoomSize) < (worldCenter.y - worldSize.y / 2.0f))
            {
                DORRATECUtility.SetPY(transform, (worldCenter.y - worldSize.y / 2.0f + currentZoomSize));
            }
            if ((transform.position.y + currentZoomSize) > (worldCenter.y + worldSize.y / 2.0f))
            {
                DORRATECUtility.SetPY(transform, (worldCenter.y + worldSize.y / 2.0f - currentZoomSize));
            }
        }
        else
        {
            DORRATECUtility.SetPY(transform, (worldCenter.y));
        }


    }
    public void ZoomOutMax()
    {
        // UpdateMethod then eases the camera toward this size.
        itsTargetOrthographicSize = GetMaxZoomSize();
    }
    
}
