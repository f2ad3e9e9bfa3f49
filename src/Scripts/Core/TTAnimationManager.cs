/*
 * Builds keyframe animations for the selected scene graph root nodes and queues them on the data
 * store as animation draw commands. While TTData reports recording, RecordAnimations samples poses
 * into AddKeyFrame. AddKeyFrame throttles each root ID by frame rate and lets CreateKeyFrame open
 * a TTAnimation in itsAnimations on first use. When recording stops, SendCurrentAnimation drops
 * static animations, trims idle leading frames, may close the loop back to the first pose and
 * queues the commands; itsAnimations is then cleared. RecordLinearTransform is a separate path
 * that builds three keyframes from a pivot and the camera's clamped view edges and sends them.
 * Start must run first, since it fetches the shared objects.
 */
using System.Collections.Generic;
using DORRATECCore;
using System;
using UnityEngine;

public class TTAnimationManager : DORRATECObject
{
    public TTFileIO itsFileIO;
    TTDataStore itsDataStore;
    /// <summary>
    /// Default frames per second for recording; FinishedReadingAllData replaces it from the
    /// settings.
    /// </summary>
    int itsFrameRate = 20;

    const float itsTimeClick = 0.3f;

    /// <summary>
    /// Minimum seconds between throttled keyframes of one root, 1 / itsFrameRate; at 20 frames per
    /// second this is 0.05.
    /// </summary>
    float itsTimePerFrame;

    /// <summary>
    /// One start time shared by every object in itsAnimations; CreateKeyFrame resets it whenever an
    /// object gets its first keyframe, and keyframe times are measured from it.
    /// </summary>
    float itsTimeAnimationStarted;

    /// <summary>
    /// Counts node flips during the current recording; an odd count stops CloseAnimationLoop from
    /// closing the loop.
    /// </summary>
    int itsFlipCountDuringAnimation;

    /// <summary>
    /// Per root ID, the Time.time of the last throttled keyframe, or a time advanced by one frame
    /// period for untimed frames; a missing key counts as 0.
    /// </summary>
    Dictionary<Guid, float> itsTimeAddedLastKeyFrame = new Dictionary<Guid, float>();


    TTData itsData;
    /// <summary>
    /// Animations being built, keyed by root node ID; emptied when recording starts or stops and
    /// after a linear transform is sent.
    /// </summary>
    Dictionary<Guid /* itsRootID */, TTAnimation> itsAnimations = new Dictionary<Guid, TTAnimation>();


    TTSceneGraph itsSceneGraph;
    TTTimeManager itsTimeManager;
    TTNetworkClient itsNetworkClient;
    public TTCameraGraphics itsCameraMain;

