/*
 * Keeps one card per layer, group and (when enabled) viewport node of the scene graph, moves each
 * card vertically to match its node's depth, and turns taps, drags, pinches and spreads over the
 * area into selection, depth and grouping changes. Start subscribes to scene graph, data store,
 * colour and snapshot events: node creation leads to CreateCard, destruction to DestroyCard,
 * colour changes restyle cards and finished snapshots set card textures. Two dictionaries keyed by
 * node ID hold each card's transform and component, and CreateCard and DestroyCard change both
 * together. UpdateMethod is called from outside: it snaps the cards of root nodes to their depths,
 * then lets every card advance its own movement. A single-pointer drag with select mode off shifts
 * the depth of every selected root node and sends each new depth to the network client.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Is creating a GuiLayerCard for every Layer present in the scenegraph and handles the selection of layers
/// </summary>
public class TTGuiLayerArea : TTGuiButton
{
	/// <summary>
	/// Physics mask for the OnTap raycast, so that only objects on these layers, such as card
	/// colliders, can be hit.
	/// </summary>
	public LayerMask itsLayerCardsLayer;
	/// <summary>
	/// Camera that turns the tap's screen position into the ray for OnTap.
	/// </summary>
	public Camera itsCameraLayercards; 

	/// <summary>
	/// Quad built by CreateBackgroundQuad; it stays null until then, and
	/// AdaptBackgroundQuadCoordinates does nothing while it is null.
	/// </summary>
	private GameObject itsBackground;

	public Material itsCardBackgroundMaterialAvailable;
	public Material itsCardBackgroundMaterialSelected;
	public Material itsBackgroundMaterial;
	/// <summary>
	/// Assigned to the cards of viewport nodes in CreateCard.
	/// </summary>
	public Texture2D itsTextureViewport;
	

	/// <summary>
	/// While this button holds pointers, OnTap does nothing.
	/// </summary>
	public TTGuiButton itsButtonOK;
	/// <summary>
	/// Tapping it runs HandleEventButtonAddTap; it is hidden in paint mode and shown again in
	/// animation mode.
	/// </summary>
	public TTGuiButton itsButtonPaint;

	private TTData itsData;
	private TTDataStore itsDataStore;
	private TTDataStoreNodeDepthManager itsDataStoreDepthManager;
	private TTSceneGraphLayerManager itsLayerManager;
	private TTSceneGraphViewportManager itsViewportManager;
	private TTSceneGraphColorManager itsColorManager;
	private TTSceneGraph itsSceneGraph;

	private TTSnapshotManager itsSnapshotManager;
	private TTAnimationManager itsAnimationManager;
	private TTGuiWorkspaceSelection itsGuiWorkspaceSelection;
	private TTNetworkClient itsNetworkClient;


	public Transform itsLayerCardTemplate;
	/// <summary>
	/// Absolute value of 70% of the world width, e.g. width 2 gives 1.4; an active card is drawn at
	/// 1.1 times this.
	/// </summary>
	private float itsLayerCardSize;
	public Transform itsLayerCardRoot;
	private TTGuiSelectionLayerArea itsTTLayerAreaSelection;
	
	/// <summary>
	/// Holds the same node IDs as itsCards; both are filled in CreateCard and emptied in
	/// DestroyCard.
	/// </summary>
	private Dictionary<Guid, Transform> itsCardTransforms = new Dictionary<Guid, Transform>();
	private Dictionary<Guid, TTGuiLayerCard> itsCards = new Dictionary<Guid, TTGuiLayerCard>();

	/// <summary>
	/// Maps the absolute vertical drag step (after itsSensitivity) to a depth change in OnDrag.
	/// </summary>
	public AnimationCurve itsCurve;
	public float itsSensitivity = 1.0f;

	/// <summary>
	/// Updated only when the LeftHanded setting changes, and read by UpdateCardDepth;
	/// AdaptBackgroundQuadCoordinates reads the setting directly instead.
	/// </summary>
	private bool itsIsLeftHanded;
	/// <summary>
	/// Filled and sorted by RemeberDepthOfSelectedRootNodes.
	/// </summary>
	private List<TTSceneGraphNode> itsSelectedRootNodesSortedByDepth = new List<TTSceneGraphNode>();
	/// <summary>
	/// Reused for every card in UpdateCardDepth so no new vector is built per card each frame.
	/// </summary>
	private Vector3 itsVectorCache = new Vector3 (); //cache vector3 for massive setting of positions

	private MeshRenderer itsBackgroundMeshRenderer;

	#region A_PRIVATE

	/// <summary>
	/// Fetches the shared objects before subscribing, since the handlers use these fields as soon
	/// as events arrive.
	/// </summary>
	void Start()
	{
			
		itsTTLayerAreaSelection = GetComponent<TTGuiSelectionLayerArea> ();

		//register to change events
		itsData = DORRATECAccessor.GetObject<TTData> ();
		itsData.EventCaptureScreenshot += HandleEventCaptureScreenshot;
		itsData.EventGuiModeChanged += HandleEventGuiModeChanged;

		itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
		itsDataStoreDepthManager = DORRATECAccessor.GetObject<TTDataStoreNodeDepthManager>();
		itsLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager>();
		itsViewportManager = DORRATECAccessor.GetObject<TTSceneGraphViewportManager> ();
		itsColorManager = DORRATECAccessor.GetObject<TTSceneGraphColorManager>();
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsAnimationManager = DORRATECAccessor.GetObject<TTAnimationManager> ();
		itsGuiWorkspaceSelection = DORRATECAccessor.GetObject<TTGuiWorkspaceSelection> ();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient> ();

		itsSceneGraph.EventNodeCreated += HandleEventNodeCreated;
		itsSceneGraph.EventNodeDestroyedEmpty += HandleEventNodeDestroyed;
		itsSceneGraph.EventNodeDestroyedLayer += HandleEventNodeDestroyed;
		itsSceneGraph.EventNodeDestroyedViewport += HandleEventNodeDestroyed;
		itsSceneGraph.EventNodeMadeRoot += HandleEventNodeMadeRoot;
		itsButtonPaint.EventTap += HandleEventButtonAddTap;
		itsDataStore.EventGroupUngroup += HandleEventGroupUngroup;

		itsSnapshotManager = DORRATECAccessor.GetObject<TTSnapshotManager>();
		itsSnapshotManager.EventSnapshotFinished += OnFinishedSnapshot;
		itsSnapshotManager.EventScreenshotFinished += OnFinishScreenshot;
		itsColorManager.EventNodeColorChanged += HandleEventColorCodingChanged;
		TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
	}

	/// <summary>
	/// The background quad is built only after the base setup has run.
	/// </summary>
	public override void StartInternal()
	{
		base.StartInternal ();
		
		CreateBackgroundQuad ();
	}
		
	/// <summary>
	/// Tints the background quad as well once it exists; before that only the base control changes
	/// colour.
	/// </summary>
	public override void SetColor (Color theColor)
	{
		base.SetColor (theColor);

		if (itsBackgroundMeshRenderer != null) {
			itsBackgroundMeshRenderer.material.color = theColor;
		}
	}
		
	/// <summary>
	/// Only the LeftHanded setting is handled: the flag is re-read and the background moves to the
	/// corner for the new hand.
	/// </summary>
	protected override void HandleEventSettingsChanged (object theObject, TTSetting theSettings)
	{
		base.HandleEventSettingsChanged (theObject, theSettings);
		switch (theSettings) {
		case TTSetting.LeftHanded:
			itsIsLeftHanded = TTGlobals.GetSetting (TTSetting.LeftHanded);
			AdaptBackgroundQuadCoordinates ();
			break;
		default:
			break; 	
		}
	}

	/// <summary>
	/// call this once on start is initilized
	/// this needs to be called after width and hight in world was calculated and other local values changed
	/// </summary>
	public void AdaptCardSizeToControlSize()
	{
		
		// Recomputed from the current width and applied to every existing card, e.g. width 3 gives
		// cards of scale 2.1.
		itsLayerCardSize = Mathf.Abs (itsWidthWorld * 0.7f);
		//change scales of currently created cards
		foreach (TTGuiLayerCard aCard in itsCards.Values) {
			aCard.transform.localScale = new Vector3 (itsLayerCardSize, itsLayerCardSize, itsLayerCardSize);
		}
	}

	/// <summary>
	/// Creates the layercard backgroung quad and register it to our in scene space and physics
	/// </summary>
	void CreateBackgroundQuad()
	{
		
		// Recalculates the world rect first so the quad is placed from current values; this also
		// repositions any cards that already exist.
		CalculateWorldRect ();
		itsBackground = GameObject.CreatePrimitive(PrimitiveType.Quad);
		itsBackground.name = "LayerCardBackground";
		itsBackground.transform.SetParent(itsLayerCardRoot);
		itsBackground.layer = LayerMask.NameToLayer("layercards");
		AdaptBackgroundQuadCoordinates ();
		// A quad primitive comes with a MeshCollider; removing it means the background itself
		// gives no raycast hits in OnTap.
		Destroy (itsBackground.GetComponent<MeshCollider> ());
		
		itsBackgroundMeshRenderer = itsBackground.GetComponent<MeshRenderer> ();
		// The material is assigned first, then its colour is set from the skin's normal button
		// colour for this control type; SetColor later changes the same colour.
		itsBackgroundMeshRenderer.material = itsBackgroundMaterial;

		TTGuiSkinManager aSkinManager = DORRATECAccessor.GetObject<TTGuiSkinManager> ();
		itsControlStyle = aSkinManager.GetControlStyle (itsControlType);
		itsBackgroundMeshRenderer.material.color = itsControlStyle.itsColorButtonNormal;
	}

	/// <summary>
	/// Re-places the quad (no effect before it exists) and shows the card root, which OnDisable
	/// hides, so the cards appear and vanish with the area.
	/// </summary>
	protected override void OnEnable ()
	{
		AdaptBackgroundQuadCoordinates ();

		itsLayerCardRoot.gameObject.SetActive (true);
	}

	void OnDisable()
	{
		itsLayerCardRoot.gameObject.SetActive (false);
	}

	/// <summary>
	/// Called after local switch or world size change
	/// </summary>
	void AdaptBackgroundQuadCoordinates()
	{
		if (itsBackground == null) {
			return;
		}

		// Right-handed uses the bottom-left corner as the rect origin, left-handed the
		// bottom-right corner, matching the card x position in UpdateCardDepth.
		Vector3 aBottomLeft = itsBottomLeftWorld;
		if (TTGlobals.GetSetting (TTSetting.LeftHanded)) {
			aBottomLeft = itsBottomRightWorld;
		}
		Rect aBoundingBoxBackground = new Rect (aBottomLeft, new Vector2 (itsWidthWorld, itsHeightWorld));

		// Rect.center is a Vector2, so z starts at 0; e.g. origin (0,0), width 2, height 4 gives
		// centre (1,2,0).
		Vector3 aPosition = aBoundingBoxBackground.center;
		// Puts the quad 20 units beyond the area depth, while cards sit 0.1 below it, so the two
		// are 20.1 units apart along z.
		aPosition.z += itsDepthWorld + 20.0f;
		itsBackground.transform.localPosition = aPosition;
		itsBackground.transform.localRotation = Quaternion.identity;
		// Scaling the unit quad by the world width and height makes it cover the whole area.
		itsBackground.transform.localScale = new Vector3 (itsWidthWorld, itsHeightWorld, 1);
	}
		
	#region C_EVENTS

	/// <summary>
	/// Group Layer Cards
	/// </summary>
	public override void OnPinchVertical ()
	{
		// A vertical pinch groups the selected layers; OnSpreadVertical is its counterpart and
		// ungroups them.
		base.OnPinchVertical ();

		//group layers
		itsData.GroupSelectedLayers ();

	}

	/// <summary>
	/// Ungroup Layer Cards.
	/// </summary>
	public override void OnSpreadVertical ()
	{
		base.OnSpreadVertical ();

		//ungroup layers
		itsData.UnGroupSelectedLayers ();
	}

	public override void OnTap(PointerEventData theData)
	{
		base.OnTap (theData);

		// A tap is ignored while the OK button or the workspace selection holds any pointer.
		if (itsButtonOK.GetPointerCount () != 0) {
			return;
		}

		if (itsGuiWorkspaceSelection.GetPointerCount () != 0) {
			return;
		}

		//is the cursor on a layer card?
		//Raycast
		int aRayLength = 1000;
		RaycastHit aHit;
		// Casts up to 1000 units from the card camera, hitting only layers in itsLayerCardsLayer.
		if (Physics.Raycast (itsCameraLayercards.ScreenPointToRay(theData.position), out aHit, aRayLength, itsLayerCardsLayer)) {
			TTGuiLayerCardCollider aLayerCardCollider = aHit.transform.GetComponent<TTGuiLayerCardCollider> ();
			if (aLayerCardCollider != null) {
				// The hit card gives the node, and selection always acts on the whole tree of that
				// node's root.
				TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode (aLayerCardCollider.itsLayerID);
				TTSceneGraphNode aNodeRoot = itsSceneGraph.GetRootNode (aNode);
				// With select mode off the tapped tree becomes the only selection; with it on, the
				// tapped root is toggled in or out of the current selection.
				if (itsData.GetSelectActive() == false) {
					itsSceneGraph.DeselectNodesSelected ();
					itsSceneGraph.SetTreeSelected (aNodeRoot, true);
				} else {
					bool aIsSelected = itsSceneGraph.GetSceneGraphNodesSelected ().Contains (aNodeRoot);
					itsSceneGraph.SetTreeSelected (aNodeRoot, !aIsSelected);
				}
			}
		} else {
			// A tap that hits no card clears the selection.
			itsSceneGraph.DeselectNodesSelected ();
		}

	}

	private void CreateCard(Guid theNodeID)
	{
		// The copy is parented under the card root, so it is shown and hidden with that root, and
		// is made active explicitly.
		Transform aNewCardTransform = Instantiate (itsLayerCardTemplate);
		aNewCardTransform.SetParent (itsLayerCardRoot);
		aNewCardTransform.gameObject.SetActive (true);

		if (itsCardTransforms.ContainsKey (theNodeID)) {
			DORRATECDebug.LogError("Cannot create Layercard for node with id: "+ theNodeID + " cause card with this id already exists!", "TTGuiLayerArea");
		}

		itsCardTransforms.Add(theNodeID , aNewCardTransform);

		TTGuiLayerCard aLayerCard = aNewCardTransform.GetComponent<TTGuiLayerCard> ();

		//if node is viewport set viewport texture
		TTSceneGraphViewport aViewport = itsSceneGraph.GetSceneGraphViewport (theNodeID);
		// Viewport nodes get the viewport texture instead of a snapshot.
		if (aViewport != null) {
			aLayerCard.SetTexture (itsTextureViewport);
			aLayerCard.SetIsViewport ();
		}

		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		// The line colour is the available colour adjusted by the node's alpha, then forced opaque
		// so the line always shows fully.
		Color aColor = aNode.GetAlphaDependentColor(TTSceneGraphColorManager.itsColorAvailable);
		aColor.a = 1.0f;
		aLayerCard.SetLineColor (aColor);
		aLayerCard.SetBackgroundMaterial (itsCardBackgroundMaterialAvailable);
		itsCards.Add (theNodeID, aLayerCard);

		//register card for layer id at collider
		TTGuiLayerCardCollider aCollider = aNewCardTransform.GetComponentInChildren<TTGuiLayerCardCollider> ();
		// The child collider gets the node ID so a raycast hit in OnTap can be mapped back to the
		// node.
		aCollider.itsLayerID = theNodeID;

		//adapt size to depending on size of layer area
		itsLayerCardSize = Mathf.Abs (itsWidthWorld * 0.7f);
		aNewCardTransform.localScale = new Vector3 (itsLayerCardSize, itsLayerCardSize, itsLayerCardSize);
	}

	/// <summary>
	/// Unknown IDs are ignored; both dictionary entries go before the card object is destroyed.
	/// </summary>
	private void DestroyCard(Guid theNodeID)
	{
	
		if (itsCardTransforms.ContainsKey (theNodeID)) {
			Transform aCardTransform = itsCardTransforms [theNodeID];
			itsCardTransforms.Remove (theNodeID);
			itsCards.Remove (theNodeID);
			//cleanup
			Destroy ((aCardTransform).gameObject);
		}
	}

	#endregion //C_EVENTS

	//called when size area changes
	public override void CalculateWorldRect ()
	{
		// After the base recomputes the world rect, every card is repositioned for the new size.
		base.CalculateWorldRect ();

		//update depth of cards
		foreach (Guid aCardID in  itsCards.Keys) {
			UpdateCardDepth (aCardID);
		}
	}

	/// <summary>
	/// for optimization reasons the nodes can lay this method to be called at max once per frame
	/// </summary>
	/// <param name="theNodeID">The node I.</param>
	private void UpdateCardDepth(Guid theNodeID)
	{
		// Nodes without a card, such as root nodes of other types passed in by UpdateMethod, are
		// skipped.
		if (itsCards.ContainsKey (theNodeID) == false) {
			return;
		}

		//get LayerCard
		TTGuiLayerCard aLayerCard = itsCards[theNodeID];

		//calculate depth position
		float aCardDepth = itsDataStoreDepthManager.GetNodeDepthModyfiedByAnimations (theNodeID);

		float aCardPositionX;
		// The card is centred half a width from the bottom-right corner in left-handed mode and
		// from the bottom-left corner otherwise.
		if (itsIsLeftHanded) {
			aCardPositionX = itsBottomRightWorld.x + itsWidthWorld/2.0f;
		} else {
			aCardPositionX = itsBottomLeftWorld.x + itsWidthWorld/2.0f;
		}

		float aDepth = ConvertToCardDepth (aCardDepth);

		//get new card depth
		float aCardZ = itsDepthWorld - 0.1f;

		itsVectorCache.x = aCardPositionX;
		itsVectorCache.y = aDepth;
		itsVectorCache.z = aCardZ;
		// SetPosition changes only x and z; y is set by SetCurrentDepth, which jumps at once and
		// cancels any pending move.
		aLayerCard.SetPosition (itsVectorCache);
		
		//move layer up or down depending on its value
		aLayerCard.SetCurrentDepth (aDepth);
	}

	public float ConvertToCardDepth(float theNodeDepth)
	{
		// Maps node depth 0..1 into the area height with a twelfth of the height as margin at top
		// and bottom; e.g. bottom y 0, height 12: depth 0 gives 1, 0.5 gives 6, 1 gives 11. Depths
		// outside 0..1 land beyond the margins.
		float aTop = itsHeightWorld / 12;
		float aDepth = itsBottomLeftWorld.y + aTop + (itsHeightWorld-2*aTop) * theNodeDepth;
		return aDepth;
	}

	public float ConvertToControlDepth(float theDepth)
	{
		// Maps 0..1 linearly over the full height with no margins, e.g. bottom y 0, height 12,
		// depth 0.5 gives 6.
		float aDepthNode = itsBottomLeftWorld.y + itsHeightWorld * theDepth;
		return aDepthNode;
	}

	/// <summary>
	/// Pointers the down.
	/// </summary>
	/// <param name="theData">The data.</param>
	public override void OnPointerDown (PointerEventData theData)
	{
		base.OnPointerDown (theData);

		// Locked controls ignore presses, and only the first pointer starts selection and depth
		// handling; a second finger does not.
		if (itsLockControl) {
			return;
		}

		if (itsPointerIDs.Count != 1) {
			return;
		}

		//store node ids sorted by depth for inner moments
		itsDataStore.SaveSelectedRootNodeIDsAtStart();

		//cache mousePosition
		Vector2 aMousePos = GetNormalizedControlSpacePosition(theData.position);
		// The selection helper gets the position normalized to control space.
		itsTTLayerAreaSelection.OnPointerDown(theData, aMousePos);

		// With select mode off the area shows pressed, selected nodes become active, and minimum
		// depths are computed before dragging starts.
		if (itsData.GetSelectActive() == false) {
			SetColorPressed ();
			//make active color for all selected
			itsSceneGraph.MakeAllSelectedActive();

			//prevent minimal jumping effect by storing the depth distance to the next root node above
			itsDataStoreDepthManager.CalculateMinDepthsForSelectedNodes();
		}
	}

	public override void OnPointerUp (PointerEventData theData)
	{
		// Releases from pointers this control never tracked are ignored; this matters because
		// HandleEventGuiModeChanged calls OnPointerUp itself.
		if (itsPointerIDs.Contains (theData.pointerId) == false) {
			return;
		}

		base.OnPointerUp (theData);
		
		itsTTLayerAreaSelection.OnPointerUp(theData);

		// Normal colour and selection come back only if the workspace selection is not held too.
		if (itsData.GetSelectActive() == false && itsGuiWorkspaceSelection.GetPointerCount() == 0) {
			SetColorNormal ();
			itsSceneGraph.MakeAllActiveSelected();
		}
	}

	public override void OnDrag (PointerEventData theData)
	{
		//send to superclass
		base.OnDrag (theData);

		// Only single-pointer drags move selection or depth.
		if (GetPointerCount () != 1) {
			return;
		}

		//cache mousePosition
		Vector2 aMousePos = GetNormalizedControlSpacePosition(theData.position);
		itsTTLayerAreaSelection.OnPointerDrag(theData, aMousePos);
		
		if (itsData.GetSelectActive() == false) {
			
			//calculate difference to last mouse position
			Vector2 aMousePosLast = theData.position - theData.delta;
			Vector2 aMousePosLastNormalized = GetNormalizedControlSpacePosition (aMousePosLast);

			//set value as depth to all selected layers
			Vector2 aCurrentMousePositionNormalized = GetNormalizedControlSpacePosition (theData.position);

			Vector2 aDistanceNormalized = aCurrentMousePositionNormalized - aMousePosLastNormalized;
			aDistanceNormalized *= itsSensitivity;

			// The curve gets the absolute y step and the sign is applied afterwards; e.g. a step
			// of -0.02 with sensitivity 2 becomes -0.04, and if the curve maps 0.04 to 0.03 each
			// selected root moves down by 0.03.
			float aDistance = itsCurve.Evaluate (Mathf.Abs(aDistanceNormalized.y));
			float aDirection = 1.0f;
			if (aDistanceNormalized.y < 0.0f) {
				aDirection = -1.0f;
			}
			aDistance *= aDirection;

			// Each selected root node's depth is shifted by the same amount and sent to the
			// network node by node.
			foreach (TTSceneGraphNode aNode in itsSceneGraph.GetSceneGraphRootNodesSelected()) {
				float aDepth = aNode.GetDepth ();
				aDepth += aDistance;
				itsDataStoreDepthManager.SetNodeDepth (aNode.GetID(), aDepth);
				itsNetworkClient.SendNodeSyncDepth (aNode);
			}

			// Runs after every drag step that changed depths.
			itsAnimationManager.RecordAnimations (false);
		}

	}


	/// <summary>
	/// Builds a list of the selected root nodes plus every unselected root node whose depth is
	/// exactly 0, sorted with CompareDepth.
	/// </summary>
	void RemeberDepthOfSelectedRootNodes()
	{
		//sorting nodes at the depth
		List<TTSceneGraphNode> aRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
		itsSelectedRootNodesSortedByDepth.Clear ();
		itsSelectedRootNodesSortedByDepth.AddRange (aRootNodes);

		//fill up with  all other nodes also
		List<TTSceneGraphNode> aRootNodesAll = itsSceneGraph.GetSceneGraphRootNodes();
		foreach (TTSceneGraphNode aRootNode in aRootNodesAll) {
			Guid aRootNodeID = aRootNode.GetID ();
			if (itsDataStoreDepthManager.GetNodeDepth (aRootNodeID) == 0.0f && itsSelectedRootNodesSortedByDepth.Contains(aRootNode) == false) {
				itsSelectedRootNodesSortedByDepth.Add (aRootNode);
			}
		}

		//sort them bubble over others to fix at 0.0f
		itsSelectedRootNodesSortedByDepth.Sort(TTSceneGraphNode.CompareDepth );
	}
	#endregion //A_PRIVATE

	#region C_EVENT_HANDLER

	/// <summary>
	/// Empty nodes get a card marked as group, viewport nodes only while EnableViewports is on, and
	/// layer nodes a plain card; other nodes get none.
	/// </summary>
	void HandleEventNodeCreated(Guid theNodeID)
	{
		//Viewports do also have a card!
		bool aIsViewport = itsSceneGraph.GetSceneGraphViewport(theNodeID) != null && TTGlobals.GetSetting(TTSetting.EnableViewports);
		//make layercard on card created
		if (aIsViewport || itsSceneGraph.GetSceneGraphEmpty(theNodeID) != null) {

			CreateCard (theNodeID);

			if (itsSceneGraph.GetSceneGraphEmpty (theNodeID) != null) {
				itsCards [theNodeID].SetIsGroup (true);
			}
		} else if (itsSceneGraph.GetSceneGraphLayer(theNodeID) != null) {
			CreateCard (theNodeID);
		}
	}

	void HandleEventNodeDestroyed(Guid theNodeID)
	{
		DestroyCard (theNodeID);
	}
	
	/// <summary>
	/// Makes 0.2 of depth room around the group being grouped or ungrouped.
	/// </summary>
	void HandleEventGroupUngroup(Guid theGroupID)
	{
		itsDataStoreDepthManager.MakeRoomForExpandingGroup (theGroupID, 0.2f);
	}

	/// <summary>
	/// Viewport nodes are skipped; a card is shown when its node becomes a root and hidden (its
	/// object deactivated through SetAlpha) when it stops being one.
	/// </summary>
	void HandleEventNodeMadeRoot (Guid theNodeID, bool theMadeRoot)
	{
		if (itsSceneGraph.GetSceneGraphViewport (theNodeID) != null) {
			return;
		}

		bool aIsViewport = itsSceneGraph.GetSceneGraphViewport (theNodeID) != null && TTGlobals.GetSetting(TTSetting.EnableViewports);
		if (itsCardTransforms.ContainsKey (theNodeID)) {
			if (aIsViewport || itsSceneGraph.GetSceneGraphEmpty (theNodeID) != null || itsSceneGraph.GetSceneGraphLayer(theNodeID) != null) {
				TTGuiLayerCard aLayerCard = itsCardTransforms [theNodeID].GetComponent<TTGuiLayerCard> ();
				if (theMadeRoot) {
					aLayerCard.SetAlpha (1.0f);
				} else {
					aLayerCard.SetAlpha (0.0f);
				}
			} 
		}
	}

	/// <summary>
	/// The node is looked up before checking whether it has a card, so the ID must belong to an
	/// existing node.
	/// </summary>
	void HandleEventColorCodingChanged(Guid theNodeID, Color theColor)
	{
		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		Color aColor = aNode.GetAlphaDependentColor(theColor);
		aColor.a = 1.0f;
		if (itsCardTransforms.ContainsKey (theNodeID)) {
			TTGuiLayerCard aLayerCard = itsCardTransforms [theNodeID].GetComponent<TTGuiLayerCard> ();
			Transform aCardTransform = itsCardTransforms [theNodeID];

			// The active colour enlarges the card by 10%, e.g. size 1.4 becomes 1.54, and uses the
			// selected background.
			if (theColor == TTSceneGraphColorManager.itsColorActive) {
				aCardTransform.localScale = new Vector3 (itsLayerCardSize * 1.1f, itsLayerCardSize * 1.1f, itsLayerCardSize * 1.1f);
				aLayerCard.SetLineColor (aColor);
				aLayerCard.SetBackgroundMaterial (itsCardBackgroundMaterialSelected);
			} else {
				//outdata when activecolor changed
				if (theColor == TTSceneGraphColorManager.itsColorSelected) {
					aLayerCard.SetLineColor (aColor);
					aLayerCard.SetBackgroundMaterial (itsCardBackgroundMaterialSelected);
				} else if (theColor == TTSceneGraphColorManager.itsColorLocked) {
					aLayerCard.SetLineColor (aColor);
					aLayerCard.SetBackgroundMaterial (itsCardBackgroundMaterialAvailable);
				} else if (theColor == TTSceneGraphColorManager.itsColorSelectedFavourite) {
					aLayerCard.SetLineColor (aColor);
					aLayerCard.SetBackgroundMaterial (itsCardBackgroundMaterialSelected);
				} else if (theColor == TTSceneGraphColorManager.itsColorAvailable) {
					aLayerCard.SetLineColor (aColor);
					aLayerCard.SetBackgroundMaterial (itsCardBackgroundMaterialAvailable);
				} else if (theColor == TTSceneGraphColorManager.itsColorSelectedRecording) {
					aLayerCard.SetLineColor (aColor);
					aLayerCard.SetBackgroundMaterial (itsCardBackgroundMaterialAvailable);
				} else if (theColor == TTSceneGraphColorManager.itsColorLocked) {
					aLayerCard.SetLineColor (aColor);
					aLayerCard.SetBackgroundMaterial (itsCardBackgroundMaterialAvailable);
				}

				// Every colour other than the active one resets the card to normal size, including
				// colours not in the list above, which leave line and material unchanged.
				aCardTransform.localScale = new Vector3 (itsLayerCardSize, itsLayerCardSize, itsLayerCardSize);
			}

		}
	}


	/// <summary>
	/// new layer card pressed, add layer if not other exists
	/// </summary>
	/// <param name="theObject">The object.</param>
	/// <param name="theData">The data.</param>
	public void HandleEventButtonAddTap(object theObject, PointerEventData theData)
	{
		//bake all layers to be able to create blank layer
		if (itsData.GetGuiMode () == TTData.eGuiMode.ePaint) {
			// In paint mode layers are baked first, so layers painted on are counted as having
			// content by the check below.
			itsLayerManager.BakeAllLayers (true);
		}

		List<TTSceneGraphLayer> aLayers = itsSceneGraph.GetSceneGraphRootLayers();
		foreach (TTSceneGraphLayer aLayer in aLayers) {
			// The first root layer that is empty and not locked is reused: it becomes the only
			// selection, its card tween stops, its scale resets and it bounces, and no new layer
			// is made.
			if (aLayer.GetHasContent () == false && itsSceneGraph.GetNodeIsLocked(aLayer) == false)
			{
				itsSceneGraph.DeselectNodesSelected ();
				itsSceneGraph.SetNodeSelected (aLayer, true);
				itsSceneGraph.SelectionChanged ();
				iTween.Stop (itsCards[aLayer.GetID()].gameObject);
				itsCardTransforms[aLayer.GetID()].localScale = new Vector3 (itsLayerCardSize, itsLayerCardSize, 1.0f);
				itsCards [aLayer.GetID ()].Bounce ();
				return;
			}
		}

		// Otherwise the animation state is restored, a new layer is created, the flash is shown
		// and paint mode is set.
		ResotreAnimationStates ();


		itsData.CreateNewLayer ();

		TTGuiFlash.GenerateFlas ();

		//switch to paint mode
		itsData.SetGuiMode( TTData.eGuiMode.ePaint, true);


	}

	/// <summary>
	/// Layers are playing animations again if returned to animation mode
	/// </summary>
	void ResotreAnimationStates()
	{
		//restore layers animate
		if (itsData.GetCurrentLayerAnimationState () && itsData.GetCurrentLayerID () != TTData.itsCurrentLayerIDNULL) {
			itsData.SetAnimationContinue (itsData.GetCurrentLayerID ());

			TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode (itsData.GetCurrentLayerID ());
			TTSceneGraphAnimations aAnimation = aNode.GetNodeAnimations ();
			List<TTSceneGraphAnimations> aAnimations = new List<TTSceneGraphAnimations> ();
			aAnimations.Add (aAnimation);
			itsNetworkClient.SendAnimationPlayPause (aAnimations, true);
			itsNetworkClient.SendAnimationsTimeSync (aAnimation.GetAnimations());
		}
	}

	void HandleEventCaptureScreenshot()
	{
		CreateScreenshot ();
	}

	/// <param name="theVacuumLayers">If set to <c>true</c> the-vacuum mode is changed to.</param>
	void HandleEventGuiModeChanged(bool theVacuumLayers)
	{
		// Entering paint mode releases any pointer still held on the area so an ongoing drag ends,
		// and hides the paint button; animation mode shows it and restores animations.
		if (itsData.GetGuiMode () == TTData.eGuiMode.ePaint) {
			//if in paint mode programatically send layer card up event to lock its position
			if (GetFirstPointerEventData () != null) {
				OnPointerUp (GetFirstPointerEventData ());
			}
			itsButtonPaint.gameObject.SetActive (false);
		} else if (itsData.GetGuiMode () == TTData.eGuiMode.eAnimation) {
			itsButtonPaint.gameObject.SetActive (true);
			ResotreAnimationStates ();
		}
	}

	#endregion //C_EVENT_HANDLER

	#region B_PUBLIC


	public void UpdateMethod ()
	{
		//set for all cards in the scene its position
		List<TTSceneGraphNode> aRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
		foreach (TTSceneGraphNode aNode in aRootNodes) {
			//update cards depth position
			UpdateCardDepth (aNode.GetID());
		}

		//update cards that deceed depth position to match target position
		foreach (KeyValuePair<Guid, TTGuiLayerCard> aKey in itsCards) {
			aKey.Value.UpdateMethod ();
		}
		
	}
	#endregion //B_PUBLIC

	#region D_SCREENSHOT

	public void CreateScreenshot()
	{
		// The screenshot uses the camera of the main viewport, with resolution and transparency
		// taken from the global settings.
		TTSceneGraphViewport aMainViewport = itsViewportManager.GetMainViewport ();
		int aScreenshotResolution = (int)TTGlobals.GetSettingScreenshotResolution();
		Debug.Log ("Screenshot: " + aScreenshotResolution);
		bool aCreateTransparentScreenshot = TTGlobals.GetSettingTransparentBackground ();
		TTSceneGraphViewport aViewport = itsSceneGraph.GetSceneGraphViewport (aMainViewport.GetID ());
		Guid aCameraID = aViewport.GetCameraID ();
		TTSceneGraphCamera aSceneCamera = itsSceneGraph.GetSceneGraphCamera (aCameraID);
		itsSnapshotManager.CreateScreenshot(false, aScreenshotResolution, aSceneCamera.GetCamera(), aCreateTransparentScreenshot);
	}

	private void OnFinishedSnapshot(Texture2D theTextureColor, Texture2D theTextureGrayscale, Guid theNodeID)
	{
		// The colour snapshot becomes the card's texture; a snapshot for a node without a card is
		// only logged.
		if (itsCardTransforms.ContainsKey (theNodeID)) {
			Transform aCardTransform = itsCardTransforms [theNodeID];
			TTGuiLayerCard aLayerCard = aCardTransform.GetComponent<TTGuiLayerCard> ();
			aLayerCard.SetTexture (theTextureColor);
		} else {
			DORRATECDebug.LogError ("Cannot find layercard with id: " + theNodeID);
		}
	}

	public void OnFinishScreenshot(Texture2D theTextureColor, Guid theNodeID)
	{
		// The file is named by the current time and written as PNG to the temporary cache path;
		// the same texture is shown in a message.
		string aFilename = "SavedScreen" + DateTime.Now.ToString ("yyyy-MM-dd_HH-mm-ss") + ".png";
		string aPath = System.IO.Path.Combine (Application.temporaryCachePath, aFilename);
		byte[] aPngBytes = theTextureColor.EncodeToPNG ();
		System.IO.File.WriteAllBytes (aPath, aPngBytes);
		TTGuiFlash.GenerateFlas ();

		TTGuiMessageSystem aMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem> ();
		TTGuiMessage aMessage = new TTGuiMessage ();
		aMessage.itsShowBigTexture = true;
		aMessage.itsTexture = theTextureColor;
		aMessage.itsMessage = "Saved screenshot to camera roll.";
		// The texture is kept alive until the message is hidden, when HandleEventHideMessage
		// destroys it.
		aMessage.itsEventHideMessage += HandleEventHideMessage;
		aMessageSystem.AddMessage (aMessage);
		Debug.Log ("saved to path:" + aPath);
	}

	private void HandleEventHideMessage(TTGuiMessage theMessage)
	{
		//destroy screenshot texture cause it was copied in message and is being displayed in big texture
		Destroy(theMessage.itsTexture);
	}


	#endregion

}
