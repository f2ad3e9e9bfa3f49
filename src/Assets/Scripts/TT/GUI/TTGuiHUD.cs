/*
 * Extends the gesture handler into a HUD surface that shows a marker under each pressed pointer
 * while aiming or colour picking is active in TTData. A marker is created on pointer down, or for
 * every pointer already down when either mode starts. It is moved on drag and destroyed on pointer
 * up or when a mode ends. In aiming mode each marker drives a local aim trail and sends create,
 * position and destroy messages through the network client. In colour-picking mode it owns a
 * colour picker whose sampled colour tints the marker images. Update separately shows demo markers
 * for raw touches.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TTGuiHUD : TTGuiGestureHandler
{
	private TTSceneGraphViewportManager itsSceneGraphViewportManager;

	public RectTransform itsPointerMarkerTemplatePick;
	public RectTransform itsPointerMarkerTemplateAim;
	public RectTransform itsPointerMarkerTemplateDemoMode;

	/// <summary>
	/// Keyed by pointer id. The two image dictionaries are filled only for colour-picking markers,
	/// so their ids are a subset of this dictionary's.
	/// </summary>
	private Dictionary<int, RectTransform> itsPointerMarkers = new Dictionary<int, RectTransform>();
	private Dictionary<int, Image> itsPointerMarkerImagesSolid = new Dictionary<int, Image>();
	private Dictionary<int, Image> itsPointerMarkerImagesAlpha = new Dictionary<int, Image>();
	/// <summary>
	/// Keyed by the Input touch fingerId, not the EventSystem pointer id, and managed only from
	/// Update.
	/// </summary>
	private Dictionary<int, RectTransform> itsDemoMarkers = new Dictionary<int, RectTransform>();

	private TTColorPicker itsColorPicker;
	private TTAim itsAim;
	private TTData itsData;
	private TTInputPressure itsPressure;
	private TTNetworkClient itsNetworkClient;

	private void Start()
	{
		itsSceneGraphViewportManager = DORRATECAccessor.GetObject<TTSceneGraphViewportManager>();
		itsColorPicker = DORRATECAccessor.GetObject<TTColorPicker>();
		itsAim = DORRATECAccessor.GetObject<TTAim>();
		itsData = DORRATECAccessor.GetObject<TTData>();
		// Aiming and colour picking share one start handler and one end handler. Which mode a
		// marker serves is read from TTData inside CreatePointerMarker and DestroyPointerMarker.
		itsData.EventAimingStart += HandleEventStart;
		itsData.EventAimingEnd += HandleEventEnd;
		itsData.EventColorPickingStart += HandleEventStart;
		itsData.EventColorPickingEnd += HandleEventEnd;
		itsPressure = DORRATECAccessor.GetObject<TTInputPressure>();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
	}

	#region Event Handling

	void HandleEventStart ()
	{
		itsColorPicker.Clear();
		// Creates markers for pointers that are already down when a mode starts.
		// CreatePointerMarker skips ids that already have a marker.
		foreach (var theID in itsPointerIDs)
		{
			Vector2 thePosition = itsPointerPositions[theID];
			CreatePointerMarker(theID, thePosition);
		}
	}
	
	void HandleEventEnd ()
	{
		if (itsPointerMarkers.Count > 0)
		{
			// Ids are copied because DestroyPointerMarker removes entries from itsPointerMarkers
			// during the loop.
			var theIds = new List<int>(itsPointerMarkers.Keys.ToDynList());
			foreach (var theID in theIds)
			{
				DestroyPointerMarker(theID);
			}
		}
	}

	#endregion

	public override void OnPointerDown(PointerEventData theData)
	{
		// The base call runs first so that itsPointerPositions holds this pointer before it is
		// read.
		base.OnPointerDown(theData);

		if (itsData.GetAimingActive() || itsData.GetColorPickingActive())
		{
			var thePointerPosition = itsPointerPositions[theData.pointerId];
			CreatePointerMarker(theData.pointerId, thePointerPosition);
		}
    }

	public override void OnPointerUp(PointerEventData theData)
	{
		base.OnPointerUp(theData);

		// Does nothing for pointers without a marker.
		DestroyPointerMarker(theData.pointerId);
    }

	public override void OnDrag(PointerEventData theData)
	{
		base.OnDrag(theData);
    
		// Reads the position that base.OnDrag just stored, so the marker follows this pointer.
		Vector2 thePointerPosition = itsPointerPositions[theData.pointerId];
		CalculatePointerMarkerPosition(theData.pointerId, thePointerPosition);
	}

	/// <summary>
	/// Maps a HUD marker into the scene. The GUI camera turns its world position into a screen
	/// point, and the graphics camera turns that point back into world space. The screen z, the
	/// depth from the GUI camera, is reused as the depth for the graphics camera.
	/// </summary>
	public Vector3 GetMarkerWorldPosition(RectTransform theMarker)
	{
		var theViewingCamera = itsCameraManager.GetCameraGraphics().GetCamera();
		var theOriginScreenPosition = itsCameraManager.GetCameraGui().WorldToScreenPoint(theMarker.position);
		var theTargetWorldPosition = theViewingCamera.ScreenToWorldPoint(theOriginScreenPosition);
		return theTargetWorldPosition;
	}

	private void CalculatePointerMarkerPosition(int thePointerID, Vector2 thePointerPosition)
	{
		// The normalised position times the rect size gives the pointer's offset from the pivot,
		// and half the height is then added to y. For example, with height 1000 and a normalised y
		// of -0.5, y becomes -500 + 500 = 0.
		var theNormalizedPosition = GetNormalizedControlSpacePosition(thePointerPosition);
		var theControlSpacePosition = (Vector3)theNormalizedPosition;
		theControlSpacePosition.x *= GetRectTransform().rect.width;
		theControlSpacePosition.y *= GetRectTransform().rect.height;
		theControlSpacePosition.y += GetRectTransform().rect.height / 2f;
		theControlSpacePosition.z = 0;

		if (itsPointerMarkers.ContainsKey(thePointerID))
		{
			var theMarker = itsPointerMarkers[thePointerID];
			theMarker.anchoredPosition = theControlSpacePosition;

			var theMarkerWorldPosition = GetMarkerWorldPosition(theMarker);

			if (itsData.GetAimingActive())
			{
				// Depth is replaced by the main viewport's z plus 0.11, a fixed offset from that
				// viewport regardless of the camera mapping.
				theMarkerWorldPosition.z = itsSceneGraphViewportManager.GetMainViewport().GetTransform().position.z + 0.11f;

				// Trail width scales with brush size, per-finger pressure and half the
				// orthographic size. For example, brush 0.2, pressure 0.5 and size 10 give 0.2 ×
				// 0.5 × 10 / 2 = 0.5.
				float theBrushSize = itsData.GetBrushSize() * itsPressure.GetPreassureForFinger(thePointerID) * itsCameraManager.GetOrthographicSize() / 2f;
				itsAim.SetTrailPosition(TTNetwork.GetNetworkID(), thePointerID, theMarkerWorldPosition, itsData.GetBrushColorHSLA(true), theBrushSize);
				// The local trail and the network message use the same position and colour, but
				// the brush size is applied only locally.
				itsNetworkClient.SendAimTrailSetPosition(thePointerID, theMarkerWorldPosition, itsData.GetBrushColorHSLA(true));
			}
			else if (itsData.GetColorPickingActive())
			{
				var theColor = itsColorPicker.PickAtPosition(thePointerID, theMarkerWorldPosition);

				// A sample with every channel below 0.01 is shown as half-transparent grey
				// instead.
				if (theColor.a < 0.01f && theColor.r < 0.01f && theColor.g < 0.01f && theColor.b < 0.01f)
				{
					theColor = Color.gray;
					theColor.a = 0.5f;
				}

				// The alpha image keeps the sampled alpha, and the solid image gets the same
				// colour forced to opaque.
				itsPointerMarkerImagesAlpha[thePointerID].color = theColor;
				theColor.a = 1f;
				itsPointerMarkerImagesSolid[thePointerID].color = theColor;
			}
		}
	}

	private void CreatePointerMarker(int thePointerID, Vector2 thePosition)
	{
		if (!itsPointerMarkers.ContainsKey(thePointerID))
		{
			// The aim template is the default, and picking mode overrides it. The clone is then
			// given an identity local transform under the HUD.
			RectTransform aPointerMarkerTemplate = itsPointerMarkerTemplateAim;

			if (itsData.GetColorPickingActive())
			{
				aPointerMarkerTemplate = itsPointerMarkerTemplatePick;
			}

			var theMarker = Instantiate(aPointerMarkerTemplate);
			theMarker.SetParent(transform);
			theMarker.localPosition = Vector3.zero;
			theMarker.localRotation = Quaternion.identity;
			theMarker.localScale = Vector3.one;

			itsPointerMarkers.Add(thePointerID, theMarker);

			if (itsData.GetAimingActive())
			{
				itsAim.CreateTrail(TTNetwork.GetNetworkID(), thePointerID);
				itsNetworkClient.SendAimTrailCreate(thePointerID);
			}
			
			else if (itsData.GetColorPickingActive())
			{
				// These child names must exist in the pick template; otherwise Find returns null.
				var theImageSolid = theMarker.transform.Find("PointerMarkerPickSolid");
				var theImageAlpha = theMarker.transform.Find("PointerMarkerPickAlpha");

				itsPointerMarkerImagesSolid.Add(thePointerID, theImageSolid.GetComponent<Image>());
				itsPointerMarkerImagesAlpha.Add(thePointerID, theImageAlpha.GetComponent<Image>());
				itsColorPicker.CreateColorpicker(thePointerID);
			}
	
			CalculatePointerMarkerPosition(thePointerID, thePosition);
			theMarker.gameObject.SetActive(true);
		}
	}

	private void DestroyPointerMarker(int thePointerID)
	{
		if (itsPointerMarkers.ContainsKey(thePointerID))
		{
			Destroy(itsPointerMarkers[thePointerID].gameObject);
			itsPointerMarkers.Remove(thePointerID);
			itsPointerMarkerImagesSolid.Remove(thePointerID);
			itsPointerMarkerImagesAlpha.Remove(thePointerID);
			
			// Trail and picker cleanup follow the mode active when the marker is destroyed, not
			// the mode it was created under.
			if (itsData.GetAimingActive())
			{
				itsAim.DestroyTrail(TTNetwork.GetNetworkID(), thePointerID);
				itsNetworkClient.SendAimTrailDestroy(thePointerID);
			}
			else if (itsData.GetColorPickingActive())
			{
				itsColorPicker.DestroyColorpicker(thePointerID);
			}
		}
	}

	private void Update()
	{
		// Demo markers track raw touches, independent of EventSystem pointers and of the lock.
		if (Input.touchCount != 0 && TTGlobals.GetSetting(TTSetting.DemoMode, 0))
		{
			foreach (var theTouch in Input.touches)
			{
				CreateDemoMarker(theTouch.fingerId, theTouch.position);
				CalculateDemoMarkerPosition(theTouch.fingerId, theTouch.position);
			}
		}

		// Removal runs every frame even when demo mode is off, so existing demo markers disappear
		// once their finger lifts. Ids are collected first because destroying inside the key
		// enumeration would modify the dictionary.
		var theMarkersToRemove = new List<int>();
		foreach (var theId in itsDemoMarkers.Keys)
		{
			bool theFoundFingerId = false;
			foreach (var theTouch in Input.touches)
			{
				if (theTouch.fingerId == theId)
				{
					theFoundFingerId = true;
					break;
				}
			}
			if (!theFoundFingerId)
			{
				theMarkersToRemove.Add(theId);
			}
		}
		foreach (var theMarkerId in theMarkersToRemove)
		{
			DestroyDemoMarker(theMarkerId);
		}
    }

	private void CreateDemoMarker(int thePointerID, Vector2 thePosition)
	{
		if (!itsDemoMarkers.ContainsKey(thePointerID))
		{
			RectTransform theTemplate = itsPointerMarkerTemplateDemoMode;

			var theMarker = Instantiate(theTemplate);
			theMarker.SetParent(transform);
			theMarker.localPosition = Vector3.zero;
			theMarker.localRotation = Quaternion.identity;
			theMarker.localScale = Vector3.one;

			itsDemoMarkers.Add(thePointerID, theMarker);

			CalculateDemoMarkerPosition(thePointerID, thePosition);
			theMarker.gameObject.SetActive(true);
		}
	}

	private void CalculateDemoMarkerPosition(int thePointerID, Vector2 thePointerPosition)
	{
		var theNormalizedPosition = GetNormalizedControlSpacePosition(thePointerPosition);
		var theControlSpacePosition = (Vector3)theNormalizedPosition;
		theControlSpacePosition.x *= GetRectTransform().rect.width;
		theControlSpacePosition.y *= GetRectTransform().rect.height;
		theControlSpacePosition.y += GetRectTransform().rect.height / 2f;
		// Uses the same mapping as CalculatePointerMarkerPosition; only z differs, -2 here against
		// 0.
		theControlSpacePosition.z = -2f;

		if (itsDemoMarkers.ContainsKey(thePointerID))
		{
			var theMarker = itsDemoMarkers[thePointerID];
			theMarker.anchoredPosition = theControlSpacePosition;
		}
	}

	private void DestroyDemoMarker(int thePointerID)
	{
		if (itsDemoMarkers.ContainsKey(thePointerID))
		{
			Destroy(itsDemoMarkers[thePointerID].gameObject);
			itsDemoMarkers.Remove(thePointerID);
		}
	}
}
