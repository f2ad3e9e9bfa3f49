/*
 * Creates group nodes, empties, over existing nodes, and handles their destruction and ungrouping
 * from data store events. CreateEmpty builds a chain of empty, recording node and animations node,
 * with the grouped children attached under the animations node. A new group is placed at the
 * average bounds centre and depth of its children, while a loaded group takes its saved transform,
 * depth, alpha and speed instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphEmptyManager : DORRATECObject
{
    private TTSceneGraph itsSceneGraph;

    private TTDataStoreNodeDepthManager itsDepthManager;

    private TTUniverse itsUniverse;

    private TTDataStore itsDataStore;

    private void Start()
    {
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsDepthManager = DORRATECAccessor.GetObject<TTDataStoreNodeDepthManager>();
        itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();
        itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
        itsDataStore.EventGroupDestroy += HandleEventGroupDestroy;
        itsDataStore.EventGroupUngroup += HandleEventGroupUngroup;
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying && itsSceneGraph)
        {
            foreach (TTSceneGraphEmpty empty in itsSceneGraph.GetSceneGraphEmpties().Values)
            {
                empty.DrawGizmos();
            }
        }
    }

    public void CreateEmpty(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, bool theIsFavourite, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed, Guid[] theChildNodes, bool theIsLoadCommand)
    {
        Vector3 childrenCenter = Vector3.zero;
        float childrenDepth = 0f;
        CalculateEmptyPositionBasedOnChildren(theChildNodes, out childrenCenter, out childrenDepth);
        List<TTSceneGraphNode> sceneGraphNodes = itsSceneGraph.GetSceneGraphNodes(theChildNodes);
        TTSceneGraphEmpty empty = new TTSceneGraphEmpty(theNodeID, theIsFavourite, $"empty", itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphEmpty(empty, sceneGraphNodes);
        // For a new group, position and depth come from the children; for a load they are skipped
        // here, and the saved values are applied at the end.
        if (!theIsLoadCommand)
        {
            empty.SetPositionLocal(childrenCenter, true);
            empty.SetDepth(childrenDepth, false);
        }

        TTSceneGraphRecording recordingNode = new TTSceneGraphRecording(theRecordingNodeID, $"recordingnode", itsSceneGraph, itsUniverse);
        empty.SetNodeRecording(recordingNode);
        itsSceneGraph.AddSceneGraphRecording(recordingNode);
        recordingNode.SetParent(empty);
        recordingNode.SetTransformToIdentity();
        TTSceneGraphAnimations animationsNode = new TTSceneGraphAnimations(theAnimationsNodeID, theNodeID, $"animationsnode", itsSceneGraph, itsUniverse);
        empty.SetNodeAnimations(animationsNode);
        itsSceneGraph.AddSceneGraphAnimationsNode(animationsNode, recordingNode);
        animationsNode.SetTransformToIdentity();
        animationsNode.SetChildNodes(sceneGraphNodes);
        // Bounds are calculated only after the children are attached under the animations node,
        // and before any saved transform is applied.
        empty.CalculateBounds();
        if (theIsLoadCommand)
        {
            empty.SetPositionLocal(thePosition, true);
            empty.SetScaleLocal(theScale);
            empty.SetRotationLocal(theRotation);
            empty.SetDepth(theDepth, false);
            empty.SetAlphaLocal(theAlpha);
            empty.SetAnimationSpeedLocal(theAnimationSpeed);
        }
    }

    private void CalculateEmptyPositionBasedOnChildren(Guid[] theChildNodes, out Vector3 thePosition, out float theDepth)
    {
        List<TTSceneGraphNode> sceneGraphNodes = itsSceneGraph.GetSceneGraphNodes(theChildNodes);
        theDepth = 0f;
        // With no matching children, the depth stays 0 and the centre stays zero, which avoids a
        // division by zero.
        if (sceneGraphNodes.Count != 0)
        {
            theDepth = itsDepthManager.GetAverageDepthOfNodes(sceneGraphNodes);
        }

        Vector3 center = Vector3.zero;
        foreach (TTSceneGraphNode node in sceneGraphNodes)
        {
            center += node.GetBoundsCenter();
        }

        if (sceneGraphNodes.Count != 0)
        {
            // Average of the children's bounds centres; children centred at (0,0,0) and (2,4,0)
            // give (1,2,0).
            center /= sceneGraphNodes.Count;
        }
        thePosition = center;
    }

    private void HandleEventGroupDestroy(Guid theGroupID)
    {
        itsSceneGraph.DeleteSceneGraphNode(theGroupID);
    }

    private void HandleEventGroupUngroup(Guid theGroupID)
    {
        TTSceneGraphEmpty sceneGraphEmpty = itsSceneGraph.GetSceneGraphEmpty(theGroupID);
        TTSceneGraphAnimations nodeAnimations = sceneGraphEmpty.GetNodeAnimations();
        TTSceneGraphNode parent = sceneGraphEmpty.GetParent();
        // The children are copied first, so the loop does not iterate the live list while the
        // children are reparented.
        List<TTSceneGraphNode> childNodes = new List<TTSceneGraphNode>(nodeAnimations.GetChildNodes());
        for (int i = 0; i < childNodes.Count; i++)
        {
            TTSceneGraphNode childNode = childNodes[i];
            // Without a parent the group is a root, so each child becomes a root under the group's
            // transform parent and is selected; otherwise the children move to the group's parent.
            // The group is deleted only after all its children have been moved out.
            if (parent == null)
            {
                childNode.SetIsRootNode(sceneGraphEmpty.GetTransform().parent, nodeAnimations);
                itsSceneGraph.SetNodeSelected(childNode, true);
            }
            else
            {
                childNode.SetParent(parent);
            }
        }

        itsSceneGraph.DeleteSceneGraphNode(theGroupID);
    }
}
