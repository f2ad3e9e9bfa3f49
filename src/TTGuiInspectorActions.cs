/*
 * Drives an inspector action panel by showing, hiding and enabling buttons for group, ungroup,
 * delete, duplicate, edit, favourite, eraser and aim, plus transparency and rewind sliders, to
 * match the current selection, GUI mode and settings. Events from the data, the scene graph, the
 * workspace and the settings mostly lead into UpdateButtonStates. That method first hides most
 * controls and then switches back on the subset that fits, so each refresh starts from a known
 * state. The shared flag itsUseFavourites is recomputed on each refresh, and while any favourite
 * is selected it makes the selection queries and slider handlers use selected favourites instead
 * of the selected root nodes. Button taps and slider moves are passed on to TTData, the layer
 * manager, the network client and the animation manager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiInspectorActions : TTGuiControl
{
	/// <summary>
	/// Sprite given to every image in itsSliderImages when the button strip above the sliders is at
	/// most two buttons tall.
	/// </summary>
	public Sprite itsSpriteSliderLong;
	/// <summary>
	/// Sprite given to every image in itsSliderImages when the button strip is taller than two
	/// buttons, which leaves less room for the slider.
	/// </summary>
	public Sprite itsSpriteSliderShort;

	/// <summary>
	/// Slider background images whose sprite ResizeSliderArea swaps between the long and short
	/// variants.
	/// </summary>
	public Image[] itsSliderImages;

	/// <summary>
	/// True while at least one favourite is selected. It is recomputed at the start of each refresh
	/// and read afterwards by the slider activation, transparency and selection helper methods to
	/// choose favourites over root selections.
	/// </summary>
	private bool itsUseFavourites;

	private TTData itsData;
	private TTSceneGraph itsSceneGraph;
	private TTSceneGraphLayerManager itsLayerManager;
	private TTNetworkClient itsNetworkClient;
	private TTDataStore itsDataStore;
	private TTAnimationManager itsAnimationManager;
	private TTGuiWorkspaceTransform itsGuiWorkspaceTransform;
	private TTGuiDeckItems itsGuiDeckItems;

	public TTGuiMenuManager itsPanelTop;

	public GameObject itsIconRewind;
	public GameObject itsIconTransparency;
	/// <summary>
	/// Centre of the slider area, computed in ResizeSliderArea and used for the rewind and
	/// transparency icons when button labels are hidden.
	/// </summary>
	private Vector3 itsIconPosition;
	/// <summary>
	/// The same centre moved 15 units up in y, used when button labels are shown so the icon leaves
	/// room for its label.
	/// </summary>
	private Vector3 itsIconPositionIncButtonLabel;

    public GameObject itsLabelRewind;
    public GameObject itsLabelRewindBackground;
	public GameObject itsLabelTransparency;
	public GameObject itsLabelTransparencyBackground;	

	public TTGuiButton itsButtonErasor;
	public TTGuiButton itsButtonErasorBasicVersion;
	public TTGuiButton itsButtonAim;
	public TTGuiButton itsButtonCut;

	public TTGuiButton itsButtonEditDisabled;
	public TTGuiButton itsButtonEditLayer;
    public TTGuiButton itsButtonGroupNodeds;
    public TTGuiButton itsButtonUngroupNodes;
    public TTGuiButton itsButtonDeleteNodeSimpleMode;
	public TTGuiButton itsButtonDuplicateNode;
    public TTGuiButton itsButtonFlipNode;
    public TTGuiButton itsButtonFavouriteTrue;
    public TTGuiButton itsButtonFavouriteFalse;

	public RectTransform itsButtonsTop;
	public RectTransform itsSliderLineTop;
	public RectTransform itsSliderArea;

    public TTGuiSlider itsSliderTransparency;
    public TTGuiControl itsSliderTransparencyRectTransform;
    public TTGuiSliderMulti itsSliderTransparencyMulti;
    public TTGuiControl itsSliderTransparencyMultiRectTransform;

    public TTGuiSlider itsSliderRewind;
    public TTGuiControl itsSliderRewindRectTransform;

    /// <summary>
    /// Pointer data that OnDisable would pass to the transparency sliders. Each refresh clears it
    /// to null.
    /// </summary>
    private PointerEventData itsSliderData;

	public TTGuiInspectorActions ()
	{
	}
	/// <summary>
	/// Resolves the shared services, subscribes to their events and to the buttons and sliders, and
	/// then refreshes once so the panel matches the state at start-up. The base call comes first so
	/// base setup is complete before this class adds its own handlers.
	/// </summary>
	public override void StartInternal()
	{
		base.StartInternal();

		itsData = DORRATECAccessor.GetObject<TTData>();

		itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
		itsData.EventFinishDeletingNode += HandleEventFinishDeletingNode;
		itsData.EventRecordingAnimationStatusChanged += HandleEventRecordAnimationStatusChanged;

		// Deck item selection changes the layout, because selected deck items suppress the sliders
		// and change the button count used in ResizeSliderArea.
		itsData.EventChangeDeckItems += HandleEventDeckItemsChanged;

		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		// itsDataStore is assigned before the final UpdateButtonStates. UpdateButtonStatesDefault
		// returns early while this field is still null.
		itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();

		itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
		itsSceneGraph.EventFavouriteSelectionChanged += HandleEventFavouriteSelectionChanged;
		itsLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager>();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsAnimationManager = DORRATECAccessor.GetObject<TTAnimationManager>();
		itsGuiWorkspaceTransform = DORRATECAccessor.GetObject<TTGuiWorkspaceTransform>();
		
		// Workspace touches re-check the rewind slider and, when the last pointer is lifted,
		// refresh the buttons. See the pointer handlers further down.
		itsGuiWorkspaceTransform.EventPointerDown += HandleEventGuiWorkspacePointerDown;
		itsGuiWorkspaceTransform.EventPointerUp += HandleEventGuiWorkspacePointerUp;

		itsGuiDeckItems = DORRATECAccessor.GetObject<TTGuiDeckItems>();

        itsButtonEditLayer.EventTap += HandleEventButtonEditLayer;

		itsButtonGroupNodeds.EventTap += HandleEventButtonAM_GroupLayersReleased;
		itsButtonUngroupNodes.EventTap += HandleEventButtonAM_UnGroupLayersReleased;
		itsButtonDeleteNodeSimpleMode.EventTap += HandleEventButtonAM_DeleteLayerReleased;
		itsButtonDuplicateNode.EventTap += HandleEventButtonAM_DuplicateLayerReleased;
		itsButtonFlipNode.EventTap += HandleEventButtonFlip;
        itsButtonFavouriteTrue.EventTap += HandleEventButtonAnimationFavoriteTrue;
        itsButtonFavouriteFalse.EventTap += HandleEventButtonAnimationFavoriteFalse;

        // Both the single and the multi transparency slider use one handler, which decides from
        // the selection count which slider's values to read.
        itsSliderTransparency.EventValueChanged += HandleEventSliderTransparencyValueChanged;
        itsSliderTransparencyMulti.EventValueChanged += HandleEventSliderTransparencyValueChanged;
        itsSliderRewind.EventValueChanged += HandleEventSliderRewindValueChanged;
        
        // The normal and basic eraser buttons share the same press and release handlers, so either
        // one brackets an erase operation.
        itsButtonErasor.EventPressed += HandleEventButtonEraserPressed;
        itsButtonErasor.EventReleased += HandleEventButtonEraserReleased;
        itsButtonErasorBasicVersion.EventPressed += HandleEventButtonEraserPressed;
        itsButtonErasorBasicVersion.EventReleased += HandleEventButtonEraserReleased;

		// Initial refresh. Without it the controls would keep their scene defaults until the first
		// event arrives.
		UpdateButtonStates();
	}

	private void HandleEventFinishDeletingNode()
	{
		UpdateButtonStates();
	}

	private void HandleEventRecordAnimationStatusChanged()
	{
		UpdateButtonStates();
	}

	/// <summary>
	/// Refreshes only for the three settings that affect this panel. For ShowButtonLabels the icons
	/// are moved first, and the refresh then recomputes their positions from the resized slider
	/// area and applies them again.
	/// </summary>
	protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
	{
		base.HandleEventSettingsChanged(arg1,arg2);
		if(arg2 == TTSetting.UseFavourites)
		{
			UpdateButtonStates();
		}
		else if(arg2 == TTSetting.IsPro)
		{
			UpdateButtonStates();
		}
		else if(arg2 == TTSetting.ShowButtonLabels)
		{
			AdaptIconPositions();
			UpdateButtonStates();
		}
	}
	
	/// <summary>
	/// Places both slider icons at the label-aware or plain centre. It relies on the positions
	/// computed by ResizeSliderArea, so before the first resize both hold the default zero vector.
	/// </summary>
	private void AdaptIconPositions()
	{
		if(TTGlobals.GetSetting(TTSetting.ShowButtonLabels))
		{
			itsIconRewind.transform.localPosition = itsIconPositionIncButtonLabel;
			itsIconTransparency.transform.localPosition = itsIconPositionIncButtonLabel;
		}
		else
		{
			itsIconRewind.transform.localPosition = itsIconPosition;
			itsIconTransparency.transform.localPosition = itsIconPosition;
		}
	}

	/// <summary>
	/// UpdateButtonStates never calls ActivateSlidersRewind, so a mode change must also re-evaluate
	/// the rewind slider separately, for example to show it when entering paint mode.
	/// </summary>
	private void HandleEventGuiModeChanged(bool theUseLayerPointVacuum)
	{
		UpdateButtonStates();

		ActivateSlidersRewind();
	}

	private void HandleEventSelectionChanged(int theNumberOfSelectedObjects)
	{
		UpdateButtonStates();
	}

	private void HandleEventFavouriteSelectionChanged()
	{
		UpdateButtonStates();
	}

	private void HandleEventDeckItemsChanged()
	{	
		UpdateButtonStates();
	}

	private bool GetIsPointerInSlider(PointerEventData theData, TTGuiControl theControl)
	{
		Camera aCameraGui = itsCameraManager.GetCameraGui();
		Vector3[] worldCorners = new Vector3[4];
		theControl.GetRectTransform().GetWorldCorners(worldCorners);
		Vector2 screenP = theData.position;
		Vector2[] screenCorners = new Vector2[4];
		screenCorners[0] = RectTransformUtility.WorldToScreenPoint(aCameraGui, worldCorners[0]);
		screenCorners[1] = RectTransformUtility.WorldToScreenPoint(aCameraGui, worldCorners[1]);
		screenCorners[2] = RectTransformUtility.WorldToScreenPoint(aCameraGui, worldCorners[2]);
		screenCorners[3] = RectTransformUtility.WorldToScreenPoint(aCameraGui, worldCorners[3]);

		bool isOnControl = screenP.x < screenCorners[3].x && 
			screenP.x > screenCorners[0].x;

		 return isOnControl;
	}

	/// <summary>
	/// If pointer data is being held, both transparency sliders are sent a pointer-up with it
	/// before the panel goes inactive. The reference is then dropped so it is not reused.
	/// </summary>
	private void OnDisable()
	{
		if(itsSliderData != null)
		{
			itsSliderTransparency.OnPointerUp(itsSliderData);
			itsSliderTransparencyMulti.OnPointerUp(itsSliderData);
			itsSliderData = null;
		}
	}

	/// <summary>
	/// Splits the panel height into a top button strip and a slider area below it. The strip height
	/// is the button height times a per-mode count. Example: 60-unit buttons, pro, animation mode
	/// gives 3 × 60 = 180. On a 600-unit panel the strip gets inset 0 and size 180, the separator
	/// line gets inset 179 and size 2, and the slider area gets inset 181 and size 419. Modes other
	/// than animation and paint keep the default count of 2.
	/// </summary>
	private void ResizeSliderArea()
	{
		float aButtonsSize = itsButtonDuplicateNode.GetRectTransform().rect.height;
        float aButtonsInController = 2.0f;
		if(TTGlobals.GetIsPro())
		{
			if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
			{
				aButtonsInController = 3.0f;
			}
			else if(itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
			{
				// In pro paint mode the unit height grows by 3 before multiplying, so 60-unit
				// buttons give 2 × 63 = 126.
				aButtonsSize += 3;
	            aButtonsInController = 2.0f;
			}
		}
		else
		{
			if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
			{
				// Non-pro animation mode needs a third row only while deck items are selected.
				if(itsGuiDeckItems.GetDeckItemsSelected().Count > 0)
	            {
					aButtonsInController = 3.0f;
				}
				else
				{
		            aButtonsInController = 2.0f;
					}
			}
			else if(itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
			{
		        // This fractional count is above 2, so non-pro paint mode also gets the short
		        // slider sprite further down.
		        aButtonsInController = 2.5411766f;
			}
		}
        float aSliderAreaStart = aButtonsInController * aButtonsSize;
        float aSliderAreaHeight = GetRectTransform().rect.height - aSliderAreaStart;
		
		itsButtonsTop.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0.0f, aSliderAreaStart);
		// The 2-unit separator line starts one unit above the strip's bottom edge, so it straddles
		// the border between the buttons and the sliders.
		itsSliderLineTop.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, aSliderAreaStart-1, 2);
		itsSliderArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, aSliderAreaStart+1, aSliderAreaHeight-1);
		// The icon positions are rebuilt from the new slider area on each resize and applied at
		// once, so they follow layout changes.
		itsIconPosition = itsSliderArea.rect.center;
		itsIconPositionIncButtonLabel = itsIconPosition;
		itsIconPositionIncButtonLabel.y += 15.0f;
		AdaptIconPositions();

		// A count above 2 (3, or the fractional paint value) means a taller strip and a shorter
		// slider, so the short sprite is used.
		if(aButtonsInController > 2)
		{
			foreach(Image image in itsSliderImages)
			{
				image.sprite = itsSpriteSliderShort;
			}
		}
		else
		{
			foreach(Image image in itsSliderImages)
			{
				image.sprite = itsSpriteSliderLong;
			}
		}
	}

	/// <summary>
	/// Shows a transparency slider only in animation mode, with at least one selected node
	/// (favourites if any are selected) and no selected deck items. Otherwise it returns, and both
	/// sliders stay hidden from the earlier DeactivateAllButtons. One node uses the single slider
	/// set to its local alpha. Two or more use the multi slider, which is cleared and then given
	/// one value per node ID.
	/// </summary>
	private void ActivateSlidersTransparency()
	{
        if((itsData != null) && (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation))
		{
			List<TTSceneGraphNode> aNodesSelected = itsSceneGraph.GetSceneGraphRootNodesSelected();
			if(itsUseFavourites == true)
			{
				aNodesSelected = itsSceneGraph.GetFavouritesSelected();
			}
			if(aNodesSelected.Count == 0)
			{
				return;
			}
			if(itsGuiDeckItems.GetDeckItemsSelected().Count > 0)
			{
				return;
			}
            bool aUseMultiSlider = false;
            if(aNodesSelected.Count > 1)
            {
                aUseMultiSlider = true;
            }
            if(aUseMultiSlider == false)
			{
				TTSceneGraphNode aNode = aNodesSelected[0];
	            ActivateControl(itsSliderTransparencyRectTransform, true, true);
	            float aTrans = aNode.GetAlphaLocal();
	            itsSliderTransparency.SetValue(aTrans);
	        }
            else
            {
                ActivateControl(itsSliderTransparencyMultiRectTransform, true, true);
				// Old entries are removed first so values from nodes that are no longer selected
				// do not stay on the multi slider.
				itsSliderTransparencyMulti.RemoveAllValues();
				foreach(TTSceneGraphNode aNode in aNodesSelected)
				{
					float aTrans = aNode.GetAlphaLocal();
					itsSliderTransparencyMulti.InitValue(aNode.GetID(),aTrans);
				}
            }
        }
	}

	/// <summary>
	/// Hides the rewind slider first on every call, and shows it again only in paint mode when no
	/// deck items are selected and the first selected node is a layer with content. Each time it is
	/// shown it resets to 1, the full point count, so any earlier rewind position is not kept.
	/// </summary>
	private void ActivateSlidersRewind()
	{
		ActivateControl(itsSliderRewindRectTransform,false,false);
        if((itsData != null) && (itsData.GetGuiMode() == TTData.eGuiMode.ePaint))
		{
			List<TTSceneGraphNode> aNodesSelected = itsSceneGraph.GetSceneGraphRootNodesSelected();
			if(itsUseFavourites == true)
			{
				aNodesSelected = itsSceneGraph.GetFavouritesSelected();
			}
			if(aNodesSelected.Count == 0)
			{
				return;
			}
			if(itsGuiDeckItems.GetDeckItemsSelected().Count > 0)
			{
				return;
			}
			
			// Only the first selected node is checked. A non-layer node there, or an empty layer,
			// leaves the slider hidden.
			TTSceneGraphLayer aLayer = aNodesSelected[0] as TTSceneGraphLayer;
			if(aLayer == null || aLayer.GetHasContent() == false)
			{
				return;
			}

	        ActivateControl(itsSliderRewindRectTransform, true, true);
            itsSliderRewind.SetValue(1);
        }
	}

	private void DeactivateAllBut(TTGuiControl theControl)
	{
		DeactivateAllButtons();
		ActivateControl(theControl, true, true);
	}
	
	/// <summary>
	/// Full refresh. It hides most controls and makes them non-interactable, and
	/// UpdateButtonStatesDefault then turns on the ones that apply. The edit layer button and
	/// rewind slider are not covered by DeactivateAllButtons, so the default pass sets them
	/// explicitly.
	/// </summary>
	private void UpdateButtonStates()
	{
		DeactivateAllButtons();

		MakeAllButtonsInteractable(false);

		UpdateButtonStatesDefault();
	}

	private void UpdateButtonStatesDefault()
	{
        // Any held slider pointer data is dropped on each refresh.
        itsSliderData = null;
		// Still null before StartInternal has run, so refreshes triggered that early do nothing.
		if(itsDataStore == null)
		{
			return;
		}
		// Selecting any favourite switches all of the following lookups from the selected root
		// nodes to the selected favourites.
		int aNumberOfSelectedFavourites = itsSceneGraph.GetFavouritesSelected().Count;
		itsUseFavourites = false;
		if(aNumberOfSelectedFavourites != 0)
		{
			itsUseFavourites = true;
		}
		
		List<TTSceneGraphLayer> aLayers = itsSceneGraph.GetSceneGraphRootLayersSelected();
		if(itsUseFavourites == true)
		{
			aLayers = itsSceneGraph.GetSceneGraphFavouriteLayersSelected();
		}
		
		List<TTSceneGraphViewport> aViewports = itsSceneGraph.GetSceneGraphRootViewportsSelected();
		if(itsUseFavourites == true)
		{
			aViewports = itsSceneGraph.GetSceneGraphFavouriteViewportsSelected();
		}
		
		List<TTSceneGraphEmpty> aEmpties = itsSceneGraph.GetSceneGraphRootEmptiesSelected();
		if(itsUseFavourites == true)
		{
			aEmpties = itsSceneGraph.GetSceneGraphFavouriteEmptiesSelected();
		}
		
		// Layers, viewports and empties are counted together. The total picks the no-selection,
		// single-selection or multi-selection branch, and the three flags pick the mix within that
		// branch. Example: two layers and one empty gives total 3 and runs
		// ActivateButtonsForLayersGroups.
		int aNumberOfSelectedLayers = aLayers.Count + aViewports.Count + aEmpties.Count;
		bool aLayersExist = !(aLayers.Count == 0);
		bool aViewportsExist = !(aViewports.Count == 0);
		bool aEmptiesExist = !(aEmpties.Count == 0);
		if(aNumberOfSelectedLayers == 0)
		{
			MakeAllButtonsInteractable(false);
			ActivateButtonsForNothing();
		}
		if(aNumberOfSelectedLayers == 1)
		{
			if(aLayersExist == true)
			{
				ActivateButtonsForOneLayer();
			}
			else if(aViewportsExist == true)
			{
				ActivateButtonsForOneViewport();
			}
			else if(aEmptiesExist == true)
			{
				ActivateButtonsForOneGroup();
			}
		}
		if(aNumberOfSelectedLayers > 1)
		{
			if(aLayersExist && aViewportsExist && aEmptiesExist)
			{
				ActivateButtonsForLayersViewportsAndGroups();
			}
			else if(aLayersExist && aViewportsExist)
			{
				ActivateButtonsForLayersViewports();
			}
			else if(aLayersExist && aEmptiesExist)
			{
				ActivateButtonsForLayersGroups();
			}
			else if(aViewportsExist && aEmptiesExist)
			{
				ActivateButtonsForViewportGroups();
			}
			else if(aLayersExist == true)
			{
				ActivateButtonsForLayers();
			}
			else if(aViewportsExist == true)
			{
				ActivateButtonsForViewports();
			}
			else if(aEmptiesExist == true)
			{
				ActivateButtonsForGroups();
			}
		}
		
        // Resizing comes after the button choices, and the favourite button and transparency
        // slider are set after the resize, so they all use the current mode's layout.
        ResizeSliderArea();
		
		ActivateButtonFavourite();
		ActivateSlidersTransparency();

		// Animation mode without favourites: the transparency icon is shown with its label only
		// when labels are enabled, and the rewind icon and label are hidden.
		if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && (itsUseFavourites == false))
		{
			itsIconRewind.SetActive(false);
			itsLabelRewind.SetActive(false);
			itsLabelRewindBackground.SetActive(false);
			itsLabelTransparency.SetActive(TTGlobals.GetSetting(TTSetting.ShowButtonLabels));
			itsLabelTransparencyBackground.SetActive(TTGlobals.GetSetting(TTSetting.ShowButtonLabels));	
			itsIconTransparency.SetActive(true);
			
			// While fingers are on the workspace and something is selected, the edit button is
			// shown but cannot be tapped, and grouping is hidden. Lifting the last pointer
			// triggers another refresh through HandleEventGuiWorkspacePointerUp.
			if((itsGuiWorkspaceTransform.GetPointerCount() > 0) && (aNumberOfSelectedLayers > 0))
			{
				ActivateControl(itsButtonEditLayer, true, false);
				itsButtonGroupNodeds.gameObject.SetActive(false);
				itsButtonUngroupNodes.gameObject.SetActive(false);
			}
			else
			{
				itsButtonEditLayer.gameObject.SetActive(true);

				// With no pointers down, editing is offered only for exactly one selected layer.
				// Viewports, empties and multiple selections hide the button.
				if((aNumberOfSelectedLayers == 1) && aLayersExist)
				{
					ActivateControl(itsButtonEditLayer, true, true);
				}
				else
				{
					itsButtonEditLayer.gameObject.SetActive(false);
				}
			}
		}
		else if(itsData.GetGuiMode() == TTData.eGuiMode.ePaint || itsUseFavourites)
		{
			if(TTGlobals.GetIsPro() == false)
			{
				ActivateControl(itsButtonCut, false, false);
				ActivateControl(itsButtonErasorBasicVersion, true, true);
				ActivateControl(itsButtonErasor, false, false);
				ActivateControl(itsButtonAim, false, false);
			}
			else
			{
				ActivateControl(itsButtonCut, false, false);
				ActivateControl(itsButtonErasorBasicVersion, false, false);
				ActivateControl(itsButtonErasor, true, true);
				ActivateControl(itsButtonAim, true, true);
			}
            
            itsLabelRewind.SetActive(TTGlobals.GetSetting(TTSetting.ShowButtonLabels));
            itsLabelRewindBackground.SetActive(TTGlobals.GetSetting(TTSetting.ShowButtonLabels));
            itsIconRewind.SetActive(true);

            itsLabelTransparency.SetActive(false);
            itsLabelTransparencyBackground.SetActive(false);
			itsIconTransparency.SetActive(false);

			// The node editing buttons do not apply here, so they are hidden explicitly, including
			// the edit layer button that DeactivateAllButtons leaves untouched.
			itsButtonEditDisabled.gameObject.SetActive(false);
			itsButtonEditLayer.gameObject.SetActive(false);
			itsButtonGroupNodeds.gameObject.SetActive(false);
			itsButtonUngroupNodes.gameObject.SetActive(false);
			itsButtonDeleteNodeSimpleMode.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sets visibility and interactability together. Every show or hide in this class goes through
	/// here, apart from the direct SetActive calls in UpdateButtonStatesDefault.
	/// </summary>
	private void ActivateControl(TTGuiControl theControl, bool theActive, bool theInteractable)
	{
		theControl.gameObject.SetActive(theActive);
		theControl.SetInteractable(theInteractable);
	}

	/// <summary>
	/// Outside pro the control is always hidden, whatever theActive says, but the interactable flag
	/// is still passed through.
	/// </summary>
	private void ActivateControlExceptInSimpleMode(TTGuiControl theControl, bool theActive, bool theInteractable)
	{
		if(TTGlobals.GetIsPro() == true)
		{
			ActivateControl(theControl, theActive, theInteractable);
		}
		else
		{
			ActivateControl(theControl, false, theInteractable);
		}
	}

	/// <summary>
	/// The reverse of ActivateControlExceptInSimpleMode: in pro the control is always hidden.
	/// </summary>
	private void ActivateControlOnlyInSimpleMode(TTGuiControl theControl, bool theActive, bool theInteractable)
	{
		if(TTGlobals.GetIsPro() == false)
		{
			ActivateControl(theControl, theActive, theInteractable);
		}
		else
		{
			ActivateControl(theControl, false, theInteractable);
		}
	}

	/// <summary>
	/// Hides and disables the action buttons and both transparency sliders. The edit layer button
	/// and rewind slider are handled elsewhere.
	/// </summary>
	private void DeactivateAllButtons()
	{
		ActivateControl(itsButtonEditDisabled,false, false);
		ActivateControl(itsButtonGroupNodeds, false, false);
		ActivateControl(itsButtonUngroupNodes, false, false);
		ActivateControl(itsButtonDeleteNodeSimpleMode, false, false);
		ActivateControl(itsButtonDuplicateNode, false, false);
		ActivateControl(itsButtonErasor, false, false);
		ActivateControl(itsButtonErasorBasicVersion, false, false);
		ActivateControl(itsButtonAim, false, false);
		ActivateControl(itsButtonCut, false, false);
		ActivateControl(itsButtonFavouriteTrue, false, false);
		ActivateControl(itsButtonFavouriteFalse, false, false);
		ActivateControl(itsSliderTransparencyRectTransform, false, false);
		ActivateControl(itsSliderTransparencyMultiRectTransform, false, false);
	}

	/// <summary>
	/// Sets only the interactable flag and leaves visibility alone. Unlike DeactivateAllButtons it
	/// also covers the rewind slider.
	/// </summary>
	private void MakeAllButtonsInteractable(bool theInteractable)
	{
		itsButtonEditDisabled.SetInteractable(theInteractable);
        itsButtonGroupNodeds.SetInteractable(theInteractable);
        itsButtonUngroupNodes.SetInteractable(theInteractable);
        itsButtonDeleteNodeSimpleMode.SetInteractable(theInteractable);
        itsButtonDuplicateNode.SetInteractable(theInteractable);
        itsButtonErasor.SetInteractable(theInteractable);
        itsButtonErasorBasicVersion.SetInteractable(theInteractable);
        itsButtonAim.SetInteractable(theInteractable);
        itsButtonCut.SetInteractable(theInteractable);
        itsButtonFavouriteTrue.SetInteractable(theInteractable);
        itsButtonFavouriteFalse.SetInteractable(theInteractable);
		itsSliderTransparencyRectTransform.SetInteractable(theInteractable);
		itsSliderTransparencyMultiRectTransform.SetInteractable(theInteractable);
        itsSliderRewindRectTransform.SetInteractable(theInteractable);

	}

	/// <summary>
	/// With nothing selected the buttons are shown as placeholders with interactable false, so the
	/// layout keeps its shape without allowing actions.
	/// </summary>
	private void ActivateButtonsForNothing()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
		    ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, false);
		    ActivateControl(itsButtonDeleteNodeSimpleMode, true, false);
        }
		ActivateControl(itsButtonFavouriteTrue, true, false);
		ActivateControl(itsButtonEditDisabled, true, false);
	}
	
	/// <summary>
	/// With the UseFavourites setting on, in animation mode and with no favourite selected, one of
	/// two buttons is offered. If every selected root node is already a favourite the remove button
	/// is shown, otherwise the add button. In every other case the add button is shown disabled or
	/// both are hidden.
	/// </summary>
	private void ActivateButtonFavourite()
	{
		bool aUseFavourites = TTGlobals.GetSetting(TTSetting.UseFavourites);
		if(aUseFavourites == true)
		{
			if((itsData.GetGuiMode() == TTData.eGuiMode.eAnimation) && (itsUseFavourites == false))
			{
				// This starts as true, so an empty selection would count as all favourites. The
				// Count check below handles that case separately.
				bool allNodeFavourites = true;
				List<TTSceneGraphNode> aNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
				foreach(TTSceneGraphNode aNode in aNodes)
				{
					if(aNode.GetIsFavourite() == false)
					{
						allNodeFavourites = false;
						break;
					}
				}
				if(aNodes.Count > 0)
				{
					ActivateControl(itsButtonFavouriteTrue, !allNodeFavourites, true);
    				ActivateControl(itsButtonFavouriteFalse, allNodeFavourites, true);
				}
				else
				{
					ActivateControl(itsButtonFavouriteTrue, true, false);
				    ActivateControl(itsButtonFavouriteFalse, false, false);
				}
			}
			else
			{
				ActivateControl(itsButtonFavouriteTrue, true, false);
				ActivateControl(itsButtonFavouriteFalse, false, false);
			}
		}
		else
		{
			ActivateControl(itsButtonFavouriteTrue, false, false);
			ActivateControl(itsButtonFavouriteFalse, false, false);
		}
	}

	private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodesAndChildren()
	{
		List<TTSceneGraphAnimations> aResult = new List<TTSceneGraphAnimations>();
		List<TTSceneGraphNode> aSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
		if(itsUseFavourites == true)
		{
			aSelectedRootNodes = itsSceneGraph.GetFavouritesSelected();
		}
		foreach(TTSceneGraphNode aRootNode in aSelectedRootNodes)
		{
			aResult.AddRange(GetAnimationNodesInSelectedRootNodeAndChildren(aRootNode));
		}
		return aResult;
	}
	
	private List<TTSceneGraphNode> GetSelectedRootNodesWithAnimationsInTree()
	{
		List<TTSceneGraphNode> aResult = new List<TTSceneGraphNode>();
		List<TTSceneGraphNode> aSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
		if(itsUseFavourites == true)
		{
			aSelectedRootNodes = itsSceneGraph.GetFavouritesSelected();
		}
		foreach(TTSceneGraphNode aRootNode in aSelectedRootNodes)
		{
			if(GetAnimationNodesInSelectedRootNodeAndChildren(aRootNode).Count != 0)
			{
				aResult.Add(aRootNode);
			}
		}
		return aResult;
	}

	private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodeAndChildren(TTSceneGraphNode theSelectedRootNode)
	{
		List<TTSceneGraphAnimations> aResult = new List<TTSceneGraphAnimations>();
		List<TTSceneGraphNode> aAnimNodes = new List<TTSceneGraphNode>();
		itsSceneGraph.GetChildrenOfType<TTSceneGraphAnimations>(theSelectedRootNode, aAnimNodes);
		foreach(TTSceneGraphAnimations aAnimNode in aAnimNodes)
		{
			if(aAnimNode.GetAnimations().Count != 0)
			{
				aResult.Add(aAnimNode);
			}
		}
		return aResult;
	}
	
	private List<TTSceneGraphAnimations> GetAnimationNodesInSelectedRootNodes()
	{
		List<TTSceneGraphAnimations> aResult = new List<TTSceneGraphAnimations>();
		List<TTSceneGraphNode> aSelectedRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
		if(itsUseFavourites == true)
		{
			aSelectedRootNodes = itsSceneGraph.GetFavouritesSelected();
		}
		foreach(TTSceneGraphNode aRootNode in aSelectedRootNodes)
		{		
		
			TTSceneGraphAnimations aAnimNode = aRootNode.GetNodeAnimations();
			if(aAnimNode.GetAnimations().Count != 0)
			{
				aResult.Add(aAnimNode);
			}
		}
		return aResult;
	}

	/// <summary>
	/// Each ActivateButtonsFor method switches on duplicate and delete only in animation mode, and
	/// duplicate appears only in pro. Where a viewport is involved, those two are shown but
	/// disabled next to the disabled edit button.
	/// </summary>
	private void ActivateButtonsForOneGroup()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, true);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, true);
        }
		// A single group can be ungrouped in any mode.
		ActivateControl(itsButtonUngroupNodes, true, true);
	}
	
	private void ActivateButtonsForOneLayer()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, true);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, true);
        }
	}

	private void ActivateButtonsForOneViewport()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
		    ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, false);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, false);
            ActivateControl(itsButtonEditDisabled, true, false);
        }
	}
	
	private void ActivateButtonsForLayersViewportsAndGroups()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
		    ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, false);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, false);
            ActivateControl(itsButtonEditDisabled, true, false);
        }
        // Mixes that include a viewport show the group button disabled, except a
        // viewport-and-group mix, which enables it.
        ActivateControl(itsButtonGroupNodeds, true, false);
	}

	private void ActivateButtonsForLayersViewports()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
		    ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, false);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, false);
            ActivateControl(itsButtonEditDisabled, true, false);
        }
        ActivateControl(itsButtonGroupNodeds, true, false);
	}

	private void ActivateButtonsForLayersGroups()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
		    ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, true);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, true);
        }
        ActivateControl(itsButtonGroupNodeds, true, true);
	}

	private void ActivateButtonsForViewportGroups()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
		    ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, false);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, false);
            ActivateControl(itsButtonEditDisabled, true, false);
        }
        ActivateControl(itsButtonGroupNodeds, true, true);
	}
	
	private void ActivateButtonsForLayers()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, true);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, true);
        }
        ActivateControl(itsButtonGroupNodeds, true, true);
	}
	
	private void ActivateButtonsForViewports()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, false);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, false);
            ActivateControl(itsButtonEditDisabled, true, false);
        }
        ActivateControl(itsButtonGroupNodeds, true, false);
	}

	private void ActivateButtonsForGroups()
	{
        if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            ActivateControlExceptInSimpleMode(itsButtonDuplicateNode, true, true);
            ActivateControl(itsButtonDeleteNodeSimpleMode, true, true);
        }
        ActivateControl(itsButtonGroupNodeds, true, true);
	}

	private void HandleEventButtonAssignDisplayReleased(object theObject, PointerEventData theData)
	{	
		itsPanelTop.CloseAll();
	}
   
	/// <summary>
	/// Switches to paint mode before starting node edit, so the edit works on the selected node in
	/// the painting interface.
	/// </summary>
	private void HandleEventButtonEditLayer(object theObject, PointerEventData theData)
	{
		itsData.SetGuiMode(TTData.eGuiMode.ePaint, true);
        itsData.NodeEdit(true);
	}
	
	/// <summary>
	/// On touch-down the rewind slider is re-evaluated unless zooming or aiming is in progress.
	/// </summary>
	private void HandleEventGuiWorkspacePointerDown(PointerEventData theData)
	{
		if((itsData.GetZoomActive() == false) && (itsData.GetAimingActive() == false))
		{
			ActivateSlidersRewind();
		}
	}

	/// <summary>
	/// On release the rewind slider is re-evaluated only in paint mode. When the last pointer lifts
	/// outside paint mode, a full refresh brings back the interactive edit and group buttons that
	/// were limited while touching.
	/// </summary>
	private void HandleEventGuiWorkspacePointerUp(PointerEventData theData)
	{
		if((itsData.GetZoomActive() == false) && (itsData.GetAimingActive() == false))
		{
            if(itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
            {
			    ActivateSlidersRewind();
            }
		}
		if((itsGuiWorkspaceTransform.GetPointerCount() == 0) && (itsData.GetGuiMode() != TTData.eGuiMode.ePaint))
		{
			UpdateButtonStates();
		}
	}

	private void HandleEventButtonAM_GroupLayersReleased(object theObject, PointerEventData theData)
	{
		itsData.GroupSelectedLayers();
		itsPanelTop.CloseAll();
	}
	
	private void HandleEventButtonAM_UnGroupLayersReleased(object theObject, PointerEventData theData)
	{
		itsData.UnGroupSelectedLayers();
		itsPanelTop.CloseAll();
	}

	/// <summary>
	/// Deletion is started and then finished as two separate calls, after which any open top menus
	/// are closed.
	/// </summary>
	private void HandleEventButtonAM_DeleteLayerReleased(object theObject, PointerEventData theData)
	{
		itsData.DeleteNode();
		itsData.FinishDeletingNode();
		itsPanelTop.CloseAll();
	}

	private void HandleEventButtonAM_DuplicateLayerReleased(object theObject, PointerEventData theData)
	{
		itsData.DuplicateLayer();
		itsPanelTop.CloseAll();
	}
    
    private void HandleEventButtonFlip(object theObject, PointerEventData theData)
    {
        itsData.FlipNode();
    }

    /// <summary>
    /// Walks a copy of the root selection so the loop does not iterate the scene graph's own list
    /// while flags change. The panel is refreshed before favourites are announced through
    /// ChangeFavourites.
    /// </summary>
    private void HandleEventButtonAnimationFavoriteTrue(object theObject, PointerEventData theData)
    {
		List<TTSceneGraphNode> aSelectedNodes = new List<TTSceneGraphNode>(itsSceneGraph.GetSceneGraphRootNodesSelected());
		foreach(TTSceneGraphNode aNode in aSelectedNodes)
		{
			aNode.SetIsFavourite(true);
		}
		UpdateButtonStates();
        itsData.ChangeFavourites();
    }

    private void HandleEventButtonAnimationFavoriteFalse(object theObject, PointerEventData theData)
    {
		List<TTSceneGraphNode> aSelectedNodes = new List<TTSceneGraphNode>(itsSceneGraph.GetSceneGraphRootNodesSelected());
		foreach(TTSceneGraphNode aNode in aSelectedNodes)
		{
			aNode.SetIsFavourite(false);
		}
		UpdateButtonStates();
        itsData.ChangeFavourites();
	}

	private void HandleEventSliderReleased()
	{
		itsPanelTop.CloseAll();
	}

    /// <summary>
    /// Writes slider alpha to the selection chosen by the same favourites rule as
    /// ActivateSlidersTransparency. One node takes the single slider's value. Several nodes each
    /// take their own value from the multi slider, looked up by node ID. Recording afterwards
    /// stores the new alpha in the animation.
    /// </summary>
    private void HandleEventSliderTransparencyValueChanged()
    {
		List<TTSceneGraphNode> aNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
		if(itsUseFavourites == true)
		{
			aNodes = itsSceneGraph.GetFavouritesSelected();
		}
		bool aUseMultiSlider = false;
		if(aNodes.Count > 1)
		{
			aUseMultiSlider = true;
		}

        if(aUseMultiSlider == false)
        {
            float aTrans = itsSliderTransparency.GetValue();
            itsData.SetNodeAlpha(aNodes[0].GetID(), aTrans);
        }
        else
        {
            foreach(TTSceneGraphNode aNode in aNodes)
            {
                float aTrans = itsSliderTransparencyMulti.GetValue(aNode.GetID());
                itsData.SetNodeAlpha(aNode.GetID(), aTrans);
            }
        }
		// Animation
		itsAnimationManager.RecordAnimations(false);
    }

    /// <summary>
    /// Trims the current layer, not the selection, to a share of its points, rounding up. Example:
    /// 200 points at rate 0.421 gives 84.2, which becomes 85. The new count is applied locally
    /// through the layer manager and also sent over the network client.
    /// </summary>
    private void HandleEventSliderRewindValueChanged()
    {
   		float aRate = itsSliderRewind.GetValue();

        TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(itsData.GetCurrentLayerID());
        if(aLayer != null)
        {
            int aNewPointCount = Mathf.CeilToInt(aLayer.GetPointCount() * aRate);
            itsLayerManager.SetLayerPointCount(aLayer.GetID(), aNewPointCount);
            itsNetworkClient.SendLayerSetPointCount(aLayer, aNewPointCount);
        }
    }
    
    /// <summary>
    /// Press and release bracket an erase, with start on press and end on release.
    /// </summary>
    private void HandleEventButtonEraserPressed(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetEraserStart();
    }
    private void HandleEventButtonEraserReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsData.SetEraserEnd();
    }

    protected void HandleEventProChanged()
    {
        UpdateButtonStates();
    }
    
    
    
	public enum eSliderType
	{
		eDefault,
		eAnimation,
	}
}
