/*
 * Button that passes its pointer down, up and drag events on to a linked slider control after
 * handling them itself. Locking the button also makes the slider non-interactive.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class TTGuiButtonSlider : TTGuiButton
{
	public TTGuiControl		itsSlider;

	public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData theData)
	{
		base.OnPointerDown(theData);
		itsSlider.OnPointerDown(theData);
	}
	public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData theData)
	{
		base.OnPointerUp(theData);
		itsSlider.OnPointerUp(theData);
	}
	public override void OnDrag(UnityEngine.EventSystems.PointerEventData theData)
	{
		base.OnDrag(theData);
		itsSlider.OnDrag(theData);
	}

	public override void SetLocked(TTGuiControl theControl)
	{
		base.SetLocked(theControl);
		// A non-null lock control disables the slider, and passing null re-enables it.
		itsSlider.SetInteractable(theControl == null);
	}
}
