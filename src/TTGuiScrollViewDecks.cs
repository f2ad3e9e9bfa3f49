/*
 * Gesture handler for the decks scroll view that passes pointer events on to registered buttons. A
 * pointer down reaches only the buttons whose rectangle contains the touch point as seen by the
 * GUI camera. A pointer up reaches every registered button. The view itself is skipped if it is in
 * the list.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TTGuiScrollViewDecks : TTGuiGestureHandler
{
    private UnityEngine.Camera itsCamera;
    List<TTGuiGestureHandler> itsButtons = new List<TTGuiGestureHandler>();

    void Start()
    {
        itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
        // This camera is used for the screen-point hit tests in OnPointerDown.
        itsCamera = itsCameraManager.GetCameraGui();
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData theData)
    {
        base.OnPointerDown(theData);
        //check if touch position overlaps buttons, then send down event to button
        foreach (TTGuiGestureHandler aButton in itsButtons)
        {
            if (aButton != this)
            {
                UnityEngine.RectTransform aButtonTransform = aButton.GetRectTransform();
                bool isClicked = UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(aButtonTransform, theData.position, itsCamera);
                if (isClicked)
                {
                    aButton.OnPointerDown(theData);
                }
            }
        }
    }

    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData theData)
    {
        base.OnPointerUp(theData);
        foreach (TTGuiGestureHandler aButton in itsButtons)
        {
            if (aButton != this)
            {
                // Every button gets the up event, not just the ones hit, so a button that received
                // a down still gets its up after the pointer has moved off it.
                aButton.OnPointerUp(theData);
            }
        }
    }

    public void AddButton(TTGuiGestureHandler theButton)
    {
        itsButtons.Add(theButton);
    }

    public void ClearButtons()
    {
        itsButtons.Clear();
    }
}
