/*
 * Turns a stream of drawn points into a stroke mesh for a scene-graph layer. AddPoint stores each
 * raw point, stacks it in depth and, while drawing, adds Catmull-Rom samples to a second list
 * whose edge vertices are computed one point at a time and handed to TTLineMeshHandler. Finish
 * throws that live list away and rebuilds it from all raw points before the final mesh is made.
 * The layer's clone rig, materials, shaders, flip state and render-queue settings are passed on to
 * the same mesh handler, which renders the original and three clone transforms.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using System.Linq;

public class TTSceneGraphLine : TTSceneGraphNode, TTIFlipable
{
    /// <summary>
    /// Owning layer; supplies the clone rig in the constructor and recomputes its bounds when the
    /// line is finished.
    /// </summary>
    private TTSceneGraphLayer      itsLayer               = null;
    /// <summary>
    /// Builds and owns the meshes for this line and its clones; most rendering calls are forwarded
    /// here.
    /// </summary>
    private TTLineMeshHandler      itsMeshHandler         = null;
    private Material               itsMaterial            = null;
    /// <summary>
    /// Optional second material; set only through SetMaterialLineDesaturated and kept on the same
    /// render queue as the main material.
    /// </summary>
    private Material               itsMaterialDesaturated = null;
    private bool itsIsEraser = false;// we are an eraser
    /// <summary>
    /// Flip state last applied to the transform scale, so EnsureNegativeZScale only writes the
    /// scale when the state changes.
    /// </summary>
    private bool itsIsFlipped = false;
    /// <summary>
    /// Shaders swapped into the material by SetUseRenderTextureAlphaMask; the second one is used
    /// when the alpha mask is on.
    /// </summary>
    private Shader itsShaderMaterialLine = null;
    private Shader itsShaderMaterialAlphaMask = null;
    /// <summary>
    /// The three clone transforms created in the constructor; set to null once DestroyStuff has
    /// destroyed their GameObjects.
    /// </summary>
    private Transform[] itsClones           = null;

    ///////////////////////////////////////////////////////////////////////////

    // points for mesh computation
    private const int      DisplayAllPoints            = -1;
    /// <summary>
    /// Minimum raw or interpolated point count at which the stroke is treated as a line instead of
    /// a single dot.
    /// </summary>
    private int            itsNumberOfPointsToBeALine  = 2;
    /// <summary>
    /// Raw points exactly as added, with depth and velocity alpha already applied; Finish rebuilds
    /// the rendered list from these.
    /// </summary>
    private List<TTLinePoint> itsPoints          = new List<TTLinePoint>();
    /// <summary>
    /// Points actually meshed: raw points plus Catmull-Rom samples, each carrying its two edge
    /// vertices.
    /// </summary>
    private List<TTLinePoint> itsPointsInterpolated = new List<TTLinePoint>();
    /// <summary>
    /// Count passed to the mesh handler to reveal only part of the stroke; DisplayAllPoints (-1)
    /// shows all of it.
    /// </summary>
    private int            itsNumberOfPointsToRender   = DisplayAllPoints;

    // points for debugging
    private Vector3 itsInterpolatedPoint;

    // filter alpha depending on velocity
    private DoubleExponentialFilterFloat itsFilterAlpha = new DoubleExponentialFilterFloat(0.2f);


    ///////////////////////////////////////////////////////////////////////////
    // API
    public TTSceneGraphLine(TTSceneGraphLayer theLayer,
                            Guid              theID, 
                            Material          theMaterial, 
                            Vector3           theNormal,
                            int               theRenderLayer,
                            bool              theHasStartEnding,
                            bool              theIsEraser,
                            TTSceneGraph      theSceneGraph, 
                            TTUniverse        theUniverse,
                            Shader            theShaderMaterialLine,
                            Shader            theShaderMaterialAlphaMask) 
        : base(theID, false, "line", false, theSceneGraph, theUniverse)
    {
        // Kept so the material's shader can be switched later without losing the render queue.
        itsShaderMaterialLine      = theShaderMaterialLine;
        itsShaderMaterialAlphaMask = theShaderMaterialAlphaMask;

        if (theIsEraser)
        {
            // Erasers get a distinct GameObject name; the clone objects below are named "line_"
            // plus the ID in both cases.
            GetTransform().gameObject.name = "eraser_" + theID;
        }

        itsLayer    = theLayer;
        itsIsEraser = theIsEraser;
        itsMaterial = theMaterial;

        // prepare clone hierarchies
        itsClones      = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            var cloneName   = "line_" + theID;
            var cloneObject = new GameObject(cloneName);
            // The rig may be null, in which case the clones are created but not registered
            // anywhere.
            var cloneRig    = itsLayer.GetCloneRig();

            if (cloneRig != null)
            {
                cloneRig.AddClone(i, cloneObject.transform, false);
            }

            // store clone for debugging purposes
            itsClones[i] = cloneObject.transform;
        }

        // The mesh handler receives the original transform and all three clones so that every mesh
        // operation reaches all four.
        itsMeshHandler = new TTLineMeshHandler(itsMaterial, GetTransform(), itsClones, theRenderLayer, theHasStartEnding);
    }

    public int GetVertexCount()
    {
        return itsMeshHandler.GetVertexCount();
    }

    public bool GetIsFlipped()
    {
        // The line counts as flipped when its world forward axis points away from world +Z, so a
        // rotation on any parent affects the result.
        var transform = GetTransform();
        // this is quite hacky...
        // ...better would be to flip ALL parent layers...
        if (Vector3.Dot (Vector3.forward, transform.forward) > 0)
        {
            return false;    
        }
        return true;

    }

    public void EnsureNegativeZScale()
    {
        // Writes the scale only on a change of state; a flipped line gets local z scale -1 and an
        // unflipped one gets 1.
        bool isFlipped = GetIsFlipped();
        if (isFlipped != itsIsFlipped)
        {
            float scaleZ = 1f;
            if (isFlipped)
            {
                scaleZ = -1f;
            }

            var scale = GetTransform().localScale;
            scale.z = scaleZ;
            GetTransform().localScale = scale;

            itsIsFlipped = isFlipped;
        }
    }

    public void UpdateFlipState()
    {
        // Syncs the cached state without touching the scale, so a later EnsureNegativeZScale
        // writes nothing until the orientation changes again.
        itsIsFlipped = GetIsFlipped();
    }

    public Material GetMaterial()
    {
        return itsMaterial;
    }

    public bool GetIsEraser()
    {
        return itsIsEraser;
    }

    public void SetPointDepth(float theDepth)
    {
        // Sets the depth given to the next added point; AddPoint lowers it again after each point
        // of a non-eraser line.
        itsDepth = theDepth;
    }

    public override void SetRenderLayer(int theRenderLayerOriginal, int theRenderLayerClones)
    {
        base.SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);

        // Clone render layers go to the mesh handler as well, because the clone meshes are built
        // there.
        itsMeshHandler.SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);
    }

    public void SetRenderQueue(int theRenderQueue)
    {
        // A missing material is only logged; the desaturated material keeps its previous queue in
        // that case.
        if (itsMaterial == null)
        {
            Debug.LogError("Material is null on line: " + GetID());
        }
        else
        {
            itsMaterial.renderQueue = theRenderQueue;
            if (itsMaterialDesaturated != null)
            {
                itsMaterialDesaturated.renderQueue = theRenderQueue;
            }
        }
    }

    public void AddPoint(Vector3 thePoint, Color theColor, float theThickness, float theTimeStamp, bool theSimpleMode = false, bool theLoadingMode = false)
    {
        // ensure depth in all points
        var point = thePoint;
        // Every raw point takes the current depth. Non-eraser lines then step the depth by the
        // point thickness, so later points sit at a different z than earlier ones.
        point.z = itsDepth;
        // ordner depth for next point
        if (!GetIsEraser())
        {
            itsDepth -= TTDataStoreNodeDepthManager.itsPointThickness;
        }

        // hsl color
        var color = DORRATECUtility.HSL_to_RGB(theColor);

        // adapt color by velocity
        if (itsPoints.Count > 3 && theSimpleMode)
        {
            // Alpha is damped from the speed between the two newest stored points (the new one is
            // not yet in the list). This happens only in simple mode and once more than three
            // points exist, and the filter smooths the values over successive calls.
            float velocity = AdaptColorByVelocity(itsPoints[itsPoints.Count - 2], itsPoints[itsPoints.Count - 1]);
            itsFilterAlpha.observe(velocity);
            color.a *= itsFilterAlpha.predict(0);
        }

        // create point
        var linePoint = new TTLinePoint(point, color, theThickness, theTimeStamp, false);
        itsPoints.Add(linePoint);
        var numberOfPoints = itsPoints.Count;
        // Equality means the handler is told only once, at exactly the second point.
        if (numberOfPoints == itsNumberOfPointsToBeALine)
        {
            itsMeshHandler.SetIsLine(true, theLoadingMode);
        }
        // while loading, avoid rebuild mesh in every point
        if (!theLoadingMode)
        {
            // add right turn when we have first point
            if (numberOfPoints <= 2)
            {
                // The first two raw points go straight into the rendered list. A third point adds
                // nothing yet, because a Catmull-Rom segment needs four points.
                AddPointInterpolated(itsPoints[numberOfPoints - 1], false, true);
            }

            // add interpolated points for point #4 and later
            if (numberOfPoints >= 4)
            {
                // The turn is measured between the first and last segments of the four newest
                // points; sampling covers the middle segment, from point n-3 to point n-2.
                var vector1 = itsPoints[numberOfPoints - 4].itsPosition - itsPoints[numberOfPoints - 3].itsPosition;
                var vector2 = itsPoints[numberOfPoints - 2].itsPosition - itsPoints[numberOfPoints - 1].itsPosition;
                var angle = Vector3.Angle(vector1, vector2);
                
                // One sample per full 10 degrees of turn, e.g. 35 degrees gives 3 samples at t =
                // 1/3, 2/3 and 1, and anything below 10 degrees gives a single sample at t = 1.
                var numberOfAdditonalPoints = (int)(angle / 10.0f);

                // at last add the newest point once again for add a right turn
                if (numberOfAdditonalPoints == 0)
                {
                    numberOfAdditonalPoints = 1;
                }

                for (var i = 1; i < numberOfAdditonalPoints + 1; i++)
                {
                    var additionalPoint = CatmullPointOnCurve(itsPoints[numberOfPoints - 4], itsPoints[numberOfPoints - 3], itsPoints[numberOfPoints - 2], itsPoints[numberOfPoints - 1], (1.0f / numberOfAdditonalPoints) * i);
                    // At t = 1 the curve returns point n-2 exactly, so that raw point enters the
                    // rendered list once, flagged as not interpolated.
                    if (i == numberOfAdditonalPoints)
                    {
                        // this assures to draw every second point once
                        AddPointInterpolated(additionalPoint, false, true);
                    }
                    else
                    {
                        AddPointInterpolated(additionalPoint, true, true);
                    }
                }
            }
        }
    }

    private float AdaptColorByVelocity(TTLinePoint theLinePointPrevious, TTLinePoint theLinePointCurrent)
    {
        // Speed is distance over elapsed time; a factor of 1 - speed/1000 is clamped to [0.2, 1].
        var timeDif  = Mathf.Abs(theLinePointPrevious.itsTimeStamp - theLinePointCurrent.itsTimeStamp);
        var spaceDif = Vector3.Distance(theLinePointPrevious.itsPosition, theLinePointCurrent.itsPosition);
        // Example: 50 units over 0.1 time units gives 500, so the factor is 0.5. Equal timestamps
        // with a nonzero distance give an infinite speed, which clamps to 0.2.
        var velocity = spaceDif / timeDif;

        var maxVelocity = 1000f;

        var factor = velocity / maxVelocity;
        factor = 1f - factor;
        return Mathf.Clamp(factor, 0.2f, 1f);
    }

    private void AddPointInterpolated(TTLinePoint theLinePoint, bool theIsInterpolated, bool theRebuildMesh)
    {
        // Sets the flag before the point is stored; gizmos draw flagged points green and unflagged
        // ones blue.
        theLinePoint.itsIsInterPolated = theIsInterpolated;
        itsPointsInterpolated.Add(theLinePoint);

        // The index passed is the new count, so vertices are computed for the newest point (and
        // for the first two when the count is 2).
        CalculateVerticesForPoint(ref itsPointsInterpolated, itsPointsInterpolated.Count);

        // Finish passes false here and rebuilds once at the end. Live drawing rebuilds after every
        // added point so progress shows immediately.
        if (itsPointsInterpolated.Count >= itsNumberOfPointsToBeALine && theRebuildMesh)
        {
            // rebuild mesh on every added point for get progress for closing
            itsMeshHandler.RebuildLineSubMeshes(itsPointsInterpolated);
        }
    }

    /// <summary>
    /// theIndex is the 1-based count of points considered; the writes back into the list store the
    /// updated vertices in the list entries.
    /// </summary>
    private void CalculateVerticesForPoint(ref List<TTLinePoint> theLinePoints, int theIndex, float theThicknessfactor = 1.0f)
    {
        var index = theIndex;

        // calc point 1 if this is first point
        if (index == 1)
        {
            // A lone point has zero width: both vertices sit on its position.
            var point = theLinePoints[0];
            point.itsVertex1 = point.itsPosition;
            point.itsVertex2 = point.itsPosition;
            theLinePoints[0] = point;
        }

        // calc points 1 + 2 if we have a new point after that
        if (index == 2)
        {
            var point1 = theLinePoints[0];
            // For the first point the previous point is itself, so only the direction toward the
            // second point counts.
            CalculateVerticesForPoint(ref point1, theLinePoints[0], theLinePoints[1], theThicknessfactor);
            theLinePoints[0] = point1;
        
            var point2 = theLinePoints[1];
            // Here the current point is the point itself, so only the incoming direction from the
            // first point counts.
            CalculateVerticesForPoint(ref point2, theLinePoints[0], theLinePoints[1], theThicknessfactor);
            theLinePoints[1] = point2;
        }

        // for third point -> recalculate second point
        if (index == 3)
        {
            // Index 3 updates the newest point, index 2, from the segment that leads into it.
            var point2 = theLinePoints[2];
            CalculateVerticesForPoint(ref point2, theLinePoints[1], theLinePoints[2], theThicknessfactor);
            theLinePoints[2] = point2;
        }
        // for any further points with n >= 4 -> recalculate n - 1
        else if (index >= 4)
        {
            // The newest point is both the point and the current point, so its outgoing direction
            // is zero and its edge is set by the incoming segment only.
            var point = theLinePoints[index - 1];
     
            CalculateVerticesForPoint(ref point, theLinePoints[index - 2], theLinePoints[index - 1], theThicknessfactor);

            theLinePoints[index - 1] = point;
        }
    }

    private void CalculateVerticesForPoint(ref TTLinePoint thePoint, TTLinePoint thePreviousPoint, TTLinePoint theCurrentPoint, float theThicknessfactor = 1.0f)
    {
        // v is the sum of the normalized incoming and outgoing directions. When one of them is
        // zero, Unity normalizes it to zero and the other direction decides alone.
        var v1    = thePoint.itsPosition - thePreviousPoint.itsPosition;
        var v2    = theCurrentPoint.itsPosition - thePoint.itsPosition;
        var v     = v1.normalized + v2.normalized;
        // Crossing with +Z gives the in-plane perpendicular. Example: v = (1,0,0) gives n =
        // (0,-1,0), so thickness 4 puts vertex1 at position - (0,2,0) and vertex2 at position +
        // (0,2,0).
        var n     = Vector3.Cross(v, new Vector3(0, 0, 1));
        n.Normalize();
        thePoint.itsVertex1 = thePoint.itsPosition + n * (thePoint.itsThickness / 2.0f) * theThicknessfactor;
        thePoint.itsVertex2 = thePoint.itsPosition - n * (thePoint.itsThickness / 2.0f) * theThicknessfactor;
    }

    private void CalculateVerticesForPoints(ref List<TTLinePoint> theLinePoints, float theThicknessfactor = 1.0f)
    {
        // Replays the incremental stages 1..Count in order, so the whole list gets the same
        // vertices that live drawing would have produced.
        for (var i = 0; i < theLinePoints.Count; i++)
        {
            CalculateVerticesForPoint(ref theLinePoints, i + 1, theThicknessfactor);
        }
    }

    protected override void DestroyStuff()
    {
        base.DestroyStuff();

        // Meshes are destroyed before the clone GameObjects that hold them.
        itsMeshHandler.DestroyAllMeshes();

        // destroy clone
        if (itsClones != null)
        {
            for (int i = 0; i < itsClones.Length; i++)
            {
                if (itsClones[i] != null)
                {
                    GameObject.Destroy(itsClones[i].gameObject);  
                }
            }
        }
        itsClones = null;
    }

    public void Finish(bool theRefinish)
    {
        // Without theRefinish, a line that already has a final mesh is left unchanged.
        if (itsMeshHandler.HasFinalMesh() && !theRefinish)
        {
            return;
        }

        // add mesh for single points
        if (itsPoints.Count == 1)
        {
            // A single point is finished from the raw list, because no interpolated list is built
            // for it here.
            itsMeshHandler.FinishMesh(itsPoints, itsNumberOfPointsToRender);
            itsLayer.CalculateBounds();
        }
        else if (itsPoints.Count >= itsNumberOfPointsToBeALine)// at least 2 points
        {
            // finish with catmull rom
            itsPointsInterpolated.Clear();
            CatmullRom(itsPoints);
            CalculateVerticesForPoints(ref itsPointsInterpolated);
            itsMeshHandler.FinishMesh(itsPointsInterpolated, itsNumberOfPointsToRender);
            itsLayer.CalculateBounds();
        }
        else
        {
            // Reached only with zero points; the line removes itself.
            DORRATECDebug.LogWarning("Cannot finish line with less than 4 points. -> deleting line with ID: " + GetID());
            Destroy();
        }
    }

    public void UnFinish()
    {
        itsMeshHandler.UnFinishMesh();
    }

    public void Refinish()
    {
        // Only lines with active end caps and a final mesh are rebuilt; unfinishing first lets
        // Finish(true) regenerate the mesh.
        if (itsMeshHandler.GetEndCapsActive() && itsMeshHandler.HasFinalMesh())
        {
            UnFinish();
            Finish(true);
        }
    }

    public Transform[] GetClones()
    {
        return itsClones;
    }

    public Mesh GetMesh()
    {
        return itsMeshHandler.GetMesh();
    }

    public Mesh GetMeshStartCap()
    {
        return itsMeshHandler.GetMeshStartCap();
    }

    public override Color GetGizmoColor()
    {
        return Color.red;
    }

    [CanBeNull]
    public override Bounds? CalculateBounds()
    {
        // Erasers report no bounds, so they do not enlarge the layer's bounds.
        if (!itsIsEraser)
        {
            return itsMeshHandler.GetBounds();    
        }
        return null;
    }

    public void SetUseRenderTextureAlphaMask(bool theUse)
    {
        if (!itsIsEraser)
        {
            // The queue is read before the shader swap and written back afterward, to the material
            // and to its _RenderQueue property, so the line keeps its queue across the change.
            var renderQueue = itsMaterial.renderQueue;

            if (theUse)
            {
                itsMaterial.shader = itsShaderMaterialAlphaMask;
            }
            else
            {
                itsMaterial.shader = itsShaderMaterialLine;
            }

            itsMaterial.renderQueue = renderQueue;
            itsMaterial.SetInt("_RenderQueue", renderQueue);
        }
    }

    public override void SetForceAlphaToOne(bool theForceAlphaToOne)
    {
        base.SetForceAlphaToOne(theForceAlphaToOne);

        if (!itsIsEraser)
        {
            // Only raises alpha; passing false leaves the material color unchanged.
            if (theForceAlphaToOne)
            {
                var color = itsMaterial.color;
                color.a = 1.0f;
                itsMaterial.color = color;
            }
        }
    }

    public void UpdateAlpha()
    {
        // remove all color and just use global alpha
        var color = Color.white;
        // Discards the material's tint and keeps only the global alpha, for erasers as well.
        color.a = GetAlphaGlobal();
        itsMaterial.color = color;
    }

    public void ReplaceInitialMaterial(Material theMaterial)
    {
        // The old color is read before the old material is destroyed; erasers do not copy it to
        // the new material.
        var color = itsMaterial.color;

        // delete old material
        GameObject.Destroy(itsMaterial);
        itsMaterial = theMaterial;
        if (!itsIsEraser)
        {
            itsMaterial.color = color;
        }

        // material has to be also set on clones for rendering lines
        itsMeshHandler.SetMaterial(itsMaterial);
    }

    public void SetMaterialLineDesaturated(Material theMaterialDesaturated)
    {
        // set reference to desaturated material
        itsMaterialDesaturated = theMaterialDesaturated;
        itsMeshHandler.SetMaterialDesaturated(itsMaterialDesaturated);
    }

    public void SetUseDesaturatedMaterial(bool theIsDesaturated)
    {
        // Erasers never switch to the desaturated material.
        itsMeshHandler.SetUseDesaturatedMaterial(theIsDesaturated && !GetIsEraser());
    }

    // draw gizmos for debugging
    public override void DrawGizmos()
    {
        base.DrawGizmos();

        // All gizmo points are drawn at the line's world depth instead of their stored z, so they
        // stack in one plane.
        var depth = GetDepthWorld();

        // interpolated point
        Gizmos.color = Color.white;
        // Phantom end point most recently extrapolated by CalculateSamplesLastPoint.
        Gizmos.DrawSphere(itsInterpolatedPoint, 0.4f);
        
        // original points
        for (var i = 0; i < itsPoints.Count; i++)
        {
            Gizmos.color = Color.magenta;
            var vector = itsPoints[i].itsPosition;
            vector.z = depth;
            Gizmos.DrawSphere(vector, 0.4f);
            
        }
        
        // all points
        for (var i = 0; i < itsPointsInterpolated.Count; i++)
        {
            if (itsPointsInterpolated[i].itsIsInterPolated)
            {
                Gizmos.color = Color.green;
            }
            else
            {
                Gizmos.color = Color.blue;
            }
            var vector1 = itsPointsInterpolated[i].itsPosition;
            vector1.z = depth;
            Gizmos.DrawSphere(vector1, 0.1f);

            Gizmos.color = Color.grey;
            var vector2 = itsPointsInterpolated[i].itsVertex1;
            vector2.z = depth;
            var vector3 = itsPointsInterpolated[i].itsVertex2;
            vector3.z = depth;
            Gizmos.DrawSphere(vector2, 0.2f);
            Gizmos.DrawSphere(vector3, 0.2f);
        }
    }

    public int GetPointCountToRender()
    {
        return itsNumberOfPointsToRender;
    }

    public bool GetIsLine()
    {
        return itsMeshHandler.GetIsLine();
    }

    public void SetPointCountToRender(int theCount)
    {
        // Stored first so GetPointCountToRender returns it whatever the line state.
        itsNumberOfPointsToRender = theCount;

        if (itsMeshHandler.GetIsLine())
        {
            itsMeshHandler.SetNumberOfPointsToDisplay(itsPointsInterpolated, itsNumberOfPointsToRender);   
        }
        else
        {
            // If the points to render is less than the required minimum (e.g. only 1 point), itsPointsInterpolated will be empty
            // but itsNumberOfPointsToRender must still be sent to the MeshHandler or it will get no value and default render all points,
            // revealing all points on screen at once.
            itsMeshHandler.SetNumberOfPointsToDisplay(null, itsNumberOfPointsToRender);
        }
    }

    #region interpolation
    /// <summary>
    /// filter points for straight lines
    /// </summary>
    /// <param name="theInPoints"></param>
    /// <param name="theOutPoints"></param>
    /// <param name="theAngle"></param>
    private void FilterCurve(List<TTLinePoint> theInPoints, out List<TTLinePoint> theOutPoints, float theAngle)
    {
        // Null or fewer than two points give a null output list.
        if (theInPoints == null || theInPoints.Count < 2)
        {
            theOutPoints = null;
            return;
        }

        theOutPoints = new List<TTLinePoint>();
        theOutPoints.Add(theInPoints[0]);
        // With exactly three points the middle one is always kept; with two, the loop does not run
        // and only the endpoints remain.
        if (theInPoints.Count == 3)
        {
            theOutPoints.Add(theInPoints[1]);
        }
        else
        {
            for (var i = 2; i < theInPoints.Count; i++)
            {
                var p1 = theInPoints[i - 2].itsPosition;
                var p2 = theInPoints[i - 1].itsPosition;
                var p3 = theInPoints[i].itsPosition;
                var v1 = p1 - p2;
                var v2 = p2 - p3;
                var a = Vector3.Angle(v1, v2);
                var t = theInPoints[i - 2].itsThickness - theInPoints[i - 1].itsThickness;

                // An interior point is kept when the turn at it exceeds theAngle or when the
                // thickness changes between it and its predecessor.
                if (a > theAngle || t != 0)
                {
                    theOutPoints.Add(theInPoints[i - 1]);
                }
            }
        }
        theOutPoints.Add(theInPoints[theInPoints.Count - 1]);
    }
    
    private bool CatmullRom(List<TTLinePoint> theInCoordinates)
    {
        // Fewer than two points are only logged; nothing is added.
        if (theInCoordinates.Count < 2)
        {
            Debug.LogError("this is no line!");
            return false;
        }
        // Two points are copied as they are; the later checks do not match and the method returns
        // true.
        if (theInCoordinates.Count == 2)
        {
            AddPointInterpolated(theInCoordinates[0], false, false);
            AddPointInterpolated(theInCoordinates[1], false, false);
        }
        if (theInCoordinates.Count == 3)
        {
            AddPointInterpolated(theInCoordinates[0], false, false);
            AddPointInterpolated(theInCoordinates[1], false, false);
            // Three points are too few for a full window, so a phantom fourth point is
            // extrapolated past the end to sample the last segment.
            CalculateSamplesLastPoint(theInCoordinates);
            return false;
        }
        if (theInCoordinates.Count >= 4)
        {
            AddPointInterpolated(theInCoordinates[0], false, false);
            AddPointInterpolated(theInCoordinates[1], false, false);
            // Each window of four samples the segment between its middle points and ends exactly
            // on point i-1. Together with the first two and the final point added here, every raw
            // point appears once as a non-interpolated entry.
            for (int i = 3; i < theInCoordinates.Count; i++)
            {
                CalculateSamples(theInCoordinates[i - 3], theInCoordinates[i - 2], theInCoordinates[i - 1], theInCoordinates[i]);
            }
            AddPointInterpolated(theInCoordinates[(theInCoordinates.Count) - 1], false, false);
        }
        return true;
    }

    private void CalculateSamples(TTLinePoint aLinePoint1, TTLinePoint aLinePoint2, TTLinePoint aLinePoint3, TTLinePoint aLinePoint4)
    {
        var vector1 = aLinePoint1.itsPosition - aLinePoint2.itsPosition;
        var vector2 = aLinePoint3.itsPosition - aLinePoint4.itsPosition;
        var angle = Vector3.Angle(vector1, vector2);
        // Same density rule as in AddPoint: one sample per full 10 degrees of turn, and at least
        // one.
        var numberOfAdditonalPoints = (int)((angle) / 10.0f);

        // at last add the newest point once again for add a right turn
        if (numberOfAdditonalPoints == 0)
        {
            numberOfAdditonalPoints = 1;
        }

        for (var i = 1; i < numberOfAdditonalPoints + 1; i++)
        {
            var rebuildMesh = true;

            // last point is not interpolated
            if (i == numberOfAdditonalPoints)
            {
                // The variable is passed as the interpolated flag, so only the final sample, which
                // equals aLinePoint3, is marked as not interpolated; no mesh rebuild happens per
                // sample.
                rebuildMesh = false;
            }

            AddPointInterpolated(CatmullPointOnCurve(aLinePoint1, aLinePoint2, aLinePoint3, aLinePoint4, (1.0f / numberOfAdditonalPoints) * i), rebuildMesh, false);
        }
    }

    private void CalculateSamplesFirstPoint(List<TTLinePoint> theInCoordinates)
    {
        // Extrapolates a phantom point before the start from the first two segments, then samples
        // the first segment at t = 1/3, 2/3 and 1.
        var verctor1 = theInCoordinates[0].itsPosition - theInCoordinates[1].itsPosition;
        var verctor2 = theInCoordinates[2].itsPosition - theInCoordinates[1].itsPosition;
        var distance = verctor2.magnitude * 2 + verctor1.magnitude;
        var position = theInCoordinates[2].itsPosition + verctor1.normalized * distance;
        var additionalPoint = new TTLinePoint(position, theInCoordinates[0].itsColor, theInCoordinates[0].itsThickness, theInCoordinates[0].itsTimeStamp, true);
        var originalNumberOfSamples = 3;
        var numberOfSamples = 1 + originalNumberOfSamples;
        for (var i = 1; i < numberOfSamples; i++)
        {
            var rebuildMesh = true;

            // last point is not interpolated
            if (i == numberOfSamples - 1)
            {
                rebuildMesh = false;
            }

            AddPointInterpolated(CatmullPointOnCurve(additionalPoint, theInCoordinates[0], theInCoordinates[1], theInCoordinates[2], (1.0f / originalNumberOfSamples) * i), rebuildMesh, false);
        }
    }

    private void CalculateSamplesLastPoint(List<TTLinePoint> theInCoordinates)
    {
        var numberOfPoints = theInCoordinates.Count;
        // The phantom point starts at the third-last point and runs along the last segment's
        // direction for twice the previous segment's length plus the last one's.
        var vector1 = theInCoordinates[numberOfPoints - 1].itsPosition - theInCoordinates[numberOfPoints - 2].itsPosition;
        var vector2 = theInCoordinates[numberOfPoints - 3].itsPosition - theInCoordinates[numberOfPoints - 2].itsPosition;
        var distance = vector2.magnitude * 2 + vector1.magnitude;
        itsInterpolatedPoint = theInCoordinates[numberOfPoints - 3].itsPosition + vector1.normalized * distance;
        // The phantom point takes the last point's color, thickness and timestamp, so those values
        // stay steady across the final segment.
        var additionalPoint = new TTLinePoint(itsInterpolatedPoint, theInCoordinates[numberOfPoints - 1].itsColor, theInCoordinates[numberOfPoints - 1].itsThickness, theInCoordinates[numberOfPoints - 1].itsTimeStamp, true);
        var originalNumberOfSamples = 3;
        var numberOfSamples = 1 + originalNumberOfSamples;
        for (var i = 1; i < numberOfSamples; i++)
        {
            var rebuildMesh = true;

            // last point is not interpolated
            if (i == numberOfSamples - 1)
            {
                rebuildMesh = false;
            }

            // Samples between the last two real points at t = 1/3, 2/3 and 1; the t = 1 sample
            // equals the last point and is flagged not interpolated.
            AddPointInterpolated(CatmullPointOnCurve(theInCoordinates[numberOfPoints - 3], theInCoordinates[numberOfPoints - 2], theInCoordinates[numberOfPoints - 1], additionalPoint, (1.0f / originalNumberOfSamples) * i), rebuildMesh, false);
        }
    }

    public static TTLinePoint CatmullPointOnCurve(TTLinePoint p0, TTLinePoint p1, TTLinePoint p2, TTLinePoint p3, float t, bool theNormalized = false)
    {
        TTLinePoint linePoint;
        linePoint = new TTLinePoint();

        // Uniform Catmull-Rom weights that always sum to 1: t = 0 gives p1 and t = 1 gives p2,
        // while t = 0.5 gives -0.0625, 0.5625, 0.5625 and -0.0625.
        var v0 = ((-t + 2) * t - 1) * t * 0.5f;
        var v1 = ((3 * t - 5) * t * t + 2) * 0.5f;
        var v2 = ((-3 * t + 4) * t + 1) * t * 0.5f;
        var v3 = ((t - 1) * t * t) * 0.5f;
        linePoint.itsPosition.x = (p0.itsPosition.x * v0 + p1.itsPosition.x * v1 + p2.itsPosition.x * v2 + p3.itsPosition.x * v3);
        linePoint.itsPosition.y = (p0.itsPosition.y * v0 + p1.itsPosition.y * v1 + p2.itsPosition.y * v2 + p3.itsPosition.y * v3);
        linePoint.itsPosition.z = (p0.itsPosition.z * v0 + p1.itsPosition.z * v1 + p2.itsPosition.z * v2 + p3.itsPosition.z * v3);
        // Thickness and color are blended with the same weights, so the negative end weights can
        // push them past the values at p1 and p2. The timestamp is left at its default.
        linePoint.itsThickness = (p0.itsThickness * v0 + p1.itsThickness * v1 + p2.itsThickness * v2 + p3.itsThickness * v3);
        linePoint.itsColor.r = (p0.itsColor.r * v0 + p1.itsColor.r * v1 + p2.itsColor.r * v2 + p3.itsColor.r * v3);
        linePoint.itsColor.g = (p0.itsColor.g * v0 + p1.itsColor.g * v1 + p2.itsColor.g * v2 + p3.itsColor.g * v3);
        linePoint.itsColor.b = (p0.itsColor.b * v0 + p1.itsColor.b * v1 + p2.itsColor.b * v2 + p3.itsColor.b * v3);
        linePoint.itsColor.a = (p0.itsColor.a * v0 + p1.itsColor.a * v1 + p2.itsColor.a * v2 + p3.itsColor.a * v3);

        return linePoint;
    }
    #endregion
}
