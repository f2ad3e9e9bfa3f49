/*
 * Builds scene graph viewports and tracks which one is the main viewport. CreateViewport registers
 * a viewport and makes it main. It then hangs a recording node and an animations node beneath it
 * before applying position, scale, rotation, depth, alpha and animation speed.
 * CreateViewportWithCamera first has the camera manager create a camera under a new ID. It then
 * builds the viewport and parents that camera under the viewport's animations node. UpdateMethod
 * forwards a per-frame update to each viewport.
 */
using DORRATEC;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphViewportManager : DORRATECObject
{
    public Canvas itsViewportCanvas;

    TTSceneGraph itsSceneGraph;
    TTUniverse itsUniverse;
    TTSceneGraphCameraManager itsSceneGraphCameraManager;
    // Use this for initialization
    void Start()
	{
        // cache
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();
        itsSceneGraphCameraManager = DORRATECAccessor.GetObject<TTSceneGraphCameraManager>();
    }
    public void CreateViewport(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed, Guid theCameraID)
    {
        // Must be added to the scene graph before SetMainViewport, which looks the viewport up by
        // ID.
        TTSceneGraphViewport aSceneGraphViewport = new TTSceneGraphViewport(theNodeID, string.Format("viewport", theNodeID), theCameraID, itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphViewport(aSceneGraphViewport);
        SetMainViewport(theNodeID);
        TTSceneGraphRecording aRecordingNode = new TTSceneGraphRecording(theRecordingNodeID, "recordingnode", itsSceneGraph, itsUniverse);
        aSceneGraphViewport.SetNodeRecording(aRecordingNode);
        itsSceneGraph.AddSceneGraphRecording(aRecordingNode);
        // The recording node sits directly under the viewport with its transform reset.
        aRecordingNode.SetParent(aSceneGraphViewport);
        aRecordingNode.SetTransformToIdentity();
        TTSceneGraphAnimations aAnimationsNode = new TTSceneGraphAnimations(theAnimationsNodeID, theNodeID, "animationsnode", itsSceneGraph, itsUniverse);
        aSceneGraphViewport.SetNodeAnimations(aAnimationsNode);
        // The animations node gets the viewport ID in its constructor and is added with the
        // recording node as its parent argument.
        itsSceneGraph.AddSceneGraphAnimationsNode(aAnimationsNode, aRecordingNode);
        aAnimationsNode.SetTransformToIdentity();
        // Transformation
        aSceneGraphViewport.SetPositionLocal((Vector2)thePosition, true);
        aSceneGraphViewport.SetScaleLocal(theScale);
        aSceneGraphViewport.SetRotationLocal(theRotation);
        aSceneGraphViewport.SetTransformGlobal((Vector2)thePosition, theRotation, theScale, false);
        aSceneGraphViewport.SetDepth(theDepth, false);
        aSceneGraphViewport.SetAlphaLocal(theAlpha);
        aSceneGraphViewport.SetAnimationSpeedLocal(theAnimationSpeed);
    }
    public void CreateViewportWithCamera(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed, int theWidth, int theHeight, string theDisplayID, int theDisplayIndex)
    {
        // New Viewport with camera:
        // =======================================
        // Create camera
        Guid aID = Guid.NewGuid();
        // A fresh GUID keys the new camera so it can be fetched straight back from the scene
        // graph.
        itsSceneGraphCameraManager.CreateCamera(aID, theWidth, theHeight, theDisplayID, theDisplayIndex, 0f);
        TTSceneGraphCamera aSceneGraphCamera = itsSceneGraph.GetSceneGraphCamera(aID);

        // Create viewport and add it to the scenegraph
        CreateViewport(theNodeID, theRecordingNodeID, theAnimationsNodeID, thePosition, theScale, theRotation, theDepth, theAlpha, theAnimationSpeed, aSceneGraphCamera.GetID());

        // Create Canvas and set pixel measurement unit to camera manually
        aSceneGraphCamera.SetCanvas(itsViewportCanvas, TTSceneGraphLayerManager.itsRenderLayerMain);

        // Set parent and move viewport
        TTSceneGraphViewport aSceneGraphViewport = itsSceneGraph.GetSceneGraphViewport(theNodeID);
        // Parenting under the animations node with an identity transform makes the camera follow
        // the viewport's transform and animation.
        aSceneGraphCamera.SetParent(aSceneGraphViewport.GetNodeAnimations());
        aSceneGraphCamera.SetTransformToIdentity();

        // and calculate bounds
        aSceneGraphViewport.CalculateBounds();
    }

    public void SetMainViewport(Guid theViewportID)
    {
        // Clears the flag on every viewport and then sets it on one, so at most one is main.
        // theViewportID must already be registered.
        foreach (TTSceneGraphViewport aSceneGraphViewport in itsSceneGraph.GetSceneGraphViewports().Values.ToDynList())
        {
            aSceneGraphViewport.SetIsMainViewport(false);
        }
        TTSceneGraphViewport aSceneGraphViewport2 = itsSceneGraph.GetSceneGraphViewport(theViewportID);
        aSceneGraphViewport2.SetIsMainViewport(true);
    }

    public TTSceneGraphViewport GetMainViewport()
    {
        // Returns the first flagged viewport. If none is flagged, the first in the list is
        // promoted and returned, which needs at least one viewport.
        var aList = itsSceneGraph.GetSceneGraphViewports().Values.ToDynList();
        foreach (TTSceneGraphViewport aSceneGraphViewport in aList)
        {
            if(aSceneGraphViewport.GetIsMainViewport() == true)
            {
                return aSceneGraphViewport;
            }
        }
        aList[0].SetIsMainViewport(true);
        return aList[0];
    }
    public void UpdateMethod()
    {
        Dictionary<Guid, TTSceneGraphViewport> aSceneGraphViewports = itsSceneGraph.GetSceneGraphViewports();
        foreach(KeyValuePair<Guid, TTSceneGraphViewport> aSceneGraphViewport in aSceneGraphViewports)
        {
            // Forwards the per-frame update to every registered viewport.
            aSceneGraphViewport.Value.UpdateMethod();
        }
    }
}
