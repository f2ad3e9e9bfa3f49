// Stand-in for Unity's Button: a Selectable whose click (or submit) invokes onClick while it is active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		private ButtonClickedEvent itsOnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return itsOnClick; }
			set { itsOnClick = value; }
		}

		private void Press()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			itsOnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			// Unlike Unity, no pressed-state transition follows the submit.
			Press();
		}
	}
}
