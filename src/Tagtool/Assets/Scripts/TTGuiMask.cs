/*
 * Resizes a mask rectangle so that one of its edges lines up with the matching edge of another UI
 * rectangle, then shows it. SetEnabled projects the relevant corner of the target through
 * itsCamera into the mask's local space and copies that coordinate into the mask's size on one
 * axis. SetDisabled only hides it.
 */
using UnityEngine;

public class TTGuiMask : MonoBehaviour
{
    public enum eType
    {
        eLeft = 0,
        eTop,
        eRight,
        eBottom
    }

    public Camera itsCamera;
    public eType  itsType;
    private RectTransform  itsRectTransform;

    ///
    /// SetEnabled
    ///
    public void SetEnabled(RectTransform theRectTransform)
    {
        RectTransform aMaskRectTransform = GetComponent<RectTransform>();
        Vector3[] aWorldCorners = new Vector3[4];
        theRectTransform.GetWorldCorners(aWorldCorners);
        // Only the axis belonging to itsType is overwritten; the other keeps the mask's current
        // size.
        Vector2 anOffset = aMaskRectTransform.sizeDelta;
        if (itsType == eType.eLeft)
        {
            // World corners come in Unity's order bottom-left, top-left, top-right, bottom-right.
            // Left and bottom masks therefore use corners 0 and 3, and right and top masks use
            // corners 2 and 1.
            Vector2 aScreenPoint = RectTransformUtility.WorldToScreenPoint(itsCamera, aWorldCorners[0]);
            Vector2 aViewportPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aMaskRectTransform, aScreenPoint, itsCamera, out aViewportPoint);
            anOffset.x = aViewportPoint.x;            
        }
        else if (itsType == eType.eRight)
        {
            Vector2 aScreenPoint = RectTransformUtility.WorldToScreenPoint(itsCamera, aWorldCorners[2]);
            Vector2 aViewportPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aMaskRectTransform, aScreenPoint, itsCamera, out aViewportPoint);
            // Right and top coordinates are negated, so a corner at local x of -300 yields a width
            // of 300.
            anOffset.x = -aViewportPoint.x;
        }
        else if (itsType == eType.eBottom)
        {
            Vector2 aScreenPoint = RectTransformUtility.WorldToScreenPoint(itsCamera, aWorldCorners[3]);
            Vector2 aViewportPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aMaskRectTransform, aScreenPoint, itsCamera, out aViewportPoint);
            anOffset.y = aViewportPoint.y;
        }
        else if (itsType == eType.eTop)
        {
            Vector2 aScreenPoint = RectTransformUtility.WorldToScreenPoint(itsCamera, aWorldCorners[1]);
            Vector2 aViewportPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aMaskRectTransform, aScreenPoint, itsCamera, out aViewportPoint);
            anOffset.y = -aViewportPoint.y;
        }

        aMaskRectTransform.sizeDelta = anOffset;
        gameObject.SetActive(true);
    }

    public void SetDisabled()
    {
        gameObject.SetActive(false);
    }
}
