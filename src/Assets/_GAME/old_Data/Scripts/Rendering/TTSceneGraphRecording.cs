/*
 * Scene graph node with donut movement off whose bounds center is that of its first child, so its
 * child list must not be empty when GetBoundsCenter is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TTSceneGraphRecording : TTSceneGraphNode
{
    public TTSceneGraphRecording(Guid theID, string theName, TTSceneGraph theSceneGraph, TTUniverse theUniverse)
        : base(theID, false, theName, false, theSceneGraph, theUniverse)
    {
    }

    public override Vector3 GetBoundsCenter()
    {
        List<TTSceneGraphNode> aChildren = GetChildNodes();
        return aChildren[0].GetBoundsCenter();
    }
}
