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
/// serialized field filled by rule (DESIGN.md, "The player").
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
		{ "TTGuiColorPalette", new[] { "TTGuiToggleGroupColor" } },
		{ "TTGuiBackgroundPalette", new[] { "TTGuiToggleGroup" } },
		{ "TTGuiPanelCapture", new[] { "RawImage" } },
		{ "TTGuiFavouriteArea", new[] { "TTGuiSelectionFavouriteArea" } },
		{ "TTGuiLayerArea", new[] { "TTGuiSelectionLayerArea" } },
		{ "TTGuiAnimationScrollview", new[] { "ScrollRect" } },
		{ "TTCamera", new[] { "Camera" } },
		{ "TTCameraRecording", new[] { "Camera", "FXAA" } },
		{ "TTCameraSyphon", new[] { "Camera", "Funnel" } },
		{ "TTCrossHair", new[] { "MeshRenderer", "MeshFilter" } },
		{ "MeshRenderer", new[] { "MeshFilter" } },
		{ "TTGuiButton", new[] { "Button" } },
		{ "TTGuiControl", new[] { "Image" } },
		{ "TTGuiMenuDecks", new[] { "TTGuiToggleGroup" } },
		{ "TTGuiMenuSkins", new[] { "TTGuiToggleGroup" } },
		{ "TTGuiDeckItems", new[] { "TTGuiScrollRect" } },
		{ "TTGuiDeckItem", new[] { "RawImage" } },
		{ "TTSceneGraphSelectionCube", new[] { "BoxCollider" } },
	};

	// GameObject fields whose object carries a component of the project (the scene's panels).
	private static readonly Dictionary<string, string> itsGameObjectComponents = new Dictionary<string, string>
	{
		{ "itsPanelMenuAntialiasing", "TTGuiMenuTabletDisplay" },
		{ "itsPanelMenuPlayerSettings", "TTGuiMenuSettingsPlayer" },
		{ "itsPanelMenuPlayerSettingsAntialiasing", "TTGuiMenuSettingsPlayerAntialiasing" },
		{ "itsPanelMenuSettingsExternalDisplay", "TTGuiMenuExternalDisplay" },
		{ "itsPanelMenuSettingsExternalDisplayResolution", "TTGuiMenuExternalDisplayResolution" },
		{ "itsPanelMenuSettingsExternalDisplayAntialiasing", "TTGuiMenuExternalDisplayAntialiasing" },
		{ "itsPanelMenuSettingsScreenshots", "TTGuiMenuScreenshots" },
		{ "itsPanelMenuSettingsScreenshotResolution", "TTGuiMenuScreenshotResolution" },
		{ "itsPanelMenuSettingsSupport", "TTGuiPanelSupport" },
		{ "itsPanelMenuSettingsSkins", "TTGuiMenuSkins" },
		{ "itsPanelMenuSettingsLanguage", "TTGuiMenuLanguage" },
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
		{ "TTGuiScrollView", new[] { "Scrollview_Container:RectTransform", "Scrollview_ContainerTop:RectTransform", "Scrollview_ContainerBottom:RectTransform" } },
		{ "TTGuiSlider", new[] { "Panel_Slider:RectTransform" } },
		{ "itsPointerMarkerTemplatePick", new[] { "PointerMarkerPickSolid:Image", "PointerMarkerPickAlpha:Image" } },
	};

	// Components that callers look up on the object of a field.
	private static readonly Dictionary<string, string[]> itsFieldCompanions = new Dictionary<string, string[]>
	{
		{ "itsPanelColorArea", new[] { "Mask" } },
		{ "itsColorPalette", new[] { "TTGuiScrollView" } },
		{ "itsScrollRect", new[] { "TTGuiScrollViewDecks" } },
		{ "itsMarker", new[] { "TTGuiControl" } },
		{ "itsScreenContainer", new[] { "HorizontalLayoutGroup" } },
		{ "itsWaterMark", new[] { "MeshRenderer", "MeshFilter" } },
		{ "itsLayerCardTemplate", new[] { "TTGuiLayerCard" } },
	};

	// Arrays that callers index without a check: the scene holds that many elements.
	private static readonly Dictionary<string, int> itsArraySizes = new Dictionary<string, int>
	{
		{ "TTGuiMessageSystem.itsTexts", 1 },
	};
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
		"TTGuiAnimationScrollview",
	};

	// Workspace gesture handlers share the workspace panel, which receives the pointer events.
	private static readonly string[] itsWorkspaceHandlers =
	{
		"TTGuiWorkspace", "TTGuiWorkspaceDraw", "TTGuiWorkspaceTransform", "TTGuiWorkspaceSelection", "TTGuiWorkspaceCrosshair",
		"TTGuiWorkspaceZoom", "TTGuiHUD",
	};

	public GameObject GetGuiRoot()
	{
		return itsGuiRoot;
	}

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
			if (aIsGui == theGui)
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
		if (aComponent is Renderer aRenderer && aRenderer.sharedMaterial == null)
		{
			// the scene's material is a blank placeholder
			aRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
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
		GameObject anObject = aValue is GameObject aGameObject ? aGameObject : (aValue as Component)?.gameObject;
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
		Type aType = theField.FieldType;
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
		bool aPrefab = theField.Name.Contains("Template") || theField.Name == "itsGOCrossHair";
		GameObject aParent = aPrefab ? itsPrefabRoot : theOwner.gameObject;
		bool aUi = aPrefab ? IsUi(theOwner.gameObject) : IsUi(theOwner.gameObject);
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
			if (itsSingletons.TryGetValue(aType, out Component aSingleton))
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
			if (aType.Assembly == itsAssembly && !aPrefab)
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
			if (!aUi && !aPrefab && IsGuiType(aType) && !theOwner.transform.IsChildOf(itsPrefabRoot.transform))
			{
				// a GUI control named by a manager still lives in the GUI, where TTGUI starts it (a prefab's parts stay in the prefab)
				aParent = itsGuiRoot;
				aUi = true;
			}
			GameObject aChild = NewChild(aParent, theField.Name, aUi || typeof(Graphic).IsAssignableFrom(aType) || aType == typeof(RectTransform) || aType == typeof(Canvas) || typeof(UIBehaviour).IsAssignableFrom(aType));
			return AddWithCompanions(aChild, aType);
		}
		return null;
	}

	private static int Depth(GameObject theObject)
	{
		int aDepth = 0;
		for (Transform aParent = theObject.transform.parent; aParent != null; aParent = aParent.parent)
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
