/*
 * A layer node that owns the lines, images and meshes drawn into it, the materials it creates for
 * them, and an ordered list of add-point commands used to replay drawing point by point. AddLine
 * gives each new line its own depth slot and a line material, and SetNumberOfVisiblePoints turns a
 * global point count into per-line render counts. Depth combines the layer's own depth with the
 * recording node's depth, clamped to 0..1. The raster graphics pair and clone rigs are assigned
 * from outside. When raster graphics exist, CheckIfUseRasterGraphics switches them on only for
 * small layers, triggered by a settings event that is subscribed in the constructor and
 * unsubscribed in DestroyStuff.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
public class TTSceneGraphLayer : TTSceneGraphNode, TTIFlipable
{
    /// <summary>
    /// Every material this layer creates, including copies made later in AddLine; DestroyStuff
    /// destroys them all.
    /// </summary>
    private List<Material> itsListOfCreatedMaterials = new List<Material>();
    private Dictionary<Guid, TTSceneGraphLine> itsLines = new Dictionary<Guid, TTSceneGraphLine>();
    private List<TTSceneGraphImage> itsImages = new List<TTSceneGraphImage>();
    private Dictionary<Guid, TTSceneGraphMesh> itsMeshes = new Dictionary<Guid, TTSceneGraphMesh>();
    /// <summary>
    /// Add-point commands in the order they were added; SetNumberOfVisiblePoints replays a prefix
    /// of this list.
    /// </summary>
    private List<TTDrawCommandLineAddPoint> itsPointCommands = new List<TTDrawCommandLineAddPoint>();
    /// <summary>
    /// Set by the first non-eraser line or by any image; meshes do not set it.
    /// </summary>
    private bool itsHasContent;
    private bool itsHasEraser;
    /// <summary>
    /// Depth offset for the next added line: it starts at minus one line thickness and moves one
    /// thickness further negative per AddLine.
    /// </summary>
    private float itsLineDepth;
    private Material itsMaterialLine;
    private Material itsMaterialLineDesaturated;
    private Material itsMaterialEraser;
    private TTSceneGraphCloneRig itsCloneRig;
    private TTSceneGraphCloneRig itsCloneRigBaked;
    private TTRasterGraphics itsRasterGraphicsColorsReal;
    private TTRasterGraphics itsRasterGraphicsColorsGrayscale;
    private Transform itsBoundsCenter;
    /// <summary>
    /// Set after an eraser line so that the next content line gets fresh material copies.
    /// </summary>
    private bool itsLastLineWasEraser;
    /// <summary>
    /// Counter written into _MaterialName each time fresh line materials are made after an eraser.
    /// </summary>
    private int itsMaterialName;
    private int itsNumberOfVisiblePoints;

    public TTSceneGraphLayer(Guid theNodeID, bool theIsFavourite, bool theIsOpened, Transform theParent, Material theMaterialLine, Material theMaterialLineDesaturated, Material theMaterialEraser, TTSceneGraph theSceneGraph, TTUniverse theUniverse) :
        base(theNodeID, theIsFavourite, "layer", true, theSceneGraph, theUniverse)
    {
        itsIsImportantForDepth = true;
        // Copies keep per-layer changes, such as the locked color below, out of the materials
        // passed in.
        itsMaterialLine = new Material(theMaterialLine);
        itsListOfCreatedMaterials.Add(itsMaterialLine);
        itsMaterialLineDesaturated = new Material(theMaterialLineDesaturated);
        itsMaterialLineDesaturated.color = TTSceneGraphColorManager.itsColorLocked;
        itsListOfCreatedMaterials.Add(itsMaterialLineDesaturated);
        itsMaterialEraser = new Material(theMaterialEraser);
        itsListOfCreatedMaterials.Add(itsMaterialEraser);
        itsLineDepth = -1f * TTDataStoreNodeDepthManager.itsLineThickness;

        InitializeBoundsCenter();
        TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
    }

    // EVENT METHODS
    public override void OnTransformed()
    {

        base.OnTransformed();

        // Keeps the clone rig aligned with the layer after each transform change.
        TTSceneGraphCloneManager.AdaptRigTransformToLayerTransform(this);
    }

    // VIRTUAL FUNCTIONS
    /// <summary>
    /// Retrieves thickness of drawings in the layer.
    /// </summary>
    /// <returns> Thickness </returns>
    public override float GetThickness()
    {
        // With line thickness t and n lines added, itsLineDepth is -(n+1)t, so this returns
        // (n+1)t; for example t = 0.01 with 2 lines gives 0.03.
        return Mathf.Abs(itsLineDepth);
    }

    /// <summary>
    /// Ensures negative scale on Z axis.
    /// </summary> 
    public void EnsureNegativeZScale()
    {

        foreach (TTSceneGraphMesh theMesh in itsMeshes.Values)
        {
            theMesh.EnsureNegativeZScale();
        }

        foreach (TTSceneGraphLine theLine in itsLines.Values)
        {
            theLine.EnsureNegativeZScale();
        }

        foreach (TTSceneGraphImage theImage in itsImages)
        {
            theImage.EnsureNegativeZScale();
        }
    }

    /// <summary>
    /// Cleans up empty lines.
    /// </summary> 
    public void CleanupEmptyLines()
    {

        // Lines are collected first because destroying a line can remove it from itsLines through
        // HandleEventLineDestroy, which must not happen while the dictionary is being enumerated.
        List<TTSceneGraphLine> theLinesToCleanup = new List<TTSceneGraphLine>();
        foreach (TTSceneGraphLine theLine in itsLines.Values)
        {
            // Lines flagged as lines are removed at 0 or 1 rendered points; other entries are
            // removed only at 0 points.
            if (theLine.GetIsLine())
            {
                if (theLine.GetPointCountToRender() == 1)
                {
                    theLinesToCleanup.Add(theLine);
                }
                else if (theLine.GetPointCountToRender() == 0)
                {
                    theLinesToCleanup.Add(theLine);
                }
            }
            else
            {
                if (theLine.GetPointCountToRender() == 0)
                {
                    theLinesToCleanup.Add(theLine);
                }
            }
        }
        foreach (TTSceneGraphLine theLine in theLinesToCleanup)
        {
            theLine.Destroy();
        }
    }

    private void InitializeBoundsCenter()
    {
        // This child transform holds the bounds center. Being a child, it follows later layer
        // transforms until CalculateBounds moves it again.
        itsBoundsCenter = new GameObject("BoundsCenter").transform;
        itsBoundsCenter.SetParent(GetTransform());
		itsBoundsCenter.localPosition = Vector3.zero;
		itsBoundsCenter.localRotation = Quaternion.identity;
		itsBoundsCenter.localScale = Vector3.one;
    }

    public override Bounds? CalculateBounds()
    {
        Bounds? theBounds = base.CalculateBounds();

        if (theBounds != null)
        {
			itsBoundsCenter.position = ((Bounds)theBounds).center;
        }

        return theBounds;
    }

    private void HandleEventSettingsChanged(System.Object theObject, TTSetting theSetting)
    {
        if (theSetting == TTSetting.UseRasterGraphics)
        {
            CheckIfUseRasterGraphics();
        }
    }

    public void CheckIfUseRasterGraphics()
    {
        if (itsRasterGraphicsColorsReal != null)
        {
            // Value throws if the animation node reports no bounds, so this path needs a layer
            // with measurable content.
            Bounds theBounds = GetNodeAnimations().GetBounds().Value;
            float theMaxSize = theBounds.size.x;

            if (theBounds.size.y > theMaxSize) { theMaxSize = theBounds.size.y; }
            float theCameraPlaneHeight = itsUniverse.WorldSize.y;
            // Raster graphics turn on only when the setting is on and the larger bounds side is
            // under a quarter of the world height. With a height of 20 the limit is 5, so a 4x3
            // layer uses raster graphics and a 6x2 layer does not.
            bool theUseRasterGraphics = TTGlobals.GetSetting(TTSetting.UseRasterGraphics) && theMaxSize < theCameraPlaneHeight / 4f;

            // The grayscale pair is assumed to be set whenever the real-color one is, as
            // SetRasterGraphics assigns both.
            itsRasterGraphicsColorsReal.GetTransform().gameObject.SetActive(theUseRasterGraphics);
            itsRasterGraphicsColorsGrayscale.GetTransform().gameObject.SetActive(theUseRasterGraphics);

            if (itsCloneRigBaked != null)
            {
                itsCloneRigBaked.SetUseRasterGraphics(theUseRasterGraphics);
            }

            foreach (TTSceneGraphMesh theMesh in itsMeshes.Values)
            {
                theMesh.SetUseRasterGraphics(theUseRasterGraphics);
            }
        }
    }

    public override float GetDepth()
    {
        float theDepth = 0f;

        theDepth = GetRecordingDepth();

        // The recording depth can be unclamped when there is no recording node, so the clamp here
        // is needed.
        theDepth = Mathf.Clamp(theDepth, 0f, 1f);

        return theDepth;
    }

    public override float GetDepthModyfiedByAnimations()
    {
        float theDepth = 0f;
        TTSceneGraphAnimations theAnimations = GetNodeAnimations();

        // Animation depth is added only when animations exist. For example, a recording depth of
        // 0.9 plus an animation depth of 0.2 gives 1.1, which is clamped to 1.
        if (theAnimations.GetAnimations().Count != 0)
        {
            theDepth = GetRecordingDepth() + theAnimations.GetDepth();
        }
        else
        {
            theDepth = GetRecordingDepth();
        }

        theDepth = Mathf.Clamp(theDepth, 0f, 1f);

        return theDepth;
    }

    public override void SetDepth(float theDepth, bool theModifyRecordingNode = false)
    {
        if (theModifyRecordingNode)
        {
            // Stores the difference on the recording node so that itsDepth plus the recording
            // depth equals the target; with itsDepth 0.3 and a target of 0.5 the recording node
            // gets 0.2.
            GetNodeRecording().SetDepth(theDepth - itsDepth);
        }
        else
        {
            itsDepth = theDepth;
        }
    }

    private float GetRecordingDepth()
    {
        TTSceneGraphNode theRecording = GetNodeRecording();

        if (theRecording == null)
        {
            // Without a recording node the layer's own depth is returned unclamped.
            return itsDepth;
        }

        float theDepth = itsDepth + theRecording.GetDepth();
        theDepth = Mathf.Clamp(theDepth, 0f, 1f);

        return theDepth;
    }

    public override Vector3 GetBoundsCenter()
    {
		// Reads the child placed by CalculateBounds rather than recalculating bounds.
		return itsBoundsCenter.position;
    }

    public void SetRasterGraphics(TTRasterGraphics theRasterGraphicsColorsReal, TTRasterGraphics theRasterGraphicsColorsGrayscale)
    {
        // A null argument is logged but still assigned, and it disables every branch that checks
        // the real-color graphics.
        if (theRasterGraphicsColorsReal == null)
        {
            Debug.LogError("SetRasterGraphics is null!!");
        }
        // The previous pair is destroyed before being replaced; the layer owns whatever pair it
        // holds.
        if (itsRasterGraphicsColorsReal != null)
        {
            itsRasterGraphicsColorsReal.Destroy();
            itsRasterGraphicsColorsGrayscale.Destroy();
        }
        itsRasterGraphicsColorsReal = theRasterGraphicsColorsReal;
        itsRasterGraphicsColorsGrayscale = theRasterGraphicsColorsGrayscale;
    }

    public bool GetIsBaked()
    {
        // A layer counts as baked exactly when a baked clone rig has been assigned.
        if (itsCloneRigBaked != null)
        {
            return true;
        }

        return false;
    }

    public void SetCloneRig(TTSceneGraphCloneRig theCloneRig)
    {
        itsCloneRig = theCloneRig;
    }

    public void SetCloneRigBaked(TTSceneGraphCloneRig theCloneRig)
    {
        itsCloneRigBaked = theCloneRig;
    }

    public TTSceneGraphCloneRig GetCloneRig()
    {
        return itsCloneRig;
    }

    public TTSceneGraphCloneRig GetCloneRigBaked()
    {
        return itsCloneRigBaked;
    }

    public Material GetMaterialLine()
    {
        return itsMaterialLine;
    }

    public Material GetMaterialEraser()
    {
        return itsMaterialEraser;
    }

    public Dictionary<Guid, TTSceneGraphLine> GetLines()
    {
        // Returns the layer's own collection, so changes made by callers change the layer.
        return itsLines;
    }

    public List<TTSceneGraphImage> GetImages()
    {
        return itsImages;
    }

    public Dictionary<Guid, TTSceneGraphMesh> GetMeshes()
    {
        return itsMeshes;
    }

    public TTRasterGraphics GetRasterGraphicsColorsReal()
    {
        return itsRasterGraphicsColorsReal;
    }

    public TTRasterGraphics GetRasterGraphicsColorsGrayscale()
    {
        return itsRasterGraphicsColorsGrayscale;
    }

    public void SetUseRenderTextureAlphaBlending(bool theUse)
    {
        // The alpha-mask mode is applied to every child kind and to both raster graphics.
        foreach (TTSceneGraphLine theLine in itsLines.Values)
        {
            theLine.SetUseRenderTextureAlphaMask(theUse);
        }

        foreach (TTSceneGraphImage theImage in itsImages)
        {
            theImage.SetUseRenderTextureAlphaMask(theUse);
        }

        foreach (TTSceneGraphMesh theMesh in itsMeshes.Values)
        {
            theMesh.SetUseRenderTextureAlphaMask(theUse);
        }

        if (itsRasterGraphicsColorsReal != null)
        {
            itsRasterGraphicsColorsReal.SetUseRenderTextureAlphaMask(theUse);
            itsRasterGraphicsColorsGrayscale.SetUseRenderTextureAlphaMask(theUse);
        }
    }

    public override void SetForceAlphaToOne(bool theForceAlphaToOne)
    {
        base.SetForceAlphaToOne(theForceAlphaToOne);
        if (itsRasterGraphicsColorsReal != null)
        {
            itsRasterGraphicsColorsReal.SetForceAlphaToOne(theForceAlphaToOne);
            itsRasterGraphicsColorsGrayscale.SetForceAlphaToOne(theForceAlphaToOne);
        }
    }

    public void SetColor(Color theColor)
    {
        // Only images, meshes and raster graphics take the color; lines do not.
        foreach (TTSceneGraphImage theImage in itsImages)
        {
            theImage.SetMaterialColor(theColor);
        }

        foreach (TTSceneGraphMesh theMesh in itsMeshes.Values)
        {
            theMesh.SetMaterialColor(theColor);
        }

        if (itsRasterGraphicsColorsReal != null)
        {
            itsRasterGraphicsColorsReal.SetMaterialColor(theColor, false);
            itsRasterGraphicsColorsGrayscale.SetMaterialColor(theColor, true);

            // Raster renderers are shown only when a baked clone rig exists.
            if (itsCloneRigBaked != null)
            {
                itsRasterGraphicsColorsReal.SetMeshRendererEnabled(true);
                itsRasterGraphicsColorsGrayscale.SetMeshRendererEnabled(true);
            }
            else
            {
                itsRasterGraphicsColorsReal.SetMeshRendererEnabled(false);
                itsRasterGraphicsColorsGrayscale.SetMeshRendererEnabled(false);
            }
        }
    }

    // Inherited from TTSceneGraphNode:
    public override void SetScaleLocal(float theScale)
    {
        base.SetScaleLocal(theScale);
        // Scaling changes the bounds that CheckIfUseRasterGraphics compares against, so the
        // decision is rerun for layers with content.
        if (itsHasContent)
        {
            CheckIfUseRasterGraphics();
        }
    }

    public bool GetHasEraser()
    {
        return itsHasEraser;
    }

    public bool GetHasContent()
    {
        return itsHasContent;
    }

    private void CheckForEraser()
    {
        // The flag becomes true if any line is an eraser; with no lines, or no eraser, it ends
        // false.
        foreach (TTSceneGraphLine theLine in itsLines.Values)
        {
            if (theLine.GetIsEraser())
            {
                itsHasEraser = true;
                return;
            }
        }

        itsHasEraser = false;
    }

    public override void SetRenderLayer(int theRenderLayerOriginal, int theRenderLayerClones)
    {
        base.SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);

        if (itsCloneRigBaked != null)
        {
            // The baked rig takes the clone layer, while the raster graphics get both layers.
            itsCloneRigBaked.SetRenderLayer(theRenderLayerClones);
        }

        if (itsRasterGraphicsColorsReal != null)
        {
            itsRasterGraphicsColorsReal.SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);
            itsRasterGraphicsColorsGrayscale.SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);
        }
    }

    protected override void DestroyStuff()
    {
        // Unsubscribing stops the global settings event from calling into a destroyed layer.
        TTGlobals.EventSettingsChanged -= HandleEventSettingsChanged;
        foreach (Material theMaterial in itsListOfCreatedMaterials)
        {
            UnityEngine.Object.Destroy(theMaterial);
        }
        itsListOfCreatedMaterials.Clear();

        if (itsRasterGraphicsColorsReal != null)
        {
            itsRasterGraphicsColorsReal.Destroy();
            itsRasterGraphicsColorsGrayscale.Destroy();
        }

        if (itsCloneRig != null)
        {
            itsCloneRig.Destroy();
        }

        if (itsCloneRigBaked != null)
        {
            itsCloneRigBaked.Destroy();
        }
    }

    public void AddPoint(TTDrawCommandLineAddPoint theCommandAddPoint)
    {
        itsPointCommands.Add(theCommandAddPoint);
        // Adding a point makes all recorded points visible again.
        itsNumberOfVisiblePoints = itsPointCommands.Count;
    }
    public int GetVertexCount()
    {
        int theVertexCount = 0;

        foreach (TTSceneGraphLine theLine in itsLines.Values)
        {
            // Only lines count toward the total; images and meshes add nothing.
            theVertexCount += theLine.GetVertexCount();
        }

        return theVertexCount;
    }
    public int GetNumberOfVisiblePoints()
    {
        return itsNumberOfVisiblePoints;
    }

    public void SetNumberOfVisiblePoints(int thePointNumber)
    {
        // The count is clamped to 0..point count. Each line starts at zero, so a line with no
        // visible commands renders nothing; commands whose node ID is not a current line are
        // skipped. For example, commands A, A, B, A with a count of 3 give A 2 points and B 1
        // point.
        itsNumberOfVisiblePoints = Mathf.Clamp(thePointNumber, 0, itsPointCommands.Count);
        Dictionary<Guid, int> theNumberOfVisiblePointsInLines = new Dictionary<Guid, int>();

        foreach (TTSceneGraphLine theLine in itsLines.Values)
        {
            theNumberOfVisiblePointsInLines[theLine.GetID()] = 0;
        }

        for (int i = 0; i < itsNumberOfVisiblePoints; i++)
        {
            Guid theID = itsPointCommands[i].GetNodeID();
            if (theNumberOfVisiblePointsInLines.ContainsKey(theID))
            {
                theNumberOfVisiblePointsInLines[theID]++;
            }
        }

        foreach (TTSceneGraphLine theLine in itsLines.Values)
        {
            int theNumberOfVisiblePointsInLine = theNumberOfVisiblePointsInLines[theLine.GetID()];

            theLine.SetPointCountToRender(theNumberOfVisiblePointsInLine);
        }
    }

    public override void Flip(Vector3 theFlipPivot, Vector3 theFlipAxis, bool theModifyRecordingNode)
    {
        base.Flip(theFlipPivot, theFlipAxis, theModifyRecordingNode);
    }

    // Inherited from TTSceneGraphNode:
    public override Color GetGizmoColor()
    {
        return Color.green;
    }

    public override void DrawGizmos()
    {
        base.DrawGizmos();

		Gizmos.DrawWireCube(itsBoundsCenter.position, Vector3.one * 1.5f);
        Gizmos.DrawSphere(GetTransform().position, 1.0f);
    }

    public int GetPointCount()
    {
        return itsPointCommands.Count;
    }

    public List<TTDrawCommandLineAddPoint> GetPointCommands()
    {
        return itsPointCommands;
    }

    public bool GetIsFlipped()
    {
        // Uses the animation node's transform; without an animation node the layer counts as not
        // flipped.
        Transform theTransform = null;

        if (GetNodeAnimations() != null)
        {
            theTransform = GetNodeAnimations().GetTransform();
        }
        else
        {
            return false;
        }

        // A dot product of zero or less counts as flipped, the same rule the image nodes use.
        if (Vector3.Dot(Vector3.forward, theTransform.forward) > 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public void AddLine(TTSceneGraphLine theLine)
    {
        theLine.EventDestroy += HandleEventLineDestroy;
        // The line takes the current depth slot before the slot moves on, so later lines sit
        // progressively further along negative Z.
        theLine.SetPointDepth(itsLineDepth);
        itsLineDepth -= TTDataStoreNodeDepthManager.itsLineThickness;

        if (theLine.GetIsEraser())
        {
            itsLastLineWasEraser = true;
        }
        else
        {
            itsHasContent = true;
            // After an eraser, the next content line gets fresh copies of the current line and
            // eraser materials plus a new _MaterialName value, so it draws with a material
            // distinct from lines before the eraser. The copies are tracked for destruction.
            if (itsLastLineWasEraser)
            {
                itsMaterialLine = new Material(itsMaterialLine);
                itsListOfCreatedMaterials.Add(itsMaterialLine);
                itsMaterialEraser = new Material(itsMaterialEraser);
                itsListOfCreatedMaterials.Add(itsMaterialEraser);
                itsMaterialName++;
                itsMaterialLine.SetInt("_MaterialName", itsMaterialName);
            }
            // Eraser lines skip this branch and keep their own material.
            theLine.ReplaceInitialMaterial(itsMaterialLine);
            theLine.SetMaterialLineDesaturated(itsMaterialLineDesaturated);
            itsLastLineWasEraser = false;
        }

        if (itsLines.Count != 0)
        {
            foreach (TTSceneGraphLine theOtherLine in itsLines.Values)
            {
                // Existing lines are refinished before the new line joins itsLines, so the new
                // line itself is not refinished here.
                theOtherLine.Refinish();
            }
        }

        // Dictionary.Add throws on a duplicate line ID.
        itsLines.Add(theLine.GetID(), theLine);
        CheckForEraser();
        // Reapplies the layer alpha so the new line matches the alpha of the existing content.
        SetAlphaLocal(GetAlphaGlobal());
    }

    public void SetUseDesaturatedMaterial(bool theIsDesaturated)
    {
        foreach (TTSceneGraphLine theLine in itsLines.Values)
        {
            theLine.SetUseDesaturatedMaterial(theIsDesaturated);
        }
    }

    private void HandleEventLineDestroy(Guid theLineID)
    {
        // Removing an ID that is already gone does nothing.
        itsLines.Remove(theLineID);
    }

    // IMAGE SUPPORT
    public void AddImage(TTSceneGraphImage theImage)
    {
        itsHasContent = true;
        itsImages.Add(theImage);

        // Three copies of the image's transform are made, one for each clone index 0 to 2. They
        // are handed to the clone rig when one exists.
        for (int i = 0; i < 3; i++)
        {
            Transform theCurrentTransform = theImage.GetTransform();
            Transform theNewTransform = UnityEngine.Object.Instantiate<Transform>(theCurrentTransform);
            if (itsCloneRig != null)
            {
                itsCloneRig.AddClone(i, theNewTransform, true);
            }
            // Each copy takes the original's name instead of the name Instantiate gives it.
            theNewTransform.name = theImage.GetTransform().gameObject.name;
        }
    }

    // MESH SUPPORT

    public void AddMesh(TTSceneGraphMesh theMesh)
    {
        theMesh.EventDestroy += HandleEventMeshDestroy;
        // Dictionary.Add throws on a duplicate mesh ID; the destroy event removes the entry again.
        itsMeshes.Add(theMesh.GetID(), theMesh);     
    }

    public void HandleEventMeshDestroy(Guid theMeshID)
    {
        itsMeshes.Remove(theMeshID);
    }
}
