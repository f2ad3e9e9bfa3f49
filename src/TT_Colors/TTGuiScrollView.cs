/*
 * Endless scroll view of color buttons. A normalized position between -1 and 1 sets the main
 * container's top inset, and optional copies sit one container height to either side so the
 * content wraps. Dragging moves the position directly and records pointer samples. On release, the
 * averaged speed starts either inertial autoscrolling or a lerp to the nearest row snap position,
 * and a release that is already aligned presses the button under the pointer. Update advances the
 * active mode and calls MoveControls every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TTGuiScrollView : TTGuiControl
{
    /// <summary>
    /// Sets the axis used for pointer maths and control size. MoveControls always offsets from the
    /// top edge.
    /// </summary>
    public bool itsIsVertical;
    private Canvas itsCanvas;
    private RectTransform itsRectTransformContainer;
    private RectTransform itsRectTransformContainerTop;
    private RectTransform itsRectTransformContainerBottom;
    private Vector2 itsStartPositionMouse;
    /// <summary>
    /// Position in container heights, which MoveControls keeps inside (-1, 1).
    /// itsCurrentPositionOld holds the value from pointer down and serves as the base while
    /// dragging.
    /// </summary>
    private float itsCurrentPosition, itsCurrentPositionOld;
    /// <summary>
    /// Row boundaries from 0 to 1, built by CalculateValidSnapPositions.
    /// </summary>
    private float[] itsValidSnapPositions;
    private TTGuiControl[] itsContainedControls;

    private enum eMode
    {
        eNone,
        eDrag,
        eAutoscrolling,
        eSnapping
    };

    /// <summary>
    /// Drag samples taken once per frame in eDrag mode, holding the pointer coordinate and
    /// Time.time at matching indices. Update keeps at most five.
    /// </summary>
    private List<float> itsListPosition = new List<float>();
    private List<float> itsListTime = new List<float>();

    private float itsVelocity;
    private float itsControlSize;
    private eMode itsMode;
    private float itsSnapPosition;
    /// <summary>
    /// Deceleration for the next autoscroll frame, computed from the previous frame's velocity.
    /// </summary>
    private float itsDragValue;
    private float itsDragPosition;
    /// <summary>
    /// A position gap smaller than this counts as aligned, which ends snapping and allows a release
    /// to press a button.
    /// </summary>
    private float itsSnappingDistance = 0.001f;

    public TTGuiColorPalette itsColorPalette;
    public float itsDrag = 0.1f;

    /// <summary>
    /// StartInternal overwrites this from the button count, and the snap table is built from it.
    /// </summary>
    private int itsNumberOfColorButtonRowsPerContainer = 5;
    
    public override void StartInternal()
    {
        base.StartInternal();
        itsCanvas = GetComponentInParent<Canvas>();

        Transform anObjectContainer = itsRectTransform.Find("Scrollview_Container");
        itsRectTransformContainer = anObjectContainer.GetComponent<RectTransform>();

        Transform anObjectContainerTop = itsRectTransform.Find("Scrollview_ContainerTop");
        if (anObjectContainerTop != null)
            itsRectTransformContainerTop = anObjectContainerTop.GetComponent<RectTransform>();

        Transform anObjectContainerBottom = itsRectTransform.Find("Scrollview_ContainerBottom");
        if (anObjectContainerBottom != null)
            itsRectTransformContainerBottom = anObjectContainerBottom.GetComponent<RectTransform>();

        itsContainedControls = GetComponentsInChildren<TTGuiButtonColor>();
        // Integer division by 9. With 45 buttons this gives 5 rows, so the snap positions are 0,
        // 0.2, 0.4, 0.6, 0.8 and 1.
        itsNumberOfColorButtonRowsPerContainer = itsContainedControls.Length / 9;

        CalculateValidSnapPositions();
        // control size
        Vector3[] aCorners = new Vector3[4];
        // The control size is in screen pixels. Horizontally it runs from the bottom-left to the
        // top-right corner on x; vertically it runs from the top-left to the bottom-right corner
        // on y.
        itsRectTransformContainer.GetWorldCorners(aCorners);
        if (!itsIsVertical)
        {
            Vector3 aStart = RectTransformUtility.WorldToScreenPoint(itsCanvas.worldCamera, aCorners[0]);
            Vector3 anEnd = RectTransformUtility.WorldToScreenPoint(itsCanvas.worldCamera, aCorners[2]);
            itsControlSize = anEnd.x - aStart.x;
        }
        else
        {
            Vector3 aStart = RectTransformUtility.WorldToScreenPoint(itsCanvas.worldCamera, aCorners[1]);
            Vector3 anEnd = RectTransformUtility.WorldToScreenPoint(itsCanvas.worldCamera, aCorners[3]);
            itsControlSize = aStart.y - anEnd.y;
        }

        // position
        itsCurrentPosition = -(itsRectTransformContainer.sizeDelta.y - itsRectTransform.sizeDelta.y) / itsRectTransformContainer.sizeDelta.y;
        MoveControls();
    }

    private void CalculateValidSnapPositions()
    {
        // Has one more entry than there are rows, so both 0 and 1 are included.
        itsValidSnapPositions = new float[itsNumberOfColorButtonRowsPerContainer + 1];
        float aSize = 1.0f / itsNumberOfColorButtonRowsPerContainer;
        for (int i = 0; i < itsValidSnapPositions.Length; i++)
        {
            itsValidSnapPositions[i] = i * aSize;
        }
    }

    private float FindNextValidSnapPosition()
    {
        float distance = 1.0f / itsNumberOfColorButtonRowsPerContainer;
        int snapPosition = 0;
        // Distance is compared on the magnitude, and the sign is restored afterwards. With 5 rows,
        // -0.33 is nearest to 0.4 (gap 0.07), so the result is -0.4.
        float aPosition = Mathf.Abs(itsCurrentPosition);
        
        for (int i = 0; i < itsValidSnapPositions.Length; i++)
        {
            float aDistance = Mathf.Abs(itsValidSnapPositions[i] - aPosition);
            if (aDistance < distance)
            {
                distance = aDistance;
                snapPosition = i;
            }
        }

        float result = 0;

        if (itsCurrentPosition < 0)
        {
            result = -1f * itsValidSnapPositions[snapPosition];
        }
        else
        {
            result = itsValidSnapPositions[snapPosition];
        }
        return result;
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        // Only the first pointer starts a drag. Further touches are ignored until it is released.
        if (itsPointerIDs.Count != 0)
            return;

        base.OnPointerDown(theData);
        ClearVelocity();
        itsCurrentPositionOld = itsCurrentPosition;
        itsStartPositionMouse = theData.position;
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        if (!itsPointerIDs.Contains(theData.pointerId))
            return;

        base.OnPointerUp(theData);
        // Velocity is capped at three control sizes per second. A release faster than one control
        // size per second keeps scrolling by inertia.
        CalculateVelocity(itsControlSize * 3f);
        if(Mathf.Abs(itsVelocity) > itsControlSize)
        {
            SetMode(eMode.eAutoscrolling);
        }
        else
        {
            // A slow release or a tap (fewer than two samples gives velocity 0) aligns to the
            // nearest row instead.
            itsSnapPosition = FindNextValidSnapPosition();
            if(Mathf.Abs(itsSnapPosition - itsCurrentPosition) < itsSnappingDistance){
                SetMode(eMode.eNone);
            }
            else
                SetMode(eMode.eSnapping);
        }

        // A button is pressed only when the view was already aligned. A release that starts
        // snapping or autoscrolling presses nothing.
        if (itsMode == eMode.eNone)
        {
            if (itsContainedControls.Length > 0)
            {
                TTGuiButtonColor aButtonColor = itsContainedControls[0] as TTGuiButtonColor;
                if (aButtonColor != null)
                {
                    HandleColorButtons(theData);
                }
            }
        }
       
        
    }

    /// <summary>
    /// Presses the second collected button.
    /// </summary>
    public void PressButtonDefault()
    {
        if(itsContainedControls != null)
            PressButton((TTGuiButtonColor)itsContainedControls[1], null);
    }


    private void PressButton(TTGuiButtonColor theButton, PointerEventData theData)
    {
        theButton.Press(theData);

        // Also toggles every other button with the same color, so repeated copies of a color light
        // up together.
        foreach (TTGuiButtonColor aButton in itsContainedControls)
        {
            if (aButton.GetColor() == theButton.GetColor() && aButton != theButton)
                aButton.SetToggled(true);
        }
    }
    
    private void HandleColorButtons(PointerEventData theData)
    {
        TTGuiButtonColor aClickedButton = null;
        // Only the first button whose rectangle contains the release point is pressed.
        foreach (TTGuiButtonColor aButton in itsContainedControls)
        {
            RectTransform aButtonTransform = aButton.GetComponent<RectTransform>();
            bool clicked = RectTransformUtility.RectangleContainsScreenPoint(aButtonTransform, theData.position, itsCanvas.worldCamera);
            if(clicked){
                aClickedButton = aButton;
                break;
            }
        }

        if (aClickedButton != null)
        {
            PressButton(aClickedButton, null);
        }
    }

    public override void OnDrag(PointerEventData theData)
    {
        if (!itsPointerIDs.Contains(theData.pointerId))
            return;

        base.OnDrag(theData);
        // Dragging interrupts any autoscrolling or snapping that is running.
        SetMode(eMode.eDrag);
        CalculateNormalizedValue(theData.position);
        itsDragPosition = itsIsVertical ? theData.position.y : theData.position.x;
    }

    private void CalculateNormalizedValue(Vector2 thePosition)
    {
        if (!itsIsVertical)
        {
            // Moves by the pointer offset in control sizes from the pointer-down position. The
            // added 1 shifts the content by exactly one container height, which looks the same
            // because of the copies. MoveControls then folds values of 1 or more back below 1.
            itsCurrentPosition = 1f - ((thePosition.x - itsStartPositionMouse.x) / (itsControlSize));
            itsCurrentPosition += itsCurrentPositionOld;
        }
        else
        {
            itsCurrentPosition = 1f - ((thePosition.y - itsStartPositionMouse.y) / (itsControlSize));
            itsCurrentPosition += itsCurrentPositionOld;
        }

        MoveControls();
    }


    private void ClearVelocity()
    {
        itsListPosition.Clear();
        itsListTime.Clear();
        itsVelocity = 0;
        itsDragPosition = 0;
    }

    private void CalculateVelocity(float theMaxVelocity)
    {
        // Fewer than two samples cannot give a speed, so the result is 0 and the mode is reset.
        if(itsListPosition.Count < 2)
        {
            itsVelocity = 0;
            SetMode(eMode.eNone);
            return;
        }

        bool aFlagYPositions = false;
        for (int i = 0; i < itsListPosition.Count - 1; i++)
        {
            float prevPositionY = this.itsListPosition[i];
            float curPositionY = this.itsListPosition[i + 1];

            // Samples at or below 0.1 are treated as empty, including the 0 that ClearVelocity
            // leaves. At least one consecutive pair above it is required.
            if (prevPositionY > 0.1f && curPositionY > 0.1f)
            {
                aFlagYPositions = true;
                break;
            }
        }

        if (!aFlagYPositions)
        {
            itsVelocity = 0;
            SetMode(eMode.eNone);
            return;
        }


        List<float> aVelocityPerFrameList = new List<float>();
        for (int i = 0; i < itsListPosition.Count - 1; i++)
        {
            float aPrevPositionY = itsListPosition[i];

            if(aPrevPositionY < 0.1f)
                continue;

            float aCurPositionY = itsListPosition[i + 1];
            float aDistanceY = aCurPositionY - aPrevPositionY;
            float aPrevPositionTime = itsListTime[i];
            float aCurPositionTime = itsListTime[i + 1];

            float aTimeDistance = aCurPositionTime - aPrevPositionTime;
            // Per-pair speed in pixels per second. Samples 100, 120 and 150 at 0, 0.1 and 0.2 s
            // give 200 and 300, which average to 250.
            aVelocityPerFrameList.Add(aDistanceY / aTimeDistance);
        }

        float aVelocityPerFrameSum = 0;
        
        foreach (float vel in aVelocityPerFrameList)
        {
            aVelocityPerFrameSum += vel;
        }

        itsVelocity = aVelocityPerFrameSum / aVelocityPerFrameList.Count;

        // The sign is kept while the magnitude is clamped.
        if (Mathf.Abs(itsVelocity) > theMaxVelocity)
        {
            if (itsVelocity < 0)
            {
                itsVelocity = -theMaxVelocity;
            }
            else
            {
                itsVelocity = theMaxVelocity;
            }
        }
    }

    public void SnapImmediately()
    {
        itsSnapPosition = FindNextValidSnapPosition();
        ClearVelocity();
        itsCurrentPosition = itsSnapPosition;
        SetMode(eMode.eNone);
    }

    // Update is called once per frame.
    void Update()
    {
        if (itsMode == eMode.eAutoscrolling)
        {
            // Velocity is in pixels per second and is divided by the control size to get a
            // position change. Each frame's deceleration is a tenth of the previous velocity
            // (itsDrag 0.1) per second, so 1000 loses about 100 per second.
            itsCurrentPosition -= itsVelocity * Time.deltaTime / itsControlSize;
            itsVelocity -= (itsDragValue * Time.deltaTime);
            itsDragValue = itsVelocity * itsDrag;

            // Below a tenth of a control size per second, inertia ends and the view lerps to the
            // nearest row.
            if (Mathf.Abs(itsVelocity) < itsControlSize/10f)
            {
                itsSnapPosition = FindNextValidSnapPosition();
                SetMode(eMode.eSnapping);
                ClearVelocity();
            }
        }
        else if (itsMode == eMode.eSnapping)
        {
            // Covers 10 times deltaTime of the remaining gap each frame, about a sixth at 60 fps.
            // SnapImmediately then finishes exactly on the target.
            itsCurrentPosition = Mathf.Lerp(itsCurrentPosition, itsSnapPosition, Time.deltaTime * 10f);
            if(Mathf.Abs(itsSnapPosition - itsCurrentPosition) < itsSnappingDistance){
                SnapImmediately();
            }
        }
        else if (itsMode == eMode.eDrag)
        {
            // Removing one before adding keeps the window at five samples.
            if (itsListPosition.Count > 4)
            {
                itsListPosition.RemoveAt(0);
                itsListTime.RemoveAt(0);
            }
            itsListPosition.Add(itsDragPosition);
            itsListTime.Add(Time.time);
        }

        MoveControls();
    }

    private void SetMode(eMode theMode)
    {
        itsMode = theMode;
    }

    private void MoveControls()
    {
        // The C# remainder keeps the sign, so 1.25 becomes 0.25, -1.3 becomes -0.3, and exactly 1
        // becomes 0.
        if (itsCurrentPosition >= 1)
        {
            itsCurrentPosition = itsCurrentPosition % 1f;
        }
        else if (itsCurrentPosition <= -1)
        {
            itsCurrentPosition = itsCurrentPosition % 1f;
        }

        if (itsRectTransformContainer != null)
        {
            itsRectTransformContainer.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, itsRectTransformContainer.sizeDelta.y * itsCurrentPosition, itsRectTransformContainer.sizeDelta.y);
        }

        if (itsRectTransformContainerTop != null)
        {
            // The copies are offset by plus and minus one container height from the main
            // container, so content is visible on both sides during wrapping.
            itsRectTransformContainerTop.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, itsRectTransformContainer.sizeDelta.y * (itsCurrentPosition + 1), itsRectTransformContainer.sizeDelta.y);
        }

        if (itsRectTransformContainerBottom != null)
        {
            itsRectTransformContainerBottom.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, itsRectTransformContainer.sizeDelta.y * (itsCurrentPosition - 1), itsRectTransformContainer.sizeDelta.y);
        }
    }
}
