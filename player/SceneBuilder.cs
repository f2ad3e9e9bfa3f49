using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the scene that Unity would load: one GameObject per manager, the GUI tree under TTGUI, and every
/// serialized field filled by rule (README, "Start").
/// </summary>
public class SceneBuilder
{
	#region tables
	// Managers that sit together on one GameObject in the scene (TTGUI calls GetComponent<TTData>() on its own object).
	private static readonly Dictionary<string, string[]> itsCompanions = new Dictionary<string, string[]>
	{
		{ "TTGUI", new[] { "TTData", "Canvas", "CanvasScaler", "EventSystem", "StandaloneInputModule" } },
		{ "TTNetwork", new[] { "TTNetworkManager", "TTNetworkDiscovery", "TTNetworkClientHandshakeSender", "TTNetworkServer", "TTNetworkClient" } },
		{ "TTGuiFlash", new[] { "Image" } },
		{ "TTGuiBackground", new[] { "Image" } },
		{ "TTGuiColorChooser", new[] { "Image" } },
		{ "TTGuiColorPalette", new[] { "TTGuiToggleGroupColor", "TTGuiScrollView" } },
		{ "TTInputSimulator", new[] { "Rotate" } },
		{ "TTGuiBackgroundPalette", new[] { "TTGuiToggleGroup" } },
		{ "TTGuiPanelCapture", new[] { "RawImage" } },
		{ "TTGuiFavouriteArea", new[] { "TTGuiSelectionFavouriteArea" } },
		{ "TTGuiLayerArea", new[] { "TTGuiSelectionLayerArea" } },
		{ "TTGuiAnimationScrollview", new[] { "ScrollRect" } },
		{ "TTCamera", new[] { "Camera" } },
		{ "TTCameraRecording", new[] { "Camera", "FXAA" } },
		{ "TTCameraSyphon", new[] { "Camera", "Funnel" } },
		{ "TTCameraCaptureGuiRect", new[] { "Camera" } },
		{ "TTCrossHair", new[] { "MeshRenderer" } },
		{ "MeshRenderer", new[] { "MeshFilter" } },
		{ "TTGuiButton", new[] { "Button" } },
		{ "TTGuiControl", new[] { "Image" } },
		{ "TTGuiMenuDecks", new[] { "TTGuiToggleGroup" } },
		{ "TTGuiMenuSkins", new[] { "TTGuiToggleGroup" } },
		{ "TTGuiDeckItems", new[] { "TTGuiScrollRect" } },
		{ "TTSceneGraphSelectionCube", new[] { "BoxCollider" } },
		{ "TTGuiLayerCardCollider", new[] { "BoxCollider" } },
	};

	// GameObject fields whose object carries a component of the project (the scene's panels) other than GetPanelComponent's rule finds.
	private static readonly Dictionary<string, string> itsGameObjectComponents = new Dictionary<string, string>
	{
		{ "itsPanelMenuAntialiasing", "TTGuiMenuTabletDisplay" },
		{ "itsPanelMenuPlayerSettings", "TTGuiMenuSettingsPlayer" },
		{ "itsPanelMenuPlayerSettingsAntialiasing", "TTGuiMenuSettingsPlayerAntialiasing" },
		{ "itsPanelMenuSettingsSupport", "TTGuiPanelSupport" },
		{ "itsPanelLayerArea", "TTGuiLayerArea" },
		{ "itsPanelPaint", "TTGuiPanelInspectorPaint" },
		{ "itsPanelMeta", "TTGuiPanelMeta" },
		{ "itsColorPalette", "TTGuiBackgroundPalette" },
	};

	// Children that callers look up by name under the object that holds the component.
	private static readonly Dictionary<string, string[]> itsNamedChildren = new Dictionary<string, string[]>
	{
		{ "TTGuiButton", new[] { "Icon:Image", "Label:Text" } },
		{ "TTGuiButtonColor", new[] { "Icon:Image" } },
		{ "TTGuiDeckItem", new[] { "Preview:RawImage" } },
		{ "TTGuiScrollView", new[] { "Scrollview_Container:RectTransform", "Scrollview_ContainerTop:RectTransform", "Scrollview_ContainerBottom:RectTransform" } },
		{ "TTGuiSlider", new[] { "Panel_Slider:RectTransform" } },
		// the favourites panel holds the favourite list; favourite controls and slots each have a blinking recording marker
		{ "itsPanelFavourites", new[] { "TTGuiFavouriteList:TTGuiFavouriteList" } },
		{ "TTGuiFavouriteControl", new[] { "Blink:TTGuiBlink" } },
		{ "itsSlotTemplate", new[] { "Blink:TTGuiBlink" } },
		{ "itsPointerMarkerTemplatePick", new[] { "PointerMarkerPickSolid:Image", "PointerMarkerPickAlpha:Image" } },
	};

	// Components that callers look up on the object of a field.
	private static readonly Dictionary<string, string[]> itsFieldCompanions = new Dictionary<string, string[]>
	{
		{ "itsPanelColorArea", new[] { "Mask" } },
		{ "itsScrollRect", new[] { "TTGuiScrollViewDecks" } },
		{ "itsMarker", new[] { "TTGuiControl" } },
		{ "itsScreenContainer", new[] { "HorizontalLayoutGroup" } },
		{ "itsWaterMark", new[] { "MeshRenderer" } },
		{ "itsLayerCardTemplate", new[] { "TTGuiLayerCard", "TTGuiLayerCardCollider" } },
		{ "itsPanelFavourites", new[] { "TTGuiFavouriteArea" } },
	};

