/*
 * Turns pointer gestures in animation mode into selections of whole scene-graph trees. A press
 * creates one trigger cube per pointer. A drag stretches that cube between its start point and the
 * pointer. The cube's trigger callbacks record a true or false state per layer in
 * itsSelectionStatesDuringOneAction. After a delay, UpdateMethod applies those states to root
 * trees and sends locks to the network client, while a tap instead cycles through the trees under
 * the pointer by depth. TTSceneGraphSelectionCube forwards Unity trigger events as node IDs, and
 * TTSelectionBoxManager keeps numbered marquee boxes that follow the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DORRATECUtilities;
using System;
using System.Collections.Generic;

public class TTGuiWorkspaceSelection : TTGuiGestureHandler
{
	public Action EventActivateSelected;

	// member variables
	private TTGuiLayerArea itsLayerArea;
	private TTSceneGraph itsSceneGraph;
	private TTDataStore itsDataStore;
	private TTUniverse itsUniverse;
	private TTData itsData;
	private TTSceneGraphLayerManager itsLayerManager;
	private Camera itsCamera;
	public TTSelectionBoxManager itsModuleSelection;
	public TTNetworkClient itsNetworkClient;
	public TTSceneGraphSelectionCube itsSelectionCubeTemplate;

	/// <summary>
	/// Time.time of the press that started the current action; 0 means nothing is pending, and
	/// UpdateMethod tests for that before applying states.
	/// </summary>
	private float itsPointerDownTime = 0;
	/// <summary>
	/// The cube, start position and box ID maps are all keyed by pointerId; they are filled on
	/// press and emptied together in DestroySelectionCube.
	/// </summary>
	private Dictionary <int, TTSceneGraphSelectionCube> itsSelectionCubes = new Dictionary <int, TTSceneGraphSelectionCube>();
	private Dictionary <int, Vector3> itsSelectionCubeStartPositions = new Dictionary<int, Vector3>();
	private Dictionary <int, int> itsSelectionBoxIDs = new Dictionary<int, int>();
	/// <summary>
	/// Keys are layer IDs, because SaveSelectionStates maps each mesh to its parent layer; the
	/// latest trigger result wins, and the map is cleared on every new press.
	/// </summary>
	private Dictionary<Guid, bool> itsSelectionStatesDuringOneAction = new Dictionary<Guid, bool>();
	private PointerEventData itsDataFirst;
	/// <summary>
	/// Depth of every cube, set once in CalculateScaleFactorForPositionCuve from the camera's clip
	/// range.
	/// </summary>
	private float itsScaleZFactor = 1;
	private Dictionary<int, float> itsSelectionCubeCreationTimes = new Dictionary<int, float>();
	/// <summary>
	/// Seconds a press must be held before UpdateMethod acts; with the default 1.0 and a press at
	/// 10.0, selection starts in the first call after 11.0.
	/// </summary>
	public float itsSelectionDelay = 1.0f;
	/// <summary>
	/// Root of the tree picked by the previous tap; SelectNodeDepenginOnDepth uses it to step to
	/// the next tree under the pointer.
	/// </summary>
	private TTSceneGraphNode itsLastSelectedRootNode;
	/// <summary>
	/// Last collider state applied, so ActivateColliders walks the scene graph only when the state
	/// actually changes.
	/// </summary>
	private bool itsActivateColliders;

	/// <summary>
	/// Resolves shared objects and subscribes to TTData events; itsCamera must be set before the
	/// scale factor is computed, since that step projects through it.
	/// </summary>
	void Start ()
	{
		itsLayerArea = DORRATECAccessor.GetObject <TTGuiLayerArea> ();
		itsLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager> ();
		itsSceneGraph = DORRATECAccessor.GetObject <TTSceneGraph> ();
		itsDataStore = DORRATECAccessor.GetObject<TTDataStore> ();
		itsUniverse = DORRATECAccessor.GetObject<TTUniverse> ();
		itsModuleSelection = DORRATECAccessor.GetObject <TTSelectionBoxManager> ();
		itsData = DORRATECAccessor.GetObject <TTData> ();
		itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
		itsData.EventSelectEnd += HandleEventSelectEnd;
		itsData.EventZoomStart += HandleZoomStart;

		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager> ();
		itsCamera = itsCameraManager.GetCameraGraphics ().GetCamera ();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient> ();

		CalculateScaleFactorForPositionCuve ();
	}

	/// <summary>
	/// The parameter is ignored; switching to paint mode clears the active flag on selected nodes.
	/// </summary>
	void HandleEventGuiModeChanged (bool theVacuumLayers)
	{
		if (itsData.GetGuiMode () == TTData.eGuiMode.ePaint)
        {
			MakeAllActiveSelected ();
		}
	}

	/// <summary>
	/// When TTData reports the end of a selection, the first tracked pointer's action is closed,
	/// which destroys its cube.
	/// </summary>
	void HandleEventSelectEnd ()
	{
		if (itsPointerIDs.Count != 0) {
			EndAction (GetFirstPointerEventData().pointerId);
		}
	}

	void HandleZoomStart ()
	{
	}

	public override void OnPointerDown(PointerEventData theData)
	{
		if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation) 
        {
			return;
		}
		if (GetLockControl () != null) 
        {
			return;
		}
		// A second finger while one is tracked cancels the running action, and resetting
		// itsPointerDownTime stops UpdateMethod from applying it.
		if (itsPointerIDs.Count == 1)
        {
			itsPointerDownTime = 0;
			EndAction (itsDataFirst.pointerId);
			return;
		}
		// Stored before the base call so a later second press can end this pointer's action.
		itsDataFirst = theData;
		itsPointerDownTime = Time.time;
		base.OnPointerDown (theData);

		if (!CheckPrerequisites ()) {
			return;
		}

		// The snapshot must come before the cube exists, because the exit handler and EndAction
		// compare against it.
		itsDataStore.SaveSelectedRootNodeIDsAtStart ();

		// Selected nodes are flagged active for the length of the gesture.
		if (itsSceneGraph.GetSceneGraphNodesSelected ().Count != 0) {
			MakeAllSelectedActive ();
		}
		// Cleared before the cube is created so its first trigger hits start from an empty record.
		itsSelectionStatesDuringOneAction.Clear ();
		CreateNewSelectionCube (theData);
	}

	/// <summary>
	/// Ends the action only for a pointer this handler tracks; once no pointer remains here or in
	/// the layer area, active nodes are returned to plain selected.
	/// </summary>
	public override void OnPointerUp(PointerEventData theData)
	{
		if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation) 
        {
			return;
		}
		if (GetLockControl() != null) {
			return;
		}

		itsPointerDownTime = 0;
		if (itsPointerIDs.Contains (theData.pointerId))
        {
			EndAction (theData.pointerId);
		}
		base.OnPointerUp(theData);
		if (itsPointerIDs.Count == 0 &&
			itsData.GetGuiMode() == TTData.eGuiMode.eAnimation &&
			itsLayerArea.GetPointerCount() == 0)
		{
			MakeAllActiveSelected ();
		}
	}

	/// <summary>
	/// Runs only when selection, zoom and every mode other than animation are off; it flags each
	/// selected node active and sends the whole active set.
	/// </summary>
	void MakeAllSelectedActive ()
	{
		if (!itsData.GetSelectActive () && 
			itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && 
			!itsData.GetZoomActive ()) 
		{
			List<TTSceneGraphNode> nodes = itsSceneGraph.GetSceneGraphNodesSelected ();
			foreach (TTSceneGraphNode m in nodes) 
			{
				itsSceneGraph.SetNodeActive(m, true);
			}
			itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
		}
	}

	/// <summary>
	/// Guarded only by the select flag, so it also runs on the switch to paint mode.
	/// </summary>
	void MakeAllActiveSelected ()
	{
		if (!itsData.GetSelectActive ()) 
		{
			List<TTSceneGraphNode> nodes = itsSceneGraph.GetSceneGraphNodesSelected ();
			foreach (TTSceneGraphNode m in nodes) 
			{
				itsSceneGraph.SetNodeActive(m, false);
			}
			itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
		}
	}

	/// <summary>
	/// Ignored while the layer area still holds pointers; otherwise a tree is picked from the
	/// recorded hits and the action is closed.
	/// </summary>
	public override void OnTap(PointerEventData theData)
	{
		base.OnTap (theData);
		if (itsLayerArea.GetPointerCount () != 0) {
			return;
		}
		if (!CheckPrerequisites ()) {
			return;
		}
		SelectNodeDepenginOnDepth ();
		EndAction (theData.pointerId);		
	}

	/// <summary>
	/// Without the select flag, the selection is replaced by one tree. If the previous tree holds a
	/// hit layer, the pick moves past that tree's deepest index and wraps. For example, with hits
	/// sorted [A,B,C] and the last tree holding B, index 1 gives (1+1)%3 = 2, so C. If the next
	/// layer belongs to the same root, that tree is deselected and the cycle restarts. With the
	/// select flag set, the front layer's tree is toggled. With no hits, everything is deselected.
	/// </summary>
	private void SelectNodeDepenginOnDepth ()
	{
		Dictionary<Guid, bool> selectedTrees = new Dictionary<Guid, bool>();
		Guid smallestLayer = default(Guid);
		foreach (KeyValuePair<Guid, bool> entry in itsSelectionStatesDuringOneAction)
		{
			if (entry.Value)
			{
				selectedTrees.Add(entry.Key, entry.Value);
			}
		}
		if (selectedTrees.Count > 0)
		{
			// The keys are copied into a list so they can be sorted with the layer manager's depth
			// comparison.
			List<Guid> layerIDsSortedByDepth = DORRATECUtility.ToDynList(selectedTrees.Keys);
			layerIDsSortedByDepth.Sort(itsLayerManager.CompareByWorldDepth);
			smallestLayer = layerIDsSortedByDepth[0];
			TTSceneGraphNode selectedNode = itsSceneGraph.GetSceneGraphNode(smallestLayer);
			TTSceneGraphNode selectedRootNode = itsSceneGraph.GetRootNode(selectedNode);
			
			if (!itsData.GetSelectActive())
			{
				itsSceneGraph.DeselectNodesSelected();
				if (itsLastSelectedRootNode == null)
				{
					itsLastSelectedRootNode = itsSceneGraph.GetRootNode(selectedNode);
					// Every value in selectedTrees is true, so passing it forces selection.
					SelectTreeContainingLayer(smallestLayer, selectedTrees[smallestLayer], null);
				}
				else
				{
					List<TTSceneGraphNode> lastSelectedTree = new List<TTSceneGraphNode>();
					itsSceneGraph.GetNodeTree(itsLastSelectedRootNode, ref lastSelectedTree);
					int? deepestIndexOfTree = GetDeepestIndexOfTree(lastSelectedTree, layerIDsSortedByDepth);
					
					if (!deepestIndexOfTree.HasValue)
					{
						itsLastSelectedRootNode = itsSceneGraph.GetRootNode(selectedNode);
						SelectTreeContainingLayer(smallestLayer, selectedTrees[smallestLayer], null);
					}
					else
					{
						int selectNewTree = (deepestIndexOfTree.Value+1) % layerIDsSortedByDepth.Count;
						smallestLayer = layerIDsSortedByDepth[selectNewTree];
						selectedNode = itsSceneGraph.GetSceneGraphNode(smallestLayer);
						selectedRootNode = itsSceneGraph.GetRootNode(selectedNode);
						if (selectedRootNode == itsLastSelectedRootNode)
						{
							foreach (TTSceneGraphNode node in lastSelectedTree)
							{
								itsSceneGraph.SetNodeSelected(node, false);
								selectedTrees.Remove(node.GetID());					
							}
							itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
							// Clearing the marker makes the next tap start again from the front
							// layer.
							itsLastSelectedRootNode = null;
						}
						else
						{
							itsLastSelectedRootNode = itsSceneGraph.GetRootNode(selectedNode);
							SelectTreeContainingLayer(smallestLayer, selectedTrees[smallestLayer], null);
						}
					}
				}
			}
			else if (itsSceneGraph.GetSceneGraphNodesSelected().Contains(selectedNode))
			{
				TTSceneGraphNode rootNode = itsSceneGraph.GetRootNode(selectedNode);
				List<TTSceneGraphNode> tree = new List<TTSceneGraphNode>();
				itsSceneGraph.GetNodeTree(rootNode, ref tree);
				
				foreach (TTSceneGraphNode node in tree)
				{
					itsSceneGraph.SetNodeSelected(node, false);
					selectedTrees.Remove(node.GetID());					
				}
				itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());

			}
			else
			{
				itsLastSelectedRootNode = itsSceneGraph.GetRootNode(selectedNode);
				SelectTreeContainingLayer(smallestLayer, selectedTrees[smallestLayer], null);
			}
		}
		else
		{
			itsSceneGraph.DeselectNodesSelected();
			itsLastSelectedRootNode = null;
		}
	}

	/// <summary>
	/// Returns the highest index in the sorted list of any layer in the given tree, or null when
	/// none of that tree's layers was hit.
	/// </summary>
	private int? GetDeepestIndexOfTree(List<TTSceneGraphNode> theLastSelectedTree, List<Guid> theLayerIDsSortedByDepth)
	{
		int? deepestIndexOfLastTree = default(int?);
		foreach (TTSceneGraphNode node in theLastSelectedTree)
		{
			if (node as TTSceneGraphLayer != null)
			{
				Guid id = (node as TTSceneGraphLayer).GetID();
				if (theLayerIDsSortedByDepth .Contains(id))
				{
					int index = theLayerIDsSortedByDepth.IndexOf(id);
					if (!deepestIndexOfLastTree.HasValue || index > deepestIndexOfLastTree.Value)
					{
						deepestIndexOfLastTree = index;
					}
				}
			}
		}		
		return deepestIndexOfLastTree;	
	}

	public override void OnDrag(PointerEventData theData)
	{	
		if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation) 
        {
			return;
		}
		if (GetLockControl() != null) 
        {
			return;
		}
		// Runs before the pointer-count check, so any drag in animation mode without the select
		// flag switches colliders off.
		if (!itsData.GetSelectActive ()) {
			ActivateColliders (false);
		}
		if (itsPointerIDs.Count != 1) {
			return;
		}
		base.OnDrag (theData);
		if (itsPointerIDs.Contains (theData.pointerId)) {

			if (!CheckPrerequisites ()) {
				return;
			}
			if (!itsData.GetSelectActive() 
				|| !itsSelectionCubes.ContainsKey (theData.pointerId)) {
				return;
			}
			
			Vector3? screenPosition = CalculatePositionForSelectionCube (theData);
			if (screenPosition.HasValue) {
				Vector3 startPosition = itsSelectionCubeStartPositions [theData.pointerId];
				// The cube is centred between the start point and the pointer and scaled to span
				// them; a start at (2,4) and a pointer at (6,1) give a centre of (4,2.5) and a
				// scale of (4,3).
				Vector3 newPosition = (startPosition + screenPosition.Value) / 2;
				TTSceneGraphSelectionCube cube = itsSelectionCubes [theData.pointerId];
				cube.SetPosition (newPosition);

				float x = Mathf.Abs (startPosition.x - screenPosition.Value.x);
				float y = Mathf.Abs (startPosition.y - screenPosition.Value.y);
				Vector3 theNewScale = new Vector3 (x, y, itsScaleZFactor);
				cube.SetScale (theNewScale);
				
				// The marquee follows the raw pointer point, corrected by the universe, rather
				// than the cube centre.
				Vector3 screenPositionWorld = itsCamera.ScreenToWorldPoint ((Vector3)theData.position);
				screenPositionWorld = itsUniverse.CorrectWorldPoint (screenPositionWorld);
				int boxID = itsSelectionBoxIDs [theData.pointerId];
				itsModuleSelection.UpdateBox (boxID, screenPositionWorld);
				itsCameraManager.CameraSelectionMove (newPosition, x, y);
			}
		}
	}

	/// <summary>
	/// Layers with no eraser and no images count as visible. Other layers are moved to the
	/// selection camera's render layer, rendered, and restored to the paint layers before the
	/// result is read. A layer counts as hidden when nothing non-black shows. A node without a
	/// layer parent is logged and treated as visible.
	/// </summary>
	private bool IsSelectionHiddenByErasor (Guid theNodeID)
	{
		TTSceneGraphNode current = GetLayerForMeshID(theNodeID);
		TTSceneGraphLayer layer = current as TTSceneGraphLayer;
		if (layer == null)
		{
			DORRATECDebug.LogError("Cannot get parent layer for node: " + theNodeID);
			return false;
		}

		if (!layer.GetHasEraser() && layer.GetImages().Count == 0)
        {
			return false;
		}
		
		layer.SetRenderLayer (TTSceneGraphLayerManager.itsRenderLayerSelectionCamera, TTSceneGraphLayerManager.itsRenderLayerSelectionCamera);
		itsCameraManager.CameraSelectionRender ();
		layer.SetRenderLayer (TTSceneGraphLayerManager.itsRenderLayerPaint, TTSceneGraphLayerManager.itsRenderLayerClonesPaint);

		return !CanFindNontransparentPixelInRenderTexture ();
	}

	/// <summary>
	/// Returns true at the first pixel unequal to Color.black (0,0,0,1), and false for an all-black
	/// texture.
	/// </summary>
	private bool CanFindNontransparentPixelInRenderTexture ()
	{
		Color black = Color.black;
		Texture2D selectionTexture = itsCameraManager.GetCameraSelectionTexture ();
		Color32[] pixels = selectionTexture.GetPixels32 ();
		foreach (Color32 pixel in pixels) {
			Color c = (Color)pixel;
			if (c != black) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The snapshot comparison runs even when no cube exists, as after a tap.
	/// </summary>
	private void EndAction (int theFingerID)
	{
		if (itsSelectionCubes.ContainsKey (theFingerID)) {
			DestroySelectionCube (theFingerID);
		}
		itsDataStore.CompareSelectedRootNodeIDsAtEnd ();
	}

	/// <summary>
	/// Detaches the entered and exited handlers, destroys the GameObject, drops the pointer from
	/// the cube, start position and box ID maps, and removes its marquee box.
	/// </summary>
	private void DestroySelectionCube (int theFingerID)
	{
		if (itsSelectionCubes.ContainsKey (theFingerID)) {
			TTSceneGraphSelectionCube cube = itsSelectionCubes [theFingerID];
			cube.EventTriggerEntered -= HandleEventSelectionCubeTriggerEntered;
			cube.EventTriggerExit -= HandleEventSelectionCubeTriggerExited;
			GameObject.Destroy (cube.gameObject);
			itsSelectionCubes.Remove (theFingerID);
			itsSelectionCubeStartPositions.Remove (theFingerID);
			
			int boxID = itsSelectionBoxIDs [theFingerID];
			itsModuleSelection.RemoveBox (boxID);
			itsSelectionBoxIDs.Remove (theFingerID);
		}
		// Colliders stay on while any cube remains.
		if (itsSelectionCubes.Count== 0)
		{
			ActivateColliders(false);		
		}
	}

	private bool CheckPrerequisites ()
	{	
		if (itsData.GetGuiMode() != TTData.eGuiMode.eAnimation) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Colliders are switched on first so the new trigger can hit meshes, images and clone rigs.
	/// </summary>
	private void CreateNewSelectionCube (PointerEventData theData)
	{	
		ActivateColliders (true);
		itsSelectionCubeCreationTimes [theData.pointerId] = Time.time;
		TTSceneGraphSelectionCube cube = GameObject.Instantiate (itsSelectionCubeTemplate);
		cube.name = "SelectionCube_" + theData.pointerId;
		cube.gameObject.layer = LayerMask.NameToLayer("selectioncube");
		cube.transform.SetParent (itsSceneGraph.transform);
		cube.EventTriggerEntered += HandleEventSelectionCubeTriggerEntered;
		cube.EventTriggerExit += HandleEventSelectionCubeTriggerExited;
		cube.EventTriggerStay += HandleEventSelectionCubeTriggerStay;
		itsSelectionCubes.Add (theData.pointerId, cube);
		Vector3? screenPosition = CalculatePositionForSelectionCube (theData);
		if (screenPosition.HasValue) {
			itsSelectionCubeStartPositions [theData.pointerId] = screenPosition.Value;
			cube.SetPosition (screenPosition.Value);
			float orthograsize = itsCameraManager.GetCameraGraphics ().GetOrthographicSize ();
			// The starting size follows the zoom: an orthographic size of 90 gives a 2 by 2 cube
			// with depth itsScaleZFactor.
			float factor = orthograsize/45;
			cube.SetScale (new Vector3 (factor, factor, itsScaleZFactor));
			Vector3 screenPositionWorld = itsCamera.ScreenToWorldPoint ((Vector3) theData.position);
			int boxID = itsModuleSelection.AddBox (screenPositionWorld, itsCamera, TTSceneGraphLayerManager.itsRenderLayerMain);
			itsSelectionBoxIDs.Add (theData.pointerId, boxID);
		}
		float scale = cube.GetScale();
		// The selection camera is moved onto the cube, with the cube's x scale used for both
		// sides.
		itsCameraManager.CameraSelectionMove (screenPosition.Value, scale, scale);
	}

	/// <summary>
	/// Covers every mesh, every image, and the baked clone rig of each layer that has one.
	/// </summary>
	private void ActivateColliders(bool theActivate)
	{
		if (itsActivateColliders != theActivate) {
			itsActivateColliders = theActivate;
			Dictionary<Guid, TTSceneGraphMesh> meshes = itsSceneGraph.GetSceneGraphMeshes ();
			foreach (TTSceneGraphMesh m in meshes.Values)
            {
				m.ActivateCollider(theActivate);
			}
			Dictionary<Guid, TTSceneGraphImage> images = itsSceneGraph.GetSceneGraphImages ();
			foreach (TTSceneGraphImage image in images.Values)
            {
				image.ActivateCollider(theActivate);
			}
			List<TTSceneGraphLayer> layers = DORRATECUtility.ToDynList (itsSceneGraph.GetSceneGraphLayers().Values);
			foreach (TTSceneGraphLayer l in layers) {
				TTSceneGraphCloneRig cloneRig = l.GetCloneRigBaked ();
				if (cloneRig != null)
                {
					cloneRig.ActivateCollider(theActivate);
				}
			}
		}
	}

	/// <summary>
	/// Projects the pointer onto the near and far clip planes and returns their midpoint, so the
	/// cube sits halfway through the visible depth.
	/// </summary>
	private Vector3? CalculatePositionForSelectionCube (PointerEventData theData)
	{	
		Vector2 position = theData.position;
		Vector3 pointerPosition1 = itsCamera.ScreenToWorldPoint (new Vector3 (position.x, position.y, itsCamera.nearClipPlane));
		Vector3 pointerPosition2 = itsCamera.ScreenToWorldPoint (new Vector3 (position.x, position.y, itsCamera.farClipPlane));
		Vector3 center = (pointerPosition1 + pointerPosition2) / 2;
		return center;
	}

	/// <summary>
	/// The cube's depth is the distance between near and far points at the screen corner, shrunk by
	/// 0.9999; a distance of 1000 gives 999.9.
	/// </summary>
	private void CalculateScaleFactorForPositionCuve ()
	{
		Vector3 pointerPosition1 = itsCamera.ScreenToWorldPoint (new Vector3 (0, 0, itsCamera.nearClipPlane));
		Vector3 pointerPosition2 = itsCamera.ScreenToWorldPoint (new Vector3 (0, 0, itsCamera.farClipPlane));
		itsScaleZFactor = Vector3.Distance (pointerPosition1, pointerPosition2);
		itsScaleZFactor *= (0.9999f);
	}

	/// <summary>
	/// Records the layer as hit only when it still shows through any eraser or images.
	/// </summary>
	void HandleEventSelectionCubeTriggerEntered (Guid theNodeID)
	{
		if (!IsSelectionHiddenByErasor (theNodeID)) 
        {
			SaveSelectionStates (theNodeID, true);
		}
	}

	/// <summary>
	/// Cancels the pending dispatch for the node, then records false only if its root was not
	/// selected at the start of the press, so trees selected beforehand stay as they were.
	/// </summary>
	void HandleEventSelectionCubeTriggerExited (Guid theNodeID)
	{
		itsData.ClearDispatch (theNodeID);
		TTSceneGraphNode node = itsSceneGraph.GetSceneGraphNode (theNodeID);
		TTSceneGraphNode rootNode = itsSceneGraph.GetRootNode (node);
		if (!itsDataStore.GetSelectedRootNodeIDsAtStart ().Contains (rootNode)) {
			SaveSelectionStates (theNodeID, false);
		}
	}

	/// <summary>
	/// While the select flag is on, a visibility recheck is dispatched under the node's ID, and the
	/// result overwrites the layer's state either way.
	/// </summary>
	void HandleEventSelectionCubeTriggerStay (Guid theNodeID)
	{
		itsData.Dispatch (theNodeID, () => 
		                  {
			if (!IsSelectionHiddenByErasor (theNodeID)) 
	        {
				SaveSelectionStates (theNodeID, true);
			}
			else
			{
				SaveSelectionStates (theNodeID, false);
			}
		});
	}

	/// <summary>
	/// Several meshes of one layer share a key, so the last call for that layer sets its state.
	/// </summary>
	private void SaveSelectionStates (Guid theMeshID, bool theSelect)
	{
		TTSceneGraphNode layer = GetLayerForMeshID (theMeshID);
		itsSelectionStatesDuringOneAction [layer.GetID ()] = theSelect;
	}

	/// <summary>
	/// The target is the recorded state or theForceSelect, and theLayerID must already be a key.
	/// The root is added to the lock list whenever the target is true, even if nothing changes. The
	/// tree is left alone if the layer already matches. Otherwise any layer of the tree still
	/// recorded true keeps the tree selected, and nodes are written only when the root's selection
	/// differs. A deselection resends the active set.
	/// </summary>
	private void SelectTreeContainingLayer (Guid theLayerID, bool theForceSelect, List<TTSceneGraphNode> theNodesToLock)
	{
		bool valueToSet = (itsSelectionStatesDuringOneAction [theLayerID] || theForceSelect);
		TTSceneGraphNode layerNode = itsSceneGraph.GetSceneGraphNode (theLayerID);
		TTSceneGraphNode rootNode = itsSceneGraph.GetRootNode (layerNode);
		if (valueToSet && theNodesToLock != null) {
			theNodesToLock.Add(rootNode);	
		}
		
		if (itsSceneGraph.GetSceneGraphNodesSelected ().Contains (layerNode) == valueToSet) {
			return;
		}

		List<TTSceneGraphNode> nodes = new List<TTSceneGraphNode>();
		itsSceneGraph.GetNodeTree (rootNode, ref nodes);
		foreach (TTSceneGraphNode node in nodes) 
		{
			if (itsSelectionStatesDuringOneAction.ContainsKey (node.GetID ()) && 
			    itsSelectionStatesDuringOneAction [node.GetID ()]) 
			{
				valueToSet = true;
				break;
			}
		}
		bool optimize = (itsSceneGraph.GetSceneGraphRootNodesSelected ().Contains (rootNode) == valueToSet);
		if (!optimize) {
			foreach (TTSceneGraphNode node in nodes) {
				itsSceneGraph.SetNodeSelected (node, valueToSet);
			}
			if (!valueToSet)
	        {
				itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
			}
		}
	}

	/// <summary>
	/// Walks up from the node to its first TTSceneGraphLayer parent.
	/// </summary>
	private TTSceneGraphNode GetLayerForMeshID (Guid theNodeID)
	{
		TTSceneGraphNode node = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (node == null) 
			Debug.Log ("GetLayerForMeshID: "+theNodeID);
		return itsSceneGraph.GetFirstParentOfType<TTSceneGraphLayer> (node.GetID ());
	}

	private void LockNodes (Guid theLayerID)
	{
	}
		
	/// <summary>
	/// Once the press is older than itsSelectionDelay and the select flag is on, every recorded
	/// layer is reapplied on each call. Locks are sent only when the selected count changed and the
	/// client is connected.
	/// </summary>
	public void UpdateMethod ()
	{
		if (itsPointerDownTime != 0 && 
			Time.time > itsPointerDownTime + itsSelectionDelay &&
			itsData.GetSelectActive ())  
		{
			List<TTSceneGraphNode> nodesToLock = new List<TTSceneGraphNode> ();
			int selectedBefore = itsSceneGraph.GetSceneGraphNodesSelected ().Count;
			foreach (Guid key in itsSelectionStatesDuringOneAction.Keys) 
			{
				SelectTreeContainingLayer (key, false, nodesToLock);
			}

			if (selectedBefore != itsSceneGraph.GetSceneGraphNodesSelected().Count && itsNetworkClient.GetIsConnected())
			{
				itsNetworkClient.SendNodesLock(nodesToLock);
			}
		}
	}
}


///////////////////////////////////////////////////////////////////////////
// TTSceneGraphSelectionCube

public class TTSceneGraphSelectionCube : DORRATECObject
{
	/// <summary>
	/// Each event carries the ID of a TTSceneGraphNodeComponent found on the collider that touched
	/// the cube.
	/// </summary>
	public Action <Guid> EventTriggerEntered;
	public Action <Guid> EventTriggerExit;
	public Action <Guid> EventTriggerStay;

	private Transform itsTransform;
	private TTData itsData;

	protected override void DORRATECAwake ()
	{
		base.DORRATECAwake ();
		itsTransform = transform;
	}

	/// <summary>
	/// itsData is set here, and OnTriggerStay reads it.
	/// </summary>
	void Start ()
	{
		itsData = DORRATECAccessor.GetObject<TTData> ();
	}

	/// <summary>
	/// Searches the collider and its parents for the node component.
	/// </summary>
	private void OnTriggerEnter (Collider theCollider)
	{
		if (EventTriggerEntered != null) {
			TTSceneGraphNodeComponent node = theCollider.GetComponentInParent<TTSceneGraphNodeComponent>();
			if (node != null)
            {
				EventTriggerEntered (node.GetID ());
			}
		}
	}

	private void OnTriggerExit (Collider theCollider)
	{
		if (EventTriggerExit != null) {
			TTSceneGraphNodeComponent node = theCollider.GetComponentInParent<TTSceneGraphNodeComponent>();
			if (node != null)
            {
				EventTriggerExit (node.GetID ());
			}
		}
	}

	/// <summary>
	/// Looks only on the collider's own GameObject, unlike enter and exit, and only while the
	/// select flag is set.
	/// </summary>
	private void OnTriggerStay (Collider theCollider)
	{
		if (itsData.GetSelectActive())
        {
			if (EventTriggerStay != null) {
				TTSceneGraphNodeComponent node = theCollider.gameObject.GetComponent<TTSceneGraphNodeComponent>();
				if (node != null) {				
					EventTriggerStay (node.GetID ());
				}
			}
		}
	}

	public void SetPosition (Vector3 thePosition)
	{
		itsTransform.position = thePosition;
	}

	public void SetScale (Vector3 theScale)
	{
		itsTransform.localScale = theScale;
	}

	/// <summary>
	/// Returns the x scale alone; CreateNewSelectionCube uses it for both sides of the selection
	/// camera.
	/// </summary>
	public float GetScale ()
	{
		return itsTransform.localScale.x;
	}

}
///////////////////////////////////////////////////////////////////////////
// TTSelectionBoxManager

public class TTSelectionBoxManager : DORRATECObject
{
	public Material itsMaterialMarqueeFill;
	public TTUniverse itsUniverse;

	/// <summary>
	/// Next box ID, starting at 0 and raised on each AddBox, so removed IDs are never handed out
	/// again.
	/// </summary>
	private int itsIDUnused;
	private Dictionary<int, TTSelectionBox> itsDict = new Dictionary <int, TTSelectionBox> ();
	
	// Adds a box, which is later resized by the UpdateBox call. 
	public int AddBox (Vector3 thePositionWorld, Camera theCamera, int theLayerID)
	{
		int id = itsIDUnused++;
		itsDict [id] = TTSelectionBox.Create (id, this, theCamera, theLayerID, thePositionWorld);
		return id;
	}

	/// <summary>
	/// Unknown IDs are ignored, so removing a box twice does nothing.
	/// </summary>
	public void RemoveBox(int theID)
	{
		if (itsDict.ContainsKey (theID)) {
			itsDict [theID].Destroy ();
			itsDict.Remove(theID);
		}
	}

	public TTUniverse GetUniverse ()
	{
		return itsUniverse;
	}

	/// <summary>
	/// OnDrag passes a Vector3, which converts implicitly to this Vector2 and drops its z.
	/// </summary>
	public void UpdateBox(int theID, Vector2 thePos)
	{
		if (itsDict.ContainsKey (theID)) {
			itsDict [theID].UpdateRect (thePos);
		}
	}
}
