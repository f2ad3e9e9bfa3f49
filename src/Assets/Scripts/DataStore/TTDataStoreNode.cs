/*
 * Holds one tree node of the data store by ID. Each node keeps its parent and child IDs rather
 * than object references, and resolves them through the TTDataStore fetched in the constructor.
 * Deletion is inherited: a node counts as deleted when it or any resolvable ancestor is flagged.
 * Group sets itself as the parent of the existing nodes it is built from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Node
{
    public readonly Guid itsID;
    private Guid? itsParentID;

    protected TTDataStore itsDataStore;

    private bool itsDeleted;

    private List<Guid> itsChildren = new List<Guid>();

    public Node(Guid theID)
    {
        itsID = theID;

        itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
    }

    // =========================================================================

    public void SetParent(Guid theID)
    {
        itsParentID = theID;
    }

    public void ClearParent()
    {
        itsParentID = null;
    }

    public void AddChild(Guid theID)
    {
        itsChildren.Add(theID);
    }

    public void RemoveChild(Guid theNodeID)
    {
        itsChildren.Remove(theNodeID);
    }

    public List<Guid> GetChildren()
    {
        // Returns the live list, so a caller that changes it changes this node's children.
        return itsChildren;
    }

    public Guid? GetParent()
    {
        return itsParentID;
    }

    public void SetDeleted(bool theDeleted)
    {
        itsDeleted = theDeleted;
    }
    public bool GetIsDeleted()
    {
        // Walks up one parent per recursive call, so a flagged ancestor makes every descendant
        // report deleted. If the parent ID no longer resolves, the error is logged and only this
        // node's own flag counts.
        if(itsParentID != null)
        {
            Node aParent = itsDataStore.GetNode((Guid)itsParentID);
            if(aParent != null)
            {
                return itsDeleted || aParent.GetIsDeleted();
            }
            else
            {
                Debug.LogError("this shouldn't happen. couldn't resolve levelobject id" + itsParentID);
            }
        }

        return itsDeleted;
    }

    // =========================================================================
}
public class Layer : Node
{
    public Layer(Guid theID) : base(theID) { }
}

public class Viewport : Node
{
    public Viewport(Guid theID, int theWidth, int theHeight, string theDisplayID) : base(theID) { }
}

internal class Group : Node
{
    private readonly Guid[] itsChildNodes;

    public Group(Guid theID, Guid[] theChildNodes): base(theID)
    {
        itsChildNodes = theChildNodes;

        // Every child ID must already resolve in the data store when the group is built, because
        // its parent is set here.
        for (int i = 0; i < itsChildNodes.Length; ++i)
        {
            Node aNode = itsDataStore.GetNode(itsChildNodes[i]);
            aNode.SetParent(itsID);
        }
    }

    public Guid[] GetChildNodes()
    {
        return itsChildNodes;
    }
}
