using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates the layers of the scene graph and everything drawn in them: lines and their points, the meshes lines are
/// baked into, and keeps their materials in order every frame (render queue by depth, alpha, mirroring).
/// Also owns the Unity layers that the cameras cull on.
/// </summary>
public class TTSceneGraphLayerManager : DORRATECObject
{
    #region render layers
    // Unity layers (0..31). Objects move between them to show up on the cameras that cull on them.
    public static int itsRenderLayerPaint = 8;
    public static int itsRenderLayerClonesPaint = 9;
    public static int itsRenderLayerAnimation = 10;
    public static int itsRenderLayerClonesAnimation = 11;
    public static int itsRenderLayerInProgress = 12;
    public static int itsRenderLayerClonesInProgress = 13;
    public static int itsRenderLayerLoading = 14;
    public static int itsRenderLayerMain = 15;
    public static int itsRenderLayerSelectionCamera = 16;
    public static int itsRenderLayerWatermark = 17;
    public static int itsRenderLayerCamera0 = 18;
    public static int itsRenderLayerCamera1 = 19;
    public static int itsRenderLayerCamera2 = 20;
    public static int itsRenderLayerCamera3 = 21;
    public static int itsRenderLayerCamera4 = 22;
    public static int itsRenderLayerCamera5 = 23;
    public static int itsRenderLayerCamera6 = 24;
    public static int itsRenderLayerCamera7 = 25;
    public static int itsRenderLayerCamera8 = 26;
    #endregion

    #region materials and shaders
    public Material itsMaterialLine;
    public Material itsMaterialLineDesaturated;
    public Material itsMaterialEraser;

    public Shader itsShaderMaterialLine;
    public Shader itsShaderMaterialLineAlphaMask;
    public Shader itsShaderMaterialImage;
    public Shader itsShaderMaterialImageAlphaMask;
    public Shader itsShaderMaterialRastergraphic;
    public Shader itsShaderMaterialRastergraphicAlphaMask;
    #endregion

    #region handlers
    private TTSceneGraph itsSceneGraph;
    private TTUniverse itsUniverse;
    private TTSceneGraphCloneManager itsCloneManager;
    private TTSceneGraphColorManager itsColorManager;
    private TTNetworkClient itsNetworkClient;
    #endregion

    #region member
    // transparent geometry is drawn in this order: the farthest layer first
    private const int itsRenderQueueStart = 3000;
    #endregion

    #region monobehaviour events
    private void Start()
    {
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();
        itsCloneManager = DORRATECAccessor.GetObject<TTSceneGraphCloneManager>();
        itsColorManager = DORRATECAccessor.GetObject<TTSceneGraphColorManager>();
        itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedMessageNodeBake += HandleEventReceivedMessageNodeBake;
        itsNetworkClient.EventReceivedMessageLayerSetPointCount += HandleEventReceivedMessageLayerSetPointCount;
        DORRATECAccessor.GetObject<TTData>().EventGuiModeChanged += HandleEventGuiModeChanged;
    }

    /// <summary>
    /// A mode change that asks for it (SetGuiMode's theVacuumLayers) vacuums and bakes the layers: baked layers carry the
    /// colliders that selection in the workspace picks.
    /// </summary>
    private void HandleEventGuiModeChanged(bool theVacuumLayers)
    {
        if (theVacuumLayers)
        {
            VacuumLayers();
        }
    }

    /// <summary>
    /// After the frame's updates (TTUpdate sorts the layers by depth): render queues, alpha and mirroring of the content.
    /// </summary>
    private void LateUpdate()
    {
        int aRenderQueue = itsRenderQueueStart;
        foreach (TTSceneGraphLayer aLayer in itsSceneGraph.GetSceneGraphLayersAsDepthsortedList())
        {
            aLayer.EnsureNegativeZScale();

            foreach (TTSceneGraphImage aImage in aLayer.GetImages())
            {
                aImage.SetRenderQueue(aRenderQueue);
                aImage.UpdateAlpha();
                aRenderQueue++;
            }

            foreach (TTSceneGraphMesh aMesh in aLayer.GetMeshes().Values)
            {
                aMesh.SetRenderQueue(aRenderQueue);
                aMesh.UpdateAlpha();
                aRenderQueue++;
            }

            foreach (TTSceneGraphLine aLine in aLayer.GetLines().Values)
            {
                aLine.SetRenderQueue(aRenderQueue);
                if (!aLine.GetIsEraser())
                {
                    aLine.UpdateAlpha();
                }
                aRenderQueue++;
            }
        }
    }
    #endregion

