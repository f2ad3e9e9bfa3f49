// Stand-in for the pointer half of Unity's input module: the player hands it whole gestures on named objects
// (no raycasting) and it sends the events to their handlers as StandaloneInputModule would for a touch.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Each pointer id keeps one PointerEventData from Down until Up removes it, and Move or Up for
	/// an unknown id does nothing. Unlike StandaloneInputModule, the target is passed in rather
	/// than raycast, so pointerCurrentRaycast stays on the pressed object for the whole gesture,
	/// and no click count or click time is kept.
	/// </summary>
	public static class PointerInput
	{
		private static readonly Dictionary<int, PointerEventData> itsPointers = new Dictionary<int, PointerEventData>();

		// Forgets every pointer (with Engine.Reset, between tests).
		public static void Reset()
		{
			itsPointers.Clear();
		}

		public static void Down(GameObject theTarget, int thePointerId, Vector2 theScreenPos)
		{
			PointerEventData aData;
			if (!itsPointers.TryGetValue(thePointerId, out aData))
			{
				aData = new PointerEventData(EventSystem.current);
				aData.pointerId = thePointerId;
				itsPointers[thePointerId] = aData;
			}
			aData.delta = theScreenPos - aData.position;
			aData.position = theScreenPos;
			RaycastResult aRaycast = new RaycastResult();
			aRaycast.gameObject = theTarget;
			aData.pointerCurrentRaycast = aRaycast;

			HandlePointerExitAndEnter(aData, theTarget);

			aData.eligibleForClick = true;
			aData.delta = Vector2.zero;
			aData.dragging = false;
			aData.pressPosition = theScreenPos;

			DeselectIfSelectionChanged(theTarget, aData);

			GameObject aNewPressed = ExecuteEvents.ExecuteHierarchy(theTarget, aData, ExecuteEvents.pointerDownHandler);
			if (aNewPressed == null)
			{
				aNewPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(theTarget);
			}

			aData.pointerPress = aNewPressed;

			aData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(theTarget);
			if (aData.pointerDrag != null)
			{
				ExecuteEvents.Execute(aData.pointerDrag, aData, ExecuteEvents.initializePotentialDrag);
			}
		}

		public static void Move(int thePointerId, Vector2 theScreenPos)
		{
			PointerEventData aData;
			if (!itsPointers.TryGetValue(thePointerId, out aData))
			{
				return;
			}
			aData.delta = theScreenPos - aData.position;
			aData.position = theScreenPos;

			// StandaloneInputModule starts a drag only after the pointer has moved past the
			// EventSystem's pixel drag threshold from pressPosition; here any nonzero movement
			// starts one.
			if (aData.pointerDrag == null || !aData.IsPointerMoving())
			{
				return;
			}
			if (!aData.dragging)
			{
				ExecuteEvents.Execute(aData.pointerDrag, aData, ExecuteEvents.beginDragHandler);
				aData.dragging = true;
			}
			if (aData.pointerPress != aData.pointerDrag)
			{
				ExecuteEvents.Execute(aData.pointerPress, aData, ExecuteEvents.pointerUpHandler);
				aData.eligibleForClick = false;
				aData.pointerPress = null;
			}
			ExecuteEvents.Execute(aData.pointerDrag, aData, ExecuteEvents.dragHandler);
		}

		public static void Up(int thePointerId, Vector2 theScreenPos)
		{
			PointerEventData aData;
			if (!itsPointers.TryGetValue(thePointerId, out aData))
			{
				return;
			}
			aData.delta = theScreenPos - aData.position;
			aData.position = theScreenPos;
			GameObject aTarget = aData.pointerCurrentRaycast.gameObject;
			bool aIsOver = aTarget != null && IsOver(aTarget, theScreenPos);

			ExecuteEvents.Execute(aData.pointerPress, aData, ExecuteEvents.pointerUpHandler);

			GameObject aClickHandler = aIsOver ? ExecuteEvents.GetEventHandler<IPointerClickHandler>(aTarget) : null;
			if (aData.pointerPress != null && aData.pointerPress == aClickHandler && aData.eligibleForClick && !aData.dragging)
			{
				ExecuteEvents.Execute(aData.pointerPress, aData, ExecuteEvents.pointerClickHandler);
			}

			aData.eligibleForClick = false;
			aData.pointerPress = null;

			// Unlike StandaloneInputModule, no drop event is sent to the object under the pointer
			// before endDrag.
			if (aData.pointerDrag != null && aData.dragging)
			{
				ExecuteEvents.Execute(aData.pointerDrag, aData, ExecuteEvents.endDragHandler);
			}
			aData.dragging = false;
			aData.pointerDrag = null;

			// A lifted finger leaves what it was over.
			HandlePointerExitAndEnter(aData, null);
			itsPointers.Remove(thePointerId);
		}

		public static Vector2 ScreenCenterOf(GameObject theObject)
		{
			if (theObject != null)
			{
				RectTransform aRectTransform = theObject.GetComponent<RectTransform>();
				if (aRectTransform != null)
				{
					Vector3[] aCorners = new Vector3[4];
					aRectTransform.GetWorldCorners(aCorners);
					Camera aCamera = GetEventCamera(theObject);
					Vector2 aSum = Vector2.zero;
					foreach (Vector3 aCorner in aCorners)
					{
						aSum += RectTransformUtility.WorldToScreenPoint(aCamera, aCorner);
					}
					return aSum / 4f;
				}
				Camera aCamera3D = FindCameraFor(theObject);
				if (aCamera3D != null)
				{
					Vector3 aScreen = aCamera3D.WorldToScreenPoint(theObject.transform.position);
					return new Vector2(aScreen.x, aScreen.y);
				}
			}
			return new Vector2(Screen.width / 2f, Screen.height / 2f);
		}

		// A non-UI object is seen through the deepest enabled camera whose culling mask holds its layer.
		private static Camera FindCameraFor(GameObject theObject)
		{
			Camera aFound = null;
			foreach (Camera aCamera in Object.FindObjectsOfType<Camera>())
			{
				if (aCamera.enabled && (aCamera.cullingMask & (1 << theObject.layer)) != 0 && (aFound == null || aCamera.depth > aFound.depth))
				{
					aFound = aCamera;
				}
			}
			return aFound;
		}

		// The camera a UI object is seen through: its canvas's worldCamera, as the scripts themselves use it (none = pixels).
		public static Camera GetEventCamera(GameObject theObject)
		{
			// Unlike Unity's GraphicRaycaster, this ignores the canvas render mode, so an overlay
			// canvas that has a worldCamera set still yields that camera.
			Canvas aCanvas = theObject != null ? theObject.GetComponentInParent<Canvas>() : null;
			return aCanvas != null ? aCanvas.worldCamera : null;
		}

		private static bool IsOver(GameObject theObject, Vector2 theScreenPos)
		{
			RectTransform aRectTransform = theObject.GetComponent<RectTransform>();
			if (aRectTransform == null)
			{
				// Without a RectTransform, the release always counts as over the object, where
				// Unity would raycast.
				return true;
			}
			return RectTransformUtility.RectangleContainsScreenPoint(aRectTransform, theScreenPos, GetEventCamera(theObject));
		}

		private static void DeselectIfSelectionChanged(GameObject theTarget, BaseEventData theData)
		{
			EventSystem aEventSystem = EventSystem.current;
			if (aEventSystem == null)
			{
				return;
			}
			GameObject aSelectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(theTarget);
			if (aSelectHandler != aEventSystem.currentSelectedGameObject)
			{
				aEventSystem.SetSelectedGameObject(null, theData);
			}
		}

		private static void HandlePointerExitAndEnter(PointerEventData theData, GameObject theNewEnter)
		{
			if (theData.pointerEnter == theNewEnter)
			{
				return;
			}
			GameObject aCommonRoot = FindCommonRoot(theData.pointerEnter, theNewEnter);
			if (theData.pointerEnter != null)
			{
				for (Transform aTransform = theData.pointerEnter.transform; aTransform != null; aTransform = aTransform.parent)
				{
					if (aCommonRoot != null && aCommonRoot.transform == aTransform)
					{
						break;
					}
					ExecuteEvents.Execute(aTransform.gameObject, theData, ExecuteEvents.pointerExitHandler);
				}
			}
			theData.pointerEnter = theNewEnter;
			if (theNewEnter != null)
			{
				for (Transform aTransform = theNewEnter.transform; aTransform != null; aTransform = aTransform.parent)
				{
					if (aCommonRoot != null && aCommonRoot.transform == aTransform)
					{
						break;
					}
					ExecuteEvents.Execute(aTransform.gameObject, theData, ExecuteEvents.pointerEnterHandler);
				}
			}
		}

		private static GameObject FindCommonRoot(GameObject theFirst, GameObject theSecond)
		{
			if (theFirst == null || theSecond == null)
			{
				return null;
			}
			for (Transform aFirst = theFirst.transform; aFirst != null; aFirst = aFirst.parent)
			{
				for (Transform aSecond = theSecond.transform; aSecond != null; aSecond = aSecond.parent)
				{
					if (aFirst == aSecond)
					{
						return aFirst.gameObject;
					}
				}
			}
			return null;
		}
	}
}
