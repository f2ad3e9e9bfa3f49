using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Radio behaviour for toggle buttons: when a button of the group is toggled on by a tap, the others are toggled off.
/// </summary>
public class TTGuiToggleGroup : MonoBehaviour
{
	private List<TTGuiButton> itsButtons = new List<TTGuiButton>();

	#region PUBLIC

	public void AddButton(TTGuiButton theButton)
	{
		// Adding a button twice would subscribe the handler twice, so duplicates are ignored.
		if (itsButtons.Contains(theButton))
		{
			return;
		}
		itsButtons.Add(theButton);
		theButton.EventTap += HandleEventButtonTap;
	}

	public void ClearButtons()
	{
		// Handlers are unsubscribed before the list is emptied, so buttons removed from the group
		// stop switching its members.
		foreach (TTGuiButton aButton in itsButtons)
		{
			aButton.EventTap -= HandleEventButtonTap;
		}
		itsButtons.Clear();
	}

	#endregion

	#region PRIVATE

	private void HandleEventButtonTap(object theSender, PointerEventData theData)
	{
		TTGuiButton aTappedButton = theSender as TTGuiButton;
		// Taps that turn a button off, or that come from something other than a TTGuiButton, leave
		// the other buttons as they are.
		if (aTappedButton == null || !aTappedButton.GetToggled())
		{
			return;
		}
		foreach (TTGuiButton aButton in itsButtons)
		{
			if (aButton != aTappedButton && aButton != null)
			{
				aButton.SetToggled(false);
			}
		}
	}

	#endregion
}
