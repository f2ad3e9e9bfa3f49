// Stand-in for Unity's Selectable: the interactable flag; pressing an interactable one selects it in the EventSystem.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		private bool itsInteractable = true;

		public Graphic targetGraphic;

		public bool interactable
		{
			get { return itsInteractable; }
			set { itsInteractable = value; }
		}

		protected bool isPointerInside { get; private set; }
		protected bool isPointerDown { get; private set; }
		protected bool hasSelection { get; private set; }

		public virtual bool IsInteractable()
		{
			for (Transform aTransform = transform; aTransform != null; aTransform = aTransform.parent)
			{
				CanvasGroup aGroup = aTransform.GetComponent<CanvasGroup>();
				if (aGroup != null && aGroup.enabled)
				{
					if (!aGroup.interactable)
					{
						return false;
					}
					if (aGroup.ignoreParentGroups)
					{
						break;
					}
				}
			}
			return itsInteractable;
		}

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
			{
				return;
			}
			EventSystem.current.SetSelectedGameObject(gameObject);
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
			isPointerDown = true;
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			isPointerDown = false;
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
		}
	}
}
