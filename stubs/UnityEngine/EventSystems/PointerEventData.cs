// Stand-in for Unity's PointerEventData: one pointer's state (screen pixels) as the input module hands it to handlers.
namespace UnityEngine.EventSystems
{
	/// <summary>
	/// InputButton has only Left, unlike Unity's Left, Right and Middle, and fields such as
	/// clickCount are absent.
	/// </summary>
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
			eligibleForClick = false;
			pointerId = -1;
			position = Vector2.zero;
			delta = Vector2.zero;
			pressPosition = Vector2.zero;
			dragging = false;
			button = InputButton.Left;
		}

		public GameObject pointerEnter { get; set; }
		public GameObject pointerDrag { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }
		public GameObject pointerPress { get; set; }

		public bool IsPointerMoving() { return delta.sqrMagnitude > 0.0f; }

		public override string ToString()
		{
			return "pointerId: " + pointerId + " position: " + position + " delta: " + delta + " pointerPress: " + pointerPress + " pointerDrag: " + pointerDrag + " dragging: " + dragging;
		}
	}
}
