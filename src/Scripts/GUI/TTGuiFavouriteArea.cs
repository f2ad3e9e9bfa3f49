/*
 * Forwards pointer events from a button area to the TTGuiSelectionFavouriteArea on the same
 * object, passing positions in normalized control space. It handles a single pointer only: a press
 * is ignored while another pointer is down, a release is ignored for pointers this control is not
 * tracking, and a drag is forwarded only while exactly one pointer is down.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiFavouriteArea : TTGuiButton
{
    TTGuiSelectionFavouriteArea itsTTGuiSelectionFavouriteArea;

    void Start()
    {
        // The sibling component must exist on the object; every handler below uses it.
        itsTTGuiSelectionFavouriteArea = GetComponent<TTGuiSelectionFavouriteArea>();
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        // Checked before the base call, so a second finger is neither registered nor forwarded.
        if(itsPointerIDs.Count!=0)
        {
            return;
        }
        base.OnPointerDown(theData);
		Vector2 aPoint = GetNormalizedControlSpacePosition(theData.position);
        itsTTGuiSelectionFavouriteArea.OnPointerDown(theData, aPoint);
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        if(!itsPointerIDs.Contains(theData.pointerId))
        {
            return;
        }        
        base.OnPointerUp(theData);
        itsTTGuiSelectionFavouriteArea.OnPointerUp(theData);
    }

    public override void OnTap(PointerEventData theData)
    {
        base.OnTap(theData);
        itsTTGuiSelectionFavouriteArea.OnTap(theData);
    }

    public override void OnDrag(PointerEventData theData)
    {
        base.OnDrag(theData);
        if(GetPointerCount()==1)
        {
            Vector2 aPoint = GetNormalizedControlSpacePosition(theData.position);
            itsTTGuiSelectionFavouriteArea.OnPointerDrag(theData, aPoint);
        }
    }
}