    #region layers
    /// <summary>
    /// Creates a layer with its recording and animations nodes (content goes under the animations node) and its clone rig.
    /// </summary>
    public void CreateLayer(Guid theNodeID, Guid theRecordingNodeID, Guid theAnimationsNodeID, bool theIsFavourite, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed)
    {
        TTSceneGraphLayer aLayer = new TTSceneGraphLayer(theNodeID, theIsFavourite, false, itsSceneGraph.transform, itsMaterialLine, itsMaterialLineDesaturated, itsMaterialEraser, itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphLayer(aLayer);

        TTSceneGraphRecording aRecordingNode = new TTSceneGraphRecording(theRecordingNodeID, "recordingnode", itsSceneGraph, itsUniverse);
        aLayer.SetNodeRecording(aRecordingNode);
        itsSceneGraph.AddSceneGraphRecording(aRecordingNode);
        aRecordingNode.SetParent(aLayer);
        aRecordingNode.SetTransformToIdentity();

        TTSceneGraphAnimations aAnimationsNode = new TTSceneGraphAnimations(theAnimationsNodeID, theNodeID, "animationsnode", itsSceneGraph, itsUniverse);
        aLayer.SetNodeAnimations(aAnimationsNode);
        itsSceneGraph.AddSceneGraphAnimationsNode(aAnimationsNode, aRecordingNode);
        aAnimationsNode.SetTransformToIdentity();

        // the rig follows the layer from the first transformation on
        itsCloneManager.CreateCloneRig(aLayer);

        aLayer.SetPositionLocal(thePosition, true);
        aLayer.SetScaleLocal(theScale);
        aLayer.SetRotationLocal(theRotation);
        aLayer.SetDepth(theDepth, false);
        aLayer.SetAlphaLocal(theAlpha);
        aLayer.SetAnimationSpeedLocal(theAnimationSpeed);
    }

    /// <summary>
    /// Bakes (theBake) the finished lines of a layer into meshes or takes the meshes back to lines.
    /// Unless the call comes from loading or the network (theIsLoad), the other devices do the same.
    /// </summary>
    public void BakeLinesToMeshInLayer(Guid theLayerID, bool theBake, bool theIsLoad)
    {
        TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(theLayerID);
        SetLayerBaked(aLayer, theBake);
        itsColorManager.UpdateColorCodingColors();

        if (!theIsLoad)
        {
            itsNetworkClient.SendNodeBake(theLayerID, theBake);
        }
    }

    public void BakeAllLayers(bool theBake)
    {
        foreach (Guid aLayerID in itsSceneGraph.GetSceneGraphLayers().Keys.ToDynList())
        {
            BakeLinesToMeshInLayer(aLayerID, theBake, false);
        }
    }

    /// <summary>
    /// Removes the lines that show no points (rewound) and bakes all layers.
    /// </summary>
    public void VacuumLayers()
    {
        foreach (TTSceneGraphLayer aLayer in itsSceneGraph.GetSceneGraphLayers().Values.ToDynList())
        {
            aLayer.CleanupEmptyLines();
        }
        BakeAllLayers(true);
    }

    /// <summary>
    /// Rewind: shows only the first thePointCount points drawn in the layer.
    /// </summary>
    public void SetLayerPointCount(Guid theLayerID, int thePointCount)
    {
        TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(theLayerID);
        SetLayerBaked(aLayer, false);
        aLayer.SetNumberOfVisiblePoints(thePointCount);
    }

    public void SetUseRenderTextureAlphaBlending(bool theUse)
    {
        foreach (TTSceneGraphLayer aLayer in itsSceneGraph.GetSceneGraphLayers().Values)
        {
            aLayer.SetUseRenderTextureAlphaBlending(theUse);
        }
    }

    /// <summary>
    /// Orders layers by world depth, the nearest to the camera (smallest z) first.
    /// </summary>
    public int CompareByWorldDepth(Guid theLayerID1, Guid theLayerID2)
    {
        TTSceneGraphNode aNode1 = itsSceneGraph.GetSceneGraphNode(theLayerID1);
        TTSceneGraphNode aNode2 = itsSceneGraph.GetSceneGraphNode(theLayerID2);
        return aNode1.GetDepthWorld().CompareTo(aNode2.GetDepthWorld());
    }
    #endregion

    #region lines
    public void CreateLine(Guid theLineID, Guid theLayerID, bool theHasStartEnding, TTData.eBrush theBrush, bool theIsLoad)
    {
        TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(theLayerID);

        // a baked layer takes its lines back before new ones come in
        SetLayerBaked(aLayer, false);

        // lines get their own material, which the layer replaces with its shared one; erasers use the layer's eraser material
        bool aIsEraser = theBrush == TTData.eBrush.eEraser;
        Material aMaterial = aLayer.GetMaterialEraser();
        if (!aIsEraser)
        {
            aMaterial = new Material(aLayer.GetMaterialLine());
        }

        int aRenderLayer = itsRenderLayerInProgress;
        if (theIsLoad)
        {
            aRenderLayer = itsRenderLayerLoading;
        }

        TTSceneGraphLine aLine = new TTSceneGraphLine(aLayer, theLineID, aMaterial, Vector3.back, aRenderLayer, theHasStartEnding, aIsEraser, itsSceneGraph, itsUniverse, itsShaderMaterialLine, itsShaderMaterialLineAlphaMask);
        itsSceneGraph.AddSceneGraphLine(aLine);
        aLine.SetParent(aLayer.GetNodeAnimations());
        aLine.SetTransformToIdentity();
        aLayer.AddLine(aLine);
    }

    /// <summary>
    /// Adds a point to its line; the point is in the coordinates of the layer's animations node, the colour is HSLA.
    /// </summary>
    public void AddPoint(TTDrawCommandLineAddPoint theCommand, bool theIsLoading)
    {
        TTSceneGraphLine aLine = itsSceneGraph.GetSceneGraphLine(theCommand.GetNodeID());
        TTSceneGraphLayer aLayer = itsSceneGraph.GetFirstParentOfType<TTSceneGraphLayer>(aLine.GetID()) as TTSceneGraphLayer;

        Vector3 aPoint = new Vector3(theCommand.itsX, theCommand.itsY, 0f);
        Color aColor = new Color(theCommand.itsColorR, theCommand.itsColorG, theCommand.itsColorB, theCommand.itsColorA);
        aLine.AddPoint(aPoint, aColor, theCommand.itsThickness, theCommand.itsTimeStamp, theCommand.itsSimpleMode, theIsLoading);
        aLayer.AddPoint(theCommand);
    }

    public void FinishLine(Guid theLineID, bool theIsLoad)
    {
        TTSceneGraphLine aLine = itsSceneGraph.GetSceneGraphLine(theLineID);
        aLine.Finish(false);
    }
    #endregion

    #region shaders
    public Shader GetShaderMaterialLine()
    {
        return itsShaderMaterialLine;
    }

    public Shader GetShaderMaterialLineAlphaMask()
    {
        return itsShaderMaterialLineAlphaMask;
    }

    public Shader GetShaderMaterialImage()
    {
        return itsShaderMaterialImage;
    }

    public Shader GetShaderMaterialImageAlphaMask()
    {
        return itsShaderMaterialImageAlphaMask;
    }

    public Shader GetShaderMaterialRastergraphic()
    {
        return itsShaderMaterialRastergraphic;
    }

    public Shader GetShaderMaterialRastergraphicAlphaMask()
    {
        return itsShaderMaterialRastergraphicAlphaMask;
    }
    #endregion

    #region baking
    /// <summary>
    /// Baking: every finished line gets a mesh node (with a collider, so the layer can be picked in the workspace), the
    /// lines are hidden in nirvana and the clone rig is replaced by a baked one. Unbaking reverses it.
    /// </summary>
    private void SetLayerBaked(TTSceneGraphLayer theLayer, bool theBake)
    {
        if (theLayer.GetIsBaked() == theBake)
        {
            return;
        }

        TTSceneGraphAnimations aAnimationsNode = theLayer.GetNodeAnimations();
        if (theBake)
        {
            foreach (TTSceneGraphLine aLine in theLayer.GetLines().Values.ToDynList())
            {
                if (aLine.GetMesh() == null)
                {
                    // not finished yet
                    continue;
                }

                Material aMaterial = new Material(aLine.GetMaterial());
                Material aMaterialDesaturated = new Material(itsMaterialLineDesaturated);
                if (aLine.GetIsEraser())
                {
                    aMaterialDesaturated = new Material(aLine.GetMaterial());
                }

                TTSceneGraphMesh aMesh = new TTSceneGraphMesh(Guid.NewGuid(), aMaterial, aMaterialDesaturated, CopyLineMesh(aLine), itsRenderLayerPaint, aLine.GetIsEraser(), itsSceneGraph, itsUniverse);
                itsSceneGraph.AddSceneGraphMesh(aMesh);
                aMesh.SetParent(aAnimationsNode);
                aMesh.SetTransformToIdentity();
                aMesh.EnsureNegativeZScale();
                theLayer.AddMesh(aMesh);

                itsSceneGraph.MoveNodeToOrFromNirvana(aLine, itsSceneGraph.GetNirvana());
            }
            itsCloneManager.MoveRigToNirvana(theLayer, true);
        }
        else
        {
            foreach (TTSceneGraphMesh aMesh in theLayer.GetMeshes().Values.ToDynList())
            {
                aMesh.Destroy();
            }
            foreach (TTSceneGraphLine aLine in theLayer.GetLines().Values)
            {
                itsSceneGraph.MoveNodeToOrFromNirvana(aLine, aAnimationsNode);
            }
            itsCloneManager.MoveRigToNirvana(theLayer, false);
        }

        theLayer.CalculateBounds();
    }

    /// <summary>
    /// A copy of the line's final mesh, with the start cap (a separate mesh of the line) appended.
    /// </summary>
    private static Mesh CopyLineMesh(TTSceneGraphLine theLine)
    {
        Mesh aLineMesh = theLine.GetMesh();
        List<Vector3> aVertices = new List<Vector3>(aLineMesh.vertices);
        List<Color> aColors = new List<Color>(aLineMesh.colors);
        List<int> aTriangles = new List<int>(aLineMesh.triangles);

        Mesh aStartCap = theLine.GetMeshStartCap();
        if (aStartCap != null)
        {
            int aOffset = aVertices.Count;
            aVertices.AddRange(aStartCap.vertices);
            aColors.AddRange(aStartCap.colors);
            foreach (int aIndex in aStartCap.triangles)
            {
                aTriangles.Add(aIndex + aOffset);
            }
        }

        Mesh aMesh = new Mesh();
        aMesh.vertices = aVertices.ToArray();
        aMesh.colors = aColors.ToArray();
        aMesh.triangles = aTriangles.ToArray();
        aMesh.RecalculateBounds();
        return aMesh;
    }
    #endregion

    #region network events
    private void HandleEventReceivedMessageNodeBake(TTNetworkMessageNodeBake theMessage)
    {
        Guid aLayerID = new Guid(theMessage.itsNodeID);
        if (itsSceneGraph.GetSceneGraphLayer(aLayerID) != null)
        {
            BakeLinesToMeshInLayer(aLayerID, theMessage.itsBake, true);
        }
    }

    private void HandleEventReceivedMessageLayerSetPointCount(TTNetworkMessageLayerSetPointCount theMessage)
    {
        Guid aLayerID = new Guid(theMessage.itsNodeID);
        if (itsSceneGraph.GetSceneGraphLayer(aLayerID) != null)
        {
            SetLayerPointCount(aLayerID, theMessage.itsPointCount);
        }
    }
    #endregion
}
