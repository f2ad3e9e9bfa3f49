/*
 * Smooths viewport motion: the transform setters only record a target position, rotation and
 * scale, and UpdateMethod, called once per frame, moves the real transform (or the node's
 * recording node) a step toward those targets. The getters it overrides return the targets, not
 * the current transform. The viewport also looks up its camera by ID through the scene graph for
 * display data and viewport refreshes, and it ends fullscreen mode when destroyed.
 */
using UnityEngine;
using System;

public partial class TTSceneGraphViewport : TTSceneGraphNode
{
    private Guid itsCameraID;
    private bool itsIsMainViewport;

    private TTCameraManager itsCameraManager;

    private Vector3 itsTargetPosition;
    private float itsTargetScale;

    /// <summary>
    /// Interpolation rate per second; each UpdateMethod call covers Time.deltaTime * 3 of the
    /// remaining gap, e.g. 0.05 (5%) at 60 frames per second.
    /// </summary>
    private float itsSmoothness = 3f;

    /// <summary>
    /// Set only by SetTransformGlobal; when true, UpdateMethod drives the recording node instead of
    /// this node's own transform.
    /// </summary>
    private bool itsModifyRecordingNode;

    public TTSceneGraphViewport(Guid theNodeID, string theName, Guid theCameraID, TTSceneGraph theSceneGraph, TTUniverse theUniverse)
        : base(theNodeID, false, theName, true, theSceneGraph, theUniverse)
    {
        itsIsImportantForDepth = true;
        itsCameraID = theCameraID;
        itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
    }

    public Guid GetCameraID()
    {
        return itsCameraID;
    }

    public Display GetDisplay()
    {
        TTSceneGraphCamera aCamera = itsSceneGraph.GetSceneGraphCamera(itsCameraID);
        return aCamera.GetDisplay();
    }

    public string GetDisplayID()
    {
        TTSceneGraphCamera aCamera = itsSceneGraph.GetSceneGraphCamera(itsCameraID);
        return aCamera.GetDisplayID();
    }

    public void SetIsMainViewport(bool theMainviewport)
    {
        itsIsMainViewport = theMainviewport;
    }

    public bool GetIsMainViewport()
    {
        return itsIsMainViewport;
    }

    protected override void DestroyStuff()
    {
        // A TTCameraFullscreen component below this viewport means fullscreen is active, so the
        // camera manager is told it ended before the transform is torn down.
        TTCameraFullscreen aFullscreenCameraComponent = GetTransform().GetComponentInChildren<TTCameraFullscreen>();
        if (aFullscreenCameraComponent != null)
        {
            itsCameraManager.HandleEventFullScreenEnd();
        }
        base.DestroyStuff();
    }

    public override void SetPositionGlobal(Vector2 thePosition)
    {
        itsTargetPosition = thePosition;
    }

    public override void SetPositionLocal(Vector2 thePosition, bool theUseRestriction = true)
    {
        itsTargetPosition = thePosition;
    }

    public override void SetRotationGlobal(Quaternion theRotation)
    {
        itsTargetRotation = theRotation;
    }

    public override void SetRotationLocal(Quaternion theRotation)
    {
        itsTargetRotation = theRotation;
    }

    /// <summary>
    /// Returns the target, so callers see where the viewport is heading, not where it is this
    /// frame.
    /// </summary>
    public override Vector2 GetPositionGlobal()
    {
        return itsTargetPosition;
    }

    public override float GetScaleLocal()
    {
        return itsTargetScale;
    }

    public override void SetScaleLocal(float theScale)
    {
        itsTargetScale = theScale;
    }

    public override void SetTransformGlobal(Vector2 thePosition, Quaternion theRotation, float theScale, bool theModifyRecordingNode = false)
    {
        itsTargetPosition = thePosition;
        itsTargetRotation = theRotation;
        itsTargetScale = theScale;
        itsModifyRecordingNode = theModifyRecordingNode;
    }

    public void UpdateMethod()
    {
        if (itsModifyRecordingNode)
        {
            TTSceneGraphNode aRecordingNode = GetNodeRecording();
            Vector3 aPosition = Vector3.Lerp(aRecordingNode.GetPositionGlobal(), itsTargetPosition, Time.deltaTime * itsSmoothness);
            aRecordingNode.SetPositionGlobal(aPosition);
            float aScale = Mathf.Lerp(aRecordingNode.GetScaleLocal(), itsTargetScale, Time.deltaTime * itsSmoothness);
            aRecordingNode.SetScaleLocal(aScale);
            Quaternion aRotation = Quaternion.Lerp(aRecordingNode.GetRotationGlobal(), itsTargetRotation, Time.deltaTime * itsSmoothness);
            aRecordingNode.SetRotationGlobal(aRotation);
        }
        else
        {
            // base calls read and write the real transform; the overrides in this class would only
            // touch the targets.
            Vector3 aPosition = Vector3.Lerp(base.GetPositionGlobal(), itsTargetPosition, Time.deltaTime * itsSmoothness);
            base.SetPositionGlobal(aPosition);
            float aScale = Mathf.Lerp(base.GetScaleLocal(), itsTargetScale, Time.deltaTime * itsSmoothness);
            base.SetScaleLocal(aScale);
            // The camera is refreshed after position and scale are applied but before rotation.
            TTSceneGraphCamera aTTCamera = itsSceneGraph.GetSceneGraphCamera(itsCameraID);
            aTTCamera.UpdateViewport();
            Quaternion aRotation = Quaternion.Lerp(GetRotationGlobal(), itsTargetRotation, Time.deltaTime * itsSmoothness);
            base.SetRotationGlobal(aRotation);
        }
    }
}