	// Fields ("Type.field") whose object the scene gave a subclass of the field's type: the Player menu's name button writes the name into its label.
	private static readonly Dictionary<string, string> itsFieldTypes = new Dictionary<string, string>
	{
		{ "TTGuiMenuPlayer.itsButtonSessionName", "TTGuiButtonSessionName" },
	};

	// Arrays that callers index without a check: the scene holds that many elements.
	private static readonly Dictionary<string, int> itsArraySizes = new Dictionary<string, int>
	{
		{ "TTGuiMessageSystem.itsTexts", 1 },
	};

	// Values the scene set on a component ("Type") or on the object of a field ("Type.field"): toggle buttons, labels, flags.
	private static readonly Dictionary<string, string> itsSceneValues = new Dictionary<string, string>
	{
		{ "TTData", "itsBrushSizeMultiplicator=0.1" },
		{ "TTGuiScrollView", "itsIsVertical=true" },
		{ "Rotate", "itsSpeed=0 0 90" },
		{ "TTGuiColorPalette", "itsLockOtherButtonsOnPress=false" },
		// the debug menu (version tapped three times) is the code's only way out of the player mode that InitSettings turns on
		{ "TTGuiMenuPlayer", "itsEnableDebugMenu=true" },
		{ "TTGuiMenuMain", "itsEnableDebugMenu=true" },
		{ "TTGuiMenuMain.itsButtonHeader", "itsIsToggle=true" },
		{ "TTGuiMenuMain.itsButtonLeftHanded", "itsIsToggle=true" },
		{ "TTGuiMenuMain.itsButtonButtonLabels", "itsIsToggle=true" },
		{ "TTGuiMenuMain.itsButtonLearningMode", "itsIsToggle=true" },
		{ "TTGuiMenuLanguage.itsButtonEN", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuLanguage.itsButtonDE", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuLanguage.itsButtonZH", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuQuality.itsButtonLow", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuQuality.itsButtonMedium", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuQuality.itsButtonHigh", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuQuality.itsButtonCustom", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayResolution.itsButton800", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayResolution.itsButton1024", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayResolution.itsButton1280", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayResolution.itsButton1920", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayResolution.itsButton2048", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayResolution.itsButton4096", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayAntialiasing.itsButtonNone", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayAntialiasing.itsButton2", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayAntialiasing.itsButton4", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuExternalDisplayAntialiasing.itsButton8", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuScreenshotResolution.itsButton1024", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuScreenshotResolution.itsButton2048", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuScreenshotResolution.itsButton4096", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuScreenshotResolution.itsButton8192", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuRecordingResolution.itsButton800", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuRecordingResolution.itsButton1280", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuRecordingResolution.itsButton1920", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuSettingsPlayerAntialiasing.itsButtonNone", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuSettingsPlayerAntialiasing.itsButton2", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuSettingsPlayerAntialiasing.itsButton4", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuSettingsPlayerAntialiasing.itsButton8", "itsIsToggle=true;itsCanBeUntoggled=false" },
		{ "TTGuiMenuSettingsAdvanced.itsButtonPencilMode", "itsIsToggle=true" },
		{ "TTGuiMenuTabletDisplay.itsButtonHighResolution", "itsIsToggle=true" },
		{ "TTGuiMenuTabletDisplay.itsButtonAntialiasing", "itsIsToggle=true" },
		{ "TTGuiMenuExternalDisplay.itsButtonShowUI", "itsIsToggle=true" },
		{ "TTGuiMenuExternalDisplay.itsButtonAntialiasing", "itsIsToggle=true" },
		{ "TTGuiMenuScreenshots.itsButtonTransparentBackground", "itsIsToggle=true" },
		{ "TTGuiMenuRecording.itsButtonAntialiasing", "itsIsToggle=true" },
		{ "TTGuiMenuRecording.itsButtonRecordAudio", "itsIsToggle=true" },
		{ "TTGuiMenuRecording.itsButtonRemoveWatermark", "itsIsToggle=true" },
		{ "TTGuiMenuSettingsPlayer.itsButtonSyphon", "itsIsToggle=true" },
		{ "TTGuiMenuPanels.itsButtonMeta", "itsIsToggle=true" },
		{ "TTGuiMenuPanels.itsButtonDeck", "itsIsToggle=true" },
		{ "TTGuiDeckItems.itsDeckItemTemplate", "itsIsActiveOnStart=false;itsIsToggle=true" },
		{ "TTGuiMenuPanels.itsButtonAnimations", "itsIsToggle=true" },
		{ "TTGuiInspectorAnimations.itsButtonPlayPause", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonShowDebugInfo", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonShowDebugger", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonSimulateExternalDisplays", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonSimulatePaint", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonUseRasterGraphics", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonEnableFavourites", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonEnablePro", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonEnableViewports", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonEnableConnectByIP", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonEnableCatmullRom", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonEnableVideoRecording", "itsIsToggle=true" },
		{ "TTGuiMenuDebug.itsButtonEnablePlayerMode", "itsIsToggle=true" },
		{ "TTGuiPanelMeta.itsButtonMainMenu", "itsLegende=Menu" },
		{ "TTGuiPanelMeta.itsButtonNetwork", "itsLegende=Network" },
		{ "TTGuiPanelMeta.itsButtonFullscreen", "itsLegende=Fullscreen" },
		{ "TTGuiPanelMeta.itsButtonCaptureScreenshot", "itsLegende=Screenshot" },
		{ "TTGuiPanelMeta.itsButtonBackground", "itsLegende=Background" },
		{ "TTGuiLearningModeManager.itsLearningModeEntryDefault", "itsTitle=Learning mode;itsDescription=Touch a control to learn what it does." },
	};

	// Learning-mode entries the scene held beside controls ("Type.field" of the control: title|description).
	private static readonly Dictionary<string, string> itsLearningModeEntries = new Dictionary<string, string>
	{
		{ "TTGUI.itsButtonOK", "OK|Tap to animate what you painted." },
		{ "TTGuiPanelMeta.itsButtonMainMenu", "Menu|Opens the main menu with the settings." },
		{ "TTGuiPanelMeta.itsButtonFullscreen", "Fullscreen|Shows the workspace without controls." },
	};

	// Render layers the scene set: on the object of a component ("Type") and in LayerMask fields ("Type.field").
	private static readonly Dictionary<string, string> itsSceneLayers = new Dictionary<string, string>
	{
		{ "TTGuiLayerCardCollider", "layercards" },
		{ "TTGuiLayerArea.itsLayerCardsLayer", "layercards" },
	};

	// Templates the scene held as hidden controls in the GUI (at its origin), not as prefabs: they wake with the scene (the deck list reads its
	// card template's RectTransform, set in Awake) and StartInternal hides them (itsIsActiveOnStart=false in itsSceneValues).
	private static readonly HashSet<string> itsHiddenTemplates = new HashSet<string> { "itsDeckItemTemplate" };

	// Where the scene laid out panels (anchors min x, min y, max x, max y in the parent): the workspace left of the right-hand panels.
	private static readonly Dictionary<string, Rect> itsLayout = new Dictionary<string, Rect>
	{
		{ "itsPanelWorkspace", Rect.MinMaxRect(0f, 0f, 0.8f, 1f) },
		{ "itsPanelDeckDropArea", Rect.MinMaxRect(0f, 0f, 0.8f, 1f) },
		// the HUD lies over the workspace (TTGuiWorkspace hands it the workspace's pointer events)
		{ "TTGuiHUD", Rect.MinMaxRect(0f, 0f, 0.8f, 1f) },
		// the workspace's cursor is anchored at its bottom centre (TTGuiWorkspace.CalculateCursorPosition adds half the height)
		{ "itsCursor", Rect.MinMaxRect(0.5f, 0f, 0.5f, 0f) },
		// so are the HUD's pointer markers (TTGuiHUD.CalculatePointerMarkerPosition adds half the height too)
		{ "itsPointerMarkerTemplatePick", Rect.MinMaxRect(0.5f, 0f, 0.5f, 0f) },
		{ "itsPointerMarkerTemplateAim", Rect.MinMaxRect(0.5f, 0f, 0.5f, 0f) },
		{ "itsPointerMarkerTemplateDemoMode", Rect.MinMaxRect(0.5f, 0f, 0.5f, 0f) },
		// the deck panel: the right-hand column in animation mode, its list and the list's content filling it
		{ "TTGuiPanelDecks", Rect.MinMaxRect(0.8f, 0f, 1f, 1f) },
		{ "itsDeckItems", Rect.MinMaxRect(0f, 0f, 1f, 1f) },
		{ "itsRectTransformScrollviewContent", Rect.MinMaxRect(0f, 0f, 1f, 1f) },
		// the previews of the two simulated external displays (4:3 and 16:9) at the bottom of the workspace
		{ "itsRectTransformSimulatedDisplay1", Rect.MinMaxRect(0.38f, 0.02f, 0.58f, 0.22f) },
		{ "itsRectTransformSimulatedDisplay2", Rect.MinMaxRect(0.59f, 0.02f, 0.79f, 0.17f) },
		// the layer area (animation mode) beside the workspace, in the right-hand column's left half: its cards are cubes 0.7 of its
		// width, which stay under 200 deep, so the layer cards' camera (100 in front of them) is not inside one
		{ "itsPanelLayerArea", Rect.MinMaxRect(0.8f, 0f, 0.9f, 1f) },
	};

	// Pivots the scene set other than the centre: the layer area's at its bottom (its selection and card depths count 0..1 from there).
	private static readonly Dictionary<string, Vector2> itsPivots = new Dictionary<string, Vector2>
	{
		{ "itsPanelLayerArea", new Vector2(0.5f, 0f) },
	};

	// Fields that name a child the object already has (by its name): the colour palette's containers are its scroll view's.
	private static readonly Dictionary<string, string> itsChildFields = new Dictionary<string, string>
	{
		{ "TTGuiColorPalette.itsRectTransformContainer", "Scrollview_Container" },
		{ "TTGuiColorPalette.itsRectTransformContainerTop", "Scrollview_ContainerTop" },
		{ "TTGuiColorPalette.itsRectTransformContainerBottom", "Scrollview_ContainerBottom" },
	};

	// Where the scene placed objects of fields in their parent: the input simulator's dummy circles its turning parent.
	private static readonly Dictionary<string, Vector3> itsLocalPositions = new Dictionary<string, Vector3>
	{
		{ "TTInputSimulator.itsDummy", new Vector3(100f, 0f, 0f) },
	};

	// Cameras the scene set orthographic, by a component beside them: the workspace's graphics camera.
	private static readonly string[] itsOrthographicCameras = { "TTCameraGraphics" };

	// Colliders the scene set as triggers, by a component beside them: the workspace's selection cube (OnTriggerEnter/Exit/Stay).
	private static readonly string[] itsTriggerColliders = { "TTSceneGraphSelectionCube" };

	// Fields ("Type.field") that hold another object than their owner, its panel or the scene's one instance of their type: the object of another
	// component's field ("Type.field"), or "" for an object of their own (the layer area's OK and paint buttons).
	private static readonly Dictionary<string, string> itsOtherObjectFields = new Dictionary<string, string>
	{
		{ "TTGuiLayerArea.itsButtonOK", "TTGUI.itsButtonOK" },
		{ "TTGuiLayerArea.itsButtonPaint", "" },
		{ "TTGuiMessageSystem.itsLine1", "" },
		{ "TTGuiMessageSystem.itsLine2", "" },
		{ "TTGuiDeckItems.itsRectTransformScrollviewContent", "" },
		{ "TTGuiDeckItems.itsDropZone", "TTGUI.itsPanelDeckDropArea" },
		{ "TTGuiInspectorAnimations.itsButtonRecordAnimation", "" },
		{ "TTGuiInspectorAnimations.itsButtonDeleteAnimation", "" },
		{ "TTGuiInspectorAnimations.itsButtonPlayPause", "" },
		// the action inspector's slider panels are the sliders' own objects (ActivateControl hides and shows the sliders through them)
		{ "TTGuiInspectorActions.itsSliderTransparencyRectTransform", "TTGuiInspectorActions.itsSliderTransparency" },
		{ "TTGuiInspectorActions.itsSliderTransparencyMultiRectTransform", "TTGuiInspectorActions.itsSliderTransparencyMulti" },
		{ "TTGuiInspectorActions.itsSliderRewindRectTransform", "TTGuiInspectorActions.itsSliderRewind" },
		// a deck menu entry's more, trash and rename buttons are its children
		{ "TTGuiButtonDeckMenuEntry.itsButtonMore", "" },
		{ "TTGuiButtonDeckMenuEntry.itsButtonTrash", "" },
		{ "TTGuiButtonDeckMenuEntry.itsButtonRename", "" },
		// the background menu has a colour chooser of its own (the scene's one is the paint panel's, for the brush)
		{ "TTGuiMenuBackground.itsColorChooser", "" },
		// the favourite area selects in the favourites panel; the favourite list keeps its controls usable while select is held
		{ "TTGuiSelectionFavouriteArea.itsPanelFavourites", "TTGUI.itsPanelFavourites" },
		{ "TTGuiFavouriteList.itsButtonSelect", "TTGUI.itsButtonSelect" },
	};

	// Fields whose object sits at the scene's root, at the world origin: the layer cards live in the GUI's world
	// coordinates (TTGuiLayerArea places them by world corners) and are switched on and off with the layer area.
	private static readonly HashSet<string> itsSceneRootFields = new HashSet<string> { "itsLayerCardRoot" };

	// Objects of fields ("Type.field") the scene held inactive: a layer card's group mark, which TTGuiLayerArea shows on a group's card only.
	private static readonly HashSet<string> itsInactiveFields = new HashSet<string> { "TTGuiLayerCard.itsLine2" };

	// Buttons the scene held whose onClick (a persistent listener) called a public method with a bool, as nothing in the
	// code opens that menu: "Type.field/button" (the button under the object of a manager's field) -> "Method(true)".
	private static readonly Dictionary<string, string> itsSceneClicks = new Dictionary<string, string>
	{
		{ "TTGuiMenuManager.itsRectTransformMenuAdd/itsButtonImport", "OpenMenuImport" },
	};

	// Cameras that look at the GUI's world as the canvas's camera does: the layer cards' camera and the GUI camera (controls convert pointer positions with it).
	private static readonly HashSet<string> itsGuiPixelCameras = new HashSet<string> { "itsCameraLayercards", "itsCameraGui" };

	// The GUI's camera (TTGUI, TTGuiMask: screen points of rects, the client rect): it sees the canvas, whose root is at the
	// origin here, as the whole screen.
	private static readonly HashSet<string> itsGuiCanvasCameras = new HashSet<string> { "itsCamera" };
	#endregion

	#region members
	private readonly Dictionary<Type, Component> itsSingletons = new Dictionary<Type, Component>();
	private readonly HashSet<Type> itsSingletonTypes = new HashSet<Type>();
	private readonly Queue<Component> itsToFill = new Queue<Component>();
	private readonly HashSet<Component> itsFilled = new HashSet<Component>();
	private GameObject itsPrefabRoot;
	private GameObject itsGuiRoot;
	private Assembly itsAssembly;
	#endregion

	public static readonly string[] itsManagerNames =
	{
		"TTGUI", "TTController", "TTUpdate", "TTFileIO", "TTData", "TTDataStore", "TTDataStoreNodeDepthManager",
		"TTSceneGraph", "TTSceneGraphLayerManager", "TTSceneGraphNodeManager", "TTSceneGraphImageManager", "TTSceneGraphEmptyManager",
		"TTSceneGraphViewportManager", "TTSceneGraphAnimationManager", "TTSceneGraphColorManager", "TTSceneGraphCameraManager",
		"TTSceneGraphCloneManager", "TTCameraManager", "TTUniverse", "TTSnapshotManager", "TTAnimationManager", "TTTimeManager",
		"TTDeckList", "TTDeckConverter", "TTNetwork", "TTNetworkServer", "TTNetworkClient", "TTIAPManager", "TTDisplayManager",
		"TTInputKeyboard", "TTInputPressure", "TTInputSimulator", "TTColorPicker", "TTAim", "TTSelectionBoxManager",
		"TTGuiSpriteManager", "TTGuiSkinManager", "TTGuiMenuManager", "TTGuiMessageSystem", "TTGuiLearningModeManager",
		"TTGuiFlash", "TTGuiPanelInput", "TTGuiLayerArea", "TTGuiPanelInspectorPaint", "TTGuiPanelDecks", "TTGuiDeckItems",
		"TTGuiColorChooser", "TTGuiWorkspace", "TTGuiWorkspaceDraw", "TTGuiWorkspaceTransform", "TTGuiWorkspaceSelection",
		"TTGuiWorkspaceCrosshair", "TTGuiWorkspaceZoom", "TTGuiHUD", "TTGuiFavouriteList",
		// held by the scene only: no script looks them up
		"TTCameraMain", "TTSceneGraphMeshManager", "TTSceneGraphLineManager", "TTGuiPanelMeta", "TTGuiInspectorActions",
		"TTGuiInspectorAnimations", "TTGuiInspectorDecks", "TTGuiPanelCapture", "TTGuiPMPanelBrush", "TTGuiMask", "TTGuiBackground",
		"TTGuiAnimationScrollview", "TTGuiLearningModePanel",
		// one deck menu: the menu manager's panel, which the deck panel listens to
		"TTGuiMenuDecks",
	};

	// The project's Script Execution Order: the empty manager (it deletes an ungrouped group's node) is made, and so starts, after the
	// GUI's managers, so the layer area reads the group's depth first (both listen to TTDataStore.EventGroupUngroup).
	private const string itsStartedAfterGui = "TTSceneGraphEmptyManager";

	// Workspace gesture handlers share the workspace panel, which receives the pointer events.
	private static readonly string[] itsWorkspaceHandlers =
	{
		"TTGuiWorkspace", "TTGuiWorkspaceDraw", "TTGuiWorkspaceTransform", "TTGuiWorkspaceSelection", "TTGuiWorkspaceCrosshair",
		"TTGuiWorkspaceZoom",
	};

	/// <summary>Builds the whole scene; Awake/OnEnable run at the end as when Unity loads a scene.</summary>
	public void Build()
	{
		itsAssembly = typeof(TTGUI).Assembly;
		foreach (string aName in itsManagerNames)
		{
			Type aType = FindType(aName);
			if (aType != null)
			{
				itsSingletonTypes.Add(aType);
			}
		}
		Engine.BeginSceneLoad();
		try
		{
			itsPrefabRoot = new GameObject("Prefabs");
			itsPrefabRoot.SetActive(false);

			// the GUI: canvas root with TTGUI (and TTData beside it), panels below
			itsGuiRoot = new GameObject("TTGUI");
			itsGuiRoot.AddComponent<RectTransform>();
			AddWithCompanions(itsGuiRoot, typeof(TTGUI));
			GameObject aWorkspace = NewChild(itsGuiRoot, "itsPanelWorkspace", true);
			itsGuiRoot.GetComponent<TTGUI>().itsPanelWorkspace = aWorkspace.GetComponent<RectTransform>();
			foreach (string aHandler in itsWorkspaceHandlers)
			{
				Type aType = FindType(aHandler);
				if (aType != null)
				{
					AddWithCompanions(aWorkspace, aType);
				}
			}

			// one GameObject per manager; the GUI's own managers take their place in the GUI tree where a field first names them
			CreateManagers(false);
			FillQueued();
			CreateManagers(true);
			FillQueued();
			AddLearningModeEntries();
			FillQueued();
			AddSceneClicks();
			// the GUI canvas is seen through TTGUI's camera (screen space - camera), as the code's pointer tests expect
			itsGuiRoot.GetComponent<Canvas>().worldCamera = itsGuiRoot.GetComponent<TTGUI>().itsCamera;
		}
		finally
		{
			Engine.EndSceneLoad();
		}
	}

	#region building
	private void CreateManagers(bool theGui)
	{
		foreach (string aName in itsManagerNames)
		{
			Type aType = FindType(aName);
			if (aType == null || itsSingletons.ContainsKey(aType))
			{
				continue;
			}
			bool aIsGui = IsGuiType(aType);
			if ((aIsGui || aName == itsStartedAfterGui) == theGui)
			{
				GameObject aObject = aIsGui ? NewChild(itsGuiRoot, aName, true) : new GameObject(aName);
				AddWithCompanions(aObject, aType);
				if (theGui)
				{
					FillQueued();
				}
			}
		}
	}

	private static bool IsGuiType(Type theType)
	{
		return theType.Name.StartsWith("TTGui") || typeof(TTGuiControl).IsAssignableFrom(theType);
	}

	private void FillQueued()
	{
		while (itsToFill.Count > 0)
		{
			FillFields(itsToFill.Dequeue());
		}
	}

	private Type FindType(string theName)
	{
		Type aType = itsAssembly.GetType(theName);
		if (aType == null)
		{
			aType = typeof(GameObject).Assembly.GetTypes().FirstOrDefault(t => t.Name == theName && typeof(Component).IsAssignableFrom(t));
		}
		return aType;
	}

	private bool IsUi(GameObject theObject)
	{
		return itsGuiRoot != null && (theObject == itsGuiRoot || theObject.transform.IsChildOf(itsGuiRoot.transform));
	}

	private GameObject NewChild(GameObject theParent, string theName, bool theUi)
	{
		GameObject aChild = new GameObject(theName);
		if (theUi && aChild.GetComponent<RectTransform>() == null)
		{
			aChild.AddComponent<RectTransform>();
		}
		if (theUi && itsLayout.TryGetValue(theName, out Rect aAnchors))
		{
			aChild.GetComponent<RectTransform>().anchorMin = aAnchors.min;
			aChild.GetComponent<RectTransform>().anchorMax = aAnchors.max;
			aChild.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		}
		if (theUi && itsPivots.TryGetValue(theName, out Vector2 aPivot))
		{
			aChild.GetComponent<RectTransform>().pivot = aPivot;
		}
		if (theParent != null)
		{
			aChild.transform.SetParent(theParent.transform, false);
		}
		return aChild;
	}

	private Component AddWithCompanions(GameObject theObject, Type theType)
	{
		if (theType == typeof(Transform) || theType == typeof(RectTransform))
		{
			return theObject.transform;
		}
		Component aComponent = theObject.GetComponent(theType);
		if (aComponent == null)
		{
			aComponent = theObject.AddComponent(theType);
		}
		if (aComponent == null)
		{
			return null;
		}
		if (itsSceneLayers.TryGetValue(theType.Name, out string aLayerName))
		{
			theObject.layer = LayerMask.NameToLayer(aLayerName);
		}
		if (aComponent is Camera aSceneCamera && itsOrthographicCameras.Any(n => theObject.GetComponent(FindType(n)) != null))
		{
			aSceneCamera.orthographic = true;
			// the scene graph places root layers at z 4000 and nearer (TTSceneGraph.RecalculateRealWorldDepthValues): the workspace's
			// selection cube spans near to far plane
			aSceneCamera.farClipPlane = 5000f;
		}
		if (aComponent is Collider aSceneCollider && itsTriggerColliders.Any(n => theObject.GetComponent(FindType(n)) != null))
		{
			aSceneCollider.isTrigger = true;
		}
		if (aComponent is Renderer aRenderer && aRenderer.sharedMaterial == null)
		{
			// the scene's material is a blank placeholder, with a blank texture (the recording's watermark reads its aspect)
			aRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
			aRenderer.sharedMaterial.mainTexture = new Texture2D(4, 4);
		}
		if (itsSingletonTypes.Contains(theType) && !itsSingletons.ContainsKey(theType))
		{
			itsSingletons[theType] = aComponent;
		}
		if (!itsFilled.Contains(aComponent))
		{
			itsFilled.Add(aComponent);
			itsToFill.Enqueue(aComponent);
		}
		foreach (KeyValuePair<string, string[]> aPair in itsCompanions)
		{
			Type aKey = FindType(aPair.Key);
			if (aKey == null || !aKey.IsAssignableFrom(theType))
			{
				continue;
			}
			foreach (string aCompanion in aPair.Value)
			{
				Type aCompanionType = FindType(aCompanion);
				if (aCompanionType == null || theObject.GetComponent(aCompanionType) != null)
				{
					continue;
				}
				if (typeof(Graphic).IsAssignableFrom(aCompanionType) && theObject.GetComponent<Graphic>() != null)
				{
					continue;
				}
				AddWithCompanions(theObject, aCompanionType);
			}
		}
		foreach (KeyValuePair<string, string[]> aPair in itsNamedChildren)
		{
			Type aKey = FindType(aPair.Key);
			if (aKey == null || !aKey.IsAssignableFrom(theType))
			{
				continue;
			}
			AddNamedChildren(theObject, aPair.Value);
		}
		return aComponent;
	}

	private void AddNamedChildren(GameObject theObject, string[] theSpecs)
	{
		foreach (string aSpec in theSpecs)
		{
			string[] aParts = aSpec.Split(':');
			if (theObject.transform.Find(aParts[0]) == null)
			{
				GameObject aChild = NewChild(theObject, aParts[0], true);
				AddWithCompanions(aChild, FindType(aParts[1]));
			}
		}
	}

	private static bool IsSerialized(FieldInfo theField)
	{
		if (theField.IsStatic || theField.IsInitOnly || theField.IsLiteral || (theField.Attributes & FieldAttributes.NotSerialized) != 0)
		{
			return false;
		}
		if (theField.GetCustomAttribute<HideInInspector>() != null)
		{
			return false;
		}
		return theField.IsPublic || theField.GetCustomAttribute<SerializeField>() != null;
	}

	private static IEnumerable<FieldInfo> GetFields(Type theType)
	{
		for (Type aType = theType; aType != null && aType != typeof(MonoBehaviour) && aType != typeof(Component); aType = aType.BaseType)
		{
			foreach (FieldInfo aField in aType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				yield return aField;
			}
		}
	}

	private void FillFields(Component theComponent)
	{
		if (theComponent.GetType().Assembly != itsAssembly)
		{
			return;
		}
		ApplySceneValues(theComponent, theComponent.GetType().Name);
		foreach (FieldInfo aField in GetFields(theComponent.GetType()))
		{
			if (!IsSerialized(aField))
			{
				continue;
			}
			object aValue = aField.GetValue(theComponent);
			object aNew = MakeValue(theComponent, aField, aValue);
			if (aNew != null)
			{
				aField.SetValue(theComponent, aNew);
			}
		}
	}

	private object MakeValue(Component theOwner, FieldInfo theField, object theValue)
	{
		object aValue = MakeFieldValue(theOwner, theField, theValue);
		if (aValue is Component aPlaced && itsLocalPositions.TryGetValue(theOwner.GetType().Name + "." + theField.Name, out Vector3 aLocalPosition))
		{
			aPlaced.transform.localPosition = aLocalPosition;
		}
		if (aValue is Camera aCanvasCamera && (itsGuiPixelCameras.Contains(theField.Name) || itsGuiCanvasCameras.Contains(theField.Name) && IsUi(theOwner.gameObject)))
		{
			aCanvasCamera.orthographic = true;
			aCanvasCamera.orthographicSize = Screen.height / 2f;
			aCanvasCamera.transform.position = itsGuiRoot.transform.position + new Vector3(0f, 0f, -100f);
		}
		ApplySceneValues(aValue as Component, theOwner.GetType().Name + "." + theField.Name);
		GameObject anObject = aValue is GameObject aGameObject ? aGameObject : (aValue as Component)?.gameObject;
		if (anObject != null && itsInactiveFields.Contains(theOwner.GetType().Name + "." + theField.Name))
		{
			anObject.SetActive(false);
		}
		if (anObject != null && itsNamedChildren.TryGetValue(theField.Name, out string[] aChildren))
		{
			AddNamedChildren(anObject, aChildren);
		}
		if (anObject != null && itsFieldCompanions.TryGetValue(theField.Name, out string[] aCompanions))
		{
			foreach (string aCompanion in aCompanions)
			{
				Type aType = FindType(aCompanion);
				if (aType != null && anObject.GetComponent(aType) == null)
				{
					AddWithCompanions(anObject, aType);
				}
			}
		}
		return aValue;
	}

	private object MakeFieldValue(Component theOwner, FieldInfo theField, object theValue)
	{
		Type aType = itsFieldTypes.TryGetValue(theOwner.GetType().Name + "." + theField.Name, out string aTypeName) ? FindType(aTypeName) : theField.FieldType;
		if (aType == typeof(string))
		{
			return theValue == null ? "" : null;
		}
		if (aType.IsArray)
		{
			if (theValue != null)
			{
				return null;
			}
			itsArraySizes.TryGetValue(theOwner.GetType().Name + "." + theField.Name, out int aSize);
			Array anArray = Array.CreateInstance(aType.GetElementType(), aSize);
			for (int i = 0; i < aSize; i++)
			{
				GameObject aChild = NewChild(theOwner.gameObject, theField.Name + i, IsUi(theOwner.gameObject));
				anArray.SetValue(AddWithCompanions(aChild, aType.GetElementType()), i);
			}
			return anArray;
		}
		if (aType.IsGenericType && aType.GetGenericTypeDefinition() == typeof(List<>))
		{
			return theValue == null ? Activator.CreateInstance(aType) : null;
		}
		if (aType == typeof(LayerMask) && itsSceneLayers.TryGetValue(theOwner.GetType().Name + "." + theField.Name, out string aMaskLayer))
		{
			return (LayerMask)(1 << LayerMask.NameToLayer(aMaskLayer));
		}
		if (theValue != null && !(theValue is UnityEngine.Object aObject && aObject == null))
		{
			return null;
		}
		if (aType == typeof(AnimationCurve))
		{
			return AnimationCurve.Linear(0, 0, 1, 1);
		}
		if (aType == typeof(Sprite))
		{
			return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		}
		if (aType == typeof(Texture2D) || aType == typeof(Texture))
		{
			return new Texture2D(4, 4);
		}
		if (aType == typeof(Material))
		{
			return new Material(Shader.Find("Standard"));
		}
		if (aType == typeof(Shader))
		{
			return Shader.Find(theField.Name);
		}
		if (aType == typeof(Font))
		{
			return new Font();
		}
		if (aType == typeof(Mesh))
		{
			return new Mesh();
		}
		// the viewport canvas is a prefab of its own that each viewport camera copies, not the GUI canvas
		bool aPrefab = (theField.Name.Contains("Template") && !itsHiddenTemplates.Contains(theField.Name)) || theField.Name == "itsGOCrossHair" || theField.Name == "itsViewportCanvas";
		GameObject aParent = aPrefab ? itsPrefabRoot : (itsSceneRootFields.Contains(theField.Name) ? null : theOwner.gameObject);
		if (itsHiddenTemplates.Contains(theField.Name))
		{
			// at the GUI root's origin, as copies keep the template's world position
			aParent = itsGuiRoot;
		}
		bool aUi = aParent != null && IsUi(theOwner.gameObject);
		if (itsChildFields.TryGetValue(theOwner.GetType().Name + "." + theField.Name, out string aChildName) && theOwner.transform.Find(aChildName) != null)
		{
			return theOwner.transform.Find(aChildName).gameObject.GetComponent(aType);
		}
		if (aType == typeof(GameObject))
		{
			GameObject aChild = NewChild(aParent, theField.Name, aUi);
			Type aComponentType = GetPanelComponent(theField.Name);
			if (aComponentType != null)
			{
				if (itsSingletons.TryGetValue(aComponentType, out Component aExisting) && aExisting.gameObject != null)
				{
					UnityEngine.Object.DestroyImmediate(aChild);
					return aExisting.gameObject;
				}
				AddWithCompanions(aChild, aComponentType);
			}
			return aChild;
		}
		if (typeof(Component).IsAssignableFrom(aType))
		{
			// the scene's one instance, unless the field holds another object (itsOtherObjectFields)
			if (itsSingletons.TryGetValue(aType, out Component aSingleton) && !itsOtherObjectFields.ContainsKey(theOwner.GetType().Name + "." + theField.Name))
			{
				return aSingleton;
			}
			if (aType.IsAbstract || aType == typeof(Component) || aType == typeof(MonoBehaviour) || aType == typeof(Behaviour))
			{
				return null;
			}
			if (!aPrefab && (aType == typeof(Canvas) || aType == typeof(CanvasScaler) || aType == typeof(EventSystem) || aType == typeof(StandaloneInputModule)))
			{
				// the scene's one canvas and event system
				UnityEngine.Object aFound = UnityEngine.Object.FindObjectOfType(aType);
				if (aFound != null)
				{
					return aFound;
				}
			}
			itsOtherObjectFields.TryGetValue(theOwner.GetType().Name + "." + theField.Name, out string aOtherField);
			if (!string.IsNullOrEmpty(aOtherField))
			{
				string[] aHolder = aOtherField.Split('.');
				if (itsSingletons.TryGetValue(FindType(aHolder[0]), out Component aHolderComponent)
					&& aHolderComponent.GetType().GetField(aHolder[1]).GetValue(aHolderComponent) is Component aOtherObject && aOtherObject != null)
				{
					// the other field may name the object by another of its components (a RectTransform for a control)
					return aType.IsInstanceOfType(aOtherObject) ? aOtherObject : aOtherObject.gameObject.GetComponent(aType) ?? AddWithCompanions(aOtherObject.gameObject, aType);
				}
			}
			if (aType.Assembly == itsAssembly && !aPrefab && aOtherField == null)
			{
				// a reference to the object itself or to the panel it sits in
				for (Transform aPart = theOwner.transform; aPart != null; aPart = aPart.parent)
				{
					Component aOwnPart = aPart.gameObject.GetComponent(aType);
					if (aOwnPart != null)
					{
						return aOwnPart;
					}
				}
			}
			if (Depth(aParent) > 12)
			{
				// a type that holds a field of its own type: the scene ends the chain
				return null;
			}
			if (!aUi && !aPrefab && (IsGuiType(aType) || itsLayout.ContainsKey(theField.Name)) && !theOwner.transform.IsChildOf(itsPrefabRoot.transform))
			{
				// a GUI control named by a manager still lives in the GUI, where TTGUI starts it (a prefab's parts stay in the prefab);
				// so do the rects a manager has laid out in the GUI (the simulated displays' previews)
				aParent = itsGuiRoot;
				aUi = true;
			}
			GameObject aChild = NewChild(aParent, theField.Name, aUi || typeof(Graphic).IsAssignableFrom(aType) || aType == typeof(RectTransform) || aType == typeof(Canvas) || typeof(UIBehaviour).IsAssignableFrom(aType));
			return AddWithCompanions(aChild, aType);
		}
		return null;
	}

	private static void ApplySceneValues(Component theComponent, string theKey)
	{
		if (theComponent == null || !itsSceneValues.TryGetValue(theKey, out string aValues))
		{
			return;
		}
		foreach (string aPair in aValues.Split(';'))
		{
			string[] aParts = aPair.Split('=');
			FieldInfo aField = GetFields(theComponent.GetType()).First(f => f.Name == aParts[0]);
			if (aField.FieldType == typeof(Vector3))
			{
				// "x y z"
				float[] aXYZ = aParts[1].Split(' ').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				aField.SetValue(theComponent, new Vector3(aXYZ[0], aXYZ[1], aXYZ[2]));
				continue;
			}
			aField.SetValue(theComponent, Convert.ChangeType(aParts[1], aField.FieldType, System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	private void AddSceneClicks()
	{
		foreach (KeyValuePair<string, string> aPair in itsSceneClicks)
		{
			string[] aPath = aPair.Key.Split('/');
			string[] aHolder = aPath[0].Split('.');
			if (!itsSingletons.TryGetValue(FindType(aHolder[0]), out Component aManager)
				|| !(aManager.GetType().GetField(aHolder[1])?.GetValue(aManager) is Component aParent))
			{
				continue;
			}
			GameObject aChild = NewChild(aParent.gameObject, aPath[1], true);
			AddWithCompanions(aChild, typeof(Image));
			Button aButton = (Button)AddWithCompanions(aChild, typeof(Button));
			MethodInfo aMethod = aManager.GetType().GetMethod(aPair.Value, new[] { typeof(bool) });
			aButton.onClick.AddListener(() => aMethod.Invoke(aManager, new object[] { true }));
		}
	}

	private void AddLearningModeEntries()
	{
		foreach (KeyValuePair<string, string> aPair in itsLearningModeEntries)
		{
			string[] aKey = aPair.Key.Split('.');
			if (!itsSingletons.TryGetValue(FindType(aKey[0]), out Component aOwner))
			{
				continue;
			}
			TTGuiControl aControl = aOwner.GetType().GetField(aKey[1]).GetValue(aOwner) as TTGuiControl;
			if (aControl == null)
			{
				continue;
			}
			string[] aTexts = aPair.Value.Split('|');
			TTLearningModeEntry anEntry = (TTLearningModeEntry)AddWithCompanions(NewChild(aControl.gameObject, "LearningModeEntry", true), typeof(TTLearningModeEntry));
			anEntry.itsControl = aControl;
			anEntry.itsTitle = aTexts[0];
			anEntry.itsDescription = aTexts[1];
		}
	}

	private static int Depth(GameObject theObject)
	{
		int aDepth = 0;
		for (Transform aParent = theObject == null ? null : theObject.transform.parent; aParent != null; aParent = aParent.parent)
		{
			aDepth++;
		}
		return aDepth;
	}

	private Type GetPanelComponent(string theFieldName)
	{
		if (itsGameObjectComponents.TryGetValue(theFieldName, out string aName))
		{
			return FindType(aName);
		}
		if (theFieldName.StartsWith("itsPanelMenu"))
		{
			string aRest = theFieldName.Substring("itsPanelMenu".Length);
			return FindType("TTGuiMenu" + aRest) ?? FindType("TTGuiMenu" + aRest.Replace("Settings", ""));
		}
		return null;
	}
	#endregion
}
