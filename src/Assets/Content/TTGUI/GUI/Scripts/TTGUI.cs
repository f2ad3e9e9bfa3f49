/*
 * Runs the main screen's interface: it wires the toolbar buttons, switches between the paint panel
 * and the layer area to follow TTData's GUI mode, and handles the loading, black, full-screen and
 * server-mode overlays. Startup has two stages. DORRATECAwake subscribes to the button events and
 * to TTFileIO's reading-finished event. When all data has been read, that event runs
 * StartInternal, which fetches the other managers from DORRATECAccessor, and then closes the
 * loading screen, enters paint mode and opens the first menu. The client rect stored in TTData is
 * measured from the deck drop area and recomputed whenever handedness or the external display
 * simulation changes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class TTGUI : TTGuiControl {

	public StandaloneInputModule itsStandaloneInputModue;

	public Canvas itsCanvas;	

	// Script references
	public TTFileIO itsFileIO;

	// Reference
	private TTData itsData;

	private TTGuiLayerArea itsLayerArea;

	private TTGuiMenuManager itsMenuManager;

	private TTGuiMessageSystem itsMessageSystem;

	private TTGuiSpriteManager itsSpriteManager;
	
	private TTSnapshotManager itsSnapshotManager;
		
	private TTSceneGraphLayerManager itsLayerManager;
	
	private TTNetworkServer itsNetworkServer;

	private TTNetwork itsNetwork;
	
	// GameObjects
	public MeshRenderer itsUniverseMask;

	// RectTransforms
	public RectTransform itsPanelWorkspace;
	public RectTransform itsPanelDeckDropArea;
	public RectTransform itsPanelClientRect;
	public RectTransform itsPanelHudRect;
	public RectTransform itsPanelExternalDisplaySimulation;
	public RectTransform itsPanelExternalDisplaySimulationLine;
	public GameObject itsPanelLayerArea;
	public GameObject itsPanelPaint;
	public RectTransform itsPanelLayerCards;
	public RectTransform itsPanelFavourites;
	public RectTransform itsPanelMessages;

	// Buttons
	public TTGuiButton itsButtonTagtool;
	public TTGuiButton itsButtonSelect;
	public GameObject itsButtonSelectLine;
	public TTGuiButton itsButtonSelectBig;
	public GameObject itsButtonSelectBigLine;
	public TTGuiButton itsButtonOK;
	public TTGuiButton itsButtonTools;
	public TTGuiButton itsButtonClickAnywhere;
	public TTGuiButton itsButtonServerMode;
	
	// Camera
	public Camera itsCamera;
	
	// Panels
	public GameObject itsPanelGui;
	public GameObject itsPanelGuiServerMode;
	public GameObject itsPanelLoading;
	public GameObject itsPanelBlack;
	public GameObject itsPanelLockControls;
	private TTSceneGraph itsSceneGraph;

	public TTGuiButton itsButtonOpenActionMenu;

	// Update GUI lock-out timer
	private float itsButtonOKPressTime;

	/// <summary>
	/// Time.time of the first tap of a possible double tap on the Tagtool button; 0 means no tap is
	/// pending.
	/// </summary>
	private float itsButtonZoomTapFirstTime;
	/// <summary>
	/// Longest gap in seconds between two taps for them to count as a double tap.
	/// </summary>
	private float itsButtonZoomDoubleTapDuration = 0.6f;

	/// <summary>
	/// GUI mode recorded when a select button went down, so the release handler can tell whether
	/// the press began in animation mode.
	/// </summary>
	private TTData.eGuiMode itsButtonSelectPressGuiMode = TTData.eGuiMode.ePaint;

	// -----------------------------------------------------------------
	public TTGUI () {
	}	

	// -----------------------------------------------------------------
	public Canvas GetCanvas() {
		return itsCanvas;
	}

	// -----------------------------------------------------------------
	public Camera GetCamera() {
		return itsCamera;
	}

	// -----------------------------------------------------------------
	protected override void DORRATECAwake() {
		base.DORRATECAwake();

		// The rest of startup hangs on this event: itsMenuManager, itsSceneGraph, itsLayerArea and
		// the other managers are only assigned in StartInternal, which runs from its handler.
		itsFileIO.EventFinishedReadingAllData += HandleEventFinishedReadingAllData;
		
		itsData = GetComponent<TTData>();
		itsData.EventGuiModeChanged += HandleGuiModeChanged;
				
		itsButtonTagtool.EventPressed += HandleEventButtonZoomPressed;
		itsButtonTagtool.EventReleased += HandleEventButtonZoomReleased;
		itsButtonTagtool.EventTap += HandleEventButtonTagtoolTap;
		
		itsButtonSelect.EventPressed += HandleEventButtonSelectPressed;
		itsButtonSelect.EventReleased += HandleEventButtonSelectReleased;
		
		// Both select buttons share the same handlers; HandleEventSettingsChanged shows only one
		// of them, depending on Pro mode.
		itsButtonSelectBig.EventPressed += HandleEventButtonSelectPressed;
		itsButtonSelectBig.EventReleased += HandleEventButtonSelectReleased;

		itsButtonOK.EventTap += HandleEventButtonOKTap;
		itsButtonOK.EventPressed += HandleEventButtonOKPressed;
		itsButtonOK.EventReleased += HandleEventButtonOKReleased;

		itsButtonTools.EventPressed += HandleEventButtonToolsPressed;
		itsButtonTools.EventReleased += HandleEventButtonToolsReleased;

		itsButtonClickAnywhere.EventReleased += HandleEventButtonClickAnywhereReleased;

		itsButtonServerMode.EventReleased += HandleEventButtonServerModeReleased;
		
		// Check if left handed
		if(TTGlobals.GetSettingLeftHanded()) {
			// In left-handed mode the loading panel is mirrored on the x axis.
			itsPanelLoading.transform.localScale = new Vector3(-1f, 1f, 1f);
		}
	}

	// -----------------------------------------------------------------
	public void HandleEventButtonToolsPressed(object theObject, PointerEventData theData) {
		// The menu panels stay open only while the tools button is held down.
		itsMenuManager.OpenMenuPanels(true);
	}

	// -----------------------------------------------------------------
	public void HandleEventButtonToolsReleased(object theObject, PointerEventData theData) {
		itsMenuManager.OpenMenuPanels(false);
	}

	// -----------------------------------------------------------------
	private void HandleEventButtonOKTap(object theObject, PointerEventData theData) {

		// A short tap on OK in paint mode, with no pointers in the workspace, moves the GUI into
		// animation mode for good.
		if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint && 
			!itsData.GetArePointersActiveInWorkspace()) {
		
			itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);

			itsButtonOK.OnPointerUp(itsButtonOK.GetFirstPointerEventData());

			// Re-arms the layer area lock that HandleEventButtonOKPressed cleared, so layer area
			// buttons lock other controls again while pressed.
			itsLayerArea.itsLockOtherButtonsOnPress = true;

		}

	}

	// -----------------------------------------------------------------
	private void HandleEventButtonOKPressed(TTGuiButton theButton, PointerEventData theData) {

		// The release handler compares against this time to tell a hold from a tap.
		itsButtonOKPressTime = Time.time;

		if (!itsData.GetArePointersActiveInWorkspace()) {

			TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID());
			
			// If the current layer ID no longer resolves to a node, the ID is reset; otherwise the
			// node's snapshot is refreshed so its preview shows the latest paint.
			if (aNode == null) {
				
				// A layer or empty has been selected
				itsData.SetCurrentLayerID(TTData.itsCurrentLayerIDNULL);

			} else {

				// Set new preview texture
				itsSnapshotManager.UpdateSnapshotForNode(aNode.GetID());
			
			}

			// While OK is held, the layer area temporarily replaces the paint panel.
			itsPanelPaint.SetActive(false);
			itsPanelLayerArea.SetActive(true);
			
			itsLayerArea.itsLockOtherButtonsOnPress = false;

		}

	}

	// -----------------------------------------------------------------
	private void HandleEventButtonOKReleased(TTGuiButton theButton, PointerEventData theData) {

		// Only a press held longer than the tap duration restores the paint panel. For example,
		// with itsTapDuration 0.3 and a press at 10.0, a release at 10.5 switches back, while a
		// release at 10.2 leaves the layout to the tap handler.
		if (Time.time > itsButtonOKPressTime + itsButtonOK.itsTapDuration) {

			itsPanelPaint.SetActive(true);
			itsPanelLayerArea.SetActive(false);

			itsLayerArea.itsLockOtherButtonsOnPress = true;

		}

	}

	// -----------------------------------------------------------------
	public void UpdateMethod() {
	
		// Runs first, so any control locks left by lost pointer-up events are cleared before the
		// key checks.
		CheckIfTouchesAreActive();


		// Key code listener
		// ************************************

		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Escape leaves full screen when it is active and quits the application otherwise.
			if (itsData.GetFullScreen()) {
				// aButton.EventReleased gets triggered here! Important! 
				HandleEventButtonClickAnywhereReleased(null, null);

				// In player mode, leaving full screen also stops the network session, hides the
				// pinned join message and reopens the player menu.
				if (TTGlobals.GetSetting(TTSetting.PlayerMode, 0)) {
					itsNetworkServer.StopSession();
					itsMenuManager.OpenMenuPlayer(true);
					itsMessageSystem.HideMessage();
				}
			} else {
				Application.Quit();
			}
		}
	
	
	}

	// -----------------------------------------------------------------
	private void CheckIfTouchesAreActive() {

		// When releasing all touches but without calling OnPointerUp()
		// we have to reset all the controls here
		// --------------

		bool aAllTouchesMightBeReleased = false;

		// Only touches are counted, so with mouse-only input the count stays 0 and any lock is
		// cleared on the next call.
		if (Input.touchCount == 0) {
			aAllTouchesMightBeReleased = true;
		} 

		if (aAllTouchesMightBeReleased && 
			TTGuiControl.itsSomeControlsAreLocked) {
			// The shared static lock flag is cleared together with the locks, so the release runs
			// only once per locking.
			TTGuiControl.LockAllOtherControlsOnPress(false, null);
			TTGuiControl.itsSomeControlsAreLocked = false;
		}

	}

	// -----------------------------------------------------------------
	private void HandleGuiModeChanged(bool theVacuumLayers) {
		
		TTData.eGuiMode aGuiMode = itsData.GetGuiMode();

		// Any mode other than animation or paint leaves the panels as they are.
		if (aGuiMode == TTData.eGuiMode.eAnimation) {

			itsPanelPaint.SetActive(false);
			itsPanelLayerArea.SetActive(true);
			itsButtonOK.gameObject.SetActive(false);
			
		} else if (aGuiMode == TTData.eGuiMode.ePaint) {

			itsPanelLayerArea.SetActive(false);
			itsPanelPaint.SetActive(true);
			itsButtonOK.gameObject.SetActive(true);

		}
	
	}

	// -----------------------------------------------------------------
	private void HandleEventFinishedReadingAllData() {

		// Important! StartInternal() must be called BEFORE CloseLoadingScreen()!
		StartInternal();

		// StartInternal itself opens the loading screen, so closing it must come afterwards or the
		// loading panel would stay up.
		CloseLoadingScreen();

		itsData.SetGuiMode(TTData.eGuiMode.ePaint, true);		

		// Show first time user message
		TTGuiLearningModeManager aLearningModeManager = DORRATECAccessor.GetObject<TTGuiLearningModeManager>();
		aLearningModeManager.ApplyDefaultMessage();

		// Open intro menu
		if (TTGlobals.GetSetting(TTSetting.PlayerMode, 0)) {
			itsMenuManager.OpenMenuPlayer(true);
		} else {
			itsMenuManager.OpenMenuWelcome(TTGlobals.GetSetting(TTSetting.ShowWelcomeScreen, 1));
		}
		
	}

	// -----------------------------------------------------------------
	public override void StartInternal() {
	
		// References
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();		

		itsLayerArea = DORRATECAccessor.GetObject<TTGuiLayerArea>();
		
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

		itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();

		itsSpriteManager = DORRATECAccessor.GetObject<TTGuiSpriteManager>();

		itsSnapshotManager = DORRATECAccessor.GetObject<TTSnapshotManager>();

		itsLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager>();
		
		itsNetworkServer = DORRATECAccessor.GetObject<TTNetworkServer>();
		// When a client connects, any current message is hidden, such as the pinned join message
		// that SetFullscreen posts in player mode.
		itsNetworkServer.EventReceivedClientConnect += HandleEventClientConnect;

		itsNetwork = DORRATECAccessor.GetObject<TTNetwork>();
		
		// Events
		itsSceneGraph.EventSelectionChanged += HandleEventCountOfSelectedNodesChanged;
		
		// Runs after all references are assigned, so the handlers below can use them.
		base.StartInternal();

		// Simulate displays
		HandleEventSettingsChange(null, TTSetting.SimulateExternalDisplay);

		// Tell SceneGraph the clientRect
		CalculateClientRect();

		// Open loading screen
		OpenLoadingScreen();

		// Set GUI color
		Color aColor = TTSceneGraphColorManager.HexToColorNormalized(TTSceneGraphColorManager.itsColorUniverse);
		itsUniverseMask.material.color = aColor;

		TTGlobals.InitSettings();

		// Starts with the windowed message layout.
		AdaptMessagePosition(false);

		// Check if fullscreen
		if ((bool)TTGlobals.GetCommandLineArg(eCommandLineArgs.eStartFullscreen)) {

			StartCoroutine(SetFullscreenDelayed());
		}
	}

	// -----------------------------------------------------------------
	private void HandleEventClientConnect(int theID) {

		itsMessageSystem.HideMessage();

	}

	private IEnumerator SetFullscreenDelayed() {

		// Full screen is entered only after five seconds.
		yield return new WaitForSeconds(5f);

		SetFullscreen(false);

		yield return null;
	}

	// -----------------------------------------------------------------
	private void HandleEventCountOfSelectedNodesChanged(int theCount) {

		// theCount is not used; the decision rests on the selected root nodes. With none selected
		// nothing changes. A single empty or viewport selected in paint mode switches to
		// animation, and a single other node keeps paint. A single node selected in animation mode
		// keeps animation, and two or more selected nodes always give animation.
		List<TTSceneGraphNode> aListOfSelectedNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();

		if (aListOfSelectedNodes.Count == 0) {
			return;
		} 

		if (aListOfSelectedNodes.Count == 1) {

			if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint) {
				if (aListOfSelectedNodes[0] is TTSceneGraphEmpty) {
					itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
				} else if (aListOfSelectedNodes[0] is TTSceneGraphViewport) {
					itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
				} else {
					itsData.SetGuiMode(TTData.eGuiMode.ePaint, true);
				}
			} else {
				itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
			}
			
			return;
		}

		if (aListOfSelectedNodes.Count > 1) {

			itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);

			return;
		}

	}

	// -----------------------------------------------------------------
	public Rect CanvasToScreenRect(RectTransform theRectTransform) {

		// GetWorldCorners fills these clockwise from the bottom left: bottom-left, top-left,
		// top-right, bottom-right.
		var corners = new Vector3[4];

		//Get the corners of the window in world space
		theRectTransform.GetWorldCorners(corners);
	
		// Convert to screen coordinates with y being screen space y position of the top of the rect with itsCamera being null for overlay canvases
		Vector3 bottomLeft = RectTransformUtility.WorldToScreenPoint(itsCamera, corners[0]); // start at bottom left and go clockwise
		Vector3 topLeft = RectTransformUtility.WorldToScreenPoint (itsCamera, corners [1]);
		Vector3 topRight = RectTransformUtility.WorldToScreenPoint(itsCamera, corners [2]);
		Vector3 bottomRight = RectTransformUtility.WorldToScreenPoint(itsCamera, corners [3]);

		// Screen space has y pointing up, so the rect's origin is its bottom-left corner. For
		// example, corners at (100,50) and (400,250) give Rect(100, 50, 300, 200).
		float aWidth = topRight.x - bottomLeft.x;
		float aHeight = topLeft.y - bottomRight.y;

		Rect aScreenRect = new Rect(bottomLeft.x, 
		                            bottomRight.y,
		                            aWidth,
		                            aHeight);

		return aScreenRect;

	}

	// -----------------------------------------------------------------
	public Rect ScreenToCameraRect(Rect theRect) {

		// Divides by the screen size to get a normalized 0..1 rect, as Camera.rect uses. On a
		// 1920x1080 screen, (960, 0, 960, 540) becomes (0.5, 0, 0.5, 0.5).
		float aX = theRect.x / Screen.width;
		float aY = theRect.y / Screen.height;
		float aWidth = theRect.width / Screen.width;
		float aHeight = theRect.height / Screen.height;
	
		return new Rect(aX, aY, aWidth, aHeight);
	}
	
	// -----------------------------------------------------------------
	private void CalculateClientRect() {

		// The client rect is the deck drop area converted to screen pixels and stored in TTData.
		Vector3[] corners = new Vector3[4];

		//Get the corners of the window in world space
		itsPanelDeckDropArea.GetWorldCorners(corners);
		
		// Convert to screen coordinates with y being screen space y position of the top of the rect with itsCamera being null for overlay canvases
		Vector3 bottomLeft = RectTransformUtility.WorldToScreenPoint(itsCamera, corners[0]); // start at bottom left and go clockwise
		Vector3 topLeft = RectTransformUtility.WorldToScreenPoint(itsCamera, corners [1]);
		Vector3 topRight = RectTransformUtility.WorldToScreenPoint(itsCamera, corners [2]);
		Vector3 bottomRight = RectTransformUtility.WorldToScreenPoint(itsCamera, corners [3]);
		
		// The left-handed branch takes topRight.x as the left edge and bottomLeft.x - topRight.x
		// as the width. The width is positive when the layout is mirrored, because those corners
		// then swap sides on screen.
		if (TTGlobals.GetSettingLeftHanded()) {

			// Adding client rect from left to right
			float aWidth = bottomLeft.x - topRight.x;
			float aHeight = topLeft.y - bottomRight.y;
			
			Rect aClientRect = new Rect (topRight.x, 
			                             bottomRight.y,
			                             aWidth,
			                             aHeight);
			itsData.SetClientRect(aClientRect);

		} else {

		// Adding client rect from right to left
		float aWidth = topRight.x - bottomLeft.x;
		float aHeight = topLeft.y - bottomRight.y;
		
		Rect clientRect = new Rect (bottomLeft.x, 
		                            bottomRight.y,
		                            aWidth,
		                            aHeight);
		itsData.SetClientRect(clientRect);
		}
	}

	// -----------------------------------------------------------------
	public void OpenLoadingScreen() {
		// The lock-controls panel goes up with the loading panel, and TTData is told the loading
		// screen is open.
		itsPanelLoading.SetActive(true);
		itsPanelLockControls.SetActive(true);
		itsData.SetLoadingScreenIsOpened(true);
	}
	
	// -----------------------------------------------------------------
	public void CloseLoadingScreen() {
		itsPanelLoading.SetActive(false);
		itsPanelLockControls.SetActive(false);
		itsData.SetLoadingScreenIsOpened(false);
	}
	
	// -----------------------------------------------------------------
	public void OpenBlackScreen() {
		itsPanelBlack.SetActive(true);
	}
	
	// -----------------------------------------------------------------
	public void CloseBlackScreen() {
		itsPanelBlack.SetActive(false);
	}

	// -----------------------------------------------------------------
	public void ActivateButtonClickAnywhere(bool theActivate) {
		
		if (theActivate) {
			itsButtonClickAnywhere.gameObject.SetActive(true);
		} else {
			itsButtonClickAnywhere.gameObject.SetActive(false);
		}
	}
	
	// -----------------------------------------------------------------
	public void ActivatePanelLockControls(bool theActivate) {
		itsPanelLockControls.SetActive(theActivate);
	}
	
	// -----------------------------------------------------------------
	private void HandleEventButtonClickAnywhereReleased(TTGuiButton theButton, PointerEventData theData) {
	
		// The main GUI panel comes back in both branches.
		itsPanelGui.SetActive(true);

		// Exit fullscreen
		if (itsData.GetFullScreen()) {

			// Leaving full screen also stops any running recording and returns the message panel
			// to its windowed inset.
			ActivateButtonClickAnywhere(false);
			itsData.SetFullScreenEnd();

			if (itsData.GetRecording()) {
				itsData.SetRecordingStop();
			}

			AdaptMessagePosition(false);

		} else {

			// Outside full screen the button acts as a click-catcher over an open menu: it hides
			// itself, unlocks the controls, closes every menu and reopens the player menu in
			// player mode. Neither parameter is read, so UpdateMethod can pass null.
			ActivateButtonClickAnywhere(false);

			ActivatePanelLockControls(false);

			TTGuiMenuManager aMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
			aMenuManager.CloseAll();

			if (TTGlobals.GetSetting(TTSetting.PlayerMode, 0)) {
				itsMenuManager.OpenMenuPlayer(true);
			}

		}

	}

	// -----------------------------------------------------------------
	private void AdaptMessagePosition(bool aFullscreen) {

		// For example, a reference height of 1080 on a 1920x1080 screen gives aHeight 1920.
		float aHeight = itsCanvasScaler.referenceResolution.y * ((float)Screen.width / (float)Screen.height);

		if (aFullscreen) {

			// Full screen lets messages span the whole width from the left edge.
			itsPanelMessages.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aHeight);

		} else {

			// In windowed mode messages start 510 units from the left and shrink by the same
			// amount, 1410 in the example above.
			itsPanelMessages.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 510, aHeight - 510);

		}
	}

	// -----------------------------------------------------------------
	private void HandleEventButtonServerModeReleased(TTGuiButton theButton, PointerEventData theData) {

		// Undoes what the IsServer branch of HandleEventSettingsChange sets up: the GUI is shown
		// again, the server button hidden, the setting cleared and full screen ended.
		itsPanelGui.SetActive(true);
		itsButtonServerMode.gameObject.SetActive(false);
		TTGlobals.SetSettingIsServer(false);
		itsData.SetFullScreenEnd();
	}

	// -----------------------------------------------------------------
	public void SetFullscreen(bool theShowCloseButton) {

		// Hides the GUI and switches TTData to full screen, moves messages to the full-width
		// layout and posts a hint.
		itsPanelGui.SetActive(false);

		// Only add click anywhere button while not playing
		if (!TTGlobals.GetSetting(TTSetting.PlayerMode, 0)) {
			ActivateButtonClickAnywhere(true);
		}

		itsData.SetFullScreenStart(theShowCloseButton);

		AdaptMessagePosition(true);
		
		TTGuiMessageSystem aMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();

		TTGuiMessage message = new TTGuiMessage();
		// Uses itsSpriteManager, which is only assigned in StartInternal.
		message.itsTexture = itsSpriteManager.GetSpriteWlan().texture;
		// In player mode the message names the network to join, colored in the user color, and is
		// pinned.
		if (TTGlobals.GetSetting(TTSetting.PlayerMode, 0)) {
			string aNetwork = itsNetwork.GetNetworkName();
			string aMessage = "Join <color=#" + TTSceneGraphColorManager.itsColorUser + "> " + aNetwork + " </color> with other Tagtool devices to get started. Press the Escape key to quit.";
			message.itsMessage = aMessage;
			message.itsPinMessage = true;
		} else {
			message.itsMessage = "Touch anywhere to exit fullscreen view.";
		}
		aMessageSystem.AddMessage(message, true);
	}
	
	// -----------------------------------------------------------------
	private void HandleEventButtonAM_DeleteLayerReleased(TTGuiButton theButton, PointerEventData theData) {
	
		itsData.DeleteNode();
	}
	
	// -----------------------------------------------------------------
	private void HandleEventButtonAM_DuplicateLayerReleased(TTGuiButton theButton, PointerEventData theData) {
		
		itsData.DuplicateLayer();
	}
	
	// -----------------------------------------------------------------
	private void HandleEventButtonTagtoolTap(object theObject, PointerEventData theData) {

		// On the first tap, only its time is stored.
		if (itsButtonZoomTapFirstTime == 0) {
			
			itsButtonZoomTapFirstTime = Time.time;
			
			return;
		} 
		
		// For example, taps at 3.0 and 3.4 are 0.4 apart, under 0.6, so ZoomTap runs and the timer
		// resets to 0. Taps at 3.0 and 3.8 are too far apart, so the second tap becomes a new
		// first tap.
		if (Time.time - itsButtonZoomTapFirstTime < itsButtonZoomDoubleTapDuration) {
			
			itsData.ZoomTap();
			itsButtonZoomTapFirstTime = 0;
			
		} else {
			
			itsButtonZoomTapFirstTime = Time.time;

		}

	}
	
	// -----------------------------------------------------------------
	private void HandleEventButtonZoomPressed(TTGuiButton theButton, PointerEventData theData) {
		
		// Zoom lasts while the Tagtool button is held; the release passes its pointer data to
		// TTData.
		itsData.SetZoomStart();
	}
	
	// -----------------------------------------------------------------
	private void HandleEventButtonZoomReleased(TTGuiButton theButton, PointerEventData theData) {
		
		itsData.SetZoomEnd(theData);
	}
	
	// -----------------------------------------------------------------
	private void HandleEventButtonSelectPressed(TTGuiButton theButton, PointerEventData theData) {

		// Call pressed listeners before actually pressing, because 
		// TTData triggers a message when the layer/empty gets select. A complete mess..
		itsData.SetSelectStart();
		
		// Save state of gui mode to check if user long-clicked from paint mode to animation mode
		itsButtonSelectPressGuiMode = itsData.GetGuiMode();

		// Pressing select in paint mode with no workspace pointers switches to animation mode,
		// passing false unlike the other mode switches, and refreshes the current node's snapshot.
		if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint && 
		    !itsData.GetArePointersActiveInWorkspace()) {

			itsData.SetGuiMode(TTData.eGuiMode.eAnimation, false);

			TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID());

			// Set new preview texture
			if (aNode != null) {
				itsSnapshotManager.UpdateSnapshotForNode(aNode.GetID());
			}

		} 
	
	}
	
	// -----------------------------------------------------------------
	private void HandleEventButtonSelectReleased(TTGuiButton theButton, PointerEventData theData) {

		// Call before pressed listeners since TTData there triggers a message when the layer just got selected. 
		// A complete mess, but thus we DO remove color and animation state now
		itsData.SetSelectEnd();

		// Only a press that began outside animation mode can return to paint. It does so when at
		// most one layer and no empties are selected, and then puts that node into edit. Any other
		// outcome keeps the current mode and only vacuums the layers.
		if (!itsData.GetArePointersActiveInWorkspace() && itsButtonSelectPressGuiMode != TTData.eGuiMode.eAnimation) {

			// Check if only a layer was selected, no empties
			if (itsSceneGraph.GetSceneGraphRootEmptiesSelected().Count == 0 && 
				itsSceneGraph.GetSceneGraphLayersSelected().Count <= 1) {


				itsData.SetGuiMode(TTData.eGuiMode.ePaint, true);
				itsData.NodeEdit(true);

			} else {
				
				// VacuumLayers() takes care of updating of colors, positions and stuff
				itsLayerManager.VacuumLayers();
				
			}

		} else {

			itsLayerManager.VacuumLayers();

		}

	}
	
	// -----------------------------------------------------------------
	protected override void HandleEventSettingsChanged(System.Object arg1, TTSetting arg2) {

		// Pro mode shows the tools button and the small select button; otherwise only the big
		// select button and its line are shown.
		if (arg2 == TTSetting.IsPro) {

			// Check if Pro mode
			if (TTGlobals.GetIsPro()) {
				itsButtonTools.gameObject.SetActive(true);
				itsButtonSelectBig.gameObject.SetActive(false);
				itsButtonSelectBigLine.SetActive(false);
				itsButtonSelect.gameObject.SetActive(true);
				itsButtonSelectLine.gameObject.SetActive(true);
			} else {
				itsButtonTools.gameObject.SetActive(false);
				itsButtonSelectBig.gameObject.SetActive(true);
				itsButtonSelectBigLine.SetActive(true);
				itsButtonSelect.gameObject.SetActive(false);
				itsButtonSelectLine.gameObject.SetActive(false);
			}

		}

	}
	
	// -----------------------------------------------------------------
	protected override void HandleEventSettingsChange(System.Object arg1, TTSetting arg2) {
		
		if (arg2 == TTSetting.LeftHanded) {
			
			FlipHorizontal(TTGlobals.GetSettingLeftHanded());
			
		} else if (arg2 == TTSetting.UseFavourites) {
			
			// With favourites on, the layer cards take the left half of the layer area and the
			// favourites panel is shown; otherwise the cards take the full width.
			float aWidth = itsPanelLayerArea.GetComponent<RectTransform>().rect.width;
			bool aShowFavourites = TTGlobals.GetSetting(TTSetting.UseFavourites, 0);
			
			if (aShowFavourites) {
				itsPanelLayerCards.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, aWidth / 2f);
				itsPanelFavourites.gameObject.SetActive(true);
			} else {
				itsPanelLayerCards.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, aWidth);
				itsPanelFavourites.gameObject.SetActive(false);
			}
			
			// The layer area's control width has changed, so its world rect and card sizes are
			// recomputed.
			itsLayerArea.CalculateWorldRect();
			
			itsLayerArea.AdaptCardSizeToControlSize();
			
		} else if (arg2 == TTSetting.IsServer) {

			// Only entering server mode is handled here; leaving it goes through
			// HandleEventButtonServerModeReleased.
			if (TTGlobals.GetSettingIsServer()) {
				itsPanelGui.SetActive(false);
				itsButtonServerMode.gameObject.SetActive(true);
				itsData.SetFullScreenStart(true);
			}

		} else if (arg2 == TTSetting.AntialiasingTablet) {

			// Any antialiasing setting other than none gives 4 samples.
			if (TTGlobals.GetSettingDeviceAntialiasing() == eAntialiasing.eNone) {

				QualitySettings.antiAliasing = 1;

			} else {

				QualitySettings.antiAliasing = 4;

			}

		} else if (arg2 == TTSetting.SimulateExternalDisplay) {
			
			// Check if we need to simulate an external display

			if (TTGlobals.GetSettingSimulateExternalDisplays()) {

				
				itsPanelExternalDisplaySimulation.gameObject.SetActive(true);
				itsPanelExternalDisplaySimulationLine.gameObject.SetActive(true);
				// The drop area stays anchored to the bottom and loses the simulation panel's
				// height. For example, a workspace 1000 high with a 300-high simulation gives a
				// drop area 700 high.
				itsPanelDeckDropArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0f, itsPanelWorkspace.rect.height - itsPanelExternalDisplaySimulation.rect.height);

			} else {
				
				itsPanelExternalDisplaySimulation.gameObject.SetActive(false);
				itsPanelExternalDisplaySimulationLine.gameObject.SetActive(false);
				itsPanelDeckDropArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0f, itsPanelWorkspace.rect.height);

			}

			// The drop area has been resized, so the client rect must follow.
			CalculateClientRect();

		}
		
	}

	// -----------------------------------------------------------------
	override protected void FlipHorizontal(bool theFlip) {

		// Mirroring moves the drop area's corners on screen, so the client rect is measured again
		// afterwards.
		base.FlipHorizontal(theFlip);

		// Tell SceneGraph the clientRect
		CalculateClientRect();

	}
	
}
