/*
 * Keeps a per-node log of draw commands and replays each one into the scene graph. AddDrawCommand
 * can broadcast a command, then appends it to itsDatabase under its node ID, and then
 * ProcessCommand dispatches it by exact type to create layers, groups, viewports, images, lines
 * and animations, or to delete nodes. At the same time itsNodes records the Layer, Group and
 * Viewport parent/child structure that the query and delete methods walk. The deck, duplicate and
 * network paths replay command lists as load commands, then bake layers, sort children by depth
 * and refresh snapshots. GetAllDrawCommands rebuilds the scene as one command list, which is
 * serialized to bytes and sent to clients when a connection is made. Start caches every
 * collaborator and subscribes to their events, and half a second later StartSystem empties both
 * dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Start and StartCoroutine are used here as on a Unity component, so the DORRATECObject base must
/// provide the coroutine runner and the Start callback.
/// </summary>
public class TTDataStore
    : DORRATECObject
{
    #region handlers
    /// <summary>
    /// Each collaborator below is looked up once in Start and used without null checks, so any
    /// method that runs before Start fails on these references.
    /// </summary>
    private TTSceneGraph itsSceneGraph;
    private TTCameraManager itsCameraManager;
    private TTSceneGraphNodeManager itsSceneGraphNodeManager;
    private TTSceneGraphLayerManager itsSceneGraphLayerManager;
    private TTSceneGraphViewportManager itsSceneGraphViewportManager;
    private TTSceneGraphEmptyManager itsSceneGraphEmptyManager;
    private TTSceneGraphImageManager itsSceneGraphImageManager;
    private TTSceneGraphAnimationManager itsSceneGraphAnimationManager;
    private TTAnimationManager itsAnimationManager;
    /// <summary>
    /// Besides being queried, itsData is an event source: Start routes its new-layer, group and
    /// ungroup requests to the handlers at the end of the class.
    /// </summary>
    private TTData itsData;
    private TTDataStoreNodeDepthManager itsDepthManager;
    private TTSnapshotManager itsSnapShotManager;
    private TTUpdate itsUpdate;
    /// <summary>
    /// Used in both directions: outgoing draw commands, big-data transfers, locks and depth syncs
    /// go through it, and received draw commands come back through its event.
    /// </summary>
    private TTNetworkClient itsNetworkClient;
    private TTNetwork itsNetwork;
    /// <summary>
    /// Used only to learn when a client connects to the host, so the whole scene can be sent to
    /// that connection.
    /// </summary>
    private TTNetworkServer itsNetworkServer;
    private TTDisplayManager itsDisplayManager;
    private TTDeckList itsDeckList;
    #endregion
    #region member
    /// <summary>
    /// Command log per node ID, kept in arrival order. Line commands are stored under the ID they
    /// carry, and LineInit registers that ID as a child of its layer, which is how
    /// GetNodeDrawCommands and LayerDelete find them again.
    /// </summary>
    private readonly Dictionary<Guid, List<TTDrawCommandBase>> itsDatabase = new Dictionary<Guid, List<TTDrawCommandBase>>();
    /// <summary>
    /// Structural mirror of the scene: Layer, Group or Viewport objects keyed by node ID, holding
    /// parent and child links. The Create methods add entries and the delete paths remove them, but
    /// only for root nodes.
    /// </summary>
    private readonly Dictionary<Guid, Node> itsNodes = new Dictionary<Guid, Node>();
    /// <summary>
    /// File bytes keyed by file ID string. AddFile and include-file commands fill it, and
    /// CreateImage and the include resolution read from it. ClearDatabase leaves it untouched, so
    /// files survive a clear.
    /// </summary>
    private readonly Dictionary<string, byte[]> itsFiles = new Dictionary<string, byte[]>();
    /// <summary>
    /// Maps each line ID to the layer named in its LineInit command. It is written in
    /// ProcessCommand and, like itsFiles, is not emptied by ClearDatabase.
    /// </summary>
    private readonly Dictionary<Guid, Guid> itsDrawObject2Layer = new Dictionary<Guid, Guid>();
    /// <summary>
    /// Holds the selected root nodes captured by SaveSelectedRootNodeIDsAtStart, so
    /// CompareSelectedRootNodeIDsAtEnd can tell whether the selection changed in between.
    /// </summary>
    private List<TTSceneGraphNode> itsRootNodesSelectedAtStart = new List<TTSceneGraphNode>();
    /// <summary>
    /// Raised by ClearDatabase after both itsDatabase and itsNodes have been emptied.
    /// </summary>
    public event Action<object, EventArgs> EventCleared;
    #endregion
    #region monobehaviour events
    /// <summary>
    /// This function is called when the object becomes enabled and active.
    /// </summary>
    private void Start()
    {
        // Each collaborator is resolved once here and cached. The event subscriptions below are
        // the entry points through which most work reaches this class.
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
        itsSceneGraphNodeManager = DORRATECAccessor.GetObject<TTSceneGraphNodeManager>();
        itsSceneGraphLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager>();
        itsSceneGraphViewportManager = DORRATECAccessor.GetObject<TTSceneGraphViewportManager>();
        itsSceneGraphEmptyManager = DORRATECAccessor.GetObject<TTSceneGraphEmptyManager>();
        itsSceneGraphImageManager = DORRATECAccessor.GetObject<TTSceneGraphImageManager>();
        itsSceneGraphAnimationManager = DORRATECAccessor.GetObject<TTSceneGraphAnimationManager>();
        itsAnimationManager = DORRATECAccessor.GetObject<TTAnimationManager>();
        itsData = DORRATECAccessor.GetObject<TTData>();
        // GUI actions on itsData reach HandleEventGUIDataNewLayer, GroupAllSelected and
        // UnGroupAllSelected through these three subscriptions.
        itsData.EventNewLayer += HandleEventGUIDataNewLayer;
        itsData.EventGroupSelectedLayers += HandleEventGroupSelectedLayers;
        itsData.EventUnGroupSelectedLayers += HandleEventUnGroupSelectedLayers;
        itsDepthManager = DORRATECAccessor.GetObject<TTDataStoreNodeDepthManager>();
        itsSnapShotManager = DORRATECAccessor.GetObject<TTSnapshotManager>();

        itsDeckList = DORRATECAccessor.GetObject<TTDeckList>();
        // The deck list pushes a command list together with a drop position, and
        // HandleLoadCommands inserts it as a freshly cloned subtree.
        itsDeckList.EventLoadCommands += HandleLoadCommands;

        // A static event. A chosen image arrives as raw bytes and becomes an include-file command
        // followed by an image-node command.
        TTController.EventImageChosen += HandleEventImageChosen;

        itsUpdate = DORRATECAccessor.GetObject<TTUpdate>();

        itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        // Commands received from the network are stored and processed without being sent back out,
        // which avoids echoing them.
        itsNetworkClient.EventReceivedDrawCommand += HandleEventReceivedDrawCommand;

        itsNetwork = DORRATECAccessor.GetObject<TTNetwork>();
        itsNetworkServer = DORRATECAccessor.GetObject<TTNetworkServer>();
        // When a client connects to the host, the whole scene is serialized and sent to that one
        // connection.
        itsNetworkServer.EventReceivedClientConnect += HandleEventHostReceivedClientConnect;

        itsDisplayManager = DORRATECAccessor.GetObject<TTDisplayManager>();

        //clear database after a short delay
        StartCoroutine(StartSystem());
    }
    #endregion

    private IEnumerator StartSystem()
    {
        // WaitForSeconds counts scaled game time. Any command stored during this first half second
        // is wiped by the clear that follows.
        yield return new WaitForSeconds(0.5f);
        // Only itsDatabase and itsNodes are emptied. Files, the line-to-layer map and the scene
        // graph itself are not touched here.
        ClearDatabase();
        yield return null;
    }

    /// <summary>
    /// Selects what LoadCommandsDeck does with the clone's transform. eInsertOriginal keeps the
    /// cloned transform as it is, while eInsertAtPosition rescales the clone to deck-card size and
    /// moves it to the given world position.
    /// </summary>
    public enum eLoadType
    {
        eInsertOriginal = 0,
        eInsertAtPosition = 1
    }

    /// <summary>
    /// Raised by GroupDelete after all children of the group are deleted and before the group
    /// leaves itsNodes.
    /// </summary>
    public event Action<Guid> EventGroupDestroy;
    /// <summary>
    /// Raised by GroupUngroup before the children are detached, so listeners still see the intact
    /// group.
    /// </summary>
    public event Action<Guid> EventGroupUngroup;

    /// <summary>
    /// Inserts the deck content, then makes the new subtree the only selection. Deselecting first
    /// keeps earlier selections from staying active, and SelectionChanged notifies listeners once
    /// after both steps.
    /// </summary>
    private void HandleLoadCommands(Guid theRootCommandID, List<TTDrawCommandBase> theCommands, Vector2 thePositionWorld, eLoadType theLoadType)
    {
        Guid aNewNodeID = LoadCommandsDeck(theRootCommandID, theCommands, thePositionWorld, theLoadType);

        //select node which was just loaded
        TTSceneGraphNode aSceneGraphNode = itsSceneGraph.GetSceneGraphNode(aNewNodeID);
        itsSceneGraph.DeselectNodesSelected();
        itsSceneGraph.SetTreeSelected(aSceneGraphNode, true);
        itsSceneGraph.SelectionChanged();


    }
    /// <summary>
    /// Makes a local copy of an existing subtree. Storing the live state into the source commands
    /// first means the clones start from the current position, scale, depth and animation timing
    /// rather than the values they were created with. Every ID the commands reference must be
    /// present in theNewIDs when it is given, because CloneCommands indexes it directly. The clones
    /// are added without network sends, and the method returns the new root ID.
    /// </summary>
    public Guid LoadCommandsDuplicate(Guid theRootCommandID, List<TTDrawCommandBase> theCommands, out Dictionary<Guid, Guid> theDuplicatedNodeIDs, Dictionary<Guid, Guid> theNewIDs)
    {
        //cloned objects can have same position and depth as existing objects
        StoreCurrentNodeStates(theCommands);

        Guid aCloneRootID;
        // The clones are created and processed inside this call, so their scene-graph nodes exist
        // by the time the viewport check and the depth override run.
        List<TTDrawCommandBase> aClonedCommandsListDuplicated = CloneCommands(theRootCommandID, theCommands, out aCloneRootID, out theDuplicatedNodeIDs, theNewIDs);
        bool aIsViewport = itsSceneGraph.GetSceneGraphViewport(aCloneRootID) != null;

        // Only a duplicate with generated IDs gets a fresh creation depth. With caller-supplied
        // IDs the clone keeps the depth copied from its source.
        if (theNewIDs == null)
        {
            //override depth if is newly created (ignore former clone depth)
            float aDepth = itsDepthManager.GetNewCreationDepth(aIsViewport,true);
            itsDepthManager.SetNodeDepth(aCloneRootID, aDepth, false);
        }

        //if its animation recording, stop all loading animations recorded
        StopLoadingCommands(aCloneRootID);

        //store new cloned commands states
        StoreCurrentNodeStates(aClonedCommandsListDuplicated);

        //update data
        itsUpdate.Update();

        // Refreshing the snapshot last means it captures the clone after its depth, baking and
        // stored states are final.
        itsSnapShotManager.UpdateSnapshotForNode(aCloneRootID);

        return aCloneRootID;
    }

    /// <summary>
    /// Inserts deck commands as a new subtree. Unlike LoadCommandsDuplicate, it does not store live
    /// states into the source commands first. The cloned root's alpha is set to 0 and the GUI is
    /// switched to animation mode. The clone is optionally resized to the deck card, its final
    /// states are written into the cloned commands, and that list goes to clients as one byte blob.
    /// Cloning adds the commands locally without sending them, so this blob is the only network
    /// transfer.
    /// </summary>
    public Guid LoadCommandsDeck(Guid theRootCommandID, List<TTDrawCommandBase> theCommands, Vector2 thePositionWorld, eLoadType theLoadType)
    {
        Guid aCloneRootID;
        Dictionary<Guid, Guid> aDuplicatedNodeIDs;

        List<TTDrawCommandBase> aClonedCommandsListDuplicated = CloneCommands(theRootCommandID, theCommands, out aCloneRootID, out aDuplicatedNodeIDs);
        // Sets the cloned root's local alpha to 0, then refreshes the alpha of every root node so
        // the change is applied.
        itsSceneGraphNodeManager.SetNodeAlpha(aCloneRootID, 0, false);
        itsSceneGraph.UpdateAlphaOnRootNodes();
        bool aIsViewport = itsSceneGraph.GetSceneGraphViewport(aCloneRootID) != null;


        //override depth if is newly created (ignore former clone depth)
        float aDepth = itsDepthManager.GetNewCreationDepth(aIsViewport, false);
        itsDepthManager.SetNodeDepth(aCloneRootID, aDepth, false);

        //if its animation recording, stop all loading animations recorded
        StopLoadingCommands(aCloneRootID);

        //animate new objects
        itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);

        // The resize only happens for eInsertAtPosition. Otherwise thePositionWorld is ignored and
        // the clone keeps its original transform.
        if (theLoadType == eLoadType.eInsertAtPosition)
        {
            TTSceneGraphNode aCloneRootSG = itsSceneGraph.GetSceneGraphNode(aCloneRootID);
            AdaptSizeToDeckCardSize(aCloneRootSG, thePositionWorld);
        }


        //store new cloned commands states
        StoreCurrentNodeStates(aClonedCommandsListDuplicated);

        //transform command list to bytes
        FileDataConverter aConverter = new FileDataConverter();
        // States are stored before this conversion, so clients receive the adapted position and
        // scale, not the values from the deck commands.
        byte[] aData = TTDrawCommandBase.CommandsToBytes(aClonedCommandsListDuplicated, aConverter);

        //send commands to clients
        SendCommandsAsBytesToClient(aData, 99999, true);

        //update data
        itsUpdate.Update();

        itsSnapShotManager.UpdateSnapshotForNode(aCloneRootID);

        return aCloneRootID;
    }


    /// <summary>
    /// Returns the index of the last LineInit that is not followed by a LineFinish, or 0 if there
    /// is none. For example, [Init, Point, Finish, Init, Point] gives 3: index 0 sets 0, index 2
    /// resets to 0, and index 3 sets 3. The line IDs are not matched, so any Finish resets the
    /// result, and an open line at index 0 gives the same 0 as no open line. Exact type comparison
    /// means subclasses of these commands do not count.
    /// </summary>
    public int FindInxedOfLastNotFinishedLine(List<TTDrawCommandBase> theDrawCommands)
    {
        int aIndex = 0;
        for (int i = 0; i < theDrawCommands.Count; i++)
        {
            TTDrawCommandBase aDrawCommand = theDrawCommands[i];
            if (aDrawCommand.GetType() == typeof(TTDrawCommandLineInit))
            {
                aIndex = i;
            }
            if (aDrawCommand.GetType() == typeof(TTDrawCommandLineFinish))
            {
                aIndex = 0;
            }
        }
        return aIndex;
    }


    /// <summary>
    /// load commands which came from network
    /// </summary>
    /// <param name="theDrawCommands"></param>
    public void LoadCommandsFromNetwork(List<TTDrawCommandBase> theDrawCommands)
    {
        // Each command is marked as a load command and goes through AddDrawCommand in order, with
        // sending off. A layer's create command must therefore come before its line commands,
        // because LineInit looks up its layer in itsNodes.
        for (int i = 0; i < theDrawCommands.Count; i++)
        {
            TTDrawCommandBase aDrawCommand = theDrawCommands[i];

            //load command process
            aDrawCommand.SetIsLoadCommand(true);
            Debug.Log("AddDrawCommand: " + aDrawCommand.GetType() + ": " + aDrawCommand.GetNodeID());
            AddDrawCommand(aDrawCommand,true,false,false);
        }

        //paint layers on top
        List<TTSceneGraphNode> aRootNodes = itsSceneGraph.GetSceneGraphRootNodes();

        //select root layers after loading
        foreach (TTSceneGraphNode aNode in aRootNodes)
        {
            // This is applied to every root node in the scene, not only to the ones just loaded.
            aNode.SetRenderLayer(TTSceneGraphLayerManager.itsRenderLayerPaint, TTSceneGraphLayerManager.itsRenderLayerClonesPaint);
        }

        //reapply baking lines
        for (int i = 0; i < theDrawCommands.Count; i++)
        {
            TTDrawCommandNodeCreateLayer aDrawCommand = theDrawCommands[i] as TTDrawCommandNodeCreateLayer;
            if (aDrawCommand != null)
            {
                // The baked flag comes from the command, as written by StoreCurrentNodeStates on
                // the sending side. Baking runs as a second pass, so all line commands of the
                // batch are already in their layers when it runs.
                if (aDrawCommand.itsIsBaked)
                {
                    itsSceneGraphLayerManager.BakeLinesToMeshInLayer(aDrawCommand.GetNodeID(),true,true);
                }
            }
        }

        //update snapshots
        foreach (TTSceneGraphNode aNode in aRootNodes)
        {
            // Every root gets a fresh snapshot, because the loop above changed the render layer of
            // every root.
            itsSnapShotManager.UpdateSnapshotForNode(aNode.GetID());
        }

        //update datastore
        itsUpdate.Update();
    }


    /// <summary>
    /// Finishes a freshly cloned subtree. It bakes the lines of every layer in the subtree, makes
    /// the root the current layer, re-sorts the children of every root node by depth, and moves the
    /// root to the paint render layers. The root node is used without a null check, so it must
    /// already exist in the scene graph.
    /// </summary>
    private void StopLoadingCommands(Guid theRootNodeID)
    {
        TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theRootNodeID);

        //stop all loading animations which are recording
        List<TTSceneGraphNode> aNodeTreeList = new List<TTSceneGraphNode>();
        itsSceneGraph.GetNodeTree(aNode, ref aNodeTreeList);
        foreach (TTSceneGraphNode aNodeTree in aNodeTreeList)
        {
            TTSceneGraphLayer aLayerNew = aNodeTree as TTSceneGraphLayer;
            if (aLayerNew != null)
            {
                // This call uses the flags true and false, while LoadCommandsFromNetwork re-bakes
                // with true and true.
                itsSceneGraphLayerManager.BakeLinesToMeshInLayer(aLayerNew.GetID(), true, false);
            }
        }

        //select cloned object
        itsData.SetCurrentLayerID(theRootNodeID);


        //reorder all nodes
        List<TTSceneGraphNode> aRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
        foreach (TTSceneGraphNode aRootNode in aRootNodes)
        {
            // All root nodes are re-sorted, not only the clone, because the clone's new depth can
            // change the order among existing siblings.
            TTSceneGraphNode.SortChildrenByDepth(aRootNode);
        }


        //select root layers after loading
        aNode.SetRenderLayer(TTSceneGraphLayerManager.itsRenderLayerPaint, TTSceneGraphLayerManager.itsRenderLayerClonesPaint);
    }


    /// <summary>
    /// Scales the node so that its larger side matches the deck card height in world units, then
    /// moves it to the drop position. For example, with bounds of 4 by 2 the larger side is 4. An
    /// orthographic size of 5 gives a scene height of 10; the factor is 120/1536 = 0.078125, so the
    /// deck height is 0.78125. At local scale 1 the new scale is 0.78125/4 ≈ 0.195. Bounds of size
    /// zero make the division produce an infinite scale, and GetBounds must have a value or .Value
    /// throws.
    /// </summary>
    private void AdaptSizeToDeckCardSize(TTSceneGraphNode theNode, Vector2 thePositionWorld)
    {
        //get maximum dimension of bounds, it can be landscape or portrait
        Bounds aBounds = theNode.GetBounds().Value;
        float aMaxDimenon = aBounds.size.y;
        if (aBounds.size.x > aMaxDimenon)
        {
            aMaxDimenon = aBounds.size.x;
        }

        //compute factor between deck card size and main scene size
        float aSceneHeight = 1536f;
        float aDeckHeight = 120f;
        float aFactor = aDeckHeight / aSceneHeight;
        // The orthographic size is half the visible height, so doubling it gives the full scene
        // height in world units.
        float aSceneHeightInMeters = itsCameraManager.GetCameraGraphics().GetCamera().orthographicSize * 2;
        float aDeckHeightInMeters = aSceneHeightInMeters * aFactor;
        // Multiplying by the current local scale turns the target size into a new absolute local
        // scale, instead of a factor relative to the current scale.
        float aFactorToSceneInMeters = aDeckHeightInMeters / aMaxDimenon * theNode.GetScaleLocal();

        //adapt size to deck card as fit
        theNode.SetScaleLocal(aFactorToSceneInMeters);

        //set position then
        theNode.SetPositionLocal(thePositionWorld, true);
    }



    /// <summary>
    /// Writes the live scene-graph state of each command's node back into the command objects
    /// themselves and returns the same list. These are the objects stored in itsDatabase, so the
    /// stored log changes as well. Every command's node must exist in the scene graph, because it
    /// is used without a null check. The type checks use `as`, so a command that matches several
    /// cases is filled by each of them.
    /// </summary>
    public List<TTDrawCommandBase> StoreCurrentNodeStates(List<TTDrawCommandBase> theCommands)
    {
        List<TTDrawCommandBase> aList = theCommands;
        foreach (TTDrawCommandBase aCommand in aList)
        {
            Guid aNodeID = aCommand.GetNodeID();
            TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(aNodeID);

            //load animation states to animation commands
            TTDrawCommandAnimationAdd aCommand2 = aCommand as TTDrawCommandAnimationAdd;
            if (aCommand2 != null)
            {
                Guid aAnimationID = aCommand2.itsAnimationID;
                TTSceneGraphAnimations aAnimations = aNode.GetNodeAnimations();
                // Animation timing is only copied when the node has at least one animation and the
                // scene graph can find the one with this ID. Otherwise the command keeps its
                // earlier values.
                if (aAnimations.GetAnimations().Count != 0)
                {
                    TTSceneGraphAnimation aAnimation = itsSceneGraph.GetSceneGraphAnimation(aAnimationID);
                    if (aAnimation != null)
                    {
                        aCommand2.itsAnimationCreateTime = aAnimation.GetAnimationTimeCurrent();
                        aCommand2.itsAnimationTimeOffset = aAnimation.GetAnimationTimeOffset();
                        aCommand2.itsIsPaused = aAnimation.GetIsPaused();
                        aCommand2.itsSpeed = aAnimation.GetSpeed();
                        aCommand2.itsLinearAnimationStrength = aAnimation.GetLinearAnimationStrength();
                    }
                }
            }

            //load node states to node commands
            TTDrawCommandNodeCreate aCommand3 = aCommand as TTDrawCommandNodeCreate;
            // Position, scale, rotation, depth, local alpha and animation speed are read from the
            // node's local values, so a node's state is recorded relative to its parent.
            if (aCommand3 != null)
            {
                //position
                aCommand3.itsPosition = aNode.GetPositionLocal();
                aCommand3.itsScale = aNode.GetScaleLocal();
                aCommand3.itsRotation = aNode.GetRotationLocal();
                aCommand3.itsDepth = aNode.GetDepth();

                //alpha
                aCommand3.itsAlpha = aNode.GetAlphaLocal();

                aCommand3.itsAnimationSpeed = aNode.GetAnimationSpeedLocal();
            }

            //load favourite flag
            TTDrawCommandNodeCreateGroup aCommand4 = aCommand as TTDrawCommandNodeCreateGroup;
            if (aCommand4 != null)
            {
                aCommand4.itsIsFavourite = aNode.GetIsFavourite();
            }

            //load favourite flag
            TTDrawCommandNodeCreateLayer aCommand5 = aCommand as TTDrawCommandNodeCreateLayer;
            if (aCommand5 != null)
            {
                // For layer commands the node must be a TTSceneGraphLayer, because the cast result
                // is used without a check. The baked flag copied here is what
                // LoadCommandsFromNetwork later reads to re-bake layers.
                TTSceneGraphLayer aLayer = aNode as TTSceneGraphLayer;
                aCommand5.itsIsFavourite = aNode.GetIsFavourite();
                aCommand5.itsIsBaked = aLayer.GetIsBaked();
            }

            //load favourite flag
            TTDrawCommandNodeCreateImage aCommand6 = aCommand as TTDrawCommandNodeCreateImage;
            if (aCommand6 != null)
            {
                aCommand6.itsIsFavourite = aNode.GetIsFavourite();
            }
        }
        return aList;
    }

    /// <summary>
    /// Clones a command list under new IDs in two passes. The first pass builds a map from old to
    /// new IDs for the root, every command's node ID, the animations and recording node IDs of
    /// create commands, image IDs and animation IDs. New IDs come from theNewIDs when it is given,
    /// and are generated otherwise. The second pass copies each command, rewrites its IDs through
    /// the map and adds it locally as a load command, without sending it. A missing key in either
    /// dictionary throws KeyNotFoundException.
    /// </summary>
    public List<TTDrawCommandBase> CloneCommands(Guid theRootCommandID, List<TTDrawCommandBase> theCommands, out Guid theCloneRootID, out Dictionary<Guid, Guid> theNodeIDsNew, Dictionary<Guid, Guid> theNewIDs = null)
    {
        List<TTDrawCommandBase> aCommandList = new List<TTDrawCommandBase>();
        theNodeIDsNew = new Dictionary<Guid, Guid>();

        if (theNewIDs != null)
        {
            // The root is mapped first, so its new ID is fixed even if the root ID never appears
            // as a command's node ID.
            theNodeIDsNew[theRootCommandID] = theNewIDs[theRootCommandID];
        }
        else {
            theNodeIDsNew[theRootCommandID] = Guid.NewGuid();
        }
        
        //build ID map
        for (int i = 0; i < theCommands.Count; i++)
        {
            TTDrawCommandBase aCurrentCommand = theCommands[i];

            // The first command that carries a node ID decides that ID's mapping. Later commands
            // with the same ID reuse it, so a layer's create command and the line commands
            // pointing at that layer agree on its new ID.
            if (!theNodeIDsNew.ContainsKey(aCurrentCommand.GetNodeID()))
            {
                if (theNewIDs != null)
                {
                    theNodeIDsNew[aCurrentCommand.GetNodeID()] = theNewIDs[aCurrentCommand.GetNodeID()];
                }
                else {
                    theNodeIDsNew[aCurrentCommand.GetNodeID()] = Guid.NewGuid();
                }
            }

            TTDrawCommandNodeCreate aCommandCreate = aCurrentCommand as TTDrawCommandNodeCreate;
            if (aCommandCreate != null)
            {
                // Unlike node IDs, these keys are assigned without a ContainsKey check, so a later
                // command with the same animations or recording ID overwrites the earlier mapping.
                if (theNewIDs != null)
                {
                    theNodeIDsNew[aCommandCreate.GetAnimationsNodeID()] = theNewIDs[aCommandCreate.GetAnimationsNodeID()];
                    theNodeIDsNew[aCommandCreate.GetRecordingNodeID()] = theNewIDs[aCommandCreate.GetRecordingNodeID()];
                }
                else {
                    theNodeIDsNew[aCommandCreate.GetAnimationsNodeID()] = Guid.NewGuid();
                    theNodeIDsNew[aCommandCreate.GetRecordingNodeID()] = Guid.NewGuid();
                }

            }
            TTDrawCommandNodeCreateImage aCommandCreateImage = aCurrentCommand as TTDrawCommandNodeCreateImage;
            if (aCommandCreateImage != null)
            {
                if (theNewIDs != null)
                {
                    theNodeIDsNew[aCommandCreateImage.GetImageID()] = theNewIDs[aCommandCreateImage.GetImageID()];
                }
                else {
                    theNodeIDsNew[aCommandCreateImage.GetImageID()] = Guid.NewGuid();
                }
            }
            TTDrawCommandAnimationAdd aCommandAnimationAdd = aCurrentCommand as TTDrawCommandAnimationAdd;
            if (aCommandAnimationAdd != null)
            {
                if (theNewIDs != null)
                {
                    theNodeIDsNew[aCommandAnimationAdd.itsAnimationID] = theNewIDs[aCommandAnimationAdd.itsAnimationID];
                }
                else {
                    theNodeIDsNew[aCommandAnimationAdd.itsAnimationID] = Guid.NewGuid();
                }
            }
        }

        //create commands with new ID map
        for (int i = 0; i < theCommands.Count; i++)
        {
            TTDrawCommandBase aLastCommand = theCommands[i];
            // Only the copy's IDs are rewritten below. The method reads the original command's IDs
            // for every lookup.
            TTDrawCommandBase aNewCommand = aLastCommand.GetShallowCopy();

            //replace ids
            aNewCommand.SetNodeID(theNodeIDsNew[aLastCommand.GetNodeID()]);

            TTDrawCommandNodeCreate aCommandNodeCreate = aNewCommand as TTDrawCommandNodeCreate;
            if (aCommandNodeCreate != null)
            {
                TTDrawCommandNodeCreate aCommand3 = aNewCommand as TTDrawCommandNodeCreate;
                aCommand3.SetAnimationsNodeID(theNodeIDsNew[aCommandNodeCreate.GetAnimationsNodeID()]);
                aCommand3.SetRecordingNodeID(theNodeIDsNew[aCommandNodeCreate.GetRecordingNodeID()]);
            }
            TTDrawCommandNodeCreateImage aCommandNodeCreateImage = aNewCommand as TTDrawCommandNodeCreateImage;
            if (aCommandNodeCreateImage != null)
            {
                TTDrawCommandNodeCreateImage aCommand3 = aNewCommand as TTDrawCommandNodeCreateImage;
                aCommand3.SetImageID(theNodeIDsNew[aCommandNodeCreateImage.GetImageID()]);
            }
            // From here on the type tests are exact, unlike the `as` casts above, so only commands
            // of exactly these types get their animation, layer or child IDs rewritten.
            if (aNewCommand.GetType() == typeof(TTDrawCommandAnimationAdd))
            {
                TTDrawCommandAnimationAdd aCommand1 = aLastCommand as TTDrawCommandAnimationAdd;
                TTDrawCommandAnimationAdd aCommand2 = aNewCommand as TTDrawCommandAnimationAdd;
                aCommand2.itsAnimationID = theNodeIDsNew[aCommand1.itsAnimationID];
            }
            if (aNewCommand.GetType() == typeof(TTDrawCommandLineInit))
            {
                TTDrawCommandLineInit aCommand1 = aLastCommand as TTDrawCommandLineInit;
                TTDrawCommandLineInit aCommand2 = aNewCommand as TTDrawCommandLineInit;
                // A line's layer ID is not added to the map in the first pass. It resolves only
                // when the layer's own command is in the list, and otherwise the lookup throws.
                aCommand2.itsLayerID = theNodeIDsNew[aCommand1.itsLayerID];
            }

            //update group children ids
            if (aNewCommand.GetType() == typeof(TTDrawCommandNodeCreateGroup))
            {
                TTDrawCommandNodeCreateGroup aGroup = aNewCommand as TTDrawCommandNodeCreateGroup;
                if (aGroup.itsSubObjects != null)
                {
                    for (int j = 0; j < aGroup.itsSubObjects.Length; j++)
                    {
                        Guid aChildOldID = aGroup.itsSubObjects[j];
                        // Every child listed by a group must be a node ID of some command in the
                        // list, or this lookup throws.
                        Guid aChildNewID = theNodeIDsNew[aChildOldID];
                        aGroup.itsSubObjects[j] = aChildNewID;
                    }
                }
            }

            aNewCommand.SetIsLoadCommand(true);
            // Each clone is processed as soon as it is built, in list order, so commands that
            // depend on others need those others earlier in the list. A LineInit, for example,
            // needs its layer already in itsNodes.
            AddDrawCommand(aNewCommand,true,false,false);

            //as clone
            aCommandList.Add(aNewCommand);
        }
        theCloneRootID = theNodeIDsNew[theRootCommandID];

        return aCommandList;
    }

    /// <summary>
    /// Returns false both for IDs that are not in itsNodes and for nodes that are not groups.
    /// </summary>
    public bool GetNodeIsGroup(Guid theNodeID)
    {
        Node aNode = GetNode(theNodeID);
        Group aGroup = aNode as Group;
        if (aGroup == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the live field, not a copy, so the next SaveSelectedRootNodeIDsAtStart also clears
    /// what the caller holds.
    /// </summary>
    public List<TTSceneGraphNode> GetSelectedRootNodeIDsAtStart()
    {
        return itsRootNodesSelectedAtStart;
    }

    public void SaveSelectedRootNodeIDsAtStart()
    {
        itsRootNodesSelectedAtStart.Clear();
        itsRootNodesSelectedAtStart.AddRange(itsSceneGraph.GetSceneGraphRootNodesSelected());
    }
    /// <summary>
    /// SelectionChanged is only raised when the selected set differs from the saved one. The
    /// comparison ignores order.
    /// </summary>
    public void CompareSelectedRootNodeIDsAtEnd()
    {
        List<TTSceneGraphNode> aListEnd = itsSceneGraph.GetSceneGraphRootNodesSelected();
        if (!CompareLists(aListEnd, itsRootNodesSelectedAtStart))
        {
            itsSceneGraph.SelectionChanged();
        }
    }

    /// <summary>
    /// Compares two lists as sets with equal counts: each element of either list must appear
    /// somewhere in the other. Duplicates are not counted, so [a, a, b] and [a, b, b] compare
    /// equal: the counts are both 3 and every element is contained in the other list. Each Contains
    /// call scans the list, so the cost grows with the square of the length.
    /// </summary>
    public static bool CompareLists(List<Guid> theList1, List<Guid> theList2)
    {
        if (theList1.Count != theList2.Count)
        {
            return false;
        }
        foreach (Guid aGuid1 in theList1)
        {
            if (!theList2.Contains(aGuid1))
            {
                return false;
            }
        }
        foreach (Guid aGuid2 in theList2)
        {
            if (!theList1.Contains(aGuid2))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Same rule as the Guid overload, using the list's own equality test on the node objects.
    /// </summary>
    public static bool CompareLists(List<TTSceneGraphNode> theList1, List<TTSceneGraphNode> theList2)
    {
        if (theList1.Count != theList2.Count)
        {
            return false;
        }
        foreach (TTSceneGraphNode aGuid1 in theList1)
        {
            if (!theList2.Contains(aGuid1))
            {
                return false;
            }
        }
        foreach (TTSceneGraphNode aGuid2 in theList2)
        {
            if (!theList1.Contains(aGuid2))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Unlike the list overloads, this one is order-sensitive: it needs the same length and an
    /// equal value at every index. A null array throws.
    /// </summary>
    public static bool CompareLists(int[] theArray1, int[] theArray2)
    {
        if (theArray1.Length != theArray2.Length)
        {
            return false;
        }
        for (int aI = 0; aI < theArray1.Length; aI++)
        {
            if (theArray1[aI] != theArray2[aI])
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Returns an empty array for unknown IDs and for nodes that are not groups. Only groups report
    /// children here.
    /// </summary>
    public Guid[] GetChildren(Guid theObjectID)
    {
        Node aNode = GetNode(theObjectID);
        if (aNode != null)
        {
            Group aGroup = aNode as Group;
            if (aGroup != null)
            {
                return aGroup.GetChildNodes();
            }
            return new Guid[0];
        }
        return new Guid[0];
    }
    //processing include file dependencies
    public void GetLayerDrawCommandsDependencies(List<TTDrawCommandBase> theList)
    {
        for (int aI = 0; aI < theList.Count; aI++)
        {
            if (theList[aI].GetType() == typeof(TTDrawCommandIncludeFile))
            {
                TTDrawCommandIncludeFile aCommand = theList[aI] as TTDrawCommandIncludeFile;
                string aFileKey = aCommand.itsFileID;
                if (string.IsNullOrEmpty(aFileKey) == false)
                {
                    Guid aNodeId = aCommand.GetNodeID();
                    aCommand.Init(aNodeId, aFileKey, itsFiles[aFileKey]);
                }
            }
        }
    }
    /// <summary>
    /// Concatenates the commands of each root branch in root order. The list is new, but it holds
    /// the same command objects that are stored in itsDatabase.
    /// </summary>
    public List<TTDrawCommandBase> GetAllDrawCommands()
    {
        List<TTDrawCommandBase> aList = new List<TTDrawCommandBase>();
        List<TTSceneGraphNode> aRootNodes = itsSceneGraph.GetSceneGraphRootNodes();

        //get each branch from node tree root nodes
        foreach (TTSceneGraphNode aRootNode in aRootNodes)
        {
            List<TTDrawCommandBase> aNodeTree = GetNodeDrawCommands(aRootNode.GetID());
            aList.AddRange(aNodeTree);
        }
        return aList;
    }
    public byte[] GetAllDrawCommandsAsBytes()
    {
        //transform command list to bytes
        FileDataConverter aConverter = new FileDataConverter();
        List<TTDrawCommandBase> aCopiedCommandList = GetAllDrawCommands();


        //store current node states
        StoreCurrentNodeStates(aCopiedCommandList);

        byte[] aData = TTDrawCommandBase.CommandsToBytes(aCopiedCommandList, aConverter);
        return aData;
    }



    /// <summary>
    /// Sends the full scene only to the newly connected connection, with send-to-all off, and only
    /// when the client reports that the host's send prerequisites are met. The background colour
    /// follows the scene data.
    /// </summary>
    private void HandleEventHostReceivedClientConnect(int theConnectionID)
    {
        if (itsNetworkClient.GetSendPrerequisitesForHost())
        {
            //send all nodes to client
            byte[] aData = GetAllDrawCommandsAsBytes();
            SendCommandsAsBytesToClient(aData, theConnectionID, false);

            //send background color
            Color aBackgroundColor = itsData.GetBackgroundColorHSLA(true);
            itsNetworkClient.SendChangeBackgroundColor(aBackgroundColor);
        }
    }

    /// <summary>
    /// Runs only when this instance is a network client. It broadcasts the whole scene with
    /// send-to-all set and the on-screen message turned off.
    /// </summary>
    public void HandleEventClientConnect()
    {
        Debug.Log("HandleEventClientConnect");

        if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eClient)
        {
            //send all nodes to all clients
            byte[] aData = GetAllDrawCommandsAsBytes();
            SendCommandsAsBytesToClient(aData, 99999, true, false);
        }
    }

    /// <summary>
    /// Sends a byte blob as scene data, with an empty info string. It then sends the current root
    /// selection as node locks and starts a depth resync that runs 0.2 seconds later. Every call
    /// schedules its own resync coroutine.
    /// </summary>
    public void SendCommandsAsBytesToClient(byte[] theBytes, int theConnectionID, bool theSendToAllClients, bool theShowMessage=true)
    {
        itsNetworkClient.SendBigData(TTNetworkMessageBigDataHeader.eBigDataType.eAllSceneData, theConnectionID, theBytes, string.Empty, theSendToAllClients, theShowMessage);
        //also send nodes lock
        itsNetworkClient.SendNodesLock(itsSceneGraph.GetSceneGraphRootNodesSelected());

        //also send all node depths again, needed if delay occured
        StartCoroutine(UpdateNodeDepthOverNetwork());
    }

    /// <summary>
    /// Viewports are skipped. Only non-viewport roots get a depth sync message.
    /// </summary>
    public IEnumerator UpdateNodeDepthOverNetwork()
    {
        yield return new WaitForSeconds(0.2f);
        
        List<TTSceneGraphNode> aScenegraphRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
        foreach (TTSceneGraphNode aNodeRoot in aScenegraphRootNodes)
        {
            if((aNodeRoot is TTSceneGraphViewport) == false)
            {
                itsNetworkClient.SendNodeSyncDepth(aNodeRoot);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Collects the commands that rebuild one node. A viewport yields its own commands. A layer
    /// yields its own commands followed by those of each child, which are its lines. A group yields
    /// its children's commands recursively, then its own. Putting children first means that on
    /// replay they are created before the group command that lists them. An unknown ID gives an
    /// empty list.
    /// </summary>
    public List<TTDrawCommandBase> GetNodeDrawCommands(Guid theNodeID)
    {
        List<TTDrawCommandBase> aDrawCommands = new List<TTDrawCommandBase>();
        Node aNode = GetNode(theNodeID);
        if (aNode != null)
        {
            //either node is a viewport

            Node aNodeDatastore = itsNodes[theNodeID];
            Viewport aViewport = aNodeDatastore as Viewport;
            if (aViewport != null)
            {
                if (itsDatabase.ContainsKey(theNodeID))
                {
                    aDrawCommands.AddRange(itsDatabase[theNodeID]);
                }
            }

            //or it is a layer
            Layer aLayer = aNodeDatastore as Layer;
            if (aLayer != null)
            {
                if (itsDatabase.ContainsKey(theNodeID))
                {
                    aDrawCommands.AddRange(itsDatabase[theNodeID]);
                }

                //transform and movement doesn't create command entries, therefore take data from children
                List<Guid> aChildIDs = aNodeDatastore.GetChildren();
                for (int i = 0; i < aChildIDs.Count; i++)
                {
                    if (itsDatabase.ContainsKey(aChildIDs[i]))
                    {
                        aDrawCommands.AddRange(itsDatabase[aChildIDs[i]]);
                    }
                }
            }

            //or it is a group
            Group aGroup = aNodeDatastore as Group;
            if (aGroup != null)
            {
                Guid[] aChildIDs = aGroup.GetChildNodes();
                for (int i = 0; i < aChildIDs.Length; i++)
                {
                    aDrawCommands.AddRange(GetNodeDrawCommands(aChildIDs[i]));
                }
                if (itsDatabase.ContainsKey(theNodeID))
                {
                    aDrawCommands.AddRange(itsDatabase[theNodeID]);
                }
            }
        }
        return aDrawCommands;
    }
    /// <summary>
    /// Returns true and the parent ID when the node exists and has a parent. In every other case it
    /// returns false and hands back the node's own ID.
    /// </summary>
    public bool GeParentNode(Guid theNodeID, out Guid theParentID)
    {
        Node aNode = GetNode(theNodeID);
        if (aNode != null)
        {
            if (aNode.GetParent().HasValue)
            {
                theParentID = aNode.GetParent().Value;
                return true;
            }
        }
        theParentID = theNodeID;
        return false;
    }
    /// <summary>
    /// Empties the command log and the node structure, then notifies listeners. The scene graph,
    /// itsFiles and the line-to-layer map are not touched.
    /// </summary>
    public void ClearDatabase()
    {
        itsDatabase.Clear();
        itsNodes.Clear();
        if (EventCleared != null)
        {
            EventCleared(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Returns null for unknown IDs instead of throwing, which is what the null checks in the
    /// callers rely on.
    /// </summary>
    public Node GetNode(Guid theNodeID)
    {
        if (itsNodes.ContainsKey(theNodeID))
        {
            return itsNodes[theNodeID];
        }
        return null;
    }
    /// <summary>
    /// Stores the bytes under the file ID, overwriting any earlier entry with the same ID.
    /// </summary>
    public void AddFile(string theFileID, byte[] theFileData)
    {
        itsFiles[theFileID] = theFileData;
    }
    /// <summary>
    /// Dispatches one stored command by its exact runtime type. Types that match none of the
    /// branches are only kept in the log. theIsLoading reaches only the AddPoint handler; the other
    /// handlers use the command's own load flag.
    /// </summary>
    private void ProcessCommand(TTDrawCommandBase theCommand, bool theIsLoading = false)
    {
        TTDrawCommandBase aCommand = theCommand;
        Type aType = aCommand.GetType();
        if (aType == typeof(TTDrawCommandLineInit))
        {
            TTDrawCommandLineInit aInitCommand = aCommand as TTDrawCommandLineInit;
            // The layer ID must name a Layer that is already in itsNodes. The line's ID becomes a
            // child of that layer, which is how the line's commands are later collected and
            // deleted with it.
            Layer aLayer = itsNodes[aInitCommand.itsLayerID] as Layer;
            aLayer.AddChild(aCommand.GetNodeID());
            itsDrawObject2Layer[aCommand.GetNodeID()] = aInitCommand.itsLayerID;
            itsSceneGraphLayerManager.CreateLine(aInitCommand.GetNodeID(), aInitCommand.itsLayerID, aInitCommand.itsHasStartEnding, aInitCommand.itsBrush, aInitCommand.GetIsLoadCommand());
        }
        else
        {
            if (aType == typeof(TTDrawCommandNodeCreateLayer))
            {
                CreateLayer(aCommand as TTDrawCommandNodeCreateLayer);
            }
            else
            {
                if (aType == typeof(TTDrawCommandNodeCreateGroup))
                {
                    CreateGroup(aCommand as TTDrawCommandNodeCreateGroup);
                }
                else
                {
                    if (aType == typeof(TTDrawCommandNodeCreateViewport))
                    {
                        CreateViewport(aCommand as TTDrawCommandNodeCreateViewport);
                    }
                    else
                    {
                        if (aType == typeof(TTDrawCommandNodeCreateImage))
                        {
                            CreateImage(aCommand as TTDrawCommandNodeCreateImage);
                        }
                        else
                        {
                            if (aType == typeof(TTDrawCommandNodeDelete))
                            {
                                TTDrawCommandNodeDelete aDelete = aCommand as TTDrawCommandNodeDelete;
                                TTSceneGraphNode aSGNode = itsSceneGraph.GetSceneGraphNode(aCommand.GetNodeID());
                                // The scene-graph node type decides the delete path. Empties are
                                // deleted as groups, recursively or by ungrouping, while viewports
                                // and layers go through LayerDelete.
                                if (aSGNode is TTSceneGraphEmpty)
                                {
                                    if (aDelete.itsRecursive)
                                    {
                                        GroupDelete(aCommand.GetNodeID());
                                    }
                                    else
                                    {
                                        GroupUngroup(aCommand.GetNodeID());
                                    }
                                }
                                else
                                {
                                    if (aSGNode is TTSceneGraphViewport || aSGNode is TTSceneGraphLayer)
                                    {
                                        // AddDrawCommand stored this delete command before
                                        // processing it, so LayerDelete's removal of the node's
                                        // command list also drops the delete command itself.
                                        LayerDelete(aCommand.GetNodeID());
                                    }
                                    else
                                    {
                                        Debug.LogError("cannot delete node with id: " + aCommand.GetNodeID());
                                    }
                                }

                                // These steps run after every delete command, including the case
                                // that only logs an error. The current layer is reset, listeners
                                // are told the selection changed, and garbage collection plus
                                // Resources.UnloadUnusedAssets release objects that the removed
                                // nodes no longer reference.
                                itsData.SetCurrentLayerID(TTData.itsCurrentLayerIDNULL);
                                itsSceneGraph.SelectionChanged();
                                GC.Collect();
                                Resources.UnloadUnusedAssets();
                            }
                            else
                            {
                                if (aType == typeof(TTDrawCommandIncludeFile))
                                {
                                    TTDrawCommandIncludeFile aInclude = aCommand as TTDrawCommandIncludeFile;
                                    // An include that carries content registers it. One that
                                    // arrives without content is filled from itsFiles, which
                                    // throws if that file ID was never stored.
                                    if (aInclude.itsFileContent != null)
                                    {

                                        itsFiles[aInclude.itsFileID] = aInclude.itsFileContent;
                                    }
                                    else
                                    {
                                        aInclude.itsFileContent = itsFiles[aInclude.itsFileID];
                                    }
                                }
                                else
                                {
                                    if (aType == typeof(TTDrawCommandAnimationAdd))
                                    {
                                        TTDrawCommandAnimationAdd aAnimation = aCommand as TTDrawCommandAnimationAdd;

                                        itsSceneGraphAnimationManager.AddAnimation(aCommand.GetNodeID(), aAnimation.itsAnimationID, aAnimation.itsKeyFrames, aAnimation.itsAnimationTypes, aAnimation.itsSpeed, aAnimation.itsLinearAnimationStrength, aAnimation.itsAnimationCreateTime, aAnimation.itsAnimationTimeOffset, aAnimation.itsIsPaused);
                                    }
                                    else
                                    {
                                        if (aType == typeof(TTDrawCommandAnimationDelete))
                                        {
                                            this.ProcessCommandAnimationDelete(aCommand as TTDrawCommandAnimationDelete);
                                        }
                                        else
                                        {
                                            // Unlike the other handlers, AddPoint gets the
                                            // caller's theIsLoading instead of the command's own
                                            // load flag.
                                            if (aType == typeof(TTDrawCommandLineAddPoint))
                                            {
                                                TTDrawCommandLineAddPoint aAdd = aCommand as TTDrawCommandLineAddPoint;
                                                itsSceneGraphLayerManager.AddPoint(aAdd, theIsLoading);
                                            }
                                            else
                                            {
                                                if (aType == typeof(TTDrawCommandLineFinish))
                                                {
                                                    // The line is closed in the layer manager first,
                                                    // then itsData is told a line finished.
                                                    itsSceneGraphLayerManager.FinishLine(aCommand.GetNodeID(), aCommand.GetIsLoadCommand());

                                                    itsData.FinishLine();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// The log entries go first and the animation itself second. This keeps command processing
    /// uninterrupted, since it may be part of a load.
    /// </summary>
    private void ProcessCommandAnimationDelete(TTDrawCommandAnimationDelete theCommandAnimationDelete)
    {
        //remove command first (do not interrupt command processing since it is possibly loading)
        this.RemoveAnimationCommands(theCommandAnimationDelete);

        //then remove animation afterwards
        itsSceneGraphAnimationManager.DeleteAnimation(theCommandAnimationDelete.GetNodeID());
    }
    /// <summary>
    /// Removes the delete command and the most recent AnimationAdd command from the node's list.
    /// The list is copied before the removal and the copy is reversed, so the search finds the
    /// latest add. For example, [Create, Add A, Add B, Delete] becomes [Create, Add A]. If no add
    /// exists, Remove(null) leaves the list as it is. A node ID without a list throws.
    /// </summary>
    private void RemoveAnimationCommands(TTDrawCommandAnimationDelete theCommand)
    {
        List<TTDrawCommandBase> aCommandsTmp = new List<TTDrawCommandBase>(this.itsDatabase[theCommand.GetNodeID()]);
        this.itsDatabase[theCommand.GetNodeID()].Remove(theCommand);
        aCommandsTmp.Reverse();

        TTDrawCommandAnimationAdd aAdded = null;
        foreach (TTDrawCommandBase aCommand in aCommandsTmp)
        {
            TTDrawCommandAnimationAdd aAdd = aCommand as TTDrawCommandAnimationAdd;
            if (aAdd != null)
            {
                aAdded = aAdd;
                break;
            }
        }
        this.itsDatabase[theCommand.GetNodeID()].Remove(aAdded);
    }
    /// <summary>
    /// Only a root group is dissolved. EventGroupUngroup fires first, then each existing child
    /// loses its parent and the group leaves itsNodes. The group's command list stays in
    /// itsDatabase. The missing snapshots are refreshed even when the ID was not a root group.
    /// </summary>
    private void GroupUngroup(Guid theGroupID)
    {
        Group aNode = GetNode(theGroupID) as Group;
        if (aNode != null)
        {
            if (!aNode.GetParent().HasValue)
            {
                if (EventGroupUngroup != null)
                {
                    EventGroupUngroup(theGroupID);
                }
                Guid[] aChildIDs = aNode.GetChildNodes();
                foreach (Guid aGuid in aChildIDs)
                {
                    Node aNodeChild = GetNode(aGuid);
                    if (aNodeChild != null)
                    {
                        aNodeChild.ClearParent();
                    }
                }
                itsNodes.Remove(theGroupID);
            }
        }
        itsSnapShotManager.UpdateMissingSnapshots();
    }
    /// <summary>
    /// Deletes a root group and everything below it, depth first. Nested groups recurse and every
    /// other child goes through LayerDelete. Each child must exist in itsNodes, because ClearParent
    /// is called without a null check. A group that has a parent is left untouched.
    /// </summary>
    private void GroupDelete(Guid theGroupID)
    {
        Group aNode = GetNode(theGroupID) as Group;
        if (aNode != null)
        {
            if (!aNode.GetParent().HasValue)
            {
                Guid[] aChildIDs = aNode.GetChildNodes();
                foreach (Guid aGuid in aChildIDs)
                {
                    // the children go first, as roots (the deletes skip nodes with a parent; the group's destroy takes their scene nodes)
                    this.GetNode(aGuid).ClearParent();
                    if (this.GetNodeIsGroup(aGuid))
                    {
                        this.GroupDelete(aGuid);
                    }
                    else
                    {
                        this.LayerDelete(aGuid);
                    }
                }
                // The event fires only after all descendants are gone, and before the group itself
                // leaves itsNodes.
                if (this.EventGroupDestroy != null)
                {
                    this.EventGroupDestroy(theGroupID);
                }
                this.itsNodes.Remove(theGroupID);
            }
        }
    }
    /// <summary>
    /// Deletes a root layer or viewport: its itsNodes entry, its command list, the command lists of
    /// its children (its lines), and finally its scene-graph node. A node that still has a parent
    /// is not deleted at all.
    /// </summary>
    public void LayerDelete(Guid theNodeID)
    {
        if (this.itsNodes.ContainsKey(theNodeID))
        {
            Node aNode = this.GetNode(theNodeID);
            if (aNode != null)
            {
                if (!aNode.GetParent().HasValue)
                {
                    this.itsNodes.Remove(theNodeID);
                    if (this.itsDatabase.ContainsKey(theNodeID))
                    {

                        this.itsDatabase.Remove(theNodeID);
                    }
                    // The child IDs are read from the node reference kept above, so removing the
                    // dictionary entry first does not lose them.
                    List<Guid> aChildIDs = aNode.GetChildren();
                    for (int aI = 0; aI < aChildIDs.Count; aI++)
                    {
                        if (this.itsDatabase.ContainsKey(aChildIDs[aI]))
                        {
                            this.itsDatabase.Remove(aChildIDs[aI]);
                        }
                    }
                    this.itsSceneGraph.DeleteSceneGraphNode(theNodeID);
                }
            }
        }
    }


    /// <summary>
    /// Sorts the listed sub-objects by their current scene-graph depth, then uses that order for
    /// both the Group record and the scene-graph empty. itsSubObjects must not be null, because the
    /// List constructor throws on null. The snapshot is only taken here for commands that are not
    /// load commands.
    /// </summary>
    private void CreateGroup(TTDrawCommandNodeCreateGroup theCommand)
    {
        // sort child objects by depth
        List<Guid> aNodeIDSorted = new List<Guid>(theCommand.itsSubObjects);
        aNodeIDSorted.Sort(CompareByDepth);
        itsNodes[theCommand.GetNodeID()] = new Group(theCommand.GetNodeID(), aNodeIDSorted.ToArray());
        itsSceneGraphEmptyManager.CreateEmpty(theCommand.GetNodeID(), theCommand.GetRecordingNodeID(), theCommand.GetAnimationsNodeID(), theCommand.itsIsFavourite, theCommand.itsPosition, theCommand.itsScale, theCommand.itsRotation, theCommand.itsDepth, theCommand.itsAlpha, theCommand.itsAnimationSpeed, aNodeIDSorted.ToArray(), theCommand.GetIsLoadCommand());
        if(!theCommand.GetIsLoadCommand())
        {
            itsSnapShotManager.UpdateSnapshotForNode(theCommand.GetNodeID());
        }
    }

    private void CreateViewport(TTDrawCommandNodeCreateViewport theCommand)
    {
        // The Viewport record keeps width, height and display ID. The scene-graph viewport also
        // needs a display index, which falls back to 999 when the display manager has no display
        // with that ID.
        itsNodes[theCommand.GetNodeID()] = new Viewport(theCommand.GetNodeID(), theCommand.itsWidth, theCommand.itsHeight, theCommand.itsDisplayID);
        Display aDisplay = itsDisplayManager.GetDisplay(theCommand.itsDisplayID);
        int aDisplayIndex = 999;
        if (aDisplay != null)
        {
            aDisplayIndex = itsDisplayManager.GetDisplayIndex(aDisplay);
        }

        itsSceneGraphViewportManager.CreateViewportWithCamera(theCommand.GetNodeID(), theCommand.GetRecordingNodeID(), theCommand.GetAnimationsNodeID(), theCommand.itsPosition, theCommand.itsScale, theCommand.itsRotation, theCommand.itsDepth,theCommand.itsAlpha, theCommand.itsAnimationSpeed, theCommand.itsWidth, theCommand.itsHeight, theCommand.itsDisplayID, aDisplayIndex);
    }

    /// <summary>
    /// An image node is only created when its file key is already in itsFiles. Otherwise no
    /// itsNodes entry or scene-graph node is made, though the command stays in the log. This is why
    /// the image-chosen handler adds the include-file command before the create command.
    /// </summary>
    private void CreateImage(TTDrawCommandNodeCreateImage theCommand)
    {


        string aFileKey = theCommand.itsImage;
        if (itsFiles.ContainsKey(aFileKey))
        {

            // An image node is recorded as a Layer and created as a scene-graph layer first, and
            // the image is attached to it afterwards.
            itsNodes[theCommand.GetNodeID()] = new Layer(theCommand.GetNodeID());
            itsSceneGraphLayerManager.CreateLayer(theCommand.GetNodeID(), theCommand.GetRecordingNodeID(), theCommand.GetAnimationsNodeID(), theCommand.itsIsFavourite, theCommand.itsPosition, theCommand.itsScale, theCommand.itsRotation, theCommand.itsDepth, theCommand.itsAlpha, theCommand.itsAnimationSpeed);
            // The image ID is parsed from a string field, which throws FormatException if the text
            // is not a GUID.
            Guid aImageID = new Guid(theCommand.itsImageID);
            itsSceneGraphImageManager.CreateImage(aImageID, theCommand.GetNodeID(), itsFiles[aFileKey], theCommand.GetIsLoadCommand());
        }


    }

    public void CreateLayer(TTDrawCommandNodeCreateLayer theCommand)
    {
        // A repeated create with the same ID replaces the existing itsNodes entry.
        itsNodes[theCommand.GetNodeID()] = new Layer(theCommand.GetNodeID());
        itsSceneGraphLayerManager.CreateLayer(theCommand.GetNodeID(), theCommand.GetRecordingNodeID(), theCommand.GetAnimationsNodeID(), theCommand.itsIsFavourite, theCommand.itsPosition, theCommand.itsScale, theCommand.itsRotation, theCommand.itsDepth, theCommand.itsAlpha, theCommand.itsAnimationSpeed);
    }


    /// <summary>
    /// Orders nodes by ascending scene-graph depth. For example, depths 2.0 and 0.5 compare as 1,
    /// so the 0.5 node sorts first. If either node is missing from the scene graph, the result is
    /// -1 regardless of order.
    /// </summary>
    public int CompareByDepth(Guid theID1, Guid theID2)
    {
        TTSceneGraphNode aNode1 = itsSceneGraph.GetSceneGraphNode(theID1);
        TTSceneGraphNode aNode2 = itsSceneGraph.GetSceneGraphNode(theID2);

        if ((aNode1 != null) && (aNode2 != null))
        {
            return aNode1.GetDepth().CompareTo(aNode2.GetDepth());
        }

        return -1;
    }

    /// <summary>
    /// Logs and then empties the node's command list, leaving an empty list under the key. An ID
    /// with no list throws KeyNotFoundException.
    /// </summary>
    public void RemoveCommands(Guid theNodeID)
    {
        //show all commands in debug
        foreach (TTDrawCommandBase aCommand in itsDatabase[theNodeID])
        {
            Debug.Log("RemoveCommands: " + aCommand.GetType().ToString());
        }

        itsDatabase[theNodeID].Clear();

    }

    /// <summary>
    /// Removes the first entry equal to the given command from its node's list, or logs an error if
    /// there is none. A node ID with no list at all throws.
    /// </summary>
    public void RemoveCommand(TTDrawCommandBase theCommand)
    {
        if (itsDatabase[theCommand.GetNodeID()].Contains(theCommand))
        {
            itsDatabase[theCommand.GetNodeID()].Remove(theCommand);
        }
        else {
            
            Debug.LogError("Cannot remove command: " + theCommand.GetNodeID() + "/" + theCommand.GetType());
        }
    }

    /// <summary>
    /// Replaces the most recent command of exactly the same type, searching from the end, or
    /// appends if none matches. For example, with [Create, Add, Add] an incoming Add replaces the
    /// entry at index 2.
    /// </summary>
    private void ReplaceCommand(ref List<TTDrawCommandBase> theListCommands, TTDrawCommandBase theCommand)
    {
        for (int i = theListCommands.Count - 1; i >= 0; i--)
        {
            if (theListCommands[i].GetType() == theCommand.GetType())
            {
                theListCommands[i] = theCommand;
                return;

            }
        }

        theListCommands.Add(theCommand);
    }

    /// <summary>
    /// Order matters: the command is optionally sent, then stored, then processed. Storing before
    /// processing is what lets the delete handlers find, and remove, the command that triggered
    /// them.
    /// </summary>
    public void AddDrawCommand(TTDrawCommandBase theCommand,bool theIsLoading=false,bool theSendToNetwork=true,bool theGotFromNetwork=false)
    {
        if (theSendToNetwork)
        {
            itsNetworkClient.SendDrawCommand(theCommand);
        }

        if (!itsDatabase.ContainsKey(theCommand.GetNodeID()))
        {
            itsDatabase[theCommand.GetNodeID()] = new List<TTDrawCommandBase>();
        }
        itsDatabase[theCommand.GetNodeID()].Add(theCommand);

        ProcessCommand(theCommand, theIsLoading);
    }

    /// <summary>
    /// Immutable holder for a group ID, its sub-item IDs and a recursive flag. The fields are
    /// readonly, but the array they point to can still be changed.
    /// </summary>
    public class GroupEventArgs : EventArgs
    {
        public readonly Guid GroupID;
        public readonly Guid[] SubItems;
        public readonly bool Recursive;

        public GroupEventArgs(Guid theGroupID, Guid[] theSubItems, bool theRecursive)
        {
            GroupID = theGroupID;
            SubItems = theSubItems;
            Recursive = theRecursive;
        }
    }

    public class AnimationAddedBaseEventArgs : EventArgs
    {
        public AnimationAddedBaseEventArgs()
        {

        }
    }

    /// <summary>
    /// An animation notification that carries int IDs, unlike the Guid IDs used by the store above.
    /// </summary>
    public class AnimationAddedEventArgs : AnimationAddedBaseEventArgs
    {
        public readonly int itsNodeID;
        public readonly int itsAnimationID;
        public readonly TTAnimationKeyFrame[] itsKeyFrames;
        public readonly float itsAnimationTimeCurrent;
        public readonly float itsAnimationTimeOffset;
        public readonly bool itsIsPaused;
        public AnimationAddedEventArgs(int theNodeID, int theAnimationID, TTAnimationKeyFrame[] theKeyFrames, float theAnimationTimeCurrent, float theAnimationTimeOffset, bool theIsPaused)
        {
            itsNodeID = theNodeID;
            itsAnimationID = theAnimationID;
            itsKeyFrames = theKeyFrames;
            itsAnimationTimeCurrent = theAnimationTimeCurrent;
            itsAnimationTimeOffset = theAnimationTimeOffset;
            itsIsPaused = theIsPaused;
        }
    }

    /// <summary>
    /// Holds an object ID, its timestamps and a session time as readonly fields.
    /// </summary>
    public class SyncEventArgs : EventArgs
    {
        public readonly int itsObjectID;
        public readonly float[] itsTimestamps;
        public readonly float itsSessionTime;

        public SyncEventArgs(int theObjectID, float[] theTimestamps, float theSessionTime)
        {
            itsObjectID = theObjectID;
            itsTimestamps = theTimestamps;
            itsSessionTime = theSessionTime;
        }
    }

    private void HandleEventGroupSelectedLayers()
    {
        GroupAllSelected();
        
    }

    private void HandleEventUnGroupSelectedLayers()
    {
        UnGroupAllSelected();
    }

    /// <summary>
    /// Creates an empty layer at the origin with identity rotation and a fresh non-viewport
    /// creation depth. It goes through the default AddDrawCommand path, so it is sent to the
    /// network, and it then becomes the only selected node.
    /// </summary>
    private void HandleEventGUIDataNewLayer()
    {
        float aDepth = itsDepthManager.GetNewCreationDepth(false, false);
        Guid aRecordingNodeID = Guid.NewGuid();
        Guid aAnimationsNodeID = Guid.NewGuid();
        Guid aNewNodeID = Guid.NewGuid();

        TTDrawCommandNodeCreateLayer aCreateCommand = new TTDrawCommandNodeCreateLayer();
        aCreateCommand.Init(aNewNodeID, aRecordingNodeID, aAnimationsNodeID, false, false, Vector3.zero, 1, UnityEngine.Quaternion.identity, aDepth, 1, 1);
        AddDrawCommand(aCreateCommand);

        //deselect other layers
        itsSceneGraph.DeselectNodesSelected();

        //select new layer
        TTSceneGraphNode aSceneGraphNode = itsSceneGraph.GetSceneGraphNode(aNewNodeID);
        itsSceneGraph.SetNodeSelected(aSceneGraphNode, true);
        itsSceneGraph.SelectionChanged();

    }


    /// <summary>
    /// Turns chosen image bytes into two commands. The bytes are first broadcast as a file, with
    /// the info text formed as the encoded GUID, a semicolon and the file ID. The include-file
    /// command is added next, so itsFiles holds the bytes before the image create command checks
    /// for them.
    /// </summary>
    private void HandleEventImageChosen(byte[] theData)
    {
        string aFileID = Guid.NewGuid().ToString();
        Guid aFileIDEncoded = Guid.NewGuid();
        Guid aRecordingNodeID = Guid.NewGuid();
        Guid aAnimationsNodeID = Guid.NewGuid();

        TTDrawCommandIncludeFile aFileCommand = new TTDrawCommandIncludeFile();
        aFileCommand.Init(aFileIDEncoded, aFileID, theData);

        string aInfo = "";
        aInfo += aFileIDEncoded.ToString();
        aInfo += ";";
        aInfo += aFileID;

        itsNetworkClient.SendBigData(TTNetworkMessageBigDataHeader.eBigDataType.eFile, 99999, theData, aInfo, true, true);
        AddDrawCommand(aFileCommand);

        Guid aNodeID = Guid.NewGuid();
        TTDrawCommandNodeCreateImage aCreateCommand = new TTDrawCommandNodeCreateImage();
        // The create command gets aFileIDEncoded as its first argument, the same ID as the
        // include-file command, and that is the ID selected below.
        aCreateCommand.Init(aFileIDEncoded, aRecordingNodeID, aAnimationsNodeID, aNodeID, false, Vector3.zero, 1, UnityEngine.Quaternion.identity, 0, 0, 1, aFileID);
        AddDrawCommand(aCreateCommand);

        //deselect other layers
        itsSceneGraph.DeselectNodesSelected();

        //select new layer
        TTSceneGraphNode aSceneGraphNode = itsSceneGraph.GetSceneGraphNode(aFileIDEncoded);
        itsSceneGraph.SetNodeSelected(aSceneGraphNode, true);
        itsSceneGraph.SelectionChanged();
    }

    /// <summary>
    /// A received command is stored and processed, but it is not treated as loading and is not sent
    /// back out.
    /// </summary>
    private void HandleEventReceivedDrawCommand(TTDrawCommandBase theDrawCommand)
    {
        AddDrawCommand(theDrawCommand,false,false,true);
    }


    /// <summary>
    /// Groups the selected root nodes under a new group with generated IDs. The create command is
    /// sent over the network, and CreateGroup re-sorts the children by depth. With nothing
    /// selected, the group is created with an empty child list. The new group is selected and its
    /// ID returned.
    /// </summary>
    public Guid GroupAllSelected()
    {
        Guid aGroupID = Guid.NewGuid();
        Guid aRecordingNodeID = Guid.NewGuid();
        Guid aAnimationsNodeID = Guid.NewGuid();
        List<TTSceneGraphNode> aNodeIDs = itsSceneGraph.GetSceneGraphRootNodesSelected();
        Guid[] aNodeIDsGuid = new Guid[aNodeIDs.Count];

        for (int i = 0; i < aNodeIDs.Count; i++)
        {
            aNodeIDsGuid[i]=aNodeIDs[i].GetID();
        }


        TTDrawCommandNodeCreateGroup aCreateCommand = new TTDrawCommandNodeCreateGroup();
        aCreateCommand.Init(aGroupID, aRecordingNodeID, aAnimationsNodeID, false, Vector3.zero, 1, UnityEngine.Quaternion.identity, 0, 1, 1, aNodeIDsGuid);

        AddDrawCommand(aCreateCommand);

        //select new layer
        TTSceneGraphNode aSceneGraphNode = itsSceneGraph.GetSceneGraphNode(aGroupID);
        itsSceneGraph.SetNodeSelected(aSceneGraphNode, true);
        itsSceneGraph.SelectionChanged();
        return aGroupID;
    }
    /// <summary>
    /// Only selected root empties are passed on, and other selected nodes are ignored. Their
    /// animations are cleared through the animation manager, which calls OnReadyForUnGroup with the
    /// nodes when it is done. SelectionChanged runs right away, before that callback.
    /// </summary>
    public void UnGroupAllSelected()
    {
        
        //always delete all selected empties
        List<TTSceneGraphNode> aNodeIDs = itsSceneGraph.GetSceneGraphRootNodesSelected();
        List<TTSceneGraphNode> aNodeIDSEmptys = new List<TTSceneGraphNode>();
        foreach(TTSceneGraphNode aNode in aNodeIDs)
        {
            if(aNode is TTSceneGraphEmpty)
            {
                aNodeIDSEmptys.Add(aNode);
            }
        }

        //let empty animations fade out first, then continue
        itsAnimationManager.ClearAnimationsAll(aNodeIDSEmptys, OnReadyForUnGroup, 10000);

        //deselect all selected
        itsSceneGraph.SelectionChanged();
    }

    /// <summary>
    /// Issues a non-recursive delete for each node. ProcessCommand routes it to GroupUngroup
    /// because the nodes are empties, and the default AddDrawCommand path sends each delete to the
    /// network.
    /// </summary>
    private void OnReadyForUnGroup(List<TTSceneGraphNode> theNodes)
    {
        //delete all selected
        foreach (TTSceneGraphNode aNode in theNodes)
        {
            TTDrawCommandNodeDelete aDeleteCommand = new TTDrawCommandNodeDelete();
            aDeleteCommand.Init(aNode.GetID(), false);
            AddDrawCommand(aDeleteCommand);
        }
    }
}
