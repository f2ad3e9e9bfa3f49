// Stand-in for Unity's InputField: holds the text; selecting it starts editing, the player types through
// SetTextFromPlayer (each character through onValidateInput) and ends it with a submit, which fires onEndEdit.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		private string itsText = "";
		private bool itsIsFocused;
		private SubmitEvent itsOnEndEdit = new SubmitEvent();

		public OnValidateInput onValidateInput;

		public SubmitEvent onEndEdit
		{
			get { return itsOnEndEdit; }
			set { itsOnEndEdit = value; }
		}

		public string text
		{
			get { return itsText; }
			set { itsText = value ?? ""; }
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			// Focus starts at once here. Unity's InputField defers it to its next update and also
			// needs a text component with a font.
			itsIsFocused = true;
		}

		public void DeactivateInputField()
		{
			if (!itsIsFocused)
			{
				return;
			}
			itsIsFocused = false;
			itsOnEndEdit.Invoke(itsText);
		}

		// The player's typing: the text replaces the field's (selected, as Unity selects all on activation),
		// each character going through onValidateInput like a key press.
		public void SetTextFromPlayer(string theText)
		{
			ActivateInputField();
			StringBuilder aBuilder = new StringBuilder();
			foreach (char aChar in theText ?? "")
			{
				char aValidated = onValidateInput != null ? onValidateInput(aBuilder.ToString(), aBuilder.Length, aChar) : aChar;
				if (aValidated == '\0')
				{
					continue;
				}
				aBuilder.Append(aValidated);
			}
			text = aBuilder.ToString();
		}

		// The player's Return key: a submit event to the field's handlers (overrides of OnSubmit included).
		public void SubmitFromPlayer()
		{
			ExecuteEvents.Execute(gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			ActivateInputField();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			if (!itsIsFocused)
			{
				ActivateInputField();
				return;
			}
			DeactivateInputField();
		}
	}
}
