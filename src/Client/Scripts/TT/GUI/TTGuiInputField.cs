/*
 * Subclasses Unity's InputField; its OnSubmit override only forwards to the base behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiInputField : InputField
{
	public override void OnSubmit(BaseEventData eventData)
	{
		base.OnSubmit(eventData);
	}
}
