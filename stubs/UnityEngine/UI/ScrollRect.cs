// Stand-in for Unity's ScrollRect: dragging moves the content on the allowed axes; normalized positions are
// computed from the content and viewport rects (held as plain values when there is no content).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public RectTransform content;
		public RectTransform viewport;
		public bool horizontal = true;
		public bool vertical = true;

		private Vector2 itsVelocity;
		private Vector2 itsHeldPosition = new Vector2(0f, 1f);
		private bool itsDragging;
		private Vector2 itsPointerStartLocalCursor;
		private Vector2 itsContentStartPosition;

		public Vector2 velocity
		{
			get { return itsVelocity; }
			set { itsVelocity = value; }
		}

		protected RectTransform viewRect
		{
			get { return viewport != null ? viewport : GetComponent<RectTransform>(); }
		}

		public float verticalNormalizedPosition
		{
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}

		// The content's and the view's min corner and size, in the view's local space.
		private bool GetBounds(out Vector2 theContentMin, out Vector2 theContentSize, out Vector2 theViewMin, out Vector2 theViewSize)
		{
			theContentMin = theContentSize = theViewMin = theViewSize = Vector2.zero;
			RectTransform aView = viewRect;
			if (content == null || aView == null)
			{
				return false;
			}
			Rect aViewRect = aView.rect;
			theViewMin = aViewRect.min;
			theViewSize = aViewRect.size;
			Vector3[] aCorners = new Vector3[4];
			content.GetWorldCorners(aCorners);
			Vector2 aMin = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 aMax = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector3 aCorner in aCorners)
			{
				Vector3 aLocal = aView.InverseTransformPoint(aCorner);
				aMin = Vector2.Min(aMin, new Vector2(aLocal.x, aLocal.y));
				aMax = Vector2.Max(aMax, new Vector2(aLocal.x, aLocal.y));
			}
			theContentMin = aMin;
			theContentSize = aMax - aMin;
			return true;
		}

		private float GetNormalizedPosition(int theAxis)
		{
			Vector2 aContentMin, aContentSize, aViewMin, aViewSize;
			if (!GetBounds(out aContentMin, out aContentSize, out aViewMin, out aViewSize))
			{
				return itsHeldPosition[theAxis];
			}
			if (aContentSize[theAxis] <= aViewSize[theAxis])
			{
				return aViewMin[theAxis] > aContentMin[theAxis] ? 1f : 0f;
			}
			return (aViewMin[theAxis] - aContentMin[theAxis]) / (aContentSize[theAxis] - aViewSize[theAxis]);
		}

		private void SetNormalizedPosition(float theValue, int theAxis)
		{
			Vector2 aContentMin, aContentSize, aViewMin, aViewSize;
			if (!GetBounds(out aContentMin, out aContentSize, out aViewMin, out aViewSize))
			{
				itsHeldPosition[theAxis] = theValue;
				return;
			}
			float aHiddenLength = aContentSize[theAxis] - aViewSize[theAxis];
			float aContentMinPosition = aViewMin[theAxis] - theValue * aHiddenLength;
			float aOffset = aContentMinPosition - aContentMin[theAxis];
			if (Mathf.Abs(aOffset) > 0.01f)
			{
				Vector3 aLocalPosition = content.localPosition;
				aLocalPosition[theAxis] += aOffset;
				content.localPosition = aLocalPosition;
			}
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			itsVelocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			// No mouse-button check here; Unity's ScrollRect begins and follows a drag only with
			// the left button.
			if (!IsActive() || viewRect == null)
			{
				return;
			}
			// From where the finger went down: the player's drag steps have no threshold to lose.
			itsPointerStartLocalCursor = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.pressPosition, PointerInput.GetEventCamera(gameObject), out itsPointerStartLocalCursor);
			itsContentStartPosition = content != null ? content.anchoredPosition : Vector2.zero;
			itsDragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!itsDragging || !IsActive() || content == null)
			{
				return;
			}
			Vector2 aLocalCursor;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, PointerInput.GetEventCamera(gameObject), out aLocalCursor))
			{
				return;
			}
			Vector2 aPosition = itsContentStartPosition + (aLocalCursor - itsPointerStartLocalCursor);
			Vector2 aOld = content.anchoredPosition;
			if (!horizontal)
			{
				aPosition.x = aOld.x;
			}
			if (!vertical)
			{
				aPosition.y = aOld.y;
			}
			if (aPosition != aOld)
			{
				content.anchoredPosition = aPosition;
				float aDeltaTime = Time.deltaTime > 0f ? Time.deltaTime : 1f / 60f;
				itsVelocity = (aPosition - aOld) / aDeltaTime;
				ClampToView();
			}
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			// Zeroing the velocity means no inertia: Unity keeps it after release so the content
			// glides on and slows.
			itsDragging = false;
			itsVelocity = Vector2.zero;
		}

		// No elastic spring: the content is held inside the view at once.
		private void ClampToView()
		{
			if (horizontal)
			{
				SetNormalizedPosition(Mathf.Clamp01(GetNormalizedPosition(0)), 0);
			}
			if (vertical)
			{
				SetNormalizedPosition(Mathf.Clamp01(GetNormalizedPosition(1)), 1);
			}
		}
	}
}
