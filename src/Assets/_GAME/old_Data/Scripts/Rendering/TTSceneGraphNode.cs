/*
 * Base node of the rendering scene graph: each node owns a Unity GameObject, keeps its own child
 * list mirrored by the transform hierarchy, and passes alpha, animation speed, render layer and
 * transform changes down the tree recursively. A node's global alpha is its local alpha times its
 * parent's global alpha, and its total animation speed is its local speed times the parent's
 * total; both are recomputed when SetParent or SetIsRootNode change the parent. Child lists are
 * re-sorted by CompareDepth on many changes. Positions can be wrapped around the world edges, and
 * Destroy or DestroyTree call DestroyStuff first so subclasses release their objects.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TTSceneGraphNode
{
    private Guid itsID;
    private bool itsIsFavourite;
    private List<TTSceneGraphNode> itsChildNodes = new List<TTSceneGraphNode>();

    private TTSceneGraphNode itsParentNode;

    protected TTData itsData;
    private TTSceneGraphAnimations itsNodeAnimations;
    private TTSceneGraphRecording itsNodeRecording;
    protected TTUniverse itsUniverse;
    protected TTSceneGraph itsSceneGraph;
    private Transform itsTransform;
    private Transform itsTransformBoundingBoxCenter;

    /// <summary>
    /// Half the world size, read once in the constructor; RestrictObjectPosition wraps bounds
    /// centers that leave -half..+half.
    /// </summary>
    private float itsUniverseHalfWidth;
    private float itsUniverseHalfHeight;
    protected bool itsUseDonutMovement;

    protected bool itsForceAlphaToOne;

    public Action<TTSceneGraphNode, bool> EventChangeRootStatus;
    public Action<Guid> EventDestroy;
    protected float itsDepth;

    protected bool itsIsImportantForDepth;
    protected bool itsIsImportantForNodeSync;

    /// <summary>
    /// Total speed is itsAnimationSpeedTotalParent * itsAnimationSpeedLocal, e.g. a parent total of
    /// 2 and a local speed of 0.5 give 1.
    /// </summary>
    private float itsAnimationSpeedLocal = 1f;
    private float itsAnimationSpeedTotalParent = 1f;

    /// <summary>
    /// itsAlphaGlobal = itsAlphaLocal * itsAlphaGlobalOfParent, e.g. local 0.5 under a parent at
    /// 0.6 gives 0.3.
    /// </summary>
    protected float itsAlphaLocal = 1f;
    private float itsAlphaGlobalOfParent = 1f;
    private float itsAlphaGlobal = 1f;

    protected Vector3 itsPositionCache = Vector3.zero;
    private Vector3 itsVectorCache = new Vector3();
    private Vector3 itsScaleCache = Vector3.one;

    public TTSceneGraphNode(Guid theNodeID, bool theIsFavourite, string theName, bool theUseDonutMovement, TTSceneGraph theSceneGraph, TTUniverse theUniverse)
    {
        itsID = theNodeID;
        itsIsFavourite = theIsFavourite;
        // The GameObject name is the given name plus '_' and the first five characters of the ID's
        // string form.
        string aObjectName = theName + "_" + itsID.ToString().Substring(0, 5);
        itsTransform = new GameObject(aObjectName).transform;
        // The component stores the node's ID on its GameObject.
        TTSceneGraphNodeComponent aNodeComponent = itsTransform.gameObject.AddComponent<TTSceneGraphNodeComponent>();
        aNodeComponent.SetID(itsID);


        itsData = DORRATECAccessor.GetObject<TTData>();

        itsUniverse = theUniverse;
        itsUniverseHalfWidth = itsUniverse.WorldSize.x / 2f;
        itsUniverseHalfHeight = itsUniverse.WorldSize.y / 2f;
        itsUseDonutMovement = theUseDonutMovement;
        itsSceneGraph = theSceneGraph;
    }

    public virtual float GetThickness()
    {
        return TTDataStoreNodeDepthManager.itsLineThickness;
    }

    public bool GetIsImportantForDepth()
    {
        return itsIsImportantForDepth;
    }

    public bool GetIsImportantForNodeSync()
    {
        return itsIsImportantForNodeSync;
    }

    public bool GetIsFavourite()
    {
        return itsIsFavourite;
    }

    public void SetIsFavourite(bool theIsFavourite)
    {
        itsIsFavourite = theIsFavourite;
    }

    public void SetName(string theName)
    {
        itsTransform.gameObject.name = theName;
    }

    public string GetName()
    {
        return itsTransform.gameObject.name;
    }

    public virtual void SetRenderLayer(int theRenderLayerOriginal, int theRenderLayerClones)
    {
        // Base nodes have no layer of their own and only pass the layers on to every child.
        foreach (TTSceneGraphNode aChild in GetChildNodes())
        {
            aChild.SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);
        }
    }

    public virtual void SetForceAlphaToOne(bool theForceAlphaToOne)
    {
        // The stored flag is copied down to every descendant.
        itsForceAlphaToOne = theForceAlphaToOne;

        foreach (TTSceneGraphNode aChild in GetChildNodes())
        {
            aChild.SetForceAlphaToOne(itsForceAlphaToOne);
        }
    }

    public virtual Color GetGizmoColor()
    {
        return Color.gray;
    }

    public virtual void DrawGizmos()
    {
        // The base version only sets the gizmo color; subclasses draw.
        Gizmos.color = GetGizmoColor();
    }

    public void SetChildNodes(List<TTSceneGraphNode> theChildNodes)
    {
        // Existing children stay; each listed node is reparented through SetParent, which appends
        // it to this node's list. Null does nothing.
        if (theChildNodes != null)
        {
            foreach (TTSceneGraphNode aTTSceneGraphNode in theChildNodes)
            {
                aTTSceneGraphNode.SetParent(this);
            }
        }
    }

    public List<TTSceneGraphNode> GetChildNodes()
    {
        return itsChildNodes;
    }

    public static void SortChildrenByDepth(TTSceneGraphNode theParent)
    {
        List<TTSceneGraphNode> aChildren = theParent.GetChildNodes();
        // Sorts ascending by GetDepth at every level of the subtree, depth first.
        aChildren.Sort(CompareDepth);
        foreach (TTSceneGraphNode aChild in aChildren)
        {
            SortChildrenByDepth(aChild);
        }
    }

    public virtual void SetParent(TTSceneGraphNode theParentNode)
    {
        // Leave the old parent first so the node is never in two child lists.
        if (itsParentNode != null)
        {
            itsParentNode.GetChildNodes().Remove(this);
            if (itsIsImportantForDepth)
            {
                itsParentNode.GetChildNodes().Sort(CompareDepth);
            }
        }

        itsParentNode = theParentNode;

        if (itsParentNode == null)
        {
            Debug.LogError("Parent is null: " + GetID());
        }

        List<TTSceneGraphNode> aChildNodes = itsParentNode.GetChildNodes();
        aChildNodes.Add(this);
        if (itsIsImportantForDepth)
        {
            aChildNodes.Sort(CompareDepth);
        }
        // Transform.parent keeps the world position, so local values change to match the new
        // parent.
        itsTransform.parent = itsParentNode.GetTransform();

        // Inherit the new parent's global alpha and total speed; both calls push the new values
        // through this node's subtree.
        SetAlphaGlobalOfParent(itsParentNode.GetAlphaGlobal());
        AdaptAlphaChildren();
        SetAnimationSpeedTotalParent(itsParentNode.GetAnimationSpeedTotal());

        if (EventChangeRootStatus != null)
        {
            // false tells listeners the node is no longer a root.
            EventChangeRootStatus(this, false);
        }
    }

    public virtual void SetIsRootNode(Transform theParentTransform, TTSceneGraphNode theOriginalParent)
    {
        // get animation speed of parent
        float anAnimationSpeed = 1f;
        // When detached from a parent, the local speed of the TTSceneGraphEmpty that
        // GetFirstParentOfType returns for that parent is folded into this node's local speed
        // below.
        if (theOriginalParent != null)
        {
            TTSceneGraphNode aSceneGraphNodeEmpty = itsSceneGraph.GetFirstParentOfType<TTSceneGraphEmpty>(theOriginalParent.GetID());
            if (aSceneGraphNodeEmpty != null)
            {
                anAnimationSpeed = aSceneGraphNodeEmpty.GetAnimationSpeedLocal();
            }

            theOriginalParent.GetChildNodes().Remove(this);
            theOriginalParent.GetChildNodes().Sort(CompareDepth);
        }

        // A root has no parent node; its transform hangs under theParentTransform, and the alpha
        // and speed it inherits reset to 1.
        itsParentNode = null;

        itsTransform.parent = theParentTransform;
        SetAlphaGlobalOfParent(1f);
        AdaptAlphaChildren();
        SetAnimationSpeedTotalParent(1f);

        // Example: an empty with local speed 2 and this node's local speed 1.5 give a new local
        // speed of 3; with the parent total reset to 1, the total is 3.
        float anAnimationSpeedLocal = GetAnimationSpeedLocal();
        float anAnimationSpeedNew = anAnimationSpeed * anAnimationSpeedLocal;
        SetAnimationSpeedLocal(anAnimationSpeedNew);

        if (EventChangeRootStatus != null)
        {
            EventChangeRootStatus(this, true);
        }

    }

    public bool GetIsRootNode()
    {
        return (itsParentNode == null);
    }

    public TTSceneGraphNode GetParent()
    {
        return itsParentNode;
    }

    public TTSceneGraphAnimations GetNodeAnimations()
    {
        return itsNodeAnimations;
    }

    public void SetNodeAnimations(TTSceneGraphAnimations theAnimations)
    {
        itsNodeAnimations = theAnimations;
    }

    public TTSceneGraphRecording GetNodeRecording()
    {
        return itsNodeRecording;
    }

    public void SetNodeRecording(TTSceneGraphRecording theNodeRecording)
    {
        itsNodeRecording = theNodeRecording;
    }

    public Guid GetID()
    {
        return itsID;
    }

    public Transform GetTransform()
    {
        return itsTransform;
    }

    /// <summary>
    /// World z of the transform, which can differ from itsDepth, the value that child sorting uses.
    /// </summary>
    public float GetDepthWorld()
    {
        return itsTransform.position.z;
    }

    public virtual void SetDepthWorld(float theDepth)
    {
        Vector3 aNewPosition = itsTransform.position;
        aNewPosition.z = theDepth;
        itsTransform.position = aNewPosition;
    }

    public virtual float GetDepth()
    {
        return itsDepth;
    }

    public virtual float GetDepthModyfiedByAnimations()
    {
        return itsDepth;
    }

    public virtual void SetDepth(float theDepth, bool theModifyRecordingNode = false)
    {
        // Only stores the value; the base class writes nothing to the transform here.
        itsDepth = theDepth;
    }

    public virtual void RecalculateWorldDepth(List<TTSceneGraphNode> theSceneGraphNodesSortedByDepth)
    {
        List<TTSceneGraphNode> aChildren = GetChildNodes();
        foreach (TTSceneGraphNode aChild in aChildren)
        {
            aChild.RecalculateWorldDepth(theSceneGraphNodesSortedByDepth);
        }
    }

    public float GetDepthLocal()
    {
        return itsTransform.localPosition.z;
    }

    public static int CompareDeptWorld(TTSceneGraphNode theNode1, TTSceneGraphNode theNode2)
    {
        // Descending by world z: the node with the larger z sorts first.
        return theNode2.GetDepthWorld().CompareTo(theNode1.GetDepthWorld());
    }

    public static int CompareDepth(TTSceneGraphNode theNode1, TTSceneGraphNode theNode2)
    {
        // Ascending by GetDepth; used for all child list sorting in this class.
        return theNode1.GetDepth().CompareTo(theNode2.GetDepth());
    }

    public static int CompareDepthModyfiedByAnimations(TTSceneGraphNode theNode1, TTSceneGraphNode theNode2)
    {
        // Descending, like CompareDeptWorld.
        return theNode2.GetDepthModyfiedByAnimations().CompareTo(theNode1.GetDepthModyfiedByAnimations());
    }

    public virtual void SetTransformGlobal(Vector2 thePosition, Quaternion theRotation, float theScale, bool theModifyRecordingNode = false)
    {
        // With the flag set, the values go to the recording node and this node's own transform is
        // left untouched.
        if (theModifyRecordingNode)
        {
            TTSceneGraphNode aRecordingNode = GetNodeRecording();
            aRecordingNode.SetPositionGlobal(thePosition);
            aRecordingNode.SetScaleLocal(theScale);
            aRecordingNode.SetRotationGlobal(theRotation);
        }
        else
        {
            SetPositionGlobal(thePosition);
            SetScaleLocal(theScale);
            SetRotationGlobal(theRotation);
        }
    }

    public virtual void SetPositionGlobal(Vector2 thePosition)
    {
        // Preserve depth
        float aDepth = itsTransform.position.z;

        itsPositionCache.x = thePosition.x;
        itsPositionCache.y = thePosition.y;
        itsPositionCache.z = aDepth;
        itsTransform.position = itsPositionCache;

        // Wraps the node across the world edges by adding the offset from RestrictObjectPosition;
        // base GetBoundsCenter returns zero, so the offset is zero unless a subclass reports a
        // center. Locked nodes are not wrapped.
        if (itsUseDonutMovement && !itsSceneGraph.GetNodeIsLocked(this))
        {
            Vector3 aNewPosition = RestrictObjectPosition(GetBoundsCenter());
            itsTransform.position += aNewPosition;
        }

        OnTransformed();
    }

    public void CopyValuesFromNode(TTSceneGraphNode theNode)
    {
        // Global scale and alpha of the source become this node's local values, so the copy
        // matches exactly only when this node's parent contributes scale 1 and alpha 1.
        Vector2 aPosition = theNode.GetPositionGlobal();
        Quaternion aRotation = theNode.GetRotationGlobal();
        float aScale = theNode.GetScaleGlobal();
        float anAlpha = theNode.GetAlphaGlobal();

        SetPositionGlobal(aPosition);
        SetRotationGlobal(aRotation);
        SetScaleLocal(aScale);
        SetAlphaLocal(anAlpha);
    }

    public virtual Vector2 GetPositionGlobal()
    {
        return itsTransform.position;
    }

    /// <summary>
    /// Keeps the old local z, so only x and y change; theUseRestriction false skips the edge
    /// wrapping.
    /// </summary>
    public virtual void SetPositionLocal(Vector2 thePosition, bool theUseRestriction = true)
    {
        Vector3 aOldLocalPosition = itsTransform.localPosition;
        itsVectorCache.x = thePosition.x;
        itsVectorCache.y = thePosition.y;
        itsVectorCache.z = aOldLocalPosition.z;
        itsTransform.localPosition = itsVectorCache;

        if (itsUseDonutMovement && theUseRestriction && !itsSceneGraph.GetNodeIsLocked(this))
        {
            Vector3 aNewPosition = RestrictObjectPosition(GetBoundsCenter());
            itsTransform.position += aNewPosition;
        }

        OnTransformed();
    }

    public Vector2 GetPositionLocal()
    {
        return itsTransform.localPosition;
    }

    protected virtual Vector3 RestrictObjectPosition(Vector3 theBoundingBoxCenter)
    {
        // Returns the offset that moves the center back into -half..+half on each axis. Example
        // with half width 50: x = 70 gives 70 % 50 = 20, then -50 + 20 = -30, so the offset is -30
        // - 70 = -100, one world width; x = -70 gives 50 - 20 = 30 and an offset of +100; x = 10
        // stays, offset 0. Z is never changed.
        float aZeroValueX = theBoundingBoxCenter.x;

        float aDistanceX = Mathf.Abs(theBoundingBoxCenter.x);
        aDistanceX %= itsUniverseHalfWidth;

        if (theBoundingBoxCenter.x < -itsUniverseHalfWidth)
        {
            aDistanceX = itsUniverseHalfWidth - aDistanceX;
            aZeroValueX = aDistanceX;
        }
        else if (theBoundingBoxCenter.x > itsUniverseHalfWidth)
        {
            aDistanceX = -itsUniverseHalfWidth + aDistanceX;
            aZeroValueX = aDistanceX;
        }

        float aZeroValueY = theBoundingBoxCenter.y;

        float aDistanceY = Mathf.Abs(theBoundingBoxCenter.y);
        aDistanceY %= itsUniverseHalfHeight;

        if (theBoundingBoxCenter.y < -itsUniverseHalfHeight)
        {
            aDistanceY = itsUniverseHalfHeight - aDistanceY;
            aZeroValueY = aDistanceY;
        }
        else if (theBoundingBoxCenter.y > itsUniverseHalfHeight)
        {
            aDistanceY = -itsUniverseHalfHeight + aDistanceY;
            aZeroValueY = aDistanceY;
        }

        Vector3 aNewCenter = new Vector3(aZeroValueX, aZeroValueY, theBoundingBoxCenter.z);
        Vector3 aDistanceBBoxCenterToNewCenter = aNewCenter - theBoundingBoxCenter;

        return aDistanceBBoxCenterToNewCenter;
    }

    public virtual void SetScaleLocal(float theScale)
    {
        // Negative scales are made positive, so mirroring goes through rotation (see Flip); z
        // scale is always 1.
        float anAbsoluteScale = Mathf.Abs(theScale);
        itsScaleCache.x = anAbsoluteScale;
        itsScaleCache.y = anAbsoluteScale;
        itsScaleCache.z = 1f;
        itsTransform.localScale = itsScaleCache;
    }

    public virtual float GetScaleLocal()
    {
        return Mathf.Abs(itsTransform.localScale.x);
    }

    public float GetScaleGlobal()
    {
        // Reads lossyScale.x only; SetScaleLocal keeps x and y equal.
        return itsTransform.lossyScale.x;
    }

    public virtual void SetRotationLocal(Quaternion theRotation)
    {
        itsTransform.localRotation = theRotation;
        EnsureCorrectEulerAngles();
    }

    private void EnsureCorrectEulerAngles()
    {
        // Constrains rotation to a flat 2D form: x euler becomes 0, y snaps to 0 or 180 and z is
        // kept. Example: y = 170 gives 180 - 170 = 10 < 90, so 180; y = 30 gives 150, so 0.
        Vector3 anEulerAngles1 = itsTransform.localEulerAngles;

        float anEuler1 = 0f;
        float anEuler2 = Mathf.Abs(anEulerAngles1.y);
        float anEuler3 = anEulerAngles1.z;

        if (180f - anEuler2 < 90f)
        {
            anEuler2 = 180f;
        }
        else
        {
            anEuler2 = 0f;
        }

        itsVectorCache.x = anEuler1;
        itsVectorCache.y = anEuler2;
        itsVectorCache.z = anEuler3;
        itsTransform.localEulerAngles = itsVectorCache;
    }

    public Quaternion GetRotationLocal()
    {
        return itsTransform.localRotation;
    }

    public virtual void Flip(Vector3 theFlipPivot, Vector3 theFlipAxis, bool theModifyRecordingNode)
    {
        TTSceneGraphNode aNode = this;
        if (theModifyRecordingNode)
        {
            aNode = GetNodeRecording();
        }

        // Turning 180 degrees about the axis mirrors the node in place; the position is then
        // mirrored around the pivot.
        aNode.GetTransform().Rotate(theFlipAxis, 180f, Space.World);
        Vector3 aPosition = aNode.GetPositionGlobal();
        
        Vector3 p = aPosition - theFlipPivot;
        // Vector3.Reflect(-p, axis) mirrors the offset across the axis line. Example: pivot at the
        // origin, axis (0,1,0), position (3,2): -p = (-3,-2) is reflected to (-3,2), the mirror
        // image across the vertical axis.
        Vector3 rP = Vector3.Reflect(-p, theFlipAxis);
        Vector3 rPositionNew = theFlipPivot + rP;

        aNode.SetPositionGlobal(rPositionNew);
    }

    public virtual void SetRotationGlobal(Quaternion theRotation)
    {
        itsTransform.rotation = theRotation;
        EnsureCorrectEulerAngles();
    }

    public Quaternion GetRotationGlobal()
    {
        return itsTransform.rotation;
    }

    public void SetTransformToIdentity()
    {
        if (itsTransform == null)
        {
            Debug.Log("transform null for node: " + GetID() + "/" + GetType());
        }
        itsTransform.localPosition = Vector3.zero;
        SetDepth(0f);
        SetRotationLocal(Quaternion.identity);
        SetScaleLocal(1f);
    }

    public virtual void SetAlphaLocal(float theAlpha)
    {
        itsAlphaLocal = theAlpha;
        // Recomputes global alpha and pushes it through the whole subtree.
        itsAlphaGlobal = itsAlphaLocal * itsAlphaGlobalOfParent;
        AdaptAlphaChildren();
    }

    public float GetAlphaLocal()
    {
        return itsAlphaLocal;
    }

    public virtual void SetAlphaGlobalOfParent(float theAlpha)
    {
        // Does not recurse; AdaptAlphaChildren pairs it with a recursive call.
        itsAlphaGlobalOfParent = theAlpha;
        itsAlphaGlobal = itsAlphaLocal * itsAlphaGlobalOfParent;
    }

    public float GetAlphaTotalParent()
    {
        return itsAlphaGlobalOfParent;
    }

    public void AdaptAlphaChildren()
    {
        foreach (TTSceneGraphNode aNode in itsChildNodes)
        {
            // Passes GetAlphaGlobal, so a node forced to alpha one hands 1 to its children even if
            // its own stored alpha is lower.
            aNode.SetAlphaGlobalOfParent(GetAlphaGlobal());
            aNode.AdaptAlphaChildren();
        }
    }

    public virtual void OnTransformed()
    {
        // Notifies the whole subtree after a position change; subclasses override this to react.
        foreach (TTSceneGraphNode aChildNode in itsChildNodes)
        {
            aChildNode.OnTransformed();
        }
    }

    public Color GetAlphaDependentColor(Color theOriginalColor)
    {
        Color aColor = theOriginalColor;
        if (itsForceAlphaToOne)
        {
            aColor.a = 1f;
        }
        else
        {
            // Below global alpha 0.2 the color turns magenta unless it is the selected or active
            // color, and alpha is clamped to 0.2..1 so nodes never fully vanish. Example: global
            // alpha 0.1 gives magenta at alpha 0.2; 0.5 keeps the color at alpha 0.5.
            if (itsAlphaGlobal < 0.2f)
            {
                if (theOriginalColor != TTSceneGraphColorManager.itsColorSelected
                    && theOriginalColor != TTSceneGraphColorManager.itsColorActive)
                {
                    aColor = Color.magenta;
                }
            }

            aColor.a = Mathf.Clamp(itsAlphaGlobal, 0.2f, 1f);
        }

        return aColor;
    }

    public float GetAlphaGlobal()
    {
        if (itsForceAlphaToOne)
        {
            return 1f;
        }

        return itsAlphaGlobal;
    }

    public virtual void SetAnimationSpeedLocal(float theAnimationSpeed)
    {
        itsAnimationSpeedLocal = theAnimationSpeed;
        AdaptAnimationSpeedChildren();
    }

    public float GetAnimationSpeedLocal()
    {
        return itsAnimationSpeedLocal;
    }

    public virtual void SetAnimationSpeedTotalParent(float theSpeed)
    {
        itsAnimationSpeedTotalParent = theSpeed;
        AdaptAnimationSpeedChildren();
    }

    public float GetAnimationSpeedTotalParent()
    {
        return itsAnimationSpeedTotalParent;
    }

    private void AdaptAnimationSpeedChildren()
    {
        // Each child's SetAnimationSpeedTotalParent calls this again, so the new total reaches
        // every descendant.
        float aTotalAnimationSpeed = GetAnimationSpeedTotal();
        foreach (TTSceneGraphNode aNode in GetChildNodes())
        {
            aNode.SetAnimationSpeedTotalParent(aTotalAnimationSpeed);
        }
    }

    public float GetAnimationSpeedTotal()
    {
        return itsAnimationSpeedTotalParent * itsAnimationSpeedLocal;
    }

    public virtual Bounds? CalculateBounds()
    {
        // Union of all children's bounds; null when no child reports bounds. The box starts at
        // zero size on the first child's center, which the first Encapsulate then includes.
        Bounds? aPossibleBounds = null;

        List<TTSceneGraphNode> aChildNodes = GetChildNodes();

        if (aChildNodes.Count != 0)
        {
            for (int a = 0; a < aChildNodes.Count; a++)
            {
                Bounds? aCurrentBounds = aChildNodes[a].CalculateBounds();

                if (aCurrentBounds.HasValue)
                {
                    if (!aPossibleBounds.HasValue)
                    {
                        aPossibleBounds = new Bounds(aCurrentBounds.Value.center, Vector3.zero);
                    }

                    Bounds aBounds = (Bounds)aPossibleBounds;
                    aBounds.Encapsulate(aCurrentBounds.Value);
                    aPossibleBounds = aBounds;
                }
            }
        }

        return aPossibleBounds;
    }

    public virtual Bounds? GetBounds()
    {
        // Same merge as CalculateBounds, but over the children's GetBounds.
        Bounds? aPossibleBounds = null;

        List<TTSceneGraphNode> aChildNodes = GetChildNodes();

        if (aChildNodes.Count != 0)
        {
            for (int a = 0; a < aChildNodes.Count; a++)
            {
                Bounds? aCurrentBounds = aChildNodes[a].GetBounds();

                if (aCurrentBounds.HasValue)
                {
                    if (aPossibleBounds.HasValue == false)
                    {
                        aPossibleBounds = new Bounds(aCurrentBounds.Value.center, Vector3.zero);
                    }

                    Bounds aBounds = (Bounds)aPossibleBounds;
                    aBounds.Encapsulate(aCurrentBounds.Value);
                    aPossibleBounds = aBounds;
                }
            }
        }

        return aPossibleBounds;
    }

    public virtual Vector3 GetBoundsCenter()
    {
        return Vector3.zero;
    }

    public virtual void Destroy()
    {
        // DestroyStuff runs before the node leaves its parent and before its children are
        // destroyed.
        DestroyStuff();

        TTSceneGraphNode aParent = GetParent();
        if (aParent != null)
        {
            aParent.GetChildNodes().Remove(this);
            aParent.GetChildNodes().Sort(CompareDepth);
        }

        // Copy the list, because each child's Destroy removes that child from this node's list
        // during the loop.
        List<TTSceneGraphNode> aChildren = new List<TTSceneGraphNode>(GetChildNodes());
        foreach (TTSceneGraphNode aChild in aChildren)
        {
            aChild.Destroy();
        }

        if (itsTransform != null)
        {
            GameObject.Destroy(itsTransform.gameObject);
        }

        if (EventDestroy != null)
        {
            EventDestroy(GetID());
        }
    }

    public virtual void DestroyTree()
    {
        DestroyStuff();

        // Unlike Destroy, children do not leave this list one by one and this node stays in its
        // parent's list; the list is cleared after the loop.
        List<TTSceneGraphNode> aChildren = GetChildNodes();
        foreach (TTSceneGraphNode aChild in aChildren)
        {
            aChild.DestroyTree();
        }
        aChildren.Clear();

        if (itsTransform != null)
        {
            GameObject.Destroy(itsTransform.gameObject);
        }

        if (EventDestroy != null)
        {
            EventDestroy(GetID());
        }
    }

    /// <summary>
    /// Hook for subclasses to release their own Unity objects; empty here.
    /// </summary>
    protected virtual void DestroyStuff()
    {
    }
}
