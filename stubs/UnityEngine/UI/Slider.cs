// Stand-in for Unity's Slider: value between minValue and maxValue (onValueChanged on change); a press or drag
// sets it from the pointer's place along the slider's rect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
	{
		public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		private float itsMinValue;
		private float itsMaxValue = 1f;
		private float itsValue;
		private SliderEvent itsOnValueChanged = new SliderEvent();

		public RectTransform fillRect;
		public RectTransform handleRect;
		public Direction direction = Direction.LeftToRight;
		public bool wholeNumbers;

		public SliderEvent onValueChanged
		{
			get { return itsOnValueChanged; }
			set { itsOnValueChanged = value; }
		}

		public float minValue
		{
			get { return itsMinValue; }
			set { itsMinValue = value; Set(itsValue); }
		}

		public float maxValue
		{
			get { return itsMaxValue; }
			set { itsMaxValue = value; Set(itsValue); }
		}

		public float value
		{
			get { return wholeNumbers ? Mathf.Round(itsValue) : itsValue; }
			set { Set(value); }
		}

		public float normalizedValue
		{
			get
			{
				if (Mathf.Approximately(itsMinValue, itsMaxValue))
				{
					return 0f;
				}
				return Mathf.InverseLerp(itsMinValue, itsMaxValue, value);
			}
			set { this.value = Mathf.Lerp(itsMinValue, itsMaxValue, value); }
		}

		public void SetValueWithoutNotify(float theInput)
		{
			Set(theInput, false);
		}

		private void Set(float theInput, bool theSendCallback = true)
		{
			float aNew = Mathf.Clamp(theInput, Mathf.Min(itsMinValue, itsMaxValue), Mathf.Max(itsMinValue, itsMaxValue));
			if (wholeNumbers)
			{
				aNew = Mathf.Round(aNew);
			}
			if (itsValue == aNew)
			{
				return;
			}
			itsValue = aNew;
			if (theSendCallback)
			{
				itsOnValueChanged.Invoke(aNew);
			}
		}

		private void UpdateDrag(PointerEventData theEventData)
		{
			RectTransform aClickRect = handleRect != null && handleRect.parent != null ? handleRect.parent as RectTransform
				: fillRect != null && fillRect.parent != null ? fillRect.parent as RectTransform : GetComponent<RectTransform>();
			if (aClickRect == null)
			{
				return;
			}
			Vector2 aLocalCursor;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(aClickRect, theEventData.position, PointerInput.GetEventCamera(gameObject), out aLocalCursor))
			{
				return;
			}
			Rect aRect = aClickRect.rect;
			bool aIsHorizontal = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
			float aLength = aIsHorizontal ? aRect.width : aRect.height;
			if (aLength <= 0f)
			{
				return;
			}
			float aPlace = aIsHorizontal ? (aLocalCursor.x - aRect.xMin) / aLength : (aLocalCursor.y - aRect.yMin) / aLength;
			aPlace = Mathf.Clamp01(aPlace);
			if (direction == Direction.RightToLeft || direction == Direction.TopToBottom)
			{
				aPlace = 1f - aPlace;
			}
			normalizedValue = aPlace;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			base.OnPointerDown(eventData);
			UpdateDrag(eventData);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			UpdateDrag(eventData);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			eventData.useDragThreshold = false;
		}
	}
}
