/*
 * Keeps a registry of scene-graph nodes keyed by Guid: one dictionary per node kind, one shared
 * dictionary of all nodes, and lists of root, selected, favourite, active, locked and depth-sorted
 * nodes. Each Add method stores a node in its kind's dictionary and the shared one. It routes the
 * node's EventChangeRootStatus to AddRemoveRootNode and its EventDestroy to a kind-specific
 * handler, which clears the kind's entries and then calls OnSceneGraphNodeDeleted to purge the
 * shared lists. Local selection and activation go through SetNodeSelected and SetNodeActive, and
 * the resulting lists are sent to the network client. Lock messages from remote clients fill two
 * node-to-network-id maps, and a node in the first map cannot be selected here. Start must run
 * before viewports or images are added, since it fetches the depth manager they use, and
 * UpdateMethod rebuilds world depths from the sorted root list on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every getter below returns the live field rather than a copy, so a caller that mutates a
/// returned list or dictionary changes this registry's state directly.
/// </summary>
public class TTSceneGraph : DORRATECObject
{
	//++++ your-variables ++++

	public Text		   					itsTextDebug1;
	public Text							itsTextDebug2;
	
	/// <summary>
	/// Holds every registered node whatever its kind; each Add method writes here as well, and
	/// GetSceneGraphNode and OnSceneGraphNodeDeleted look nodes up only in this dictionary.
	/// </summary>
	private Dictionary<Guid, TTSceneGraphNode>		itsSceneGraphNodes					   = new Dictionary<Guid, TTSceneGraphNode>();
	
	private Dictionary<Guid, TTSceneGraphLayer>		itsSceneGraphLayers					   = new Dictionary<Guid, TTSceneGraphLayer>();
	/// <summary>
	/// Holds the same layers as itsSceneGraphLayers, in a list that UpdateMethod re-sorts by world
	/// depth; new layers are appended unsorted until the next update.
	/// </summary>
	private List<TTSceneGraphLayer>					itsSceneGraphLayersDepthsortedList     = new List<TTSceneGraphLayer>();
	
	private Dictionary<Guid, TTSceneGraphEmpty>		itsSceneGraphEmpties                   = new Dictionary<Guid, TTSceneGraphEmpty>();
	
	private Dictionary<Guid, TTSceneGraphViewport>	itsSceneGraphViewports                 = new Dictionary<Guid, TTSceneGraphViewport>();
	
	private Dictionary<Guid, TTSceneGraphCamera>		itsSceneGraphCameras                   = new Dictionary<Guid, TTSceneGraphCamera>();
	
	private Dictionary<Guid, TTSceneGraphAnimations>	itsSceneGraphAnimationNodes            = new Dictionary<Guid, TTSceneGraphAnimations>();
	
	private Dictionary<Guid, TTSceneGraphAnimation>	itsSceneGraphAnimations                = new Dictionary<Guid, TTSceneGraphAnimation>();
	
	private Dictionary<Guid, TTSceneGraphRecording>itsSceneGraphRecordings                = new Dictionary<Guid, TTSceneGraphRecording>();

	private Dictionary<Guid, TTSceneGraphLine>		itsSceneGraphLines                     = new Dictionary<Guid, TTSceneGraphLine>();
	
	private Dictionary<Guid, TTSceneGraphImage>		itsSceneGraphImages                    = new Dictionary<Guid, TTSceneGraphImage>();
	
	private Dictionary<Guid, TTSceneGraphMesh>     	itsSceneGraphMeshes                    = new Dictionary<Guid, TTSceneGraphMesh>();

	/// <summary>
	/// Filled and emptied only through AddRemoveRootNode, sorted in place on every UpdateMethod,
	/// and it never keeps the nirvana node (CreateNirvana removes it).
	/// </summary>
	private List<TTSceneGraphNode>                 	itsSceneGraphRootNodes                 = new List<TTSceneGraphNode>();
	private List<TTSceneGraphLayer>				itsSceneGraphRootLayers				   = new List<TTSceneGraphLayer>();
	
	/// <summary>
	/// Gets a node only if it is already in itsSceneGraphRootNodes when SetNodeSelected selects it;
	/// AddRemoveRootNode drops the node again when it stops being root.
	/// </summary>
	private List<TTSceneGraphNode>		        	itsSceneGraphRootNodesSelected         = new List<TTSceneGraphNode>();
	/// <summary>
	/// Emptied wholesale on every SelectionChanged and ClearFavouritesSelected, alongside the three
	/// typed favourite lists that mirror it.
	/// </summary>
	private List<TTSceneGraphNode>				    itsSceneGraphFavouritesSelected        = new List<TTSceneGraphNode>();
	
	private List<TTSceneGraphLayer>                 itsSceneGraphRootLayersSelected        = new List<TTSceneGraphLayer>();
	private List<TTSceneGraphLayer>                 itsSceneGraphFavouriteLayersSelected   = new List<TTSceneGraphLayer>();
	
	
	private List<TTSceneGraphEmpty>                 itsSceneGraphRootEmptiesSelected       = new List<TTSceneGraphEmpty>();
	private List<TTSceneGraphEmpty>                 itsSceneGraphFavouriteEmptiesSelected  = new List<TTSceneGraphEmpty>();
	
	private List<TTSceneGraphViewport>              itsSceneGraphRootViewportsSelected    = new List<TTSceneGraphViewport>();
	private List<TTSceneGraphViewport>              itsSceneGraphFavouriteViewportsSelected= new List<TTSceneGraphViewport>();
	
    private List<TTSceneGraphNode>	                itsSceneGraphRootNodesActive           = new List<TTSceneGraphNode>();
	
	/// <summary>
	/// Kept in selection order with no duplicates; DeselectNodesSelected empties it by repeatedly
	/// deselecting index 0.
	/// </summary>
	private List<TTSceneGraphNode>		            itsSceneGraphNodesSelected             = new List<TTSceneGraphNode>();
	/// <summary>
	/// Maps each node locked by a remote client to that client's network id; a node present here is
	/// ignored by SetNodeSelected, for both select and deselect.
	/// </summary>
	private Dictionary<TTSceneGraphNode, String>	itsSceneGraphNodesLocked			   = new Dictionary<TTSceneGraphNode, string>();
	
	/// <summary>
	/// Same shape as itsSceneGraphNodesLocked but filled from active-lock messages; nothing in this
	/// class consults it before selecting or activating a node.
	/// </summary>
	private Dictionary<TTSceneGraphNode, String>	itsSceneGraphNodesLockedActive		   = new Dictionary<TTSceneGraphNode, string>();
	
	private List<TTSceneGraphLayer>                 itsSceneGraphLayersSelected            = new List<TTSceneGraphLayer>();
	private List<TTSceneGraphEmpty>                 itsSceneGraphEmptiesSelected           = new List<TTSceneGraphEmpty>();
    private List<TTSceneGraphViewport>              itsSceneGraphViewportsSelected         = new List<TTSceneGraphViewport>();
	
    private List<TTSceneGraphNode>	                itsSceneGraphNodesActive               = new List<TTSceneGraphNode>();
	/// <summary>
	/// Rebuilt from scratch in RecalculateRealWorldDepthValues: each sorted root followed by
	/// whatever its RecalculateWorldDepth appends; deletions do not touch it.
	/// </summary>
	private List<TTSceneGraphNode>	                itsSceneGraphNodesSortedByDepth        = new List<TTSceneGraphNode>();
	
	/// <summary>
	/// Generated once when the type is initialised and shared by every instance; AddRemoveRootNode
	/// and AddSceneGraphEmpty compare against it to raise no events for the nirvana node.
	/// </summary>
	public static Guid								itsIDNirvana						   = Guid.NewGuid();
	
	private TTDataStoreNodeDepthManager			itsDataStoreNodeDepthManager;
	
	private TTUniverse							itsUniverse;
	
	public TTBoundingBox						itsBoundingBoxTemplate;
	
	/// <summary>
	/// Parenting a node to this node hides its GameObject through MoveNodeToOrFromNirvana; it is
	/// outside the root list and so survives DeleteAllSceneGraphNodes.
	/// </summary>
	private TTSceneGraphNode					itsNirvana;
	
	private TTNetworkManager					itsNetworkManager;
	private TTNetworkClient 					itsNetworkClient;
	
	//++++ your-events-declarations ++++
	
	// creators/deletors
	public Action<Guid>							EventNodeCreated;
	
	/// <summary>
	/// Destroy events are raised only for viewports, empties and layers; the other node kinds are
	/// removed without notifying subscribers.
	/// </summary>
	public Action<Guid> 						EventNodeDestroyedViewport;
	public Action<Guid> 						EventNodeDestroyedEmpty;
	public Action<Guid> 						EventNodeDestroyedLayer;
	
	/// <summary>
	/// Receives the number of selected root nodes, not the total selection count.
	/// </summary>
	public	Action<int>							EventSelectionChanged;
	public	Action								EventLockingChanged;
	public	Action								EventFavouriteSelectionChanged;

	public	Action<Guid>						EventNodeSelected;
	public	Action<Guid>						EventNodeDeselected;

	public	Action<Guid>						EventNodeActivated;
	public	Action<Guid>						EventNodeDeactivated;
	
	/// <summary>
	/// The bool is true when the node became root and false when it stopped being root.
	/// </summary>
	public Action<Guid, bool> 					EventNodeMadeRoot;

	
	//++++ your-private-functions ++++
	private void Start()
	{
		// These lookups must come before CreateNirvana, which passes itsUniverse to the new empty
		// node.
		itsDataStoreNodeDepthManager    	= DORRATECAccessor.GetObject<TTDataStoreNodeDepthManager>();
		itsUniverse                     	= DORRATECAccessor.GetObject<TTUniverse>();
		itsNetworkClient                	= DORRATECAccessor.GetObject<TTNetworkClient>();
		
		// Remote lock and disconnect messages are handled below; joining a session wipes the local
		// graph through DeleteAllSceneGraphNodes.
		itsNetworkClient.EventReceivedMessageNodeLock		+= HandleEventReceivedNodeLock;
		itsNetworkClient.EventReceivedMessageNodeLockActive += HandleEventReceivedNodeLockActive;
		itsNetworkClient.EventReceivedClientDisconnected	+= HandleEventReceivedClientDisconnected;
		itsNetworkClient.EventReceivedClientDisconnect      += HandleEventReceivedClientDisconnect;
		
		itsNetworkClient.EventJoinSession					+= HandleEventJoinSession;
		CreateNirvana();
	}
	
	private void PrintData()
	{
		// Logs the size of every collection held here, in declaration order.
		UnityEngine.Debug.Log("itsSceneGraphNodes: " + itsSceneGraphNodes.Count);
		UnityEngine.Debug.Log("itsSceneGraphLayers: " + itsSceneGraphLayers.Count);
		UnityEngine.Debug.Log("itsSceneGraphEmpties: " + itsSceneGraphEmpties.Count);
		UnityEngine.Debug.Log("itsSceneGraphViewports: " + itsSceneGraphViewports.Count);
		UnityEngine.Debug.Log("itsSceneGraphCameras: " + itsSceneGraphCameras.Count);
		UnityEngine.Debug.Log("itsSceneGraphAnimationNodes: " + itsSceneGraphAnimationNodes.Count);
		UnityEngine.Debug.Log("itsSceneGraphAnimations: " + itsSceneGraphAnimations.Count);
		UnityEngine.Debug.Log("itsSceneGraphRecordings: " + itsSceneGraphRecordings.Count);
		UnityEngine.Debug.Log("itsSceneGraphLines: " + itsSceneGraphLines.Count);
		UnityEngine.Debug.Log("itsSceneGraphImages: " + itsSceneGraphImages.Count);
		UnityEngine.Debug.Log("itsSceneGraphMeshes: " + itsSceneGraphMeshes.Count);
		UnityEngine.Debug.Log("itsSceneGraphRootNodes: " + itsSceneGraphRootNodes.Count);
		UnityEngine.Debug.Log("itsSceneGraphRootLayers: " + itsSceneGraphRootLayers.Count);
		UnityEngine.Debug.Log("itsSceneGraphRootNodesSelected: " + itsSceneGraphRootNodesSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphFavouritesSelected: " + itsSceneGraphFavouritesSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphRootLayersSelected: " + itsSceneGraphRootLayersSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphFavouriteLayersSelected: " + itsSceneGraphFavouriteLayersSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphRootEmptiesSelected: " + itsSceneGraphRootEmptiesSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphFavouriteEmptiesSelected: " + itsSceneGraphFavouriteEmptiesSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphRootViewportsSelected: " + itsSceneGraphRootViewportsSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphFavouriteViewportsSelected: " + itsSceneGraphFavouriteViewportsSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphRootNodesActive: " + itsSceneGraphRootNodesActive.Count);
		UnityEngine.Debug.Log("itsSceneGraphNodesSelected: " + itsSceneGraphNodesSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphNodesLocked: " + itsSceneGraphNodesLocked.Count);
		UnityEngine.Debug.Log("itsSceneGraphNodesLockedActive: " + itsSceneGraphNodesLockedActive.Count);
		UnityEngine.Debug.Log("itsSceneGraphLayersSelected: " + itsSceneGraphLayersSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphEmptiesSelected: " + itsSceneGraphEmptiesSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphViewportsSelected: " + itsSceneGraphViewportsSelected.Count);
		UnityEngine.Debug.Log("itsSceneGraphNodesActive: " + itsSceneGraphNodesActive.Count);
		UnityEngine.Debug.Log("itsSceneGraphNodesSortedByDepth: " + itsSceneGraphNodesSortedByDepth.Count);
		
	}
	
	public TTBoundingBox GetBoundingBoxTemplate()
	{
		return itsBoundingBoxTemplate;
	}
	
	private void CreateNirvana()
	{
		// The empty node gets the fixed static id, so later lookups and the nirvana checks in
		// AddRemoveRootNode and AddSceneGraphEmpty recognise it.
		TTSceneGraphEmpty aNirvana = new TTSceneGraphEmpty(itsIDNirvana, false, "nirvana", this, itsUniverse);
		AddSceneGraphEmpty(aNirvana, null);
		
		itsNirvana = GetSceneGraphEmpty(itsIDNirvana);
		// If registration put it into the root list, taking it out keeps it away from depth
		// sorting, alpha updates and DeleteAllSceneGraphNodes.
		itsSceneGraphRootNodes.Remove(itsNirvana);
	}
	
	public TTSceneGraphNode GetNirvana()
	{
		return itsNirvana;
	}
	
	//------destroy-----------------------//
	private void OnSceneGraphAnimationsNodeDeleted(Guid theNodeID)
	{
		// Each kind-specific destroy handler removes the id from its own dictionary and then calls
		// OnSceneGraphNodeDeleted; an id absent from the kind dictionary is tolerated, so only the
		// shared cleanup runs.
		if(itsSceneGraphAnimationNodes.ContainsKey(theNodeID))
		{
			itsSceneGraphAnimationNodes.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
	}
	
	private void OnSceneGraphRecordingNodeDeleted(Guid theNodeID)
	{
		if(itsSceneGraphRecordings.ContainsKey(theNodeID))
		{
			itsSceneGraphRecordings.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
	}
	
	private void OnSceneGraphLayerDeleted(Guid theNodeID)
	{
		if(itsSceneGraphLayers.ContainsKey(theNodeID))
		{
			// The layer object is fetched before its key is removed because the lists below hold
			// object references, not ids.
			TTSceneGraphLayer aLayer = itsSceneGraphLayers[theNodeID];
			
			itsSceneGraphLayersDepthsortedList.Remove(aLayer);
			
			itsSceneGraphRootLayers.Remove(aLayer);
			
			itsSceneGraphRootLayersSelected.Remove(aLayer);
			itsSceneGraphFavouriteLayersSelected.Remove(aLayer);
			
			itsSceneGraphLayers.Remove(theNodeID);
			
			itsSceneGraphLayersSelected.Remove(aLayer);
		}
		
		// Shared cleanup runs before the event, so subscribers to EventNodeDestroyedLayer find the
		// id already gone from every collection.
		OnSceneGraphNodeDeleted(theNodeID);
		
		if(EventNodeDestroyedLayer != null)
		{
			EventNodeDestroyedLayer(theNodeID);
		}
	}
	
	private void OnSceneGraphEmptyDeleted(Guid theNodeID)
	{
		if(itsSceneGraphEmpties.ContainsKey(theNodeID))
		{
			// The same pattern as layers: the object is fetched first, then removed from the
			// root-selected, favourite and selected empty lists, then from the dictionary.
			TTSceneGraphEmpty anEmpty = itsSceneGraphEmpties[theNodeID];
			
			itsSceneGraphRootEmptiesSelected.Remove(anEmpty);
			itsSceneGraphFavouriteEmptiesSelected.Remove(anEmpty);
			
			itsSceneGraphEmptiesSelected.Remove(anEmpty);
			
			
			itsSceneGraphEmpties.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
		
		if(EventNodeDestroyedEmpty != null)
		{
			EventNodeDestroyedEmpty(theNodeID);
		}
	}
	
	private void OnSceneGraphViewportDeleted(Guid theNodeID)
	{
		if(itsSceneGraphViewports.ContainsKey(theNodeID))
		{
			TTSceneGraphViewport aViewport = itsSceneGraphViewports[theNodeID];
			
			itsSceneGraphRootViewportsSelected.Remove(aViewport);
			itsSceneGraphFavouriteViewportsSelected.Remove(aViewport);
			
			itsSceneGraphViewportsSelected.Remove(aViewport);
			
			
			itsSceneGraphViewports.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
		
		if(EventNodeDestroyedViewport != null)
		{
			EventNodeDestroyedViewport(theNodeID);
		}
	}
	
	private void OnSceneGraphCameraDeleted(Guid theNodeID)
	{
		if(itsSceneGraphCameras.ContainsKey(theNodeID))
		{
			itsSceneGraphCameras.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
	}
	
	private void OnSceneGraphLineDeleted(Guid theNodeID)
	{
		if(itsSceneGraphLines.ContainsKey(theNodeID))
		{
			itsSceneGraphLines.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
	}
	
	private void OnSceneGraphAnimationDeleted(Guid theNodeID)
	{
		if(itsSceneGraphAnimations.ContainsKey(theNodeID))
		{
			itsSceneGraphAnimations.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
	}
	
	private void OnSceneGraphImageDeleted(Guid theNodeID)
	{
		if(itsSceneGraphImages.ContainsKey(theNodeID))
		{
			itsSceneGraphImages.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
	}

 	private void OnSceneGraphMeshDeleted(Guid theNodeID)
	{
		if(itsSceneGraphMeshes.ContainsKey(theNodeID))
		{
			itsSceneGraphMeshes.Remove(theNodeID);
		}
		
		OnSceneGraphNodeDeleted(theNodeID);
	}

	private void OnSceneGraphNodeDeleted(Guid theNodeID)
	{
		// The node is looked up before its key is removed, since the lists and lock maps below are
		// keyed by the object, not the Guid.
		TTSceneGraphNode aNode = GetSceneGraphNode(theNodeID);
		
		itsSceneGraphNodes.Remove(theNodeID);
		
		itsSceneGraphRootNodes.Remove(aNode);
		itsSceneGraphRootNodesSelected.Remove(aNode);
		itsSceneGraphFavouritesSelected.Remove(aNode);
		itsSceneGraphRootNodesActive.Remove(aNode);
		
		itsSceneGraphNodesSelected.Remove(aNode);
		itsSceneGraphNodesLocked.Remove(aNode);
		itsSceneGraphNodesLockedActive.Remove(aNode);
		
		// itsSceneGraphNodesSortedByDepth is not cleaned here; it is rebuilt on the next
		// UpdateMethod.
		itsSceneGraphNodesActive.Remove(aNode);
	}
	
	//------change stuff------------------//
	public void MoveNodeToOrFromNirvana(TTSceneGraphNode theNode, TTSceneGraphNode theParent)
	{
		// Only the GameObject's active flag changes; no parenting happens here. A parent equal to
		// itsNirvana hides the node, and any other parent, null included, shows it.
		Transform aNodeTransform = theNode.GetTransform();
		
		if(theParent == itsNirvana)
		{
			aNodeTransform.gameObject.SetActive(false);
		}
		else
		{
			aNodeTransform.gameObject.SetActive(true);
		}
	}
	
	private void AddRemoveRootNode(TTSceneGraphNode theNode, bool theIsRoot)
	{
		// Raised by a node whenever its root status changes. The plain Add below is not
		// duplicate-checked, while the root-layer list goes through AddNodeToListSecure.
		if(theIsRoot == true)
		{
			itsSceneGraphRootNodes.Add(theNode);
			
			if(theNode is TTSceneGraphLayer)
			{
				AddNodeToListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayers, theNode as TTSceneGraphLayer, "RootLayers");
			}
			
			if(theNode.GetID() != itsIDNirvana)
			{
				if(EventNodeMadeRoot != null)
				{
					EventNodeMadeRoot(theNode.GetID(), true);
				}
			}
		}
		else
		{
			// Losing root status drops the node from the root-only selection and activity lists,
			// but it stays in itsSceneGraphNodesSelected and itsSceneGraphNodesActive.
			itsSceneGraphRootNodes.Remove(theNode);
			
			RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesSelected, theNode, "RootNodesSelected");
			RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesActive, theNode, "RootNodesActive");
			
			if(theNode is TTSceneGraphLayer)
			{
				RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayers, theNode as TTSceneGraphLayer, "RootLayers");
				
				RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayersSelected, theNode as TTSceneGraphLayer, "RootLayersSelected");
			}
			else if(theNode is TTSceneGraphEmpty)
			{
				RemoveNodeFromListSecure<TTSceneGraphEmpty>(ref itsSceneGraphRootEmptiesSelected, theNode as TTSceneGraphEmpty, "EmptiesSelected");
			}
			else if(theNode is TTSceneGraphViewport)
			{
				RemoveNodeFromListSecure<TTSceneGraphViewport>(ref itsSceneGraphRootViewportsSelected, theNode as TTSceneGraphViewport, "ViewportsSelected");
			}
			
			if(theNode.GetID() != itsIDNirvana)
			{
				if(EventNodeMadeRoot != null)
				{
					EventNodeMadeRoot(theNode.GetID(), false);
				}
			}
		}
	}
	 
	public bool GetNodeHasContent(TTSceneGraphNode theRootNode)
	{
		// Walks the whole subtree, root included, and returns true at the first layer whose
		// GetHasContent is true; non-layer nodes are ignored, so a tree without layers yields
		// false.
		List<TTSceneGraphNode> aListOfNodesInTree = new List<TTSceneGraphNode>();
		GetNodeTree(theRootNode, ref aListOfNodesInTree);
		
		foreach(TTSceneGraphNode aNode in aListOfNodesInTree)
		{
			TTSceneGraphLayer aLayer = aNode as TTSceneGraphLayer;
			
			if(aLayer != null && aLayer.GetHasContent())
			{
				return true;
			}
		}
		
		return false;
	}
	
	public void GetNodeTree(TTSceneGraphNode theRoot, ref List<TTSceneGraphNode> theListOfNodesInTree)
	{
		// Pre-order depth first: root A with children B (which has child C) and D appends A, B, C,
		// D. It appends without clearing, so callers pass a fresh list.
		theListOfNodesInTree.Add(theRoot);
		
		
		foreach(TTSceneGraphNode aChild in theRoot.GetChildNodes())
		{
			GetNodeTree(aChild, ref theListOfNodesInTree);
		}
	}
	
	public void MakeAllSelectedActive()
	{
		// Activates every selected node, then broadcasts the full active list, not only the nodes
		// just activated.
		List<TTSceneGraphNode> aSelectedList = GetSceneGraphNodesSelected();
		
		foreach(TTSceneGraphNode aNode in aSelectedList)
		{
			SetNodeActive(aNode, true);
		}
		
	    itsNetworkClient.SendNodesLockActive(GetSceneGraphNodesActive());
	}
	
	public void MakeAllActiveSelected()
	{
		// Deactivates every selected node while leaving it selected, then broadcasts the now
		// smaller active list.
		List<TTSceneGraphNode> aSelectedList = GetSceneGraphNodesSelected();
		
		foreach(TTSceneGraphNode aNode in aSelectedList)
		{
			SetNodeActive(aNode, false);
		}
		
	    itsNetworkClient.SendNodesLockActive(GetSceneGraphNodesActive());
	}
	
	public void SetTreeSelected(TTSceneGraphNode theRootNode, bool theSelect)
	{
		// Only the root's current state is compared. If it already matches theSelect, the method
		// returns, and descendants whose state differs are left untouched.
		bool aNodeIsCurrentlySelected = GetSceneGraphNodesSelected().Contains(theRootNode);
		
		if(aNodeIsCurrentlySelected == theSelect)
		{
			return;
		}
		
		{
			List<TTSceneGraphNode> aListOfNodesInTree = new List<TTSceneGraphNode>();
			GetNodeTree(theRootNode, ref aListOfNodesInTree);
			
			foreach(TTSceneGraphNode aNode in aListOfNodesInTree)
			{
				// Locked nodes and nodes other than layers, empties and viewports pass through
				// SetNodeSelected unchanged.
				SetNodeSelected(aNode, theSelect);
			}
		}
		
		// Deselecting also deactivates (see SetNodeSelected), so the active-lock list is resent;
		// the select path sends nothing here, and SelectionChanged covers the lock list.
		if(theSelect == false)
		{
		    itsNetworkClient.SendNodesLockActive(GetSceneGraphNodesActive());
		}
	}
	
	public void DeselectNodesSelected()
	{
		List<TTSceneGraphNode> aSelectedList = GetSceneGraphNodesSelected();
		
		
		// The count is read first because each SetNodeSelected call removes the head from this
		// same list; with three selected nodes, three calls each deselect index 0.
		int aLength = aSelectedList.Count;
		for(int i=0; i< aLength; i++)
		{
			SetNodeSelected(aSelectedList[0], false);
		}
		
		// Deselection cleared the active flags, so the reduced active list is broadcast.
		itsNetworkClient.SendNodesLockActive(GetSceneGraphNodesActive());
	}
	
	public void SelectionChanged()
	{
		itsSceneGraphFavouritesSelected.Clear(); // because gui-favs may be moved from root to inner level because nodes become non-root. in this case it is best to reset all
		itsSceneGraphFavouriteLayersSelected.Clear();
		itsSceneGraphFavouriteEmptiesSelected.Clear();
		itsSceneGraphFavouriteViewportsSelected.Clear();
		
	    // Only root selections are sent; receiving clients lock the whole subtree under each id.
	    List<TTSceneGraphNode> aSelectedList = GetSceneGraphRootNodesSelected();
	    itsNetworkClient.SendNodesLock(aSelectedList);
	    
		if(EventSelectionChanged != null)
		{
			// The count is taken again after the lock message is sent, from the same live list.
			EventSelectionChanged( GetSceneGraphRootNodesSelected().Count);
		}
	}
	
	public void FavouriteSelectionChanged()
	{
		if(EventFavouriteSelectionChanged != null)
		{
			EventFavouriteSelectionChanged();
		}
	}
	
	//----------favourites--------------//
	public void ClearFavouritesSelected()
	{
		itsSceneGraphFavouritesSelected.Clear();
		itsSceneGraphFavouriteLayersSelected.Clear();
		itsSceneGraphFavouriteEmptiesSelected.Clear();
		itsSceneGraphFavouriteViewportsSelected.Clear();
	}
	
	public List<TTSceneGraphNode> GetFavouritesSelected()
	{
		return itsSceneGraphFavouritesSelected;
	}
	
	public bool GetIsFavouriteSelected(TTSceneGraphNode theFavourite)
	{
		return itsSceneGraphFavouritesSelected.Contains(theFavourite);
	}
	
	public void SetFavouriteSelected(TTSceneGraphNode theNode, bool theIsSelected)
	{
		// The typed favourite lists mirror the general one; the else-if chain files a node under
		// the first matching kind only.
		if(theIsSelected == true)
		{
			AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphFavouritesSelected, theNode, "FavouritesSelected");
			
			if(theNode is TTSceneGraphLayer)
			{
				AddNodeToListSecure<TTSceneGraphLayer>(ref itsSceneGraphFavouriteLayersSelected, theNode as TTSceneGraphLayer, "FavouriteLayersSelected");
			}
			else if(theNode is TTSceneGraphEmpty)
			{
				AddNodeToListSecure<TTSceneGraphEmpty>(ref itsSceneGraphFavouriteEmptiesSelected, theNode as TTSceneGraphEmpty, "FavouriteEmptiesSelected");
			}
			else if(theNode is TTSceneGraphViewport)
			{
				AddNodeToListSecure<TTSceneGraphViewport>(ref itsSceneGraphFavouriteViewportsSelected, theNode as TTSceneGraphViewport, "FavouriteViewportsSelected");
			}			
		}
		else
		{
 			// Removal of a node that is not favourited is a no-op in every list.
 			RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphFavouritesSelected, theNode, "FavouritesSelected");
			
			if(theNode is TTSceneGraphLayer)
			{
				RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphFavouriteLayersSelected, theNode as TTSceneGraphLayer, "FavouriteLayersSelected");
			}
			else if(theNode is TTSceneGraphEmpty)
			{
				RemoveNodeFromListSecure<TTSceneGraphEmpty>(ref itsSceneGraphFavouriteEmptiesSelected, theNode as TTSceneGraphEmpty, "FavouriteEmptiesSelected");
			}
			else if(theNode is TTSceneGraphViewport)
			{
				RemoveNodeFromListSecure<TTSceneGraphViewport>(ref itsSceneGraphFavouriteViewportsSelected, theNode as TTSceneGraphViewport, "FavouriteViewportsSelected");
			}
		}
	}

    private void HandleEventReceivedClientDisconnected(string theNetworkID)
    {
        // Only the departed client's entries are dropped; locks held by other clients remain.
        RemoveLocksForNetworkID(theNetworkID);
        RemoveLocksActiveForNetworkID(theNetworkID);
        
        if(EventLockingChanged != null)
        {
            EventLockingChanged();
        }
    }
    
    private void HandleEventReceivedClientDisconnect()
    {
        // The local client lost its connection, so every remote lock and active lock is cleared,
        // whoever held it.
        RemoveLocks();
        
		if(EventLockingChanged != null)
        {
			EventLockingChanged();
        }
    }
    
    private void HandleEventJoinSession()
    {
		// Joining a session discards the local graph except for the viewports
		// DeleteAllSceneGraphNodes spares.
		DeleteAllSceneGraphNodes();
    }
	
	private void RemoveLocksForNetworkID(string theNetworkID)
	{
		// Matching keys are collected first and removed afterwards, because removing from a
		// Dictionary while enumerating it throws InvalidOperationException.
		List<TTSceneGraphNode> aListToRemove = new List<TTSceneGraphNode>();
		
        foreach(KeyValuePair<TTSceneGraphNode, string> aPair in itsSceneGraphNodesLocked)
        {
            if(aPair.Value == theNetworkID)
            {
                aListToRemove.Add(aPair.Key);
            }
        }
        
		foreach(TTSceneGraphNode aNode in aListToRemove)
		{
			itsSceneGraphNodesLocked.Remove(aNode);
		}
	}
    
    private void RemoveLocks()
    {
        // Clears both lock maps; selection and active lists are not touched.
        itsSceneGraphNodesLocked.Clear();
        itsSceneGraphNodesLockedActive.Clear();
    }
    
	private void RemoveLocksActiveForNetworkID(string theNetworkID)
	{
		// Same collect-then-remove pattern as RemoveLocksForNetworkID, applied to the active-lock
		// map.
		List<TTSceneGraphNode> aListToRemove = new List<TTSceneGraphNode>();
		
        foreach(KeyValuePair<TTSceneGraphNode, string> aPair in itsSceneGraphNodesLockedActive)
        {
            if(aPair.Value == theNetworkID)
            {
                aListToRemove.Add(aPair.Key);
            }
        }
        
		foreach(TTSceneGraphNode aNode in aListToRemove)
		{
			itsSceneGraphNodesLockedActive.Remove(aNode);
		}
	}
	
	private void HandleEventReceivedNodeLock(TTNetworkMessageNodeLock theMessage)
	{
		// Each message replaces the sender's whole lock set: its old entries are dropped first,
		// then the subtree of every listed root is locked again.
		RemoveLocksForNetworkID(theMessage.itsNetworkID);
		
		foreach(string aRootID in theMessage.itsNodeIDs)
		{
			// new Guid throws FormatException for a malformed id string, which ends handling of
			// the rest of the message.
			Guid aRootNodeID = new Guid(aRootID);
			
			TTSceneGraphNode aRootNode = GetSceneGraphNode(aRootNodeID);
			
			List<TTSceneGraphNode> aListOfNodesInTree = new List<TTSceneGraphNode>();
			if(aRootNode == null)
			{
				UnityEngine.Debug.LogError("theRootIsNull: " + aRootNodeID);
				continue;
			}
			GetNodeTree(aRootNode, ref aListOfNodesInTree);
			
			foreach(TTSceneGraphNode aNode in aListOfNodesInTree)
			{
				// A node this client has selected is deselected instead of being recorded as
				// locked. Example: sender X locks A with children B and C, and B is selected here;
				// A and C map to X, and B is deselected.
				if(itsSceneGraphNodesSelected.Contains(aNode))
				{
					SetNodeSelected(aNode, false);
				}
				else if(itsSceneGraphNodesLocked.ContainsKey(aNode) == false)
				{
					itsSceneGraphNodesLocked.Add(aNode, theMessage.itsNetworkID);
				}
			}
		}
		
		if(EventLockingChanged != null)
		{
			EventLockingChanged();
		}
	}
	
	private void HandleEventReceivedNodeLockActive(TTNetworkMessageNodeLockActive theMessage)
	{
		// Same replace-then-add pattern as HandleEventReceivedNodeLock, but local selection is not
		// touched, and unknown root ids are skipped without logging.
		RemoveLocksActiveForNetworkID(theMessage.itsNetworkID);
		
		foreach(string aRootID in theMessage.itsNodeIDs)
		{
			Guid aRootNodeID = new Guid(aRootID);
			
			TTSceneGraphNode aRootNode = GetSceneGraphNode(aRootNodeID);
			
			List<TTSceneGraphNode> aListOfNodesInTree = new List<TTSceneGraphNode>();
			if(aRootNode == null)
			{
				continue;
			}
			GetNodeTree(aRootNode, ref aListOfNodesInTree);
			
			foreach(TTSceneGraphNode aNode in aListOfNodesInTree)
			{
				// The first client to mark a node active keeps the entry; later senders are
				// ignored for that node.
				if(itsSceneGraphNodesLockedActive.ContainsKey(aNode) == false)
				{
					itsSceneGraphNodesLockedActive.Add(aNode, theMessage.itsNetworkID);
				}
			}
		}
		
		if(EventLockingChanged != null)
		{
			EventLockingChanged();
		}
	}
	
	public bool GetNodeIsLocked(TTSceneGraphNode theNode)
	{
		return itsSceneGraphNodesLocked.ContainsKey(theNode);
	}
	
	public bool GetNodeIsLockedActive(TTSceneGraphNode theNode)
	{
		return itsSceneGraphNodesLockedActive.ContainsKey(theNode);
	}
	
	public void SetNodeSelected(TTSceneGraphNode theNode, bool theIsSelected)
	{
		// A remote lock blocks both selecting and deselecting, so a locked node's local state
		// stays frozen until the lock is lifted.
		if(itsSceneGraphNodesLocked.ContainsKey(theNode))
		{
			return;
		}
		// Only layers, empties and viewports can be selected; any other node kind is ignored
		// without an event.
		if(
		   theNode is TTSceneGraphLayer ||
		   theNode is TTSceneGraphEmpty ||
		   theNode is TTSceneGraphViewport
		   )
		{
			if(theIsSelected == true)
			{   // order is important: first children, then parent
				AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphNodesSelected, theNode, "NodesSelected");
				
				if(theNode is TTSceneGraphLayer)
				{
					AddNodeToListSecure<TTSceneGraphLayer>(ref itsSceneGraphLayersSelected, theNode as TTSceneGraphLayer, "LayersSelected");
				}
				else if(theNode is TTSceneGraphEmpty)
				{
					AddNodeToListSecure<TTSceneGraphEmpty>(ref itsSceneGraphEmptiesSelected, theNode as TTSceneGraphEmpty, "EmptiesSelected");
				}
				else if(theNode is TTSceneGraphViewport)
				{
					AddNodeToListSecure<TTSceneGraphViewport>(ref itsSceneGraphViewportsSelected, theNode as TTSceneGraphViewport, "ViewportsSelected");
				}
				
				
				// Root membership is checked at call time, so a node that becomes root later is
				// not added to the root-selected lists until it is selected again.
				if(itsSceneGraphRootNodes.Contains(theNode))
				{
					AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesSelected, theNode, "RootNodesSelected");
					
					if(theNode is TTSceneGraphLayer)
					{
						AddNodeToListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayersSelected, theNode as TTSceneGraphLayer, "RootLayersSelected");
					}
					else if(theNode is TTSceneGraphEmpty)
					{
						AddNodeToListSecure<TTSceneGraphEmpty>(ref itsSceneGraphRootEmptiesSelected, theNode as TTSceneGraphEmpty, "RootEmptiesSelected");
					}
					else if(theNode is TTSceneGraphViewport)
					{
						AddNodeToListSecure<TTSceneGraphViewport>(ref itsSceneGraphRootViewportsSelected, theNode as TTSceneGraphViewport, "RootViewportsSelected");
					}
				}
				
				if(EventNodeSelected != null)
				{
					EventNodeSelected(theNode.GetID());
				}
			}
			else
			{   // order is important: first children, then parent
				// Deactivating before removal means a node deselected through here never stays
				// active.
				SetNodeActive(theNode, false);
				
				RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphNodesSelected, theNode, "NodesSelected");
				
				if(theNode is TTSceneGraphLayer)
				{
					RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphLayersSelected, theNode as TTSceneGraphLayer, "LayersSelected");
				}
				else if(theNode is TTSceneGraphEmpty)
				{
					RemoveNodeFromListSecure<TTSceneGraphEmpty>(ref itsSceneGraphEmptiesSelected, theNode as TTSceneGraphEmpty, "EmptiesSelected");
				}
				else if(theNode is TTSceneGraphViewport)
				{
					RemoveNodeFromListSecure<TTSceneGraphViewport>(ref itsSceneGraphViewportsSelected, theNode as TTSceneGraphViewport, "ViewportsSelected");
				}
				
				
				if(itsSceneGraphRootNodes.Contains(theNode))
				{
					RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesSelected, theNode, "RootNodesSelected");
		
					if(theNode is TTSceneGraphLayer)
					{
						RemoveNodeFromListSecure<TTSceneGraphLayer>(ref itsSceneGraphRootLayersSelected, theNode as TTSceneGraphLayer, "RootLayersSelected");
					}
					else if(theNode is TTSceneGraphEmpty)
					{
						RemoveNodeFromListSecure<TTSceneGraphEmpty>(ref itsSceneGraphRootEmptiesSelected, theNode as TTSceneGraphEmpty, "EmptiesSelected");
					}
					else if(theNode is TTSceneGraphViewport)
					{
						RemoveNodeFromListSecure<TTSceneGraphViewport>(ref itsSceneGraphRootViewportsSelected, theNode as TTSceneGraphViewport, "ViewportsSelected");
					}
				}
				
				if(EventNodeDeselected != null)
				{
					EventNodeDeselected(theNode.GetID());
				}
			}
		}
	}
	
	private void AddNodeToListSecure<T>(ref List<T> theList, T theNode, String theListName) where T : TTSceneGraphNode
	{
		// Makes a repeated add a no-op by a linear Contains scan; the list name argument is not
		// read.
		if(theList.Contains(theNode) == false)
		{
			theList.Add(theNode);
		}
	}
	
	private void RemoveNodeFromListSecure<T>(ref List<T> theList, T theNode, String theListName) where T : TTSceneGraphNode
	{
		// Removing an absent node is a no-op; only the first occurrence is removed.
		if(theList.Contains(theNode) == true)
		{
			theList.Remove(theNode);
		}
	}
	
	//------active------------------------//
	public void SetNodeActive(TTSceneGraphNode theNode, bool theIsActive)
	{
		// Unlike selection, activation has no kind filter or lock check, and the events fire even
		// when the node's state does not change.
		if(theIsActive == true)
		{
			AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphNodesActive, theNode, "NodesActive");
			
			// A node is placed in the root-active list only if it is root right now.
			if(itsSceneGraphRootNodes.Contains(theNode) == true)
			{
				AddNodeToListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesActive, theNode, "RootNodesActive");
			}
			
			if(EventNodeActivated != null)
			{
				EventNodeActivated(theNode.GetID());
			}
		}
		else
		{
			RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphNodesActive, theNode, "NodesActive");
			
			if(itsSceneGraphRootNodes.Contains(theNode) == true)
			{
				RemoveNodeFromListSecure<TTSceneGraphNode>(ref itsSceneGraphRootNodesActive, theNode, "RootNodesActive");
			}

			if(EventNodeDeactivated != null)
			{
				EventNodeDeactivated(theNode.GetID());
			}
		}
	}
	
	//--------------------------------------------------------------------------
	public int CompareNodesByDepth(TTSceneGraphNode theNode1, TTSceneGraphNode theNode2)
	{
		// Orders ascending by world depth: depths 3990 and 4000 give a negative result, so the
		// 3990 node sorts first.
		float aDepthNode1 = theNode1.GetDepthWorld();
		float aDepthNode2 = theNode2.GetDepthWorld();
		
		return aDepthNode1.CompareTo(aDepthNode2);
	}


	
	//-----setters-------------------------//
	public void AddSceneGraphAnimationsNode(TTSceneGraphAnimations theAnimationsNode, TTSceneGraphNode theParent)
	{
		// The root-status handler is attached on every call, while the dictionary entries and
		// destroy handler are set only on the first registration of an id.
		theAnimationsNode.EventChangeRootStatus += AddRemoveRootNode;
		
		if(itsSceneGraphAnimationNodes.ContainsKey(theAnimationsNode.GetID()) == false)
		{
			if(theParent != null)
			{
				// The parent is set before the node is stored, and an animations node with no
				// parent is logged as an error but still registered.
				theAnimationsNode.SetParent(theParent);
			}
			else
			{
				DORRATECDebug.LogError("TTSceneGraphAnimations node must not be set as root node! ", "TTSceneGraph");
			}
			
			itsSceneGraphAnimationNodes[theAnimationsNode.GetID()] = theAnimationsNode;
			itsSceneGraphNodes[theAnimationsNode.GetID()] = theAnimationsNode;
			theAnimationsNode.EventDestroy += OnSceneGraphAnimationsNodeDeleted;
		}
		
		// EventNodeCreated is raised even when the id was already registered.
		if(EventNodeCreated != null)
		{
			EventNodeCreated(theAnimationsNode.GetID());
		}
	}
	public void AddSceneGraphRecording(TTSceneGraphRecording theRecording)
	{
		// A recording is stored without parenting or root assignment, so its root status depends
		// on what the node itself later reports.
		theRecording.EventChangeRootStatus += AddRemoveRootNode;
		
		if(itsSceneGraphRecordings.ContainsKey(theRecording.GetID()) == false)
		{
			itsSceneGraphRecordings[theRecording.GetID()] = theRecording;
			itsSceneGraphNodes[theRecording.GetID()] = theRecording;
			theRecording.EventDestroy += OnSceneGraphRecordingNodeDeleted;
		}
		
		if(EventNodeCreated != null)
		{
			EventNodeCreated(theRecording.GetID());
		}
	}


	public void AddSceneGraphLayer(TTSceneGraphLayer theSceneGraphLayer)
	{
		theSceneGraphLayer.EventChangeRootStatus += AddRemoveRootNode;
		
		// A layer id that is already registered changes nothing beyond the extra root-status
		// subscription, and raises no created event.
		if(itsSceneGraphLayers.ContainsKey(theSceneGraphLayer.GetID()) == false)
		{
			Guid aNodeID = theSceneGraphLayer.GetID();
			
			itsSceneGraphLayers[aNodeID] = theSceneGraphLayer;
			itsSceneGraphLayersDepthsortedList.Add(theSceneGraphLayer);
			itsSceneGraphNodes[aNodeID] = theSceneGraphLayer;
			theSceneGraphLayer.EventDestroy += OnSceneGraphLayerDeleted;

			if(EventNodeCreated != null)
			{
				EventNodeCreated(theSceneGraphLayer.GetID());
			}
			
			// The layer is made root under this component's transform only after subscribers have
			// heard of its creation.
			theSceneGraphLayer.SetIsRootNode(transform, null);
		}
	}
	
	public void AddSceneGraphEmpty(TTSceneGraphEmpty theEmpty, List<TTSceneGraphNode> theChildNodes)
	{
		Guid aNodeID = theEmpty.GetID();
		
		theEmpty.EventChangeRootStatus += AddRemoveRootNode;
		
		// There is no duplicate check, so a second registration of the same id overwrites both
		// dictionary entries and attaches another destroy handler.
		itsSceneGraphEmpties[aNodeID] = theEmpty;
		itsSceneGraphNodes[aNodeID] = theEmpty;
		theEmpty.EventDestroy += OnSceneGraphEmptyDeleted;
		
		// The nirvana node is registered like any empty but announces nothing.
		if(aNodeID != itsIDNirvana)
		{
			if(EventNodeCreated != null)
			{
				EventNodeCreated(aNodeID);
			}
		}

		theEmpty.SetIsRootNode(transform, null);
	}

	
	public void AddSceneGraphViewport(TTSceneGraphViewport theViewport)
	{
		theViewport.EventChangeRootStatus += AddRemoveRootNode;

		// The depth is set before the viewport is stored and announced, so EventNodeCreated
		// subscribers already see it.
		float aDepth = itsDataStoreNodeDepthManager.GetNewCreationDepth(true, false);

		theViewport.SetDepth(aDepth, false);


		itsSceneGraphViewports[theViewport.GetID()] = theViewport;
		itsSceneGraphNodes[theViewport.GetID()] = theViewport;
		theViewport.EventDestroy += OnSceneGraphViewportDeleted;

		if(EventNodeCreated != null)
		{
			EventNodeCreated(theViewport.GetID());
		}
		
		theViewport.SetIsRootNode(transform, null);
	}
	
	public void AddSceneGraphCamera(TTSceneGraphCamera theCamera)
	{
		// Cameras overwrite any existing entry with the same id and are made root under this
		// transform after the created event.
		Guid aNodeID = theCamera.GetID();
		theCamera.EventChangeRootStatus += AddRemoveRootNode;
		
		itsSceneGraphCameras[theCamera.GetID()] = theCamera;
		itsSceneGraphNodes[theCamera.GetID()] = theCamera;
		theCamera.EventDestroy += OnSceneGraphCameraDeleted;
		
		if(EventNodeCreated != null)
		{
			EventNodeCreated(aNodeID);
		}
		
		theCamera.SetIsRootNode(transform, null);
	}
	
	public void AddSceneGraphLine(TTSceneGraphLine theSceneGraphLine)
	{
		// Lines are stored and announced without SetIsRootNode, unlike layers, empties, viewports
		// and cameras.
		theSceneGraphLine.EventChangeRootStatus += AddRemoveRootNode;
		
		itsSceneGraphLines[theSceneGraphLine.GetID()] = theSceneGraphLine;
		itsSceneGraphNodes[theSceneGraphLine.GetID()] = theSceneGraphLine;
		theSceneGraphLine.EventDestroy += OnSceneGraphLineDeleted;

		if(EventNodeCreated != null)
		{
			EventNodeCreated(theSceneGraphLine.GetID());
		}
	}
	
	public void AddSceneGraphAnimation(TTSceneGraphAnimation theSceneGraphAnimation)
	{
		// Animations follow the same store-and-announce pattern as lines, with no root assignment
		// here.
		theSceneGraphAnimation.EventChangeRootStatus += AddRemoveRootNode;
		
		itsSceneGraphAnimations[theSceneGraphAnimation.GetID()] = theSceneGraphAnimation;
		itsSceneGraphNodes[theSceneGraphAnimation.GetID()] = theSceneGraphAnimation;
		theSceneGraphAnimation.EventDestroy += OnSceneGraphAnimationDeleted;

		if(EventNodeCreated != null)
		{
			EventNodeCreated(theSceneGraphAnimation.GetID());
		}
	}
	
	public void AddSceneGraphImage(TTSceneGraphImage theSceneGraphImage)
	{
		theSceneGraphImage.EventChangeRootStatus += AddRemoveRootNode;
		
		Guid aNodeID = theSceneGraphImage.GetID();
		
		// Images take a creation depth from the depth manager, with different arguments from
		// viewports, before being stored.
		theSceneGraphImage.SetDepth(itsDataStoreNodeDepthManager.GetNewCreationDepth(false, false), false);
		
		itsSceneGraphImages[aNodeID] = theSceneGraphImage;
		itsSceneGraphNodes[aNodeID] = theSceneGraphImage;
		theSceneGraphImage.EventDestroy += OnSceneGraphImageDeleted;
		
		if(EventNodeCreated != null)
		{
			EventNodeCreated(theSceneGraphImage.GetID());
		}
	}
	public void AddSceneGraphMesh(TTSceneGraphMesh theSceneGraphMesh)
	{
		// Meshes are stored and announced without a depth or root assignment.
		theSceneGraphMesh.EventChangeRootStatus += AddRemoveRootNode;
		
		itsSceneGraphMeshes[theSceneGraphMesh.GetID()] = theSceneGraphMesh;
		itsSceneGraphNodes[theSceneGraphMesh.GetID()] = theSceneGraphMesh;
		theSceneGraphMesh.EventDestroy += OnSceneGraphMeshDeleted;
		
		if(EventNodeCreated != null)
		{
			EventNodeCreated(theSceneGraphMesh.GetID());
		}
	}
	
	//------getters-----------------------//
	public TTSceneGraphNode GetSceneGraphRootNode(int theIndex)
	{
		// An index outside the root list throws ArgumentOutOfRangeException.
		return itsSceneGraphRootNodes[theIndex];
	}
	
	public List<TTSceneGraphNode> GetSceneGraphRootNodes()
	{
		return itsSceneGraphRootNodes;
	}

	public List<TTSceneGraphNode> GetSceneGraphRootNodesSortedByDepth()
	{
		// Despite the name, this returns the full list built by RecalculateRealWorldDepthValues:
		// each root followed by the nodes its RecalculateWorldDepth appended.
		return itsSceneGraphNodesSortedByDepth;
	}
	
	public List<TTSceneGraphLayer> GetSceneGraphRootLayers()
	{
		return itsSceneGraphRootLayers;
	}
	
	// lists sorted by usage, all root ones together, all other together, easy for fast calc of lock freedom
	public List<TTSceneGraphNode> GetSceneGraphRootNodesSelected()
	{
		return itsSceneGraphRootNodesSelected;
	}

	public List<TTSceneGraphLayer> GetSceneGraphRootLayersSelected()
	{
		return itsSceneGraphRootLayersSelected;
	}
	
	public List<TTSceneGraphLayer> GetSceneGraphFavouriteLayersSelected()
	{
		return itsSceneGraphFavouriteLayersSelected;
	}
	
	public List<TTSceneGraphEmpty> GetSceneGraphRootEmptiesSelected()
	{
		return itsSceneGraphRootEmptiesSelected;
	}
	
	public List<TTSceneGraphEmpty> GetSceneGraphFavouriteEmptiesSelected()
	{
		return itsSceneGraphFavouriteEmptiesSelected;
	}
	
	public List<TTSceneGraphViewport> GetSceneGraphRootViewportsSelected()
	{
		return itsSceneGraphRootViewportsSelected;
	}
	
	public List<TTSceneGraphViewport> GetSceneGraphFavouriteViewportsSelected()
	{
		return itsSceneGraphFavouriteViewportsSelected;
	}
	
	public List<TTSceneGraphNode> GetSceneGraphRootNodesActive()
	{
		return itsSceneGraphRootNodesActive;
	}

	
	// from here all nodes independent of root
	public List<TTSceneGraphNode> GetSceneGraphNodesSelected()
	{
		return itsSceneGraphNodesSelected;
	}
	
	public List<TTSceneGraphLayer> GetSceneGraphLayersSelected()
	{
		return itsSceneGraphLayersSelected;
	}
	
	public List<TTSceneGraphEmpty> GetSceneGraphEmptiesSelected()
	{
		return itsSceneGraphEmptiesSelected;
	}
	
	public List<TTSceneGraphViewport> GetSceneGraphViewportsSelected()
	{
		return itsSceneGraphViewportsSelected;
	}
	
	public List<TTSceneGraphNode> GetSceneGraphNodesActive()
	{
		return itsSceneGraphNodesActive;
	}
	
	
	public TTSceneGraphNode GetSceneGraphNode(Guid theObjectID)
	{
		// A missing id logs a warning and returns null; callers that dereference the result at
		// once need the id to exist.
		if(itsSceneGraphNodes.ContainsKey(theObjectID))
		{
			return itsSceneGraphNodes[theObjectID];
		}
		
		UnityEngine.Debug.LogWarning("cannot find node with id: " + theObjectID);
		return null;
	}
	
	public void DeleteSceneGraphNode(Guid theNodeID)
	{
		TTSceneGraphNode aNode = GetSceneGraphNode(theNodeID);

		// A root node takes its whole tree with it; any other node is destroyed alone. An unknown
		// id leaves aNode null, and this line then throws NullReferenceException.
		if(aNode.GetIsRootNode() == true)
		{
			aNode.DestroyTree();
		}
		else
		{
			aNode.Destroy();
		}
	}

	public void DeleteAllSceneGraphNodes()
	{
		// The root list is copied because destroying nodes can remove them from
		// itsSceneGraphRootNodes, which would break a foreach over the live list.
		List<TTSceneGraphNode> aListOfAllRootNodes = new List<TTSceneGraphNode>(GetSceneGraphRootNodes());
		foreach(TTSceneGraphNode aNode in aListOfAllRootNodes)
		{
            TTSceneGraphViewport aViewport = aNode as TTSceneGraphViewport;
            
            if(aViewport == null)
            {
				aNode.DestroyTree();
            }
            else if(aViewport.GetID() != TTDisplayManager.itsSimulatedViewportID1 &&
                    aViewport.GetID() != TTDisplayManager.itsSimulatedViewportID2 &&
                    aViewport.GetDisplay() == null)
            {
				aNode.DestroyTree();
            }
		}
	}

	public Dictionary<Guid, TTSceneGraphLayer> GetSceneGraphLayers()
	{
		return itsSceneGraphLayers;
	}
	
	public List<TTSceneGraphLayer> GetSceneGraphLayersAsDepthsortedList()
	{
		return itsSceneGraphLayersDepthsortedList;
	}
	
	public TTSceneGraphLayer GetSceneGraphLayer(Guid theID)
	{
		if(itsSceneGraphLayers.ContainsKey(theID))
		{
			return itsSceneGraphLayers[theID];
		}
		
		return null;
	}
	
	public Dictionary<Guid, TTSceneGraphEmpty> GetSceneGraphEmpties()
	{
		return itsSceneGraphEmpties;
	}
	
	public TTSceneGraphEmpty GetSceneGraphEmpty(Guid theID)
	{
		if(itsSceneGraphEmpties.ContainsKey(theID))
		{
			return itsSceneGraphEmpties[theID];
		}
		
		return null;
	}
	
	public Dictionary<Guid, TTSceneGraphViewport> GetSceneGraphViewports()
	{
		return itsSceneGraphViewports;
	}
	
	public TTSceneGraphViewport GetSceneGraphViewport(Guid theID)
	{
		if(itsSceneGraphViewports.ContainsKey(theID))
		{
			return itsSceneGraphViewports[theID];
		}
		
		return null;
	}
	
	public Dictionary<Guid, TTSceneGraphCamera> GetSceneGraphCameras()
	{
		return itsSceneGraphCameras;
	}
	
	public TTSceneGraphCamera GetSceneGraphCamera(Guid theID)
	{
		if(itsSceneGraphCameras.ContainsKey(theID))
		{
			return itsSceneGraphCameras[theID];
		}
		
		return null;
	}
	
	public Dictionary<Guid, TTSceneGraphAnimations> GetSceneGraphAnimationsNodes()
	{
		return itsSceneGraphAnimationNodes;
	}
	
	public TTSceneGraphAnimations GetSceneGraphAnimationsNode(Guid theID)
	{
		if(itsSceneGraphAnimationNodes.ContainsKey(theID))
		{
			return itsSceneGraphAnimationNodes[theID];
		}
		
		return null;
	}

	public Dictionary<Guid, TTSceneGraphAnimation> GetSceneGraphAnimations()
	{
		return itsSceneGraphAnimations;
	}
	
	public TTSceneGraphAnimation GetSceneGraphAnimation(Guid theID)
	{
		if(itsSceneGraphAnimations.ContainsKey(theID))
		{
			return itsSceneGraphAnimations[theID];
		}
		
		return null;
	}
	public Dictionary<Guid, TTSceneGraphRecording> GetSceneGraphRecordings()
	{
		return itsSceneGraphRecordings;
	}
	
	public TTSceneGraphRecording GetSceneGraphRecording(Guid theID)
	{
		if(itsSceneGraphRecordings.ContainsKey(theID))
		{
			return itsSceneGraphRecordings[theID];
		}
		
		return null;
	}

	public Dictionary<Guid, TTSceneGraphLine> GetSceneGraphLines()
	{
		return itsSceneGraphLines;
	}
	
	public Dictionary<Guid, TTSceneGraphImage> GetSceneGraphImages()
	{
		return itsSceneGraphImages;
	}
	public Dictionary<Guid, TTSceneGraphMesh> GetSceneGraphMeshes()
	{
		return itsSceneGraphMeshes;
	}

	public TTSceneGraphLine GetSceneGraphLine(Guid theID)
	{
		if(itsSceneGraphLines.ContainsKey(theID))
		{
			return itsSceneGraphLines[theID];
		}
		
		return null;
	}

	public TTSceneGraphImage GetSceneGraphImage(Guid theID)
	{
		if(itsSceneGraphImages.ContainsKey(theID))
		{
			return itsSceneGraphImages[theID];
		}
		
		return null;
	}
	public TTSceneGraphMesh GetSceneGraphMesh(Guid theID)
	{
		if(itsSceneGraphMeshes.ContainsKey(theID))
		{
			return itsSceneGraphMeshes[theID];
		}
		
		return null;
	}
	public List<TTSceneGraphNode> GetSceneGraphNodes(Guid[] theNodeIDs)
	{
		// A null array returns null rather than an empty list; unknown ids are skipped, each
		// logging a warning in GetSceneGraphNode.
		if(theNodeIDs != null)
		{
			List<TTSceneGraphNode> aListOfNodes = new List<TTSceneGraphNode>();
			foreach(Guid anID in theNodeIDs)
			{
				TTSceneGraphNode aNode = GetSceneGraphNode(anID);
				if(aNode != null) // needs to work for nested, too
				{
					aListOfNodes.Add(aNode);
				}
			}
			return aListOfNodes;
		}
		return null;
	}

	//-----------------------------------------------------------
	public void UpdateMethod()
	{
		// World depths must be recalculated before the layer list is sorted, since the sort reads
		// those depths.
		RecalculateRealWorldDepthValues();
		
		itsSceneGraphLayersDepthsortedList.Sort(TTSceneGraphNode.CompareDeptWorld);
	}
	
	public void UpdateAlphaOnRootNodes()
	{
		// Only roots are visited; each root passes alpha on to its own children.
		foreach(TTSceneGraphNode aNode in itsSceneGraphRootNodes)
		{
			aNode.AdaptAlphaChildren();
		}
	}
	
	public TTSceneGraphNode GetFirstParentOfType<T>(Guid theNodeID)
	{
		// An unknown id returns null here, and the next line then throws NullReferenceException.
		TTSceneGraphNode aNode = GetSceneGraphNode(theNodeID);
		
		// The match is exact, so subclasses of T do not count, and the start node itself is tested
		// first. Example: mesh under empty under layer with T = TTSceneGraphLayer returns the
		// layer after two climbs.
		if(aNode.GetType() == typeof(T))
		{
			return aNode;
		}
		
		TTSceneGraphNode aParentNode = aNode.GetParent();
		
		// Reaching a root without a match logs an error and returns null.
		if(aParentNode == null)
		{
			UnityEngine.Debug.LogError("aParentNode is null: " + theNodeID);
			return null;
		}
		
		return GetFirstParentOfType<T>(aParentNode.GetID());
	}
	
	public void GetChildrenOfType<T>(TTSceneGraphNode theRootNode, List<TTSceneGraphNode> theListOfChildren)
	{
		// Descends depth first, excluding theRootNode itself, and appends only exact type matches;
		// the caller's list is not cleared.
		foreach(TTSceneGraphNode aChildNode in theRootNode.GetChildNodes())
		{
			if(aChildNode.GetType() == typeof(T))
			{
				theListOfChildren.Add(aChildNode);
			}
			
			GetChildrenOfType<T>(aChildNode, theListOfChildren);
		}
	}
	
	public TTSceneGraphNode GetRootNode(TTSceneGraphNode theNode)
	{
		// Climbs parent links until a node without a parent, which is returned; a node with no
		// parent is its own root.
		TTSceneGraphNode aParentNode = theNode.GetParent();
		
		if(aParentNode == null)
		{
			return theNode;
		}
		
		return GetRootNode(aParentNode);
	}
	
	private void PrintSceneGraphToConsole(TTSceneGraphNode theNode, int theSpace)
	{
		int aSpaceCount = theSpace;
		String aNodeString = String.Empty;
		for(int i=0; i<aSpaceCount; i++)
		{
			aNodeString += "-";
		}
		
		++aSpaceCount;
		foreach(TTSceneGraphNode aChildNode in theNode.GetChildNodes())
		{
			PrintSceneGraphToConsole(aChildNode, aSpaceCount);
		}
	}
	
	private void RecalculateRealWorldDepthValues()
	{
		// Rebuilt from scratch on every UpdateMethod, so depths always come from the current tree.
		itsSceneGraphNodesSortedByDepth.Clear();
		
		// all nodes are sorted first, then their depths are calculated.
		itsSceneGraphRootNodes.Sort(TTSceneGraphNode.CompareDepthModyfiedByAnimations);
		
		// Each root is added before the nodes its RecalculateWorldDepth appends, so a root comes
		// just before its own entries.
		foreach(TTSceneGraphNode aNode in itsSceneGraphRootNodes)
		{
			itsSceneGraphNodesSortedByDepth.Add(aNode);
			aNode.RecalculateWorldDepth(itsSceneGraphNodesSortedByDepth);
		}
		
		
		
		// Non-viewport nodes are stacked downward from 4000 by thickness, while viewports are
		// pinned at 10 and consume nothing. Example: sorted [layer L thickness 5, viewport V,
		// empty E thickness 2, image I] gives L 4000, V 10, E 3995, I 3993.
		float aRootDepth     = 4000.0f;
		float aDepthTracking = aRootDepth;
		foreach(TTSceneGraphNode aNode in itsSceneGraphNodesSortedByDepth)
		{
			TTSceneGraphViewport aViewport = aNode as TTSceneGraphViewport;
			
			if(aViewport != null)
			{
				aNode.SetDepthWorld(10);
			}
			else
			{
				aNode.SetDepthWorld(aDepthTracking);
				
				aDepthTracking -= aNode.GetThickness();
			}
		}
		
	}
}
