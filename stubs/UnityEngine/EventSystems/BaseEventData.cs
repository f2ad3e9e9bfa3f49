// Stand-in for Unity's BaseEventData: the event system an event belongs to and whether a handler used it.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		private readonly EventSystem itsEventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			itsEventSystem = eventSystem;
		}

		public bool used { get; private set; }
		public void Use() { used = true; }
		public void Reset() { used = false; }

		public GameObject selectedObject
		{
			get { return itsEventSystem != null ? itsEventSystem.currentSelectedGameObject : null; }
			set { if (itsEventSystem != null) itsEventSystem.SetSelectedGameObject(value, this); }
		}
	}
}
