// Stand-in for Unity's Selectable: the interactable flag; pressing an interactable one selects it in the EventSystem.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		private bool itsInteractable = true;

		public bool interactable
		{
			get { return itsInteractable; }
			set { itsInteractable = value; }
		}

		public virtual bool IsInteractable()
		{
			return itsInteractable;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			if (IsInteractable() && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
		}

		/// <summary>
		/// Empty like the four below; Unity's Selectable updates its visual transition state on
		/// these events.
		/// </summary>
		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}
}
