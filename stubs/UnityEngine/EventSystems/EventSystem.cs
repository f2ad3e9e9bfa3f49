// Stand-in for Unity's EventSystem: the current one and the selected object (select/deselect sent as in Unity).
namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Disabling the current EventSystem makes no other one current, and a selection made during
	/// another selection is dropped without an error; both differ from Unity.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		private static EventSystem itsCurrent;
		private GameObject itsCurrentSelected;
		private bool itsSelectionGuard;

		public static EventSystem current
		{
			get { return itsCurrent; }
			set { itsCurrent = value; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return itsCurrentSelected; }
		}

		protected virtual void OnEnable()
		{
			if (itsCurrent == null)
			{
				itsCurrent = this;
			}
		}

		protected virtual void OnDisable()
		{
			if (itsCurrent == this)
			{
				itsCurrent = null;
			}
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (itsSelectionGuard || selected == itsCurrentSelected)
			{
				return;
			}
			itsSelectionGuard = true;
			ExecuteEvents.Execute(itsCurrentSelected, pointer, ExecuteEvents.deselectHandler);
			itsCurrentSelected = selected;
			ExecuteEvents.Execute(itsCurrentSelected, pointer, ExecuteEvents.selectHandler);
			itsSelectionGuard = false;
		}
	}
}
