/*
 * ScrollRect that tracks whether a drag is in progress. It sets the flag before passing the begin
 * and end drag events to the base, and GetIsDragging exposes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiScrollRect : ScrollRect

{
    bool itsIsDragging = false;
    
	public override void OnBeginDrag(PointerEventData eventData)
    {
        itsIsDragging = true;
        base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        itsIsDragging = false;
        base.OnEndDrag(eventData);
    }

    public bool GetIsDragging()
    {
        return itsIsDragging;
    }
}
