// Stand-in for Unity's Slider: a value from 0 to 1; a press or drag sets it from the pointer's place along the slider's rect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable, IDragHandler
	{
		private float itsValue;

		// minValue 0 and maxValue 1, as the scripts leave them.
		public float value
		{
			get { return itsValue; }
			set { itsValue = Mathf.Clamp01(value); }
		}

		public float normalizedValue
		{
			get { return itsValue; }
			set { this.value = value; }
		}

		// Left to right along the slider's own rect.
		private void UpdateDrag(PointerEventData theEventData)
		{
			RectTransform aClickRect = GetComponent<RectTransform>();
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
			if (aRect.width <= 0f)
			{
				return;
			}
			normalizedValue = (aLocalCursor.x - aRect.xMin) / aRect.width;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			// Any pointer button moves it here. Unity's Slider takes only the left button.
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
	}
}
