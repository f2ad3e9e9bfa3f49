/*
 * Changes how drags map to colour values: each drag step's movement since the last position is
 * shaped by a response curve and sensitivity and added to the stored value, so faster movement can
 * change the value by a different amount than slow movement. The last position is set on pointer
 * down and on every Reset, and is updated on each step. Brush-size deltas from pinching are also
 * shaped by a curve before the base class reports them.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiColorChooserSpeedDependent : TTGuiColorChooser
{
    public AnimationCurve itsCurvePuk;
    public AnimationCurve itsCurveColor;
    public AnimationCurve itsCurveAlpha;
    /// <summary>
    /// Pointer position at the previous drag step; deltas are measured from here.
    /// </summary>
    private float itsPositionXLast;
    private float itsPositionYLast;
    public AnimationCurve itsBrushSizeCurve;
    public float itsBrushSizeSensitivity = 1f;

    public override void OnPointerDown(PointerEventData theData)
    {
        if (itsLockControl) return;
        base.OnPointerDown(theData);

        // The base call has already added this pointer, so the lookup finds it.
        TTPointer pointer = itsDownPointers[theData.pointerId];
        itsPositionXLast = pointer.itsPositionCurrent.x;
        itsPositionYLast = pointer.itsPositionCurrent.y;
    }

    /// <summary>
    /// Also moves the last position to the new origin so the first step after a reset has no
    /// leftover delta.
    /// </summary>
    public override void Reset(int theIndex, Vector2 thePosition)
    {
        base.Reset(theIndex, thePosition);
        itsPositionXLast = thePosition.x;
        itsPositionYLast = thePosition.y;
    }


    /// <summary>
    /// The mode picks the curve and replaces only one sensitivity: alpha uses its own Y sensitivity
    /// with the puk X, and colour uses its own X sensitivity with the puk Y.
    /// </summary>
    protected override Vector2 CalculateNormalizedValueDrag(int theIndex, Vector2 thePosition, eColorMode theMode, bool theClampX = true, bool theClampY = true)
    {
        float width = itsWidthScreen;
        float height = itsHeightScreen;
        if (!TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution, 0))
        {
            width /= 2;
            height /= 2;
        }

        float sensitivityX = itsSensitivityPukX;
        float sensitivityY = itsSensitivityPukY;
        AnimationCurve curveToUse = itsCurvePuk;
        if (theMode == eColorMode.eChangeAlpha)
        {
            sensitivityY = itsSensitivityAlpha;
            curveToUse = itsCurveAlpha;
        }
        else if (theMode == eColorMode.eChangeColor)
        {
            sensitivityX = itsSensitivityColor;
            curveToUse = itsCurveColor;
        }


        // Example: width 800, x moves from 400 to 380, so deltaX = -0.025; the curve is evaluated
        // at 0.025, scaled, then negated, so speed and sign are handled apart.
        float deltaX = (thePosition.x - itsPositionXLast) / width;
        float changeX = curveToUse.Evaluate(Mathf.Abs(deltaX));
        changeX *= sensitivityX;

        float direction = 1f;
        if (deltaX < 0) direction = -1f;
        changeX *= direction;
        itsPositionXLast = thePosition.x;
        itsCurrentPositionX[theIndex] += changeX;

        if (theClampX) itsCurrentPositionX[theIndex] = Mathf.Clamp(itsCurrentPositionX[theIndex], 0f, 1f);
        else
        {
            if (itsCurrentPositionX[theIndex] < 0f) itsCurrentPositionX[theIndex] += 1f;
            else if (itsCurrentPositionX[theIndex] > 1f) itsCurrentPositionX[theIndex] -= 1f;
        }


        float deltaY = (thePosition.y - itsPositionYLast) / height;
        float changeY = curveToUse.Evaluate(Mathf.Abs(deltaY));
        changeY *= sensitivityY;

        direction = 1f;
        if (deltaY < 0) direction = -1f;
        changeY *= direction;
        itsPositionYLast = thePosition.y;
        // No final clamp follows, so with theClampY false the result depends on the wrap below
        // alone.
        itsCurrentPositionY[theIndex] += changeY;

        if (theClampY) itsCurrentPositionY[theIndex] = Mathf.Clamp(itsCurrentPositionY[theIndex], 0f, 1f);
        else
        {
            itsCurrentPositionY[theIndex] = itsCurrentPositionY[theIndex] % 1;
            if (itsCurrentPositionY[theIndex] < 0) itsCurrentPositionY[theIndex] = 1 + itsCurrentPositionY[theIndex];

        }

        return new Vector2(itsCurrentPositionX[theIndex], itsCurrentPositionY[theIndex]);
    }

    /// <summary>
    /// Example: difference 0.05 with sensitivity 2 evaluates the curve at 0.1; a negative
    /// difference flips the sign of the curve value.
    /// </summary>
    public override void ChangeBrushSize(float theDifference, bool theFireEvent)
    {
        float scaledDifference = theDifference * itsBrushSizeSensitivity;
        float dChanged = itsBrushSizeCurve.Evaluate(Mathf.Abs(scaledDifference));
        float dir = 1;
        if (scaledDifference < 0) dir = -1;
        dChanged *= dir;
        base.ChangeBrushSize(dChanged, theFireEvent);
    }
}
