/*
 * Manages the depth values of the scene graph's root nodes. It proposes depths for new nodes and
 * writes depths through SetNodeDepth, which clamps them and records animation keys only for
 * changes that don't come from flocking. Each UpdateMethod call keeps root nodes apart: below the
 * node-count limit it pushes too-close pairs apart over time, and otherwise it spreads them
 * evenly. MakeRoomForExpandingGroup squeezes neighbouring nodes to open a depth window around a
 * group and spreads its children across it. Bands from CalculateMinDepthsForSelectedNodes confine
 * selected nodes until they are recomputed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TTDataStoreNodeDepthManager : DORRATECObject
{
    private bool itsFlockingEnabled = true;
    public float itsFlockingSpeed = 20f;

    public static readonly float itsUniverseSize = 5000;
    /// <summary>
    /// With a universe size of 5000 this is 0.01, and the point thickness below is 0.01 / 10000 =
    /// 0.000001.
    /// </summary>
    public static readonly float itsLineThickness = itsUniverseSize / 500000;
    public static readonly float itsPointThickness = itsLineThickness / 10000;

    public static readonly int itsMaxNumberOfRootLayers = 100;
    /// <summary>
    /// Flocking runs only while the root node count is below this. It also sets the flocking gap,
    /// which is 0.7 / 50 = 0.014 at the default.
    /// </summary>
    public int itsMaximalNodeCountForFlocking = 50;

    /// <summary>
    /// Per selected node, the lowest and highest depth SetNodeDepth allows. Both tables are filled
    /// together and must hold the same keys, because SetNodeDepth reads the max table whenever the
    /// min table has the ID.
    /// </summary>
    private Dictionary<Guid, float> itsMinDepthsForSelectedNodes = new Dictionary<Guid, float>();
    private Dictionary<Guid, float> itsMaxDepthsForSelectedNodes = new Dictionary<Guid, float>();

    // =========================================================================

    private TTDataStore itsDataStore;
    private TTData itsData;
    private TTSceneGraph itsSceneGraph;
    private TTGuiSpriteManager itsSpriteManager;

    // =========================================================================

    void Start()
    {
        itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
    }
    // =========================================================================

    public float GetNewCreationDepth(bool theCreatedNodeIsViewport, bool theCreateBehind)
    {
        float aDepth = 0.5f;
        var aSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();

        int aSelectedRootNodesCount = aSelectedRootNodes.Count;
        if (aSelectedRootNodesCount != 0)
        {
            var aSelectedRootNodesOrdered = new List<TTSceneGraphNode>(aSelectedRootNodes);
            aSelectedRootNodesOrdered.Sort(TTSceneGraphNode.CompareDepth);

            var aSelectedViewports = new List<TTSceneGraphNode>();
            foreach (var aSelectedRootNode in aSelectedRootNodesOrdered)
            {
                if (aSelectedRootNode is TTSceneGraphViewport)
                {
                    aSelectedViewports.Add(aSelectedRootNode);
                }
            }

            var aSelectedLayers = new List<TTSceneGraphNode>();
            foreach (var aSelectedRootNode in aSelectedRootNodesOrdered)
            {
                if (aSelectedRootNode is TTSceneGraphLayer)
                {
                    aSelectedLayers.Add(aSelectedRootNode);
                }
                // Empty nodes count as layers for placement.
                if (aSelectedRootNode is TTSceneGraphEmpty)
                {
                    aSelectedLayers.Add(aSelectedRootNode);
                }
            }

            if (theCreatedNodeIsViewport)
            {
                aDepth = GetDefaultViewportDepth();
                if (aSelectedViewports.Count != 0)
                {
                    aDepth = aSelectedViewports[0].GetDepth() - 0.01f;
                }
            }
            else
            {
                aDepth = 0.5f;
                if (aSelectedLayers.Count != 0)
                {
                    if (theCreateBehind)
                    {
                        aDepth = aSelectedLayers[0].GetDepth() + 0.005f;
                    }
                    else
                    {
                        aDepth = aSelectedLayers[0].GetDepth() - 0.005f;
                    }
                }
            }
        }
        else// if nothing is selected, set a random offset
        {
            if (theCreatedNodeIsViewport)
            {
                aDepth = GetDefaultViewportDepth();
            }
            else
            {
                aDepth = 0.5f;
                // With nothing selected, a free 0.5 becomes a random value from 0.505 to 0.51. If
                // 0.5 is already taken, the new depth becomes a random value from 0.48 to 0.49.
                bool hasNodeAlreadyThisDepth = GetHasNodeAlreadyDepthOf(aDepth);
                if (hasNodeAlreadyThisDepth)
                {
                    float anOffset = UnityEngine.Random.Range(0.01f, 0.02f);
                    aDepth = aDepth - anOffset;
                }
                else
                {
                    float anOffset = UnityEngine.Random.Range(0.005f, 0.01f);
                    aDepth = aDepth + anOffset;
                }
            }
        }

        return aDepth;
    }

    // =========================================================================

    private bool GetHasNodeAlreadyDepthOf(float theDepth)
    {
        // Uses exact float equality and looks only at root nodes flagged as important for depth,
        // so a node at 0.5001 does not count as occupying 0.5.
        foreach (TTSceneGraphNode aRootNode in itsSceneGraph.GetSceneGraphRootNodes())
        {
            if (aRootNode.GetIsImportantForDepth())
            {
                float aDepth = aRootNode.GetDepth();
                if (aDepth == theDepth)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // =========================================================================

    private float GetDefaultViewportDepth()
    {
        // Negative, so it lies outside the 0 to 1 range that SetNodeDepth clamps to.
        return -0.1f;
    }

    // =========================================================================

    public void SetNodeDepth(Guid theNodeID, float theDepth, bool theFromFlocking = false)
    {
        // The default clamp is 0..1. A selected node is instead clamped to its band from
        // CalculateMinDepthsForSelectedNodes, and that band replaces the 0..1 clamp rather than
        // narrowing it.
        float aDepth = Mathf.Clamp(theDepth, 0f, 1f);

        if (itsMinDepthsForSelectedNodes.ContainsKey(theNodeID))
        {
            aDepth = Mathf.Clamp(theDepth, itsMinDepthsForSelectedNodes[theNodeID], itsMaxDepthsForSelectedNodes[theNodeID]);
        }


        TTSceneGraphNode aSceneGraphElement = itsSceneGraph.GetSceneGraphNode(theNodeID);

        if(aSceneGraphElement != null)
        {
            // Writing an unchanged depth is skipped. Changes from flocking are never recorded,
            // even while recording, so automatic pushes do not become animation keys.
            if (aSceneGraphElement.GetDepth() != aDepth)
            {
                bool isRecording = (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording) && !(theFromFlocking);

                aSceneGraphElement.SetDepth(aDepth, isRecording);
            }
        }
        else
        {
            Debug.LogError("no layer or group with id=" + theNodeID);
        }
    }
    /// <summary>
    /// Orders by current depth in ascending order and fits List.Sort as a comparison. Unknown IDs
    /// sort as depth 0.
    /// </summary>
    public int CompareNodesByDepth(Guid theID1, Guid theID2)
    {
        float aDepth1 = GetNodeDepth(theID1);
        float aDepth2 = GetNodeDepth(theID2);

        return aDepth1.CompareTo(aDepth2);
    }

    // =========================================================================

    public void UpdateMethod()
    {
        var aRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
        // Below the limit, nodes flock. At or above it, depths are spread evenly on every call.
        // itsFlockingEnabled only latches the state, so the warning is posted once per switch to
        // the even spread rather than every frame.
        if (aRootNodes.Count < itsMaximalNodeCountForFlocking)
        {
            if (itsFlockingEnabled == false)
            {
                itsFlockingEnabled = true;
            }

            ApplyMinDistancesToRootNodes(aRootNodes);
        }
        else
        {
            if (itsFlockingEnabled == true)
            {
                TTGuiMessageSystem.AddMessageStatic(new TTGuiMessage() { itsMessage = "<color=#" + TTSceneGraphColorManager.itsColorRed + ">Please reduce the number of layers!</color>" }, false);
                itsFlockingEnabled = false;
            }

            ApplyDepthEquallytoAllLayers();
        }
    }

    // =========================================================================

    private void ApplyDepthEquallytoAllLayers()
    {
        List<TTSceneGraphNode> aRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
        // Sorting by the depth with animation applied keeps the animated ordering when the depths
        // are spread.
        aRootNodes.Sort(TTSceneGraphNode.CompareDepthModyfiedByAnimations);

        float aDepth = 1;
        // The step divides by all root nodes, including viewports and skipped nodes, but skipped
        // nodes take no step. With 4 roots, one of them a viewport, the other three get 1, 0.75
        // and 0.5 in sorted order.
        float anOffset = 1f / aRootNodes.Count;

        foreach (TTSceneGraphNode aRootNode in aRootNodes)
        {
            if(aRootNode.GetType() != typeof(TTSceneGraphViewport))
            {
                if (CheckFlockingDependencies(aRootNode) == false)
                {
                    continue;
                }

                SetNodeDepth(aRootNode.GetID(), aDepth);
                aDepth = aDepth - anOffset;
            }
        }
    }

    // =========================================================================

    private float GetMinDistanceBetweenNodes()
    {
        // Gives 0.7 / 50 = 0.014 at the default limit. Raising the limit shrinks the gap.
        return 0.7f / itsMaximalNodeCountForFlocking;
    }

    // =========================================================================

    public void ApplyMinDistancesToRootNodes(List<TTSceneGraphNode> theRootNodes)
    {
        float aMinDistanceBetweenNodes = GetMinDistanceBetweenNodes();

        // Compares every ordered pair, and only nodes passing CheckFlockingDependencies move or
        // push. aDepth1 is read once per outer node, so each push starts from that value, and the
        // last close neighbour processed decides the depth written for this call.
        foreach (TTSceneGraphNode aRootNode1 in theRootNodes)
        {
            Guid anID1 = aRootNode1.GetID();

            if (CheckFlockingDependencies(aRootNode1) == false)
            {
                continue;
            }

            float aDepth1 = GetNodeDepth(anID1);

            foreach (TTSceneGraphNode aRootNode2 in theRootNodes)
            {
                Guid anID2 = aRootNode2.GetID();
                
                if (anID1 != anID2)
                {
                    if (CheckFlockingDependencies(aRootNode2) == false)
                    {
                        continue;
                    }

                    float aDepth2 = GetNodeDepth(anID2);
                    CalculateMovement(anID1, aDepth1, aDepth2, aMinDistanceBetweenNodes);
                }
            }
        }
    }

    // =========================================================================

    private bool CheckFlockingDependencies(TTSceneGraphNode theNode)
    {
        // A node is held still while it is active, locked-active, has depth animations attached,
        // or is a viewport. Such nodes are left out both as movers and as pushers.
        if(itsSceneGraph.GetSceneGraphNodesActive().Contains(theNode) == true)
        {
            return false;
        }

        if (itsSceneGraph.GetNodeIsLockedActive(theNode) == true)
        {
            return false;
        }

        if (theNode.GetNodeAnimations().GetDepthAnimationsAttached() == true)
        {
            return false;
        }

        if (itsSceneGraph.GetSceneGraphViewports().ContainsKey(theNode.GetID()))
        {
            return false;
        }

        return true;
    }

    // =========================================================================

    private void CalculateMovement(Guid theNodeID1, float theDepth1, float theDepth2, float theMinDistanceBetweenNodes)
    {
        // A positive distance means node 1 lies above node 2, so it moves further up; a negative
        // one moves it down. Equal depths move up below 0.5 and down at or above it.
        float aDepthsDistance = theDepth1 - theDepth2;
        float aDepthsDistanceAbsolute = Mathf.Abs(aDepthsDistance);

        if (aDepthsDistanceAbsolute < theMinDistanceBetweenNodes)
        {
            // The step scales with frame time: at about 60 fps, deltaTime is 0.0167 and 0.0167 *
            // 20 gives about 0.33 per push. SetNodeDepth then clamps the result to 0..1 or to the
            // selection band.
            float aMovement = Time.deltaTime * itsFlockingSpeed;


            if (aDepthsDistance > 0f)
            {
                theDepth1 = theDepth1 + aMovement;
            }
            else if (aDepthsDistance < 0f)
            {
                theDepth1 = theDepth1 - aMovement;
            }
            else if (aDepthsDistance == 0f && theDepth1 < 0.5f)
            {
                theDepth1 = theDepth1 + aMovement;
            }
            else if (aDepthsDistance == 0f && theDepth1 >= 0.5f)
            {
                theDepth1 = theDepth1 - aMovement;
            }

            SetNodeDepth(theNodeID1, theDepth1, true);
        }
    }

    // =========================================================================

    public void MakeRoomForExpandingGroup(Guid theGroupID, float theSpaceForExpandingGroup)
    {
        // Opens a window theSpaceForExpandingGroup wide around the group's depth. Outside root
        // nodes on each side are scaled away from it, and the group's children are spread inside
        // the window.
        float aGroupDepth = GetNodeDepth(theGroupID);

        List<TTSceneGraphNode> aRootNodesUnsorted = itsSceneGraph.GetSceneGraphRootNodes();
        List<Guid> aRootNodes = new List<Guid>();

        foreach (TTSceneGraphNode aRootNodeUnsorted in aRootNodesUnsorted)
        {
            aRootNodes.Add(aRootNodeUnsorted.GetID());
        }

        // The sort is ascending and the split below keeps that order. So the last lower node is
        // the nearest one below the group, and the first higher node is the nearest one above it.
        aRootNodes.Sort(CompareNodesByDepth);

        // The group and its own children are taken out so that only outside nodes are squeezed.
        aRootNodes.Remove(theGroupID);

        // nun alle rootnodes entfernen, die zur gruppe gehoeren
        Guid[] aChildren = itsDataStore.GetChildren(theGroupID);
        foreach (Guid aChild in aChildren)
        {
            aRootNodes.Remove(aChild);
        }



        List<Guid> aRootNodesBehind = new List<Guid>();
        List<Guid> aRootNodesInFront = new List<Guid>();

        foreach (Guid aRootNode in aRootNodes)
        {
            float aRootNodeDepth = GetNodeDepth(aRootNode);
            if (aRootNodeDepth <= aGroupDepth)
            {
                aRootNodesBehind.Add(aRootNode);
            }
            else
            {
                aRootNodesInFront.Add(aRootNode);
            }
        }



        // With no lower neighbour, 0 is used, which never exceeds the needed depth, so that side
        // is left alone. Likewise 1 is used above.
        float aNextLowestRootNodeDepth = 0f;
        if (aRootNodesBehind.Count != 0)
        {
            aNextLowestRootNodeDepth = GetNodeDepth(aRootNodesBehind[aRootNodesBehind.Count - 1]);
        }

        float aNextBiggestRootNodeDepth = 1f;
        if (aRootNodesInFront.Count != 0)
        {
            aNextBiggestRootNodeDepth = GetNodeDepth(aRootNodesInFront[0]);
        }



        // Shifting the window down by space times the group depth keeps it inside 0..1. A group at
        // 0 gets 0..space, a group at 1 gets 1-space..1, and a group at 0.5 with space 0.2 gets
        // 0.4..0.6.
        float aGroupDepthScale = -Mathf.Lerp(0f, theSpaceForExpandingGroup, aGroupDepth); // to get 0 on 1, it has to be negative, means everything becomes negative then

        float aNeededDepthBehind = aGroupDepth + aGroupDepthScale;
        aNeededDepthBehind = Mathf.Clamp(aNeededDepthBehind, 0f, 1f);

        float aNeededDepthInFront = aGroupDepth + aGroupDepthScale + theSpaceForExpandingGroup;
        aNeededDepthInFront = Mathf.Clamp(aNeededDepthInFront, 0f, 1f);



        // Scales every lower node toward 0 by one factor, so order and relative spacing are kept
        // and the nearest node lands on the window edge. With the nearest at 0.45 and the edge at
        // 0.4, the factor is about 0.889 and a node at 0.3 moves to about 0.267. The condition
        // also rules out dividing by a nearest depth of 0.
        if (aNextLowestRootNodeDepth > aNeededDepthBehind)
        {
            float aFactor = aNeededDepthBehind / aNextLowestRootNodeDepth;

            foreach (Guid aRootNode in aRootNodesBehind)
            {
                float aRootNodeDepth = GetNodeDepth(aRootNode);

                aRootNodeDepth = aRootNodeDepth * aFactor;

                SetNodeDepth(aRootNode, aRootNodeDepth, false);
            }
        }


        // Mirrors the lower side by scaling distances from 1. With the nearest node above at 0.55
        // and 0.6 needed, the factor is 0.4 / 0.45 ≈ 0.889, so 0.55 moves to 0.6 and 0.8 to about
        // 0.822. The condition also rules out a nearest depth of 1, which would divide by zero.
        if (aNextBiggestRootNodeDepth < aNeededDepthInFront)
        {
            // dist to next, relative to aNextBiggestRootNodeDepth to full(1)
            float aFactorNextBiggest = 1 - aNextBiggestRootNodeDepth;

            // dist to what is needed, relative to aNextBiggestRootNodeDepth to full(1)
            float aFactorNeeded = 1 - aNeededDepthInFront;

            float aFactor = aFactorNeeded / aFactorNextBiggest;

            foreach (Guid aRootNode in aRootNodesInFront)
            {
                float aRootNodeDepth = GetNodeDepth(aRootNode);

                aRootNodeDepth = 1 - aRootNodeDepth;
                aRootNodeDepth = aRootNodeDepth * aFactor;
                aRootNodeDepth = 1 - aRootNodeDepth;

                SetNodeDepth(aRootNode, aRootNodeDepth, false);
            }
        }

        // now push out the children
        Guid[] aGroupChildren = itsDataStore.GetChildren(theGroupID);
        List<Guid> aGroupChildrenList = new List<Guid>(aGroupChildren);
        if (aGroupChildrenList.Count == 0)
        {
            return;
        }
        // Children are mapped by relative position, the lowest to the window start + 0.01 and the
        // highest to the window end - 0.01. In a 0.4..0.6 window, children at 0.48, 0.50 and 0.52
        // go to 0.41, 0.5 and 0.59.
        aGroupChildrenList.Sort(CompareNodesByDepth); // get fresh depth

        float aLowestChildDepth = GetNodeDepth(aGroupChildrenList[0]);
        float aBiggestChildDepth = GetNodeDepth(aGroupChildrenList[aGroupChildrenList.Count - 1]);

        // calc a 'safe' min distance
        float aAbsoluteMinDistance = 0.01f;

        foreach (Guid aGroupChild in aGroupChildren)
        {
            float aChildDepth = GetNodeDepth(aGroupChild);

            // With one child, or all children at one depth, InverseLerp yields 0, so they all go
            // to the window start plus 0.01.
            float aNewChildDepth = Mathf.InverseLerp(aLowestChildDepth, aBiggestChildDepth, aChildDepth);
            aNewChildDepth = aNewChildDepth * (theSpaceForExpandingGroup - aAbsoluteMinDistance * 2);
            aNewChildDepth = aNewChildDepth + aNeededDepthBehind + aAbsoluteMinDistance;
            SetNodeDepth(aGroupChild, aNewChildDepth, false);
        }
    }

    // =========================================================================

    public float GetNodeDepthWorld(Guid theObjectID)
    {
        TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theObjectID);

        if (aNode != null)
        {
            return aNode.GetDepthWorld();
        }

        return 0;
    }

    // =========================================================================

    public float GetNodeDepth(Guid theObjectID)
    {
        // Returns 0 for an ID the scene graph doesn't know, which callers can't tell apart from a
        // real depth of 0.
        TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theObjectID);

        if (aNode != null)
        {
            return aNode.GetDepth();
        }

        return 0;
    }

    /// <summary>
    /// Same lookup as GetNodeDepth but with animation applied, and likewise 0 for an unknown ID.
    /// </summary>
    public float GetNodeDepthModyfiedByAnimations(Guid theObjectID)
    {
        TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theObjectID);

        if (aNode != null)
        {
            return aNode.GetDepthModyfiedByAnimations();
        }

        return 0;
    }

    // =========================================================================

    public float GetAverageDepthOfNodes(List<TTSceneGraphNode> theNodes)
    {
        float aDepth = 0;

        foreach (TTSceneGraphNode aNode in theNodes)
        {
            aDepth = aDepth + aNode.GetDepth();
        }

        // An empty list divides 0 by 0 and yields NaN.
        aDepth = aDepth / theNodes.Count;

        return aDepth;
    }

    // =========================================================================

    public void CalculateMinDepthsForSelectedNodes()
    {
        // Rebuilds both band tables from the current selection, with a step of 0.014 / 5 = 0.0028.
        // For three selected nodes in depth order, the minimums are 0, 0.0028 and 0.0056 and the
        // maximums 0.9944, 0.9972 and 1. So the lowest selected node can never reach 1 and the
        // highest can never reach 0. Dictionary.Add throws if an ID appears twice.
        itsMinDepthsForSelectedNodes.Clear();
        itsMaxDepthsForSelectedNodes.Clear();
        List<TTSceneGraphNode> aNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
        aNodes.Sort(itsSceneGraph.CompareNodesByDepth);

        float aFactor = GetMinDistanceBetweenNodes() / 5;
        float aDist = 0;

        foreach (TTSceneGraphNode aNode in aNodes)
        {
            itsMinDepthsForSelectedNodes.Add(aNode.GetID(), aDist);
            aDist = aDist + aFactor;
        }

        aNodes.Reverse();
        aDist = 1;

        foreach (TTSceneGraphNode aNode in aNodes)
        {
            itsMaxDepthsForSelectedNodes.Add(aNode.GetID(), aDist);
            aDist = aDist - aFactor;
        }
    }
    
    // =========================================================================
}
