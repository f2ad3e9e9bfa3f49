// Stand-in for Unity's PointerEventData: one pointer's state (screen pixels) as the input module hands it to handlers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
			eligibleForClick = false;
			pointerId = -1;
			position = Vector2.zero;
			delta = Vector2.zero;
			pressPosition = Vector2.zero;
			clickTime = 0.0f;
			clickCount = 0;
			scrollDelta = Vector2.zero;
			useDragThreshold = true;
			dragging = false;
			button = InputButton.Left;
		}

		public GameObject pointerEnter { get; set; }
		public GameObject lastPress { get; private set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public List<GameObject> hovered = new List<GameObject>();
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector3 worldPosition { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool useDragThreshold { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }

		private GameObject itsPointerPress;
		public GameObject pointerPress
		{
			get { return itsPointerPress; }
			set
			{
				if (itsPointerPress == value)
				{
					return;
				}
				lastPress = itsPointerPress;
				itsPointerPress = value;
			}
		}

		public bool IsPointerMoving() { return delta.sqrMagnitude > 0.0f; }

		public override string ToString()
		{
			return "pointerId: " + pointerId + " position: " + position + " delta: " + delta + " pointerPress: " + pointerPress + " pointerDrag: " + pointerDrag + " dragging: " + dragging;
		}
	}
}
