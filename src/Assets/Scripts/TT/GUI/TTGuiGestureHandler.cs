/*
 * Turns Unity EventSystem pointer callbacks on a UI rect into tap and one-finger swipe events,
 * plus raw down, up, drag and exit notifications through public Action fields. OnPointerDown
 * records each pointer's id, start time, positions and zeroed delta totals in dictionaries keyed
 * by pointerId. OnDrag adds signed and absolute movement to those totals. OnPointerUp reads them
 * to classify the gesture and then deletes that pointer's entries. While a lock control is set,
 * new pointers are not registered and drag handling and gesture evaluation return early. With
 * propagation on, down, up and drag are forwarded to descendant handlers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class TTGuiGestureHandler : DORRATECObject, IPointerDownHandler, IPointerUpHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Fetched in the Awake hook. GetNormalizedControlSpacePosition divides by this rect's width
	/// and height, so a zero-sized rect gives infinite or NaN results.
	/// </summary>
	protected RectTransform itsRectTransform;
	/// <summary>
	/// Both this and the GUI camera are re-fetched on every OnPointerDown that passes the lock
	/// check. Until then they are null, and the null camera is what
	/// GetNormalizedControlSpacePosition passes to RectTransformUtility.
	/// </summary>
	protected TTCameraManager itsCameraManager;
	private Camera itsGuiCamera;

	public float itsMinTwoFingerGestureMovement = 0.01f;
	/// <summary>
	/// Seconds after pointer down within which a release with little movement still counts as a
	/// tap. With 0.2, a release after 0.25 s raises nothing.
	/// </summary>
	public float itsTapDuration = 0.2f;
	/// <summary>
	/// Seconds after pointer down within which a release that moved past the tap zone, by the only
	/// pressed pointer, is reported as a swipe.
	/// </summary>
	public float itsGestureDuration = 0.3f;
	/// <summary>
	/// When true, down, up and drag are forwarded to every other TTGuiGestureHandler found below
	/// this object.
	/// </summary>
	public bool itsPropagateEventsToChildren = false;
	public bool itsEvaluateTwoFingerGestures = false;

	#region Events

	/// <summary>
	/// The pinch, spread and swipe events are raised only through the matching virtual On...
	/// methods, which drop them while a lock control is set.
	/// </summary>
	public Action EventPinchHorizontal;
	public Action EventPinchVertical;
	public Action EventPinch;

	public Action EventSpreadHorizontal;
	public Action EventSpreadVertical;
	public Action EventSpread;

	public Action EventSwipeLeft;
	public Action EventSwipeRight;
	public Action EventSwipeUp;
	public Action EventSwipeDown;

	public Action EventPointerExitWhileDown;

	/// <summary>
	/// Receives this handler as the sender, plus the pointer data of the releasing pointer.
	/// </summary>
	public Action<object, PointerEventData> EventTap;
	public Action<PointerEventData> EventPointerUp;
	public Action<PointerEventData> EventPointerDown;
	public Action<PointerEventData> EventPointerDrag;

	/// <summary>
	/// Both fire without arguments. The up event fires even for null data or untracked pointers.
	/// The down event fires only after the lock and null checks pass.
	/// </summary>
	public Action EventPointerDownLearningMode;
	public Action EventPointerUpLearningMode;

	#endregion

	protected bool itsMoreThanOneFinger = false;
	/// <summary>
	/// Tested by truthiness at the start of most handlers. While it is set, new pointers are not
	/// registered and no gesture events are raised.
	/// </summary>
	protected TTGuiControl itsLockControl = null;

	/// <summary>
	/// Per-pointer state, all keyed by pointerId. Entries are added together in OnPointerDown and
	/// removed together in OnPointerUp, so itsPointerIDs and the dictionaries hold the same ids.
	/// </summary>
	protected Dictionary<int, float> itsPointerDownTimes = new Dictionary<int, float>();
	protected List<int> itsPointerIDs = new List<int>();
	/// <summary>
	/// Signed sum of drag deltas. It decides between tap and swipe, and it gives the swipe
	/// direction.
	/// </summary>
	protected Dictionary<int, Vector2> itsPointerTotalDeltas = new Dictionary<int, Vector2>();
	/// <summary>
	/// Per-axis sum of absolute deltas, i.e. the path length. Moving right 10 then left 10 gives
	/// (0,0) in the signed total but (20,0) here.
	/// </summary>
	protected Dictionary<int, Vector2> itsPointerTotalAbsoluteDeltas = new Dictionary<int, Vector2>();
	protected Dictionary<int, Vector2> itsPointerDeltas = new Dictionary<int, Vector2>();
	protected Dictionary<int, Vector2> itsPointerPositions = new Dictionary<int, Vector2>();
	protected Dictionary<int, Vector2> itsPointerPositionsStart = new Dictionary<int, Vector2>();

	/// <summary>
	/// Set when a down arrives while no pointer is tracked, even if the press is then ignored
	/// because of the lock. It is not cleared on pointer up.
	/// </summary>
	private PointerEventData itsFirstPointerEventData;

	protected override void DORRATECAwake()
	{
		base.DORRATECAwake();

		itsRectTransform = GetComponent<RectTransform>();
	}

	public RectTransform GetRectTransform()
	{
		return itsRectTransform;
	}

	public virtual void SetLocked(TTGuiControl theControl)
	{
		itsLockControl = theControl;
	}

	public TTGuiControl GetLockControl()
	{
		return itsLockControl;
	}

	public bool GetPointerIsPressed(int thePointerID)
	{
		return itsPointerIDs.Contains(thePointerID);
	}

	/// <summary>
	/// Adds the magnitude of each pointer's absolute path. For example, deltas (3,-4) then (-3,0)
	/// give an absolute total of (6,4), which contributes about 7.21.
	/// </summary>
	public float GetTotalAbsoluteDeltasSum()
	{
		var theSum = 0f;
		foreach (var theAbsoluteDelta in itsPointerTotalAbsoluteDeltas.Values)
		{
			theSum += theAbsoluteDelta.magnitude;
		}
		return theSum;
	}

	public PointerEventData GetFirstPointerEventData()
	{
		return itsFirstPointerEventData;
	}

	#region EventSystem

	public virtual void OnPointerDown(PointerEventData theData)
	{
		// Recorded before the lock check, so the first pointer is remembered even when the rest of
		// the press is ignored.
		if (itsPointerIDs.Count == 0)
		{
			itsFirstPointerEventData = theData;
		}

		if (itsLockControl)
		{
			return;
		}

		// The GUI camera is needed below for child hit-testing and later by
		// GetNormalizedControlSpacePosition.
		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsGuiCamera = itsCameraManager.GetCameraGui();

		if (theData == null)
		{
			return;
		}
		// Each collection is filled only if the id is absent. A duplicate down therefore leaves
		// the existing start time, positions and totals untouched.
		if (!itsPointerIDs.Contains(theData.pointerId))
		{
			itsPointerIDs.Add(theData.pointerId);
		}
		if (!itsPointerTotalDeltas.ContainsKey(theData.pointerId))
		{
			itsPointerTotalDeltas.Add(theData.pointerId, Vector2.zero);
		}
		if (!itsPointerTotalAbsoluteDeltas.ContainsKey(theData.pointerId))
		{
			itsPointerTotalAbsoluteDeltas.Add(theData.pointerId, Vector2.zero);
		}
		if (!itsPointerDeltas.ContainsKey(theData.pointerId))
		{
			itsPointerDeltas.Add(theData.pointerId, Vector2.zero);
		}
		if (!itsPointerPositions.ContainsKey(theData.pointerId))
		{
			itsPointerPositions.Add(theData.pointerId, theData.position);
		}
		if (!itsPointerPositionsStart.ContainsKey(theData.pointerId))
		{
			itsPointerPositionsStart.Add(theData.pointerId, theData.position);
		}
		if (!itsPointerDownTimes.ContainsKey(theData.pointerId))
		{
			itsPointerDownTimes.Add(theData.pointerId, Time.time);
		}

		if (itsPropagateEventsToChildren)
		{
			// GetComponentsInChildren also returns this component, hence the self check. A child
			// receives the press only when the point lies inside that child's own rect.
			var theChildrenGestureHandlers = gameObject.GetComponentsInChildren<TTGuiGestureHandler>();
			foreach (var theChildrenGestureHandler in theChildrenGestureHandlers)
			{
				if (theChildrenGestureHandler != this)
				{
					var theChildRect = theChildrenGestureHandler.GetRectTransform();
					if (RectTransformUtility.RectangleContainsScreenPoint(theChildRect, theData.position, itsGuiCamera))
					{
						theChildrenGestureHandler.OnPointerDown(theData);
					}
				}
			}
		}

		if (EventPointerDown != null)
		{
			EventPointerDown(theData);
		}

		if(EventPointerDownLearningMode != null)
		{
			EventPointerDownLearningMode();
		}
	}

	public virtual void OnPointerUp(PointerEventData theData)
	{
		// Raised before any check, so it fires for null data and for pointers that were pressed
		// while locked.
		if (EventPointerUpLearningMode != null)
		{
			EventPointerUpLearningMode();
		}

		if (theData == null)
		{
			return;
		}
		// Pointers never registered in OnPointerDown, such as ones pressed while locked, stop here
		// without cleanup or EventPointerUp.
		if (!itsPointerIDs.Contains(theData.pointerId))
		{
			return;
		}

		// The tap zone is 1/30 of the screen width on both axes. On a 1080-wide screen a total
		// move of (30,-20) px is a tap candidate, while (40,0) is not.
		if (Mathf.Abs(itsPointerTotalDeltas[theData.pointerId].x) <= Screen.width / 30f &&
			Mathf.Abs(itsPointerTotalDeltas[theData.pointerId].y) <= Screen.width / 30f)
		{
			EvaluateTap(theData);
		}
		else if (GetPointerCount() == 1)
		{
			if (!itsPointerDownTimes.ContainsKey(theData.pointerId))
			{
				Debug.Log("itsPointerDownTimes: " + gameObject.name);
			}

			// Reached only when the pointer moved beyond the tap zone and is the sole pressed
			// pointer; the count still includes it because removal happens later. The swipe also
			// requires release within itsGestureDuration.
			if (Time.time < itsPointerDownTimes[theData.pointerId] + itsGestureDuration)
			{
				EvaluateOneFingerGestures(theData);
			}
		}

		// State is cleared only after evaluation, because evaluation reads the totals and the down
		// time.
		if (itsPointerIDs.Contains(theData.pointerId))
		{
			itsPointerIDs.Remove(theData.pointerId);
		}
		if (itsPointerTotalDeltas.ContainsKey(theData.pointerId))
		{
			itsPointerTotalDeltas.Remove(theData.pointerId);
		}
		if (itsPointerTotalAbsoluteDeltas.ContainsKey(theData.pointerId))
		{
			itsPointerTotalAbsoluteDeltas.Remove(theData.pointerId);
		}
		if (itsPointerDeltas.ContainsKey(theData.pointerId))
		{
			itsPointerDeltas.Remove(theData.pointerId);
		}
		if (itsPointerPositions.ContainsKey(theData.pointerId))
		{
			itsPointerPositions.Remove(theData.pointerId);
		}
		if (itsPointerPositionsStart.ContainsKey(theData.pointerId))
		{
			itsPointerPositionsStart.Remove(theData.pointerId);
		}
		if (itsPointerDownTimes.ContainsKey(theData.pointerId))
		{
			itsPointerDownTimes.Remove(theData.pointerId);
		}

		if (itsPropagateEventsToChildren)
		{
			// Unlike the down path, children get the release without a rect test. Children that
			// never tracked this pointer return at their own tracking check.
			var theChildrenGestureHandlers = gameObject.GetComponentsInChildren<TTGuiGestureHandler>();
			foreach (var theChildrenGestureHandler in theChildrenGestureHandlers)
			{
				if (theChildrenGestureHandler != this)
				{
					theChildrenGestureHandler.OnPointerUp(theData);
				}
			}
		}

		if (EventPointerUp != null)
		{
			EventPointerUp(theData);
		}
	}

	public virtual int GetPointerCount()
	{
		return itsPointerIDs.Count;
	}

	public virtual void OnDrag(PointerEventData theData)
	{
		if (itsLockControl)
		{
			return;
		}

		// Raised before the tracking check, so subscribers also see drags of pointers this handler
		// did not register.
		if (EventPointerDrag != null)
		{
			EventPointerDrag(theData);
		}

		// Drags for pointers without a registered down are left out of the accounting.
		if (!itsPointerTotalDeltas.ContainsKey(theData.pointerId) ||
			!itsPointerDeltas.ContainsKey(theData.pointerId) ||
			!itsPointerPositions.ContainsKey(theData.pointerId))
		{
			return;
		}

		itsPointerPositions[theData.pointerId] = theData.position;

		var theDelta = theData.delta;

		// Deltas are summed per pointer, while itsPointerDeltas keeps only the latest one.
		itsPointerTotalDeltas[theData.pointerId] += theDelta;
		itsPointerTotalAbsoluteDeltas[theData.pointerId] += new Vector2(Mathf.Abs(theDelta.x), Mathf.Abs(theDelta.y));
		itsPointerDeltas[theData.pointerId] = theDelta;

		if (itsPropagateEventsToChildren)
		{
			var theChildrenGestureHandlers = gameObject.GetComponentsInChildren<TTGuiGestureHandler>();
			foreach (var theChildrenGestureHandler in theChildrenGestureHandlers)
			{
				if (theChildrenGestureHandler != this)
				{
					// Only children that accepted the matching down receive the drag.
					if (theChildrenGestureHandler.GetPointerIsPressed(theData.pointerId))
					{
						theChildrenGestureHandler.OnDrag(theData);
					}
				}
			}
		}
	}

	public virtual void OnPointerEnter(PointerEventData theData)
	{
		
	}

	public virtual void OnPointerExit(PointerEventData theData)
	{
		// Fires only for pointers currently tracked, i.e. when a pointer leaves the rect while
		// still pressed.
		if (itsPointerIDs.Contains(theData.pointerId))
		{
			if (EventPointerExitWhileDown != null)
			{
				EventPointerExitWhileDown();
			}
		}
	}

	#endregion

	#region GestureEvaluation

	public virtual void OnPinchHorizontal()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventPinchHorizontal != null)
		{
			EventPinchHorizontal();
		}
	}

	public virtual void OnPinchVertical()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventPinchVertical != null)
		{
			EventPinchVertical();
		}
	}

	public virtual void OnPinch()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventPinch != null)
		{
			EventPinch();
		}
	}

	public virtual void OnSpreadHorizontal()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventSpreadHorizontal != null)
		{
			EventSpreadHorizontal();
		}
	}

	public virtual void OnSpreadVertical()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventSpreadVertical != null)
		{
			EventSpreadVertical();
		}
	}

	public virtual void OnSpread()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventSpread != null)
		{
			EventSpread();
		}
	}

	public virtual void OnSwipeLeft()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventSwipeLeft != null)
		{
			EventSwipeLeft();
		}
	}

	public virtual void OnSwipeRight()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventSwipeRight != null)
		{
			EventSwipeRight();
		}
	}

	public virtual void OnSwipeUp()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventSwipeUp != null)
		{
			EventSwipeUp();
		}
	}

	public virtual void OnSwipeDown()
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventSwipeDown != null)
		{
			EventSwipeDown();
		}
	}

	public virtual void OnTap(PointerEventData theData)
	{
		if (itsLockControl)
		{
			return;
		}

		if (EventTap != null)
		{
			EventTap(this, theData);
		}
	}

	private void EvaluateTap(PointerEventData theData)
	{
		if (itsLockControl)
		{
			return;
		}

		// Release must come before itsTapDuration elapses. With 0.2, a press at 10.0 s released at
		// 10.15 s is a tap; one released at 10.3 s raises nothing.
		if (Time.time < itsPointerDownTimes[theData.pointerId] + itsTapDuration)
		{
			OnTap(theData);
		}
	}

	private void EvaluateOneFingerGestures(PointerEventData theData)
	{
		if (itsLockControl)
		{
			return;
		}

		// Direction comes from the signed total, not the path. A drag summing to (-50,20) is
		// mostly horizontal and negative, so it reports a left swipe. Equal axis magnitudes fall
		// into the vertical branch.
		var theMovementDirection = itsPointerTotalDeltas[theData.pointerId].normalized;

		if (Mathf.Abs(theMovementDirection.x) > Mathf.Abs(theMovementDirection.y))
		{
			if (theMovementDirection.x > 0)
			{
				// Each On... call is made only when a subscriber exists, and the On... method then
				// checks the lock again.
				if (EventSwipeRight != null)
				{
					OnSwipeRight();
				}
			}
			else if (theMovementDirection.x < 0)
			{
				if (EventSwipeLeft != null)
				{
					OnSwipeLeft();
				}
			}
		}
		else
		{
			if (theMovementDirection.y > 0)
			{
				if (EventSwipeUp != null)
				{
					OnSwipeUp();
				}
			}
			else if (theMovementDirection.y < 0)
			{
				if (EventSwipeDown != null)
				{
					OnSwipeDown();
				}
			}
		}
	}

	private void ResetDeltas()
	{
		if (itsLockControl)
		{
			return;
		}

		// Keys are copied first because assigning through the indexer while enumerating the key
		// collection would invalidate the enumerator.
		var theIDs = new List<int>(itsPointerTotalDeltas.Keys);
		foreach (var theID in theIDs)
		{
			itsPointerTotalDeltas[theID] = Vector2.zero;
		}
		theIDs = new List<int>(itsPointerTotalAbsoluteDeltas.Keys);
		foreach (var theID in theIDs)
		{
			itsPointerTotalAbsoluteDeltas[theID] = Vector2.zero;
		}
	}

	#endregion

	#region Coordinate Helpers

	/// <summary>
	/// Converts a screen point into the rect's local space relative to its pivot, then divides by
	/// width and height. With a centred pivot the rect's edges map to ±0.5; for example, the bottom
	/// edge maps to y = -0.5.
	/// </summary>
	public Vector2 GetNormalizedControlSpacePosition(Vector2 thePosition)
	{
		Vector2 theLocalPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(itsRectTransform, thePosition, itsGuiCamera, out theLocalPoint);
		theLocalPoint.x /= itsRectTransform.rect.width;
		theLocalPoint.y /= itsRectTransform.rect.height;
		return theLocalPoint;
	}

	#endregion

}
