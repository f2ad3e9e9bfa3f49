/*
 * Drives an animation control panel for the selected scene-graph nodes, or for the selected
 * favourites when any exist. It lists their animations as rows, and handles play/pause, recording
 * and deleting. Pointer drags with one, two or three fingers change animation offsets or speeds.
 * Changes go to itsData or to the animation nodes, and most are also sent through TTNetworkClient.
 * StartInternal must run first: it fetches the shared objects and subscribes to their events. Most
 * of those events end in UpdateButtonStates, which refreshes itsUseFavourites before the selection
 * queries read it, rebuilds the rows and enables or disables the buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// The panel is itself a TTGuiButton, so its own taps, drags and pointer counts (itsPointerIDs)
/// drive the gestures below.
/// </summary>
public class TTGuiInspectorAnimations : TTGuiButton {

	public Sprite itsPatternSpriteShort;
	public Sprite itsPatternSpriteLong;
	public UnityEngine.UI.Image itsPatternImage;
	public RectTransform itsPanelAnimations;
	public RectTransform itsAnimationSlots;
	public TTGuiButton itsButtonRecordAnimation;
	public TTGuiButton itsButtonDeleteAnimation;
	public TTGuiButton itsButtonPlayPause;
	private TTData itsData;
	private TTSceneGraph itsSceneGraph;
	private TTAnimationManager itsAnimationManager;
	private TTIAPManager itsIAPManager;
	private TTNetworkClient itsNetworkClient;
	private List<TTGuiAnimation> itsGuiAnimations = new List<TTGuiAnimation>();
	private List<TTSceneGraphAnimation> itsAnimations = new List<TTSceneGraphAnimation>();
	/// <summary>
	/// True while at least one favourite is selected. It makes every selection query read the
	/// selected favourites instead of the selected root nodes. UpdatePlayPauseButton and
	/// UpdateButtonStates recompute it.
	/// </summary>
	private bool itsUseFavourites;

	public TTGuiAnimation itsGuiAnimationTemplate;
	/// <summary>
	/// Three times the longest displayed animation, used as the scale for row display and for
	/// offset changes. It is only recomputed when at least one animation node is selected, so
	/// otherwise it keeps its previous value.
	/// </summary>
	private float itsMaximumAnimationLength;
	/// <summary>
	/// The count check runs after each row is added, so with 10 the loop stops once 11 rows exist.
	/// </summary>
	private int itsMaxNumberOfAnimationsToDisplay = 10;
	/// <summary>
	/// Used for both one-finger scrubbing and two-finger speed changes; itsSensitivityOffset scales
	/// the three-finger gesture.
	/// </summary>
	public float itsSensitivityScratch = 2.0f;
	public float itsSensitivitySpeed = 2.0f;
	public float itsSensitivityOffset = 1.0f;

    /// <summary>
    /// Every other handler relies on the references fetched here. OnEnable checks itsSceneGraph
    /// because it can run before this.
    /// </summary>
    public override void StartInternal () {
		base.StartInternal ();
		itsData = DORRATECAccessor.GetObject<TTData> ();
		itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
		itsData.EventFinishDeletingNode += HandleEventFinishDeletingNode;
		itsData.EventSelectEnd += HandleEventSelectEnd;
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
		itsSceneGraph.EventFavouriteSelectionChanged += HandleEventFavouriteSelectionChanged;
		itsAnimationManager = DORRATECAccessor.GetObject<TTAnimationManager>();
		itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
		itsButtonRecordAnimation.EventPressed += HandleEventButtonAnimatePressed;
		itsButtonRecordAnimation.EventReleased += HandleEventButtonAnimateReleased;
		itsButtonPlayPause.EventTap += HandleButtonPlayPauseTapped;
		itsButtonDeleteAnimation.EventTap += HandleEventButtonDelteAnimationTap;
		TTSceneGraphAnimationManager aSceneGraphAnimationManager = DORRATECAccessor.GetObject<TTSceneGraphAnimationManager>();
		aSceneGraphAnimationManager.EventAnimationAdded += HandleEventAnimationAddedOrDeleted;
		aSceneGraphAnimationManager.EventAnimationDeleted += HandleEventAnimationAddedOrDeleted;
    }

    protected override void OnEnable () {
        base.OnEnable();
        if (itsSceneGraph != null) {
            UpdatePlayPauseButton();
        }
    }

	/// <summary>
	/// Rows are not updated on their own; whoever calls this forwards the per-frame update to each
	/// row.
	/// </summary>
	public void UpdateMethod(){
		foreach (TTGuiAnimation guiAnimation in itsGuiAnimations) {
			guiAnimation.UpdateMethod();
		}
	}

	protected override void HandleEventSettingsChanged (object arg1, TTSetting arg2) {
		base.HandleEventSettingsChanged (arg1, arg2);
		// Any of these three settings changes which rule RefreshVisibility applies or how wide the
		// panel is.
		if (arg2 == TTSetting.ShowAnimations || arg2 == TTSetting.ShowDeck || arg2 == TTSetting.IsPro) {
			RefreshVisibility ();
		}
	}

	/// <summary>
	/// For Pro users, the panel shows only when ShowAnimations is on, the GUI mode is animation and
	/// no selection is in progress. Otherwise it shows in every mode except paint.
	/// </summary>
	private void RefreshVisibility(){
		if (TTGlobals.GetSetting (TTSetting.IsPro)) {
			itsPanelAnimations.gameObject.SetActive (TTGlobals.GetSetting (TTSetting.ShowAnimations) && itsData.GetGuiMode () == TTData.eGuiMode.eAnimation && !itsData.GetSelectActive());
		} 
		else {
			if (itsData.GetGuiMode () == TTData.eGuiMode.ePaint) {
				itsPanelAnimations.gameObject.SetActive (false);
			} else {
				itsPanelAnimations.gameObject.SetActive (true);
			}
		}
		// size
		float itsReferenceWidth = UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
		// Aspect ratio times the reference height gives the canvas width in reference units. For
		// example, 16:9 with a reference height of 1080 gives 1920.
		float itsWidthActual = itsCanvasScaler.referenceResolution.y*itsReferenceWidth;
		const float kPanelSize = 510.0f;
		float itsPanelDeckSize = -1f;
		TTGuiPanelDecks itsPanelDecks = DORRATECAccessor.GetObject<TTGuiPanelDecks>();
		itsPatternImage.sprite = itsPatternSpriteLong;
		if (itsPanelDecks.GetIsPanelDeckOpened ()) {
			itsPanelDeckSize = 169.0f;
			itsPatternImage.sprite = itsPatternSpriteShort;
		}
		// Continuing the example, a closed deck gives 1920 - 510 - (-1) = 1411. An open deck gives
		// 1920 - 510 - 169 = 1241, and the sprite switches to the short pattern.
		float itsCenterSize = itsWidthActual - kPanelSize - itsPanelDeckSize;
		itsPanelAnimations.SetInsetAndSizeFromParentEdge (RectTransform.Edge.Left, 0.0f, itsCenterSize);
	}

	/// <summary>
	/// A tap anywhere on the panel is passed on to the play/pause button as well.
	/// </summary>
	public override void OnTap (PointerEventData theData) {
		base.OnTap (theData);
		itsButtonPlayPause.OnTap(theData);
	}

	/// <summary>
	/// The toggled state means playing: each animation node found under the selection is continued
	/// or paused by its ID. The play/pause message goes out before the time sync for all their
	/// animations. The button is then reset from the nodes' actual paused states.
	/// </summary>
	public void HandleButtonPlayPauseTapped(object theObject, PointerEventData theData) {
		List<TTSceneGraphAnimation> itsSceneGraphAnimations = new List<TTSceneGraphAnimation>();
		List<TTSceneGraphAnimations> itsSelectedAnimations = GetAnimationNodesInSelectedRootNodesAndChildren();
		foreach (TTSceneGraphAnimations itsSelectedAnimation in itsSelectedAnimations) {
			if (itsButtonPlayPause.GetToggled ()) {
				itsData.SetAnimationContinue (itsSelectedAnimation.GetNodeID ());
			} else {
				itsData.SetAnimationPause (itsSelectedAnimation.GetNodeID ());
			}
			itsSceneGraphAnimations.AddRange(itsSelectedAnimation.GetAnimations());
		}
		itsNetworkClient.SendAnimationPlayPause (itsSelectedAnimations, itsButtonPlayPause.GetToggled ());
		itsNetworkClient.SendAnimationsTimeSync (itsSceneGraphAnimations);
		UpdatePlayPauseButton ();
	}

	public override void OnDrag(PointerEventData theData) {
		base.OnDrag(theData);
		Vector2 itsCurrentPosition = GetNormalizedControlSpacePosition(theData.position);
		Vector2 itsPreviousPosition = GetNormalizedControlSpacePosition(theData.position - theData.delta);
		// The x change in normalized control space is negated, so dragging left is positive. For
		// example, moving from 0.6 to 0.5 gives 0.1, which becomes 0.2 at scratch sensitivity 2.
		float itsDistance = (-(itsCurrentPosition.x - itsPreviousPosition.x));

		if (itsPointerIDs.Count == 1) {

			itsDistance *= itsSensitivityScratch;
			List<TTSceneGraphAnimations> itsSelectedAnimationNodes = GetAnimationNodesInSelectedRootNodesAndChildren();
			List<TTSceneGraphAnimation> itsSceneGraphAnimations = new List<TTSceneGraphAnimation>();
			foreach (TTSceneGraphAnimations itsAnimationNode in itsSelectedAnimationNodes) {
				// Manual control is only on for nodes set at pointer down with exactly one
				// pointer, so the other nodes keep their offsets. All nodes are still included in
				// the network message.
				if (itsAnimationNode.GetManualControlEnabled()) {
					itsAnimationNode.ModifyAnimationOffsetNormalized(itsDistance, itsMaximumAnimationLength);
					itsSceneGraphAnimations.AddRange (itsAnimationNode.GetAnimations ());
				}
			}

			itsNetworkClient.SendAnimationOffset (itsSelectedAnimationNodes);
		}

		else if (itsPointerIDs.Count == 2) {
			itsDistance *= itsSensitivityScratch;
			// Two fingers add the same distance to the local speed of each selected root whose
			// subtree holds animations, written through itsData by node ID.
			List<TTSceneGraphNode> itsSelectedRootNodes = GetSelectedRootNodesWithAnimationsInTree ();
			foreach (TTSceneGraphNode itsSelectedRootNode in itsSelectedRootNodes) {
				float itsAnimationSpeedLocal = itsSelectedRootNode.GetAnimationSpeedLocal();
				itsAnimationSpeedLocal += itsDistance;
				itsData.SetNodeAnimationSpeed (itsSelectedRootNode.GetID (), itsAnimationSpeedLocal);
			}
		}
		else if (itsPointerIDs.Count == 3 && itsIAPManager.GetPurchasedPro()) {
			itsDistance *= itsSensitivityOffset;
			itsDistance /= 3.0f;

			float itsOffsetFactor = 1.0f;
			List<TTSceneGraphAnimations> itsSelectedAnimationNodes = GetAnimationNodesInSelectedRootNodes();
			float itsPropertionalSpeed = itsOffsetFactor / itsSelectedAnimationNodes.Count;
			foreach (TTSceneGraphAnimations itsAnimationNode in itsSelectedAnimationNodes) {
				itsAnimationNode.ModifyAnimationOffsetNormalized (itsDistance * itsOffsetFactor, itsMaximumAnimationLength);
				itsOffsetFactor -= itsPropertionalSpeed;
			}
			itsNetworkClient.SendAnimationOffset (itsSelectedAnimationNodes);
		}
	}

	public override void OnPointerDown(PointerEventData theData){
		base.OnPointerDown (theData);
		List<TTSceneGraphAnimations> itsSelectedAnimationNodes = GetAnimationNodesInSelectedRootNodesAndChildren();
		List<TTSceneGraphAnimation> itsSceneGraphAnimations = new List<TTSceneGraphAnimation>();
		foreach (TTSceneGraphAnimations itsAnimationNode in itsSelectedAnimationNodes) {
			// Checked after the base call. Manual control is enabled only while exactly one
			// pointer is counted, so adding a second finger turns it off on every node.
			itsAnimationNode.SetManualControlEnabled (itsPointerIDs.Count == 1);
			itsSceneGraphAnimations.AddRange (itsAnimationNode.GetAnimations ());
		}
		itsNetworkClient.SendAnimationManualControl (itsSelectedAnimationNodes);
		itsNetworkClient.SendAnimationsTimeSync (itsSceneGraphAnimations);
	}

	/// <summary>
	/// Any pointer release ends manual control for all nodes, even if other fingers stay down, and
	/// sends the new state with a time sync.
	/// </summary>
	public override void OnPointerUp(PointerEventData theData){
		base.OnPointerUp (theData);
		List<TTSceneGraphAnimations> itsSelectedAnimationNodes = GetAnimationNodesInSelectedRootNodesAndChildren();
		List<TTSceneGraphAnimation> itsSceneGraphAnimations = new List<TTSceneGraphAnimation>();
		foreach (TTSceneGraphAnimations itsAnimationNode in itsSelectedAnimationNodes) {
			itsAnimationNode.SetManualControlEnabled (false);
			itsSceneGraphAnimations.AddRange (itsAnimationNode.GetAnimations ());
		}
		itsNetworkClient.SendAnimationManualControl (itsSelectedAnimationNodes);
		itsNetworkClient.SendAnimationsTimeSync (itsSceneGraphAnimations);
	}

	/// <summary>
	/// Collects the nodes of type TTSceneGraphAnimations below the given root, keeping only those
	/// holding at least one animation.
	/// </summary>
	private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodeAndChildren(TTSceneGraphNode theSelectedRootNode) {
		List<TTSceneGraphAnimations> itsAnimationNodes = new List<TTSceneGraphAnimations> ();
		List<TTSceneGraphNode> itsSceneGraphNodes = new List<TTSceneGraphNode> ();
		itsSceneGraph.GetChildrenOfType<TTSceneGraphAnimations> (theSelectedRootNode,itsSceneGraphNodes);
		foreach (TTSceneGraphAnimations itsSceneGraphNode in itsSceneGraphNodes) {
			if (itsSceneGraphNode.GetAnimations ().Count != 0) {
				itsAnimationNodes.Add (itsSceneGraphNode);
			}
		}
		return itsAnimationNodes;
	}

	/// <summary>
	/// Keeps each selected root, or favourite, whose subtree has at least one non-empty animation
	/// node. Only the two-finger speed change uses it.
	/// </summary>
	private List<TTSceneGraphNode> GetSelectedRootNodesWithAnimationsInTree() {
		List<TTSceneGraphNode> itsRootNodesWithAnimationsInTree = new List<TTSceneGraphNode>();
		List<TTSceneGraphNode> itsSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected ();
		if (itsUseFavourites) {
			itsSelectedRootNodes = itsSceneGraph.GetFavouritesSelected ();
		}
		foreach (TTSceneGraphNode itsSelectedRootNode in itsSelectedRootNodes) {
			List<TTSceneGraphAnimations> itsAnimationNodes = GetAnimationNodesInSelectedRootNodeAndChildren(itsSelectedRootNode);
			if (itsAnimationNodes.Count != 0) {
				itsRootNodesWithAnimationsInTree.Add (itsSelectedRootNode);
			}
		}
		return itsRootNodesWithAnimationsInTree;
	}

	/// <summary>
	/// Flattens the non-empty animation nodes found under every selected root, or favourite, into
	/// one list.
	/// </summary>
	private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodesAndChildren() {
		List<TTSceneGraphAnimations> itsAnimationNodes = new List<TTSceneGraphAnimations>();
		List<TTSceneGraphNode> itsSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected ();
		if (itsUseFavourites) {
			itsSelectedRootNodes = itsSceneGraph.GetFavouritesSelected ();
		}
		foreach (TTSceneGraphNode itsSelectedRootNode in itsSelectedRootNodes) {
			itsAnimationNodes.AddRange(GetAnimationNodesInSelectedRootNodeAndChildren(itsSelectedRootNode));
		}
		return itsAnimationNodes;
	}

	/// <summary>
	/// Unlike the subtree query, this takes only each root's own animation node, from
	/// GetNodeAnimations.
	/// </summary>
	private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodes() {
		List<TTSceneGraphAnimations> itsAnimationNodes = new List<TTSceneGraphAnimations>();
		List<TTSceneGraphNode> itsSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected ();
		if (itsUseFavourites) {
			itsSelectedRootNodes = itsSceneGraph.GetFavouritesSelected ();
		}
		foreach (TTSceneGraphNode itsSelectedRootNode in itsSelectedRootNodes) {
			TTSceneGraphAnimations itsSceneGraphNode = itsSelectedRootNode.GetNodeAnimations ();
			if (itsSceneGraphNode.GetAnimations ().Count != 0) {
				itsAnimationNodes.Add (itsSceneGraphNode);
			}
		}
		return itsAnimationNodes;
	}

	/// <summary>
	/// This only acts in animation GUI mode. With no animation nodes, both the button and the panel
	/// are disabled. Otherwise the button is toggled (playing) if any node is not paused, and
	/// untoggled only when all nodes are paused.
	/// </summary>
	private void UpdatePlayPauseButton() {
		int itsNumberSelectedFavourites = itsSceneGraph.GetFavouritesSelected ().Count;
		itsUseFavourites = false;
		if (itsNumberSelectedFavourites != 0) {
			itsUseFavourites = true;
		}
		if (itsData.GetGuiMode () == TTData.eGuiMode.eAnimation) {
			bool itsCheckPause = true;
			List<TTSceneGraphAnimations> itsSelectedAnimationNodes = GetAnimationNodesInSelectedRootNodesAndChildren ();
			if (itsSelectedAnimationNodes.Count == 0) {
				itsButtonPlayPause.SetInteractable (false);
				SetInteractable (false);
			} else {
				SetInteractable (true);
				itsButtonPlayPause.SetInteractable (true);
				foreach (TTSceneGraphAnimations itsSelectedAnimation in itsSelectedAnimationNodes) {
					if (itsSelectedAnimation.GetIsPaused () == false) {
						itsCheckPause = false;
						break;
					}
				}
				if (itsCheckPause) {
					itsButtonPlayPause.SetToggled (false);
				} else {
					itsButtonPlayPause.SetToggled (true);
				}
			}
		}
	}

	/// <summary>
	/// The order matters: UpdatePlayPauseButton sets itsUseFavourites before UpdateAnimationStates
	/// queries the selection. The panel interactable state set below overrides the one
	/// UpdatePlayPauseButton chose.
	/// </summary>
	private void UpdateButtonStates() {
		UpdatePlayPauseButton ();	
		UpdateAnimationStates ();
		// record animation and deletion
		int itsNumberSelectedFavourites = itsSceneGraph.GetFavouritesSelected ().Count;
		itsUseFavourites = false;
		if (itsNumberSelectedFavourites != 0) {
			itsUseFavourites = true;
		}
		List<TTSceneGraphLayer> itsSelectedRootLayers = itsSceneGraph.GetSceneGraphRootLayersSelected ();
		if (itsUseFavourites) {
			itsSelectedRootLayers = itsSceneGraph.GetSceneGraphFavouriteLayersSelected ();
		}
		List<TTSceneGraphViewport> itsSelectedRootViewports = itsSceneGraph.GetSceneGraphRootViewportsSelected ();
		if (itsUseFavourites) {
			itsSelectedRootViewports = itsSceneGraph.GetSceneGraphFavouriteViewportsSelected ();
		}
		List<TTSceneGraphEmpty> itsSelectedRootEmpties = itsSceneGraph.GetSceneGraphRootEmptiesSelected ();
		if (itsUseFavourites) {
			itsSelectedRootEmpties = itsSceneGraph.GetSceneGraphFavouriteEmptiesSelected ();
		}
		// Recording needs at least one selected layer, viewport or empty, and is blocked while
		// favourites are in use. Delete and the panel itself also need existing animations.
		int itsTotalSelectedRootAnimatedNodes = itsSelectedRootLayers.Count + itsSelectedRootViewports.Count + itsSelectedRootEmpties.Count;
		if (itsTotalSelectedRootAnimatedNodes == 0) {
			itsButtonRecordAnimation.SetInteractable (false);
			SetInteractable (false);
			itsButtonDeleteAnimation.SetInteractable (false);
		} else {
			itsButtonRecordAnimation.SetInteractable (!itsUseFavourites);
			List<TTSceneGraphAnimations> itsSelectedAnimationNodes = GetAnimationNodesInSelectedRootNodesAndChildren ();
			if (itsSelectedAnimationNodes.Count != 0) {
				SetInteractable (!itsUseFavourites);
				itsButtonDeleteAnimation.SetInteractable (!itsUseFavourites);				
			} else {
				SetInteractable (false);
				itsButtonDeleteAnimation.SetInteractable (false);
			}
		}
	}

	/// <summary>
	/// Rows are destroyed and rebuilt from scratch on each call rather than reused.
	/// </summary>
	private void UpdateAnimationStates(){
		foreach (TTGuiAnimation itsGuiAnimation in itsGuiAnimations) {
			Destroy (itsGuiAnimation.gameObject);
		}
		itsGuiAnimations.Clear ();
		itsAnimations.Clear ();
		List<TTSceneGraphAnimations> itsSelectedAnimationNodes = GetAnimationNodesInSelectedRootNodesAndChildren();
		if (itsSelectedAnimationNodes.Count != 0) {
			itsMaximumAnimationLength = 0.0f;
			foreach (TTSceneGraphAnimations itsSceneGraphAnimations in itsSelectedAnimationNodes) {
				List<TTSceneGraphAnimation> itsSceneGraphAnimationList = itsSceneGraphAnimations.GetAnimations ();
				foreach (TTSceneGraphAnimation itsSceneGraphAnimation in itsSceneGraphAnimationList) {
					itsAnimations.Add (itsSceneGraphAnimation);
					if (itsSceneGraphAnimation.GetAnimationLength () > itsMaximumAnimationLength) {
						itsMaximumAnimationLength = itsSceneGraphAnimation.GetAnimationLength();
					}
				}
			}
			// The longest length is tripled, so, for example, a longest animation of 2 gives a
			// scale of 6 for every row.
			itsMaximumAnimationLength *= 3.0f;
			// refresh status of animation slots
			int itsCurrentSlot = 0;
			foreach (TTSceneGraphAnimation itsAnimation in itsAnimations) {
				TTGuiAnimation itsGuiAnimation = Instantiate (itsGuiAnimationTemplate);
				// StartInternal is called directly on the copy so the row is set up before
				// SetAnimation gives it data.
				itsGuiAnimation.StartInternal();
				itsGuiAnimation.gameObject.SetActive (true);
				itsGuiAnimation.transform.SetParent (itsAnimationSlots);
				itsGuiAnimation.transform.localPosition = Vector3.zero;
				itsGuiAnimation.transform.localRotation = Quaternion.identity;
				itsGuiAnimation.transform.localScale = Vector3.one;
				const float itsOffsetBanner = 2.0f;
				// The row spans the panel width less 2 units of inset on each side.
				itsGuiAnimation.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, itsOffsetBanner, GetRectTransform().rect.width - itsOffsetBanner * 2.0f);
				itsGuiAnimation.SetAnimation (itsAnimation, itsMaximumAnimationLength);
				itsGuiAnimations.Add (itsGuiAnimation);
				itsCurrentSlot++;
				if (itsCurrentSlot > itsMaxNumberOfAnimationsToDisplay) {
					break;
				}
			}
		}
		// Rows are stacked from the bottom in equal bands. For example, a height of 300 with 3
		// rows gives bands of 100 at offsets 0, 100 and 200. With no rows the float division gives
		// no exception, and the loop below does nothing.
		float itsHeight = GetRectTransform().rect.height / itsGuiAnimations.Count;
		float itsOffsetY = 0.0f; 
		float itsInterval = 0.0f;        
		float itsActualHeight = itsHeight - itsInterval;
		if (itsActualHeight == 0) {
			itsActualHeight = 1;
		}
		// A single row gets half the height, centred: with 300, it is 150 tall at offset 75.
		if (itsGuiAnimations.Count == 1) {
			itsActualHeight = GetRectTransform().rect.height/2.0f;
			itsOffsetY = itsActualHeight / 2.0f;
		}
		foreach (TTGuiAnimation itsAnimation in itsGuiAnimations) {
			itsAnimation.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, itsOffsetY, itsActualHeight);
			itsAnimation.AdjustHeight();
			itsOffsetY += itsHeight;
		}
	}

	/// <summary>
	/// The pointer count on the record button at press time picks the mode: two fingers record
	/// linearly, any other count records normally.
	/// </summary>
	private void HandleEventButtonAnimatePressed(TTGuiButton theButton, PointerEventData theData) {
		if (itsButtonRecordAnimation.GetPointerCount () == 2) {
			itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eRecordingLinear);
		} else {
			itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eRecording);
		}
	}

	private void HandleEventButtonAnimateReleased(TTGuiButton theButton, PointerEventData theData) {
		// Releasing the last pointer stops recording through the animation manager and clears the
		// status. Buttons and rows are refreshed on every release, because a recording may have
		// added animations.
		if (itsButtonRecordAnimation.GetPointerCount () == 0) { // only update when last pointer is released
			itsAnimationManager.RecordAnimations(false);
			itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eNone);
		}
		UpdateButtonStates ();
	}

	/// <summary>
	/// Removes the most recent animation through the animation manager, then rebuilds rows and
	/// button states.
	/// </summary>
	private void HandleEventButtonDelteAnimationTap(object theObject, PointerEventData theData) {
		itsAnimationManager.DeleteLastAnimation ();
		UpdateButtonStates ();
	}

	private void HandleEventFinishDeletingNode() {
		UpdateButtonStates ();
	}

	private void HandleEventAnimationAddedOrDeleted(System.Guid theNodeID) {
		UpdateButtonStates ();
	}

	private void HandleEventSelectEnd() {
		RefreshVisibility ();
	}

	protected override void HandleEventSettingsChange(object arg1, TTSetting arg2) {
		base.HandleEventSettingsChange (arg1, arg2);
		// Switching favourites use changes which selection every query reads, so the whole state
		// is refreshed.
		if (arg2 == TTSetting.UseFavourites) {
			UpdateButtonStates ();
		}
	}

	/// <summary>
	/// The GUI mode affects both the play/pause logic and panel visibility, so both are refreshed.
	/// </summary>
	private void HandleEventGuiModeChanged(bool theVacuumLayers) {
		UpdateButtonStates ();
		RefreshVisibility ();
	}

	/// <summary>
	/// The selection count passed in is ignored; the state is rebuilt from the scene graph itself.
	/// </summary>
	private void HandleEventSelectionChanged(int theNumberOfSelectedObjects) {
		UpdateButtonStates ();
	}

	private void HandleEventFavouriteSelectionChanged () {
		UpdateButtonStates ();
	}
}