    public event Action<object, Guid> EventObjectAnimationStatusChanged;

    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();
        // itsFileIO must already be assigned here, or this subscription throws.
        itsFileIO.EventFinishedReadingAllData += FinishedReadingAllData;
    }

    void FinishedReadingAllData()
    {
        itsFrameRate = TTGlobals.GetSettingsAnimationFrameRate();
    }
    
    public void RecordAnimations(bool theForceCreateKeyFrames = false)
    {
        // Each call samples every selected root once; AddKeyFrame drops a sample that comes less
        // than itsTimePerFrame after the previous one unless theForceCreateKeyFrames is set.
        if (itsData.GetRecordingAnimationStatus() != TTData.eRecordingAnimationStatus.eRecording)
        {
            return;
        }

        List<TTSceneGraphNode> selectedNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        foreach (TTSceneGraphNode node in selectedNodes)
        {
            TTSceneGraphRecording nodeRecording = node.GetNodeRecording();

            // The pose is read in local terms from the recording child, but alpha comes from its
            // parent, and the keyframe is stored under the parent's ID, which CreateKeyFrame uses
            // to look up the scene graph node.
            Vector2 position = nodeRecording.GetPositionLocal();
            Quaternion rotation = nodeRecording.GetRotationLocal();
            float scale = nodeRecording.GetScaleLocal();
            float alpha = nodeRecording.GetParent().GetAlphaLocal();
            float depth = nodeRecording.GetDepth();
            AddKeyFrame(nodeRecording.GetParent().GetID(), position, rotation, scale, alpha, depth, false, theForceCreateKeyFrames);
        }
    }

    public void RecordLinearTransform(Vector2 thePivot, TTAnimation.eAnimationType theAnimationType)
    {
        // Recording children are reset to identity first, so the keyframes below describe motion
        // from a clean transform.
        ResetRecordingNodes();
        List<TTSceneGraphNode> selectedNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        foreach (TTSceneGraphNode node in selectedNodes)
        {
            TTSceneGraphRecording nodeRecording = node.GetNodeRecording();

            // determin postion relative to scenegraph node
            Vector2 localPosition = thePivot;
            // A zero pivot means none was given, so the bounds center is used; a pivot exactly at
            // the origin cannot be requested.
            if (localPosition == Vector2.zero)
            {
                localPosition = nodeRecording.GetBoundsCenter();
            }
            // The pivot is converted into the local space of the recording node's parent, the node
            // whose ID the keyframes are stored under.
            Vector2 localTransform = nodeRecording.GetParent().GetTransform().worldToLocalMatrix.MultiplyPoint(localPosition);
                
            Vector2 universeBoundBorderOne = Vector2.zero, universeBoundBorderTwo = Vector2.zero;
            // Depth 0 becomes the z of the border points before they are converted to local space.
            CalculateBorders(node, 0.0f, out universeBoundBorderOne, out universeBoundBorderTwo, theAnimationType);

            Quaternion rotation = Quaternion.identity;
            float depth = nodeRecording.GetDepth();
            // Only this first frame is throttled, so it is skipped if the root got a keyframe less
            // than itsTimePerFrame ago; the two border frames pass theIgnoreTime and are always
            // added. Rotation, scale and alpha are fixed at identity, 1 and 1.
            AddKeyFrame(nodeRecording.GetParent().GetID(), localTransform, rotation, 1.0f, 1.0f, depth);
            AddKeyFrame(nodeRecording.GetParent().GetID(), universeBoundBorderOne, rotation, 1.0f, 1.0f, depth, true);
            AddKeyFrame(nodeRecording.GetParent().GetID(), universeBoundBorderTwo, rotation, 1.0f, 1.0f, depth, true);

        }
        // Sends every animation in itsAnimations; without the Clear these frames would still be
        // there when recording stops and would be sent again.
        SendAnimationLinearTransform(theAnimationType);
        itsAnimations.Clear();

    }

    // theUniverseBoundBorderOne and theUniverseBoundBorderTwo are in localcoordinates of the node
    // BorderOne towards universeborder in horizontal direction and city direction in vertial direction
    void CalculateBorders(TTSceneGraphNode theNode, float aDepth, out Vector2 theUniverseBorderOne, out Vector2 theUniverseBorderTwo, TTAnimation.eAnimationType theAnimationType)
    {
        // Visible half-width in world units is the orthographic size (half the height) times the
        // aspect; for example, size 5 at aspect 2 gives 10.
        TTCameraGraphics mainCamera = DORRATECAccessor.GetObject<TTCameraManager>().GetCameraGraphics();
        Vector3 cameraPosition = mainCamera.transform.position;
        float cameraUnits = mainCamera.GetOrthographicSize() * mainCamera.GetCamera().aspect;

        TTUniverse universe = DORRATECAccessor.GetObject<TTUniverse>();
        // Any animation type other than the three linear transforms leaves both borders at zero.
        theUniverseBorderOne = Vector2.zero;
        theUniverseBorderTwo = Vector2.zero;
        if (theAnimationType == TTAnimation.eAnimationType.eLinearTransformHorizontal)
        {
            // The universe border is taken as plus or minus half the world size around the origin,
            // and each view edge is clamped to it. With the camera at x 10, half-width 10 and
            // world width 30, the right edge 20 becomes 15 and the left edge stays 0.
            float UniverseBorder = universe.WorldSize.x / 2.0f;

            float cameraRight = cameraPosition.x + cameraUnits;
            if (cameraRight > UniverseBorder)
            {
                cameraRight = UniverseBorder;
            }
            float cameraLeft = cameraPosition.x - cameraUnits;
            if (cameraLeft < -UniverseBorder)
            {
                cameraLeft = -UniverseBorder;
            }

            // Both points keep the node's world y, so the path runs horizontally through the node
            // from the left view edge (BorderOne) to the right one.
            float nodeY = theNode.GetTransform().position.y;
            Vector3 magicPointInGlobalCoordinatesLeft = new Vector3(cameraLeft, nodeY, aDepth);
            theUniverseBorderOne = theNode.GetTransform().worldToLocalMatrix.MultiplyPoint(magicPointInGlobalCoordinatesLeft);
            Vector3 magicPointInGlobalCoordinatesRight = new Vector3(cameraRight, nodeY, aDepth);
            theUniverseBorderTwo = theNode.GetTransform().worldToLocalMatrix.MultiplyPoint(magicPointInGlobalCoordinatesRight);
        }
        else if ((theAnimationType == TTAnimation.eAnimationType.eLinearTransformVertical) || (theAnimationType == TTAnimation.eAnimationType.eLinearTransformScale))
        {

            // Scale uses the same vertical points as a vertical move; here the half-extent is just
            // the orthographic size, without the aspect.
            float UniverseBorder = universe.WorldSize.y / 2.0f;
            cameraUnits = mainCamera.GetOrthographicSize();

            float cameraUp = cameraPosition.y + cameraUnits;
            if (cameraUp > UniverseBorder)
            {
                cameraUp = UniverseBorder;
            }

            float cameraDown = cameraPosition.y - cameraUnits;
            if (cameraDown < -UniverseBorder)
            {
                cameraDown = -UniverseBorder;
            }

            // Both points keep the node's world x; BorderOne is the lower view edge and BorderTwo
            // the upper one.
            float nodeX = theNode.GetTransform().position.x;
            Vector3 magicPointInGlobalCoordinatesDown = new Vector3(nodeX, cameraDown, aDepth);
            theUniverseBorderOne = theNode.GetTransform().worldToLocalMatrix.MultiplyPoint(magicPointInGlobalCoordinatesDown);
            Vector3 magicPointInGlobalCoordinatesUp = new Vector3(nodeX, cameraUp, aDepth);
            theUniverseBorderTwo = theNode.GetTransform().worldToLocalMatrix.MultiplyPoint(magicPointInGlobalCoordinatesUp);
        }
    }



    void HandleRecordAnimationChanged()
    {
        // On stop, recording nodes are reset and the recorded animations sent; on start only the
        // reset happens. In both cases the clearing below must come after SendCurrentAnimation,
        // since that method reads itsAnimations and the flip count.
        if (itsData.GetRecordingAnimationStatus() != TTData.eRecordingAnimationStatus.eRecording)
        {
            ResetRecordingNodes();
            SendCurrentAnimation();
        }
        else
        {
            ResetRecordingNodes();
        }

        itsAnimations.Clear();
        itsFlipCountDuringAnimation = 0;
    }


    public void DeleteLastAnimation()
    {
        // Iterating a copy keeps the loop intact if the selection list changes during
        // DeleteAnimation.
        List<TTSceneGraphNode> selectedNodes = new List<TTSceneGraphNode>(itsSceneGraph.GetSceneGraphRootNodesSelected());
        foreach (TTSceneGraphNode node in selectedNodes)
        {
            TTSceneGraphAnimations nodeAnimations = node.GetNodeAnimations();
            itsData.DeleteAnimation(nodeAnimations.GetNodeID());
        }
    }

    void ResetRecordingNodes()
    {
        List<TTSceneGraphNode> selectedNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        foreach (TTSceneGraphNode node in selectedNodes)
        {
            TTSceneGraphRecording nodeRecording = node.GetNodeRecording();
            // Each reset is also sent through the network client.
            nodeRecording.SetTransformToIdentity();
            itsNetworkClient.SendNodeSyncTransform(nodeRecording);
        }
    }

    void ResetAlpha()
    {
        List<TTSceneGraphNode> selectedNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        foreach (TTSceneGraphNode node in selectedNodes)
        {
            TTSceneGraphRecording nodeRecording = node.GetNodeRecording();
            // Resets alpha to 1 on the parent of every selected root's recording node, not only on
            // the animation being sent.
            nodeRecording.GetParent().SetAlphaLocal(1.0f);
            itsNetworkClient.SendNodeSyncAlpha(nodeRecording.GetParent());
        }
    }

    // after the animation is recorded the loop back to the first keyframe is added
    void CloseAnimationLoop(TTAnimation theAnimation)
    {
        // Fewer than two keyframes leave nothing to close.
        if (theAnimation.itsKeyFrames.Count < 2)
        {
            return;
        }
        // An odd number of flips during recording leaves the animation open.
        if ((itsFlipCountDuringAnimation % 2) != 0)
        {
            return;
        }
        TTKeyFrame firstKeyFrame = theAnimation.itsKeyFrames[0];
        TTKeyFrame lastKeyFrame = theAnimation.itsKeyFrames[theAnimation.itsKeyFrames.Count - 1];
        // The differences are taken before the loop below changes any frame, including the last
        // one.
        Vector2 positionDiff = firstKeyFrame.itsPosition - lastKeyFrame.itsPosition;
        float scaleDiff = firstKeyFrame.itsScale - lastKeyFrame.itsScale;
        float alphaDiff = firstKeyFrame.itsAlpha - lastKeyFrame.itsAlpha;

        Vector2 firstDirection = firstKeyFrame.itsRotation * Vector2.right;
        Vector2 lastDirection = lastKeyFrame.itsRotation * Vector2.right;

        // Only the turn that maps the last frame's x axis onto the first frame's x axis is
        // corrected.
        Quaternion rotationDiff = Quaternion.FromToRotation(lastDirection, firstDirection);

        // the real hack, move all frames except the first
        // when calling the animation, the player will only go until the last before had happened,
        // and then switch to calling the new transform (object at the position of the last frame_ 
        // smoothlerping to the next state
        for (int i = 1; i < theAnimation.itsKeyFrames.Count; i++)
        {
            // With 5 frames, s is 0.25, 0.5, 0.75 and 1 for frames 1 to 4. The last frame receives
            // the full difference and ends at the first frame's position, scale and alpha, while
            // frame 0 stays as recorded.
            float s = (float)i / (float)(theAnimation.itsKeyFrames.Count - 1); // from 0 to 1, depending on how far away it is from the border
            theAnimation.itsKeyFrames[i].itsPosition = theAnimation.itsKeyFrames[i].itsPosition + positionDiff * s;
            theAnimation.itsKeyFrames[i].itsRotation = theAnimation.itsKeyFrames[i].itsRotation * Quaternion.Lerp(Quaternion.identity, rotationDiff, s);
            theAnimation.itsKeyFrames[i].itsScale = theAnimation.itsKeyFrames[i].itsScale + scaleDiff * s;
            theAnimation.itsKeyFrames[i].itsAlpha = theAnimation.itsKeyFrames[i].itsAlpha + alphaDiff * s;
        }

        // The appended frame copies the first pose and reuses the last frame's timestamp, which
        // the loop left unchanged, so the animation ends with two frames at the same time.
        TTKeyFrame lastKeyFrameLooped = new TTKeyFrame(lastKeyFrame.GetTime(), firstKeyFrame.itsPosition, firstKeyFrame.itsRotation, firstKeyFrame.itsScale, firstKeyFrame.itsDepth, firstKeyFrame.itsAlpha);
        theAnimation.AddKeyFrame(lastKeyFrameLooped);
    }

    void RemoveIdleFramesAtBeginning(TTAnimation theAnimation)
    {
        // At least one keyframe is required, since frame 0 is read first; SendCurrentAnimation
        // only calls this with three or more.
        float firstTime = theAnimation.itsKeyFrames[0].GetTime();
        float secondTime = -1, diff = 0;
        List<TTKeyFrame> framesToRemove = new List<TTKeyFrame>();
        List<TTAnimation.eAnimationType> lastIdleFrameAnimationTypes = new List<TTAnimation.eAnimationType>();
        for (int i = 0; i < theAnimation.itsKeyFrames.Count; i++)
        {

            int iNext = i + 1;
            // The last frame is compared with the first, wrapping around.
            if (iNext == theAnimation.itsKeyFrames.Count)
            {
                iNext = 0;
            }
            TTKeyFrame currentFrame = theAnimation.itsKeyFrames[i];
            TTKeyFrame nextFrame = theAnimation.itsKeyFrames[iNext];

            // collect which animation types have been idle
            if (currentFrame.IsSameAs(nextFrame, lastIdleFrameAnimationTypes))
            {
                // add objects that are to be removed
                if (secondTime < 0)
                {
                    // While secondTime is still negative no change has been seen, so only leading
                    // idle frames are collected; identical pairs later in the animation are kept.
                    framesToRemove.Add(currentFrame);
                }
            }
            else
            {
                // find when they start changing
                if (secondTime < 0)
                {
                    // secondTime becomes the time of the first frame that differs from its
                    // successor; that frame itself is kept as the new start.
                    secondTime = currentFrame.GetTime();
                }
            }
        }

        // add the animation type of the idle frame to change (e.g. position of scale)
        foreach (TTAnimation.eAnimationType aAnimation in lastIdleFrameAnimationTypes)
        {
            theAnimation.AddAnimationType(aAnimation);
        }

        // remove actual idle frames
        foreach (TTKeyFrame keyFrame in framesToRemove)
        {
            theAnimation.itsKeyFrames.Remove(keyFrame);
        }

        // realign the timestamps so the animation starts with the first change
        diff = secondTime - firstTime;
        // Frames A, A, A, B at 0, 0.05, 0.1 and 0.15 lose the first two, secondTime is 0.1, and
        // the kept frames move to 0 and 0.05. If no frame ever differs, every frame is removed and
        // nothing is left to shift.
        foreach (TTKeyFrame keyFrame in theAnimation.itsKeyFrames)
        {
            float newtime = keyFrame.GetTime() - diff;
            keyFrame.SetTime(newtime);
        }
        
    }

    TTKeyFrame CreateKeyFrame(Guid theObjectID)
    {
        // The first keyframe for an object creates its TTAnimation from the node's current global
        // pose and alpha, restarts the shared clock and raises EventObjectAnimationStatusChanged.
        if (!itsAnimations.ContainsKey(theObjectID))
        {
            TTSceneGraphNode sceneGraphNode = itsSceneGraph.GetSceneGraphNode(theObjectID);
            itsAnimations[theObjectID] = new TTAnimation(sceneGraphNode.GetPositionGlobal(), sceneGraphNode.GetRotationGlobal(), sceneGraphNode.GetScaleGlobal(), sceneGraphNode.GetAlphaGlobal());
            itsTimeAnimationStarted = Time.time;

            if (EventObjectAnimationStatusChanged != null)
            {
                EventObjectAnimationStatusChanged(this, theObjectID);
            }
        }

        // These values are placeholders; AddKeyFrame overwrites all of them on the frame returned
        // below, and only the time since the shared start is kept.
        Vector2 positionCurrent = Vector2.zero;
        float timeSinceStarted = Time.time - itsTimeAnimationStarted;
        float scaleCurrent = 1.0f;
        Quaternion rotationCurrent = Quaternion.identity;
        float alphaCurrent = 0.0f;
        float depthCurrent = 1.0f;
        TTKeyFrame currentKeyFrame = new TTKeyFrame(timeSinceStarted, positionCurrent, rotationCurrent, scaleCurrent, depthCurrent, alphaCurrent);
        itsAnimations[theObjectID].AddKeyFrame(currentKeyFrame);
        return itsAnimations[theObjectID].GetKeyFrameLast();
    }

    void FilterEmptyAnimations()
    {
        // An animation is kept only if some pair of consecutive frames differs in alpha, position,
        // rotation, scale or depth, so animations with fewer than two frames are dropped. A new
        // dictionary is built rather than removing entries during the key loop.
        Dictionary<Guid, TTAnimation> filteredAnimations = new Dictionary<Guid, TTAnimation>();
        if (itsAnimations.Count > 0)
        {
            foreach (Guid animationID in itsAnimations.Keys)
            {
                TTKeyFrame previousFrame = null;
                List<TTKeyFrame> frames = itsAnimations[animationID].itsKeyFrames;
                foreach (TTKeyFrame currentFrame in frames)
                {
                    if (previousFrame != null)
                    {
                        if (
                            (currentFrame.itsAlpha != previousFrame.itsAlpha) ||
                            (currentFrame.itsPosition != previousFrame.itsPosition) ||
                            (currentFrame.itsRotation != previousFrame.itsRotation) ||
                            (currentFrame.itsScale != previousFrame.itsScale) ||
                            (currentFrame.itsDepth != previousFrame.itsDepth))
                        {
                            filteredAnimations.Add(animationID, itsAnimations[animationID]);
                            break;
                        }
                    }
                    previousFrame = currentFrame;
                }

            }
        }
        itsAnimations = filteredAnimations;
    }

    void SendCurrentAnimation()
    {
        FilterEmptyAnimations();

        if (itsAnimations.Count > 0)
        {

            // All commands from this call share one start time from the time manager.
            float time = itsTimeManager.GetTime();
            List<TTKeyFrame> keyFrames = new List<TTKeyFrame>();

            TTGuiWorkspaceCrosshair guiWorkspaceCrosshair = DORRATECAccessor.GetObject<TTGuiWorkspaceCrosshair>();
            // The crosshair flags are read once before the loop, and the matching flag is cleared
            // after it.
            bool wasCrosshairMatching = guiWorkspaceCrosshair.GetWasCrossHairMatching();
            bool crosshairHasLeavedMatchAtLeastOnce = guiWorkspaceCrosshair.GetCrosshairLeavedMatchAtLeastOnce();
            foreach (Guid animationID in itsAnimations.Keys)
            {

                keyFrames = itsAnimations[animationID].itsKeyFrames;
                // Animations with fewer than three frames get no command, though they stay in
                // itsAnimations until it is cleared.
                if (keyFrames.Count < 3)
                {
                    continue;
                }
                RemoveIdleFramesAtBeginning(itsAnimations[animationID]);

                float reloopTime = 0.0f;
                // The loop is closed only if the crosshair matched and, when flips happened, only
                // if it also left the match at least once; CloseAnimationLoop itself still refuses
                // an odd flip count.
                if (wasCrosshairMatching)
                {
                    // closing the loop will make the object jump at the end of the animation a bit earlier when the path length to reach the start of the animation is longer than the distance of the frame to the start of the animation
                    if (itsFlipCountDuringAnimation == 0)
                    {
                        CloseAnimationLoop(itsAnimations[animationID]);
                    }
                    else
                    {
                        if (crosshairHasLeavedMatchAtLeastOnce)
                        {
                            CloseAnimationLoop(itsAnimations[animationID]);
                        }
                    }
                }

                List<TTAnimation.eAnimationType> itsAnimationTypes = itsAnimations[animationID].GetAnimationTypes();
                // Any animation with an alpha track resets alpha on all selected nodes before its
                // command is queued.
                if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eAlpha))
                {
                    ResetAlpha();
                }

                Guid lastKeyFrameGuid = System.Guid.NewGuid();

                TTDrawCommandAnimationAdd drawCommand = new TTDrawCommandAnimationAdd();
                // keyFrames is the animation's own itsKeyFrames list, so ToArray snapshots it
                // after the trimming above; the reloop time is always 0 here.
                drawCommand.Init(animationID, lastKeyFrameGuid, itsAnimationTypes, time, keyFrames.ToArray(), reloopTime, 0.0f, false, 1.0f, 0.0f);
                itsDataStore.AddDrawCommand(drawCommand, false, true);
            }
            guiWorkspaceCrosshair.SetWasCrossHairMatching(false);
        }
        // Clears the shared clock and the throttle time of every kept animation, so the next
        // recording's first frames pass the throttle at once.
        itsTimeAnimationStarted = 0;
        foreach (Guid itsRootID in itsAnimations.Keys)
        {
            itsTimeAddedLastKeyFrame[itsRootID] = 0.0f;
        }
    }

    /// <summary>
    /// Returns the time of the frame whose position is nearest the given point, with the 2D
    /// position taken at z 0. The earliest frame wins ties, and an empty list gives 0.
    /// </summary>
    private float GetTimeOfKeyframeNearestToEndPositionBeforeClosing(List<TTKeyFrame> theKeyFrames, Vector3 aPositionOfKeyFrameBeforeClosing)
    {
        float minDistance = float.MaxValue;
        float foundMatchingTime = 0.0f;
        foreach (TTKeyFrame itsKeyFrame in theKeyFrames)
        {
            float distance = Vector3.Distance(aPositionOfKeyFrameBeforeClosing, itsKeyFrame.itsPosition);
            if (distance < minDistance)
            {
                minDistance = distance;
                foundMatchingTime = itsKeyFrame.GetTime();
            }
        }
        return foundMatchingTime;
    }

    public void SendAnimationLinearTransform(TTAnimation.eAnimationType theAnimationType)
    {
        // One command per entry in itsAnimations, each tagged only with theAnimationType and
        // started at Time.time rather than the time manager's clock.
        foreach (Guid animationID in itsAnimations.Keys)
        {
            List<TTKeyFrame> keyFrames = itsAnimations[animationID].itsKeyFrames;
            float time = Time.time;
            Guid lastKeyFrameGuid = Guid.NewGuid();
            List<TTAnimation.eAnimationType> animationTypes = new List<TTAnimation.eAnimationType>();
            animationTypes.Add(theAnimationType);
            TTDrawCommandAnimationAdd drawCommand = new TTDrawCommandAnimationAdd();
            drawCommand.Init(animationID, lastKeyFrameGuid, animationTypes, time, keyFrames.ToArray(), 0, 0, false, 1.0f, 0.0f);
            itsDataStore.AddDrawCommand(drawCommand, false, true);
        }
    }

    public void AddKeyFrame(Guid theRootID, Vector2 thePosition, Quaternion theRotation, float theScale, float theAlpha, float theDepth, bool theIgnoreTime = false, bool theForceCreateKeyFrames = false)
    {
        float timeLastFrameAdded = 0.0f;
        // An unknown root counts as last added at time 0, so its first frame passes the check.
        if (itsTimeAddedLastKeyFrame.ContainsKey(theRootID))
        {
            timeLastFrameAdded = itsTimeAddedLastKeyFrame[theRootID];
        }

        // At 20 frames per second, after a frame at 1.00 s a call at 1.03 s is dropped and one at
        // 1.06 s is kept; theIgnoreTime or theForceCreateKeyFrames bypass the check.
        if ((Time.time > (timeLastFrameAdded + itsTimePerFrame)) || theIgnoreTime || theForceCreateKeyFrames)
        {
            TTKeyFrame currentKeyFrame;
            currentKeyFrame = CreateKeyFrame(theRootID);
            currentKeyFrame.itsPosition = thePosition;
            currentKeyFrame.itsRotation = theRotation;
            currentKeyFrame.itsScale = theScale;
            currentKeyFrame.itsAlpha = theAlpha;
            currentKeyFrame.itsDepth = theDepth;
            if (theIgnoreTime)
            {
                // Untimed frames advance the stored time by one frame period from its old value
                // rather than setting it to now.
                itsTimeAddedLastKeyFrame[theRootID] = timeLastFrameAdded + itsTimePerFrame;
            }
            else
            {
                itsTimeAddedLastKeyFrame[theRootID] = Time.time;
            }
        }
    }

    public TTAnimation GetAnimation(Guid theObjectID)
    {
        // Throws KeyNotFoundException if no animation is being built for this ID.
        return itsAnimations[theObjectID];
    }

    void HandleSetAnimationDelete(Guid theNodeID)
    {
        // The delete is queued first, then the node's transform is sent over the network.
        TTDrawCommandAnimationDelete drawCommand = new TTDrawCommandAnimationDelete();
        drawCommand.Init(theNodeID);
        itsDataStore.AddDrawCommand(drawCommand, false, true);

        TTSceneGraphNode node = itsSceneGraph.GetSceneGraphNode(theNodeID);
        itsNetworkClient.SendNodeSyncTransform(node);
    }

    void HandleEventNodeFlip()
    {
        if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
        {
            // Flips outside recording are not counted.
            itsFlipCountDuringAnimation++;
        }
    }

    public void ClearAnimationsAll(List<TTSceneGraphNode> theNodes, Action<List<TTSceneGraphNode>> theHandlerReady, int theNumberDelete = 10000)
    {
        foreach (TTSceneGraphNode node in theNodes)
        {
            TTSceneGraphAnimations animation = node.GetNodeAnimations();
            Vector3 position = animation.GetPositionGlobal();
            Quaternion rotation = animation.GetRotationGlobal();
            float scale = animation.GetScaleGlobal();
            bool forceKeyFrame = itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording;
            // Each node's transform is first set to the global pose its animation component
            // reports; a keyframe is forced only while recording.
            node.SetTransformGlobal(position, rotation, scale, forceKeyFrame);

            // One delete command and one transform sync are queued per existing animation, all
            // with the node's ID. The list is copied so the loop is not disturbed if the node's
            // animations change meanwhile.
            List<TTSceneGraphAnimation> nodeAnimations = new List<TTSceneGraphAnimation>(animation.GetAnimations());
            foreach (TTSceneGraphAnimation nodeAnimation in nodeAnimations)
            {
                TTDrawCommandAnimationDelete drawCommand = new TTDrawCommandAnimationDelete();
                drawCommand.Init(node.GetID());
                itsDataStore.AddDrawCommand(drawCommand, false, true);
                itsNetworkClient.SendNodeSyncTransform(node);

            }
        }

        // theHandlerReady is optional and receives the same list after all nodes are processed.
        theHandlerReady?.Invoke(theNodes);
    }


    void Start()
    {
        // Subscriptions and lookups happen here, so every handler and public method depends on
        // Start having run.
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventRecordingAnimationStatusChanged += HandleRecordAnimationChanged;
        itsData.EventAnimationDelete += HandleSetAnimationDelete;
        itsData.EventNodeFlip += HandleEventNodeFlip;

        itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsTimeManager = DORRATECAccessor.GetObject<TTTimeManager>();
        itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        
        
        // Uses itsFrameRate as it stands when Start runs.
        itsTimePerFrame = 1.0f / itsFrameRate;
    }
}
