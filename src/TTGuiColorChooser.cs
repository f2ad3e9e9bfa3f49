/*
 * Turns touch gestures on a colour field into hue, saturation, brightness, alpha and brush-size
 * changes, and reports them through EventColorChanged and EventBrushSizeChanged. One finger drags
 * or taps a marker whose horizontal and vertical place in the field sets saturation and
 * brightness. Two fingers moving the same way change hue (horizontal) or alpha (vertical), and
 * pinching reports a brush-size delta. A triple tap with two fingers still down triggers the layer
 * area's add action. Slot 0 of the position arrays tracks the one-finger value and slot 1 the
 * two-finger value, and Reset must rebaseline a slot before a drag reads it.
 */
using DORRATECNodeSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiColorChooser : TTGuiButton
{
    public TTGuiPanelInspectorPaint itsInspectorPaint;
    private TTGuiWorkspaceDraw itsGuiWorkspaceDraw;
    private TTGuiLayerArea itsLayerArea;
    /// <summary>
    /// Set on pointer up from GetIsTrippleTap and read by OnTap and the two-finger branch of
    /// OnPointerUp, so a triple tap doesn't also count as a colour tap.
    /// </summary>
    private bool itsWasTrippleTap;
    public AnimationCurve itsCurveBrush;
    private TTData itsData;
    /// <summary>
    /// Last touch count reported by the drawing workspace, so ResetColor runs only when the count
    /// changes to zero.
    /// </summary>
    private int itsTouchCountInClientRectOld;
    public Action<Color> EventColorChanged;
    public Material itsMaterial;
    /// <summary>
    /// Passed to CalculateNormalizedValueDrag; this class ignores it, while an override can use it
    /// to pick a sensitivity and curve.
    /// </summary>
    protected enum eColorMode
    {
        eChangePuk,
        eChangeAlpha,
        eChangeColor,
    }

    /// <summary>
    /// Hue, saturation and brightness are kept apart from the RGB colour; itsColorHSLA packs them
    /// into a Color as r=hue, g=saturation, b=brightness, a=alpha.
    /// </summary>
    private Color itsColorRGBA;
    private Color itsColorHSLA;
    private float itsHue;
    private float itsSaturation;
    private float itsBrightness;
    private float itsAlpha;
    private bool itsLockAlpha;

    public Action<float> EventBrushSizeChanged;

    public GameObject itsMarker;
    /// <summary>
    /// Bounds within which the marker centre may sit, inset by half the marker width so the marker
    /// never sticks out of the field.
    /// </summary>
    private float itsMarkerAreaLeft;
    private float itsMarkerAreaRight;
    private float itsMarkerAreaBottom;
    private float itsMarkerAreaTop;
    private float itsMarkerAreaWidth;
    private float itsMarkerAreaHeight;

    /// <summary>
    /// Times of recent pointer-downs; trimmed to three on pointer up and cleared once no pointer is
    /// down.
    /// </summary>
    private List<float> itsTrippleTapDownTimes = new List<float>();
    public float itsSensitivityBrush = 1f;
    public float itsSensitivityPukX = 1f;
    public float itsSensitivityPukY = 1f;
    public float itsSensitivityColor = 1f;
    public float itsSensitivityAlpha = 1f;
    /// <summary>
    /// Slot 0 holds saturation (X) and brightness (Y) for one-finger drags; slot 1 holds hue (X)
    /// and alpha (Y) for two-finger drags; all values stay in 0..1.
    /// </summary>
    protected float[] itsCurrentPositionX;
    protected float[] itsCurrentPositionY;
    /// <summary>
    /// Value of each slot at the last Reset; drags add their offset from the start position to it.
    /// </summary>
    private float[] itsCurrentPositionOldX;
    private float[] itsCurrentPositionOldY;

    private float[] itsStartPositionX;
    private float[] itsStartPositionY;
    /// <summary>
    /// Pointers currently down, keyed by pointer id; the count picks one-finger or two-finger
    /// handling.
    /// </summary>
    protected Dictionary<int, TTPointer> itsDownPointers = new Dictionary<int, TTPointer>();
    private float itsTimeTouchStart;

    private float itsDistanceCurrent;
    /// <summary>
    /// Pinch distance at the previous drag step, so each step reports only the change since then.
    /// </summary>
    private float itsDistanceOld;
    private eTwoFingerMode itsTwoFingerMode;



    private enum eTwoFingerMode
    {
        eNone,
        eChangeSize,
        eChangeColor,
    }

    /// <summary>
    /// The arrays have two slots, one per gesture kind. The material is copied so that setting _Hue
    /// and _Alpha on this chooser leaves other users of the shared material unchanged.
    /// </summary>
    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();

        itsCurrentPositionX = new float[2];
        itsCurrentPositionY = new float[2];
        itsCurrentPositionOldX = new float[2];
        itsCurrentPositionOldY = new float[2];

        itsStartPositionX = new float[2];
        itsStartPositionY = new float[2];

        itsMaterial = UnityEngine.Object.Instantiate(itsMaterial);
        Image image = GetComponent<Image>();
        image.material = itsMaterial;
    }

    /// <summary>
    /// Left-handed mode swaps the left and right edges. Example: field spans x 0..4 with a marker
    /// 0.5 wide, so the inset is 0.25 and the area is 0.25..3.75, width 3.5.
    /// </summary>
    private void CalculateMarkerArea()
    {
        float left = itsTopLeftWorld.x;
        if (TTGlobals.GetSettingLeftHanded()) left = itsTopRightWorld.x;

        float top = itsTopLeftWorld.y;

        float right = itsTopRightWorld.x;
        if (TTGlobals.GetSettingLeftHanded()) right = itsTopLeftWorld.x;

        float bottom = itsBottomRightWorld.y;

        itsMarker.GetComponent<TTGuiControl>().CalculateWorldRect();
        float markerWidth = Mathf.Abs(itsMarker.GetComponent<TTGuiControl>().GetWidthWorld() / 2);

        itsMarkerAreaLeft = left + markerWidth;
        itsMarkerAreaRight = right - markerWidth;
        itsMarkerAreaTop = top - markerWidth;
        itsMarkerAreaBottom = bottom + markerWidth;
        itsMarkerAreaWidth = Mathf.Abs(itsMarkerAreaRight - itsMarkerAreaLeft);
        itsMarkerAreaHeight = Mathf.Abs(itsMarkerAreaTop - itsMarkerAreaBottom);
    }

    /// <summary>
    /// Subscribes to the workspace's touch-count changes and caches the panels used by the
    /// triple-tap action.
    /// </summary>
    public override void StartInternal()
    {
        base.StartInternal();
        DORRATECAccessor.GetObject<TTGuiWorkspaceDraw>().EventTouchCountChanged += HandleEventTouchCountChanged;

        this.itsInspectorPaint = DORRATECAccessor.GetObject<TTGuiPanelInspectorPaint>();

        itsGuiWorkspaceDraw = DORRATECAccessor.GetObject<TTGuiWorkspaceDraw>();
        itsLayerArea = DORRATECAccessor.GetObject<TTGuiLayerArea>();
    }

    private void HandleEventTouchCountChanged(int theTouchCount)
    {

        // Inactive choosers ignore the event and keep their stored old count.
        if (!gameObject.activeInHierarchy) return;
        // Fires only on the step from touching to no touches, e.g. 2 then 0, not on repeated 0
        // reports.
        if (theTouchCount == 0 && theTouchCount != itsTouchCountInClientRectOld)
        {
            ResetColor();
        }
        itsTouchCountInClientRectOld = theTouchCount;
    }

    /// <summary>
    /// Reapplies the stored hue, saturation, brightness and alpha and fires EventColorChanged,
    /// which moves the marker and the material back in step with the stored values.
    /// </summary>
    public void ResetColor()
    {
        SetColorHSL(new Color(itsHue, itsSaturation, itsBrightness, itsAlpha), true);
    }

    /// <summary>
    /// True when the second and third recorded down times both lie within itsTapDuration of the
    /// first. Example: 0.00, 0.10, 0.20 with a duration of 0.3 gives 0.10 and 0.20, both below 0.3,
    /// so true.
    /// </summary>
    private bool GetIsTrippleTap()
    {
        if (itsTrippleTapDownTimes.Count < 3) return false;
        float distance1 = Mathf.Abs(itsTrippleTapDownTimes[1] - itsTrippleTapDownTimes[0]);
        float distance2 = Mathf.Abs(itsTrippleTapDownTimes[2] - itsTrippleTapDownTimes[0]);

        if (distance1 < itsTapDuration && distance2 < itsTapDuration)
        {
            return true;
        }
        else return false;
    }

    public override void OnPointerDown(PointerEventData theData)
    {
        if (itsLockControl) return;
        base.OnPointerDown(theData);

        itsWasTrippleTap = false;
        // The time is recorded before any other check, so every finger landing counts toward a
        // triple tap.
        itsTrippleTapDownTimes.Add(Time.time);

        Vector2 position = GetMousePosition(theData.position);

        if (!itsDownPointers.ContainsKey(theData.pointerId))
        {
            TTPointer pointer = new TTPointer();
            pointer.itsPositionCurrent = position;
            pointer.itsPositionOld = pointer.itsPositionCurrent;
            itsDownPointers.Add(theData.pointerId, pointer);

        }


        // One finger: baseline slot 0 at the touch so a drag moves saturation and brightness
        // relative to where it began.
        if (itsDownPointers.Count == 1)
        {
            itsTimeTouchStart = Time.time;

            Reset(0, position);
        }
        else if (itsDownPointers.Count == 2)
        {
            List<TTPointer> pointers = DORRATECUtility.ToDynList(itsDownPointers.Values);
            Vector2 center = (pointers[0].itsPositionCurrent + pointers[1].itsPositionCurrent) / 2.0f;
            Reset(0, center);
            itsDistanceOld = Vector2.Distance(pointers[0].itsPositionCurrent, pointers[1].itsPositionCurrent);
        }
    }

    public override void OnPointerUp(PointerEventData theData)
    {

        if (itsLockControl) return;

        // Evaluated before the list is trimmed or cleared, because both would change its result.
        itsWasTrippleTap = GetIsTrippleTap();

        if (itsTrippleTapDownTimes.Count > 3)
        {
            itsTrippleTapDownTimes.RemoveAt(0);
        }

        itsDownPointers.Remove(theData.pointerId);

        if (itsDownPointers.Count == 0)
        {
            itsTrippleTapDownTimes.Clear();
        }

        // When one finger is lifted from two, slot 0 is rebaselined at the remaining finger so the
        // marker does not jump on the next drag.
        if (itsDownPointers.Count == 1 && !itsWasTrippleTap)
        {
            List<TTPointer> pointers = DORRATECUtility.ToDynList(itsDownPointers.Values);
            Reset(0, pointers[0].itsPositionCurrent);
        }
        else if (itsDownPointers.Count == 2 && itsWasTrippleTap)
        {
            TTGuiFlash.GenerateFlas(null);

            itsGuiWorkspaceDraw.AllPointersUp();
            itsLayerArea.HandleEventButtonAddTap(null, theData);
            itsGuiWorkspaceDraw.AllPointersDown();
        }

        itsTwoFingerMode = eTwoFingerMode.eNone;
        base.OnPointerUp(theData);
    }

    /// <summary>
    /// Taps that are part of a triple tap are ignored.
    /// </summary>
    public override void OnTap(PointerEventData theData)
    {
        base.OnTap(theData);

        if (itsWasTrippleTap)
        {
            return;
        }

        Vector2 position = GetMousePosition(theData.position);

        // A tap counts only after every finger is up, within the global tap duration of the first
        // touch, and with this pointer's delta recorded.
        if (itsDownPointers.Count == 0 && Time.time - itsTimeTouchStart < TTGlobals.GetTapDuration() && itsPointerTotalAbsoluteDeltas.ContainsKey(theData.pointerId))
        {

            // Total movement under 3 units; e.g. a 2-unit wobble still counts as a tap and sets
            // saturation and brightness to the tapped point.
            if (itsPointerTotalAbsoluteDeltas[theData.pointerId].magnitude < 3.0f)
            {
                Vector2 click = CalculateNormalizedValueClick(position);
                ChangeColor(click);
            }
        }
    }

    public override void OnDrag(PointerEventData theData)
    {
         bool theIsSameDirection= true;


        base.OnDrag(theData);
        if (itsLockControl) return;
        Vector2 position = GetMousePosition(theData.position);

        if (itsDownPointers.ContainsKey(theData.pointerId))
        {
            // Updates the tracked pointer so direction, speed and pinch distance use the latest
            // position.
            itsDownPointers[theData.pointerId].SetPosition(position);
        }

        // One finger moves the marker; the value is clamped to 0..1 on both axes.
        if (itsDownPointers.Count == 1)
        {
            Vector2 normalizedValue = CalculateNormalizedValueDrag(0, position, eColorMode.eChangePuk);
            ChangeColor(normalizedValue);
        }
        else if (itsDownPointers.Count == 2 || (Input.GetMouseButtonDown(0) && Input.GetMouseButtonDown(1)))
        {
            List<TTPointer> pointers = DORRATECUtility.ToDynList(itsDownPointers.Values);
            Vector2 center = (pointers[0].itsPositionCurrent + pointers[1].itsPositionCurrent) / 2.0f;


            // Same direction enters hue/alpha mode; slot 1 is rebaselined only on entry, so later
            // steps keep adding to one baseline.
            bool? isSameDirection = CheckForSameDirection(pointers[0].GetDirection(), pointers[1].GetDirection());
            if (isSameDirection == theIsSameDirection && isSameDirection != null && itsTwoFingerMode != eTwoFingerMode.eChangeColor)
            {
                Reset(1, center);
                SetTwofingerMode(eTwoFingerMode.eChangeColor);
            }
            else if (isSameDirection == !theIsSameDirection && isSameDirection != null)
            {
                Reset(1, center);
                SetTwofingerMode(eTwoFingerMode.eNone);
            }

            // If either finger is almost still, the gesture is treated as not shared movement:
            // slot 1 is rebaselined and the mode cleared.
            if (Mathf.Abs(pointers[0].GetSpeed().magnitude) <= 0.1f || Mathf.Abs(pointers[1].GetSpeed().magnitude) <= 0.1f)
            {
                Reset(1, center);
                SetTwofingerMode(eTwoFingerMode.eNone);
            }

            if (itsTwoFingerMode == eTwoFingerMode.eChangeColor)
            {
                // The axis along which this pointer has moved more in total picks hue (horizontal,
                // wrapping past 1 back to 0) or alpha (vertical).
                if (Mathf.Abs(itsPointerTotalAbsoluteDeltas[theData.pointerId].x) > Mathf.Abs(itsPointerTotalAbsoluteDeltas[theData.pointerId].y))
                {
                    Vector2 normalizedValue = CalculateNormalizedValueDrag(1, center, eColorMode.eChangeColor, false);
                    SetColorHSL(normalizedValue.x, itsSaturation, itsBrightness, true);
                }
                else
                {
                    Vector2 normalizedValue = CalculateNormalizedValueDrag(1, center, eColorMode.eChangeAlpha, false);
                    SetAlpha(normalizedValue.y, true);
                }
            }

            Vector2 position1 = pointers[0].itsPositionCurrent;
            Vector2 position2 = pointers[1].itsPositionCurrent;
            // Example: spacing grows from 200 to 240 on an 800-wide field at full resolution, so
            // the difference is 40 / 800 = 0.05.
            itsDistanceCurrent = Vector2.Distance(position1, position2);
            float distanceDifference = itsDistanceCurrent - itsDistanceOld;

            float div = itsWidthScreen;
            if (!TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution, 0))
            {
                div = (itsWidthScreen) / 2;
            }
            distanceDifference /= div;

            float brushDifference = itsCurveBrush.Evaluate(Mathf.Abs(distanceDifference));
            brushDifference *= itsSensitivityBrush;

            if (distanceDifference < 0) brushDifference *= -1;


            ChangeBrushSize(distanceDifference, true);

            // The current spacing becomes the baseline so the next step reports only new change.
            itsDistanceOld = itsDistanceCurrent;
        }
    }

    private void SetTwofingerMode(eTwoFingerMode theTwoFingerMode)
    {
        itsTwoFingerMode = theTwoFingerMode;
    }

    /// <summary>
    /// Returns false when exactly one direction is zero, null when both are zero or the directions
    /// are perpendicular (dot 0), otherwise the sign of the dot product.
    /// </summary>
    public bool? CheckForSameDirection(Vector2 aDirection1, Vector2 aDirection2)
    {
        if ((aDirection1 == Vector2.zero && aDirection2 != Vector2.zero) ||
           (aDirection2 == Vector2.zero && aDirection1 != Vector2.zero)) return false;
        else if (aDirection1 == Vector2.zero && aDirection2 == Vector2.zero) return null;

        float dot = Vector2.Dot(aDirection1, aDirection2);

        if (dot > 0) return true;
        else if (dot < 0) return false;
        return null;
    }

    /// <summary>
    /// Saves the slot's current value as its baseline and the given position as the new drag
    /// origin, so following drags continue from the current value.
    /// </summary>
    public virtual void Reset(int theIndex, Vector2 thePosition)
    {
        itsCurrentPositionOldX[theIndex] = itsCurrentPositionX[theIndex];
        itsCurrentPositionOldY[theIndex] = itsCurrentPositionY[theIndex];

        itsStartPositionX[theIndex] = thePosition.x;
        itsStartPositionY[theIndex] = thePosition.y;
    }




    /// <summary>
    /// Maps a point to 0..1 within the field, using halved screen values when not at full
    /// resolution and a mirrored left offset in left-handed mode. Example: left 100, width 400, x
    /// 300 gives (300 - 100) / 400 = 0.5.
    /// </summary>
    private Vector2 CalculateNormalizedValueClick(Vector2 thePosition)
    {
        float left = itsTopLeftScreen.x;
        float bottom = itsBottomLeftScreen.y;

        float width = itsWidthScreen;
        float height = itsHeightScreen;
        if (!TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution, 0))
        {
            left /= 2;
            width /= 2;
            bottom /= 2;
            height /= 2;
        }

        float offset = left;

        if (TTGlobals.GetSettingLeftHanded()) offset = Screen.width - left;

        itsCurrentPositionX[0] = (thePosition.x - offset) / width;
        itsCurrentPositionY[0] = (thePosition.y - bottom) / height;
        itsCurrentPositionX[0] = Mathf.Clamp(itsCurrentPositionX[0], 0f, 1f);
        itsCurrentPositionY[0] = Mathf.Clamp(itsCurrentPositionY[0], 0f, 1f);

        return new Vector2(itsCurrentPositionX[0], itsCurrentPositionY[0]);
    }

    /// <summary>
    /// Offset from the start, divided by field size times sensitivity, plus the baseline. Example:
    /// width 800, start x 100, now 300, baseline 0.25 gives 200 / 800 + 0.25 = 0.5.
    /// </summary>
    protected virtual Vector2 CalculateNormalizedValueDrag(int theIndex, Vector2 thePosition, eColorMode theMode, bool theClampX = true, bool theClampY = true)
    {

        float width = itsWidthScreen;
        float height = itsHeightScreen;
        if (!TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution, 0))
        {
            width /= 2;
            height /= 2;
        }

        itsCurrentPositionX[theIndex] = (thePosition.x - itsStartPositionX[theIndex]) / (width * itsSensitivityColor);
        itsCurrentPositionX[theIndex] += itsCurrentPositionOldX[theIndex];

        if (theClampX) itsCurrentPositionX[theIndex] = Mathf.Clamp(itsCurrentPositionX[theIndex], 0f, 1f);
        else
        {
            // Wrapping mode: 1.2 becomes 0.2 and -0.1 becomes 0.9.
            if (itsCurrentPositionX[theIndex] < 0f) itsCurrentPositionX[theIndex] += 1f;
            else if (itsCurrentPositionX[theIndex] > 1f) itsCurrentPositionX[theIndex] -= 1f;
        }

        itsCurrentPositionY[theIndex] = (thePosition.y - itsStartPositionY[theIndex]) / (height * itsSensitivityAlpha);
        itsCurrentPositionY[theIndex] += itsCurrentPositionOldY[theIndex];

        if (theClampY) itsCurrentPositionY[theIndex] = Mathf.Clamp(itsCurrentPositionY[theIndex], 0f, 1f);
        else
        {
            // Wraps by remainder: -0.3 becomes 0.7 and 1.4 becomes 0.4.
            itsCurrentPositionY[theIndex] = itsCurrentPositionY[theIndex] % 1;
            if (itsCurrentPositionY[theIndex] < 0) itsCurrentPositionY[theIndex] = 1 + itsCurrentPositionY[theIndex];

        }

        // Both axes are clamped again so the result is always within 0..1.
        itsCurrentPositionX[theIndex] = Mathf.Clamp(itsCurrentPositionX[theIndex], 0f, 1f);
        itsCurrentPositionY[theIndex] = Mathf.Clamp(itsCurrentPositionY[theIndex], 0f, 1f);

        return new Vector2(itsCurrentPositionX[theIndex], itsCurrentPositionY[theIndex]);
    }


    /// <summary>
    /// Only fires the event; the marker and material are updated when a caller sends the colour
    /// back through SetColorHSL.
    /// </summary>
    private void ChangeColor(Vector2 theNormalizedPosition)
    {
        itsSaturation = theNormalizedPosition.x;
        itsBrightness = theNormalizedPosition.y;
        Color color = new Color(itsHue, itsSaturation, itsBrightness, itsAlpha);


        if (EventColorChanged != null)
        {
            EventColorChanged(color);
        }
    }

    /// <summary>
    /// Updates the marker, RGB copy and position slots, then stores the values and optionally fires
    /// the event.
    /// </summary>
    public void SetColorHSL(Color theColor, bool theChangeData)
    {
        SetColorInternal(theColor);

        SetColorHSL(itsColorHSLA.r, itsColorHSLA.g, itsColorHSLA.b, theChangeData);
    }

    private void SetColorInternal(Color theColorHSLA)
    {
        // The RGB copy is kept so SetAlpha can change its alpha.
        itsColorRGBA = DORRATECUtility.HSL_to_RGB(theColorHSLA);
        itsHue = theColorHSLA.r % 1f;
        itsSaturation = theColorHSLA.g;
        itsBrightness = theColorHSLA.b;
        // The position slots are synced so the next drag starts from this colour instead of an
        // older gesture value.
        itsCurrentPositionX[1] = itsHue;
        itsCurrentPositionX[0] = itsSaturation;
        itsCurrentPositionY[0] = itsBrightness;
        itsAlpha = theColorHSLA.a;
        itsColorHSLA = new Color(itsHue, itsSaturation, itsBrightness, itsAlpha);

        // Example: area left 0.25, width 3.5, saturation 0.5 gives px 2.0; left-handed mode
        // measures from the right edge instead.
        float px = itsMarkerAreaLeft + itsMarkerAreaWidth * itsSaturation;
        if (TTGlobals.GetSettingLeftHanded()) px = itsMarkerAreaRight - itsMarkerAreaWidth * itsSaturation;
        float py = itsMarkerAreaBottom + itsMarkerAreaHeight * itsBrightness;

        itsMarker.transform.position = new Vector3(px, py, itsMarker.transform.position.z);
        itsMaterial.SetFloat("_Hue", itsHue);
    }

    private void SetColorHSL(float theHue, float theSaturation, float theBrightness, bool theChangeData)
    {
        itsHue = theHue;
        itsSaturation = theSaturation;
        itsBrightness = theBrightness;
        itsColorHSLA = new Color(itsHue, itsSaturation, itsBrightness, itsAlpha);

        // The material gets the hue wrapped to 0..1, e.g. 1.25 becomes 0.25.
        float wrappedHue = itsHue % 1;
        itsMaterial.SetFloat("_Hue", wrappedHue);

        if (theChangeData && EventColorChanged != null)
        {
            EventColorChanged(itsColorHSLA);
        }
    }

    public void SetAlpha(float theAlpha, bool theChangeData)
    {
        if (itsLockAlpha) return;
        // Alpha below 0.1 is raised to 0.1, e.g. 0.05 becomes 0.1; while alpha is locked nothing
        // changes.
        float wrappedAlpha = Mathf.Clamp(theAlpha, 0.1f, 1f);
        // Synced into slot 1 so the next two-finger vertical drag starts from this alpha.
        itsCurrentPositionY[1] = wrappedAlpha;
        itsColorRGBA.a = wrappedAlpha;
        itsAlpha = wrappedAlpha;
        itsMaterial.SetFloat("_Alpha", itsAlpha);

        if (theChangeData)
        {
            Color colorHSLA = itsColorHSLA;
            colorHSLA.a = itsAlpha;

            if (EventColorChanged != null)
            {
                EventColorChanged(colorHSLA);
            }
        }
    }

    public void LockAlpha(bool theLock)
    {
        itsLockAlpha = theLock;
    }

    /// <summary>
    /// Passes the delta to listeners unchanged; subclasses can reshape it before calling this.
    /// </summary>
    public virtual void ChangeBrushSize(float theDifference, bool theFireEvent)
    {
        if (EventBrushSizeChanged != null && theFireEvent) EventBrushSizeChanged(theDifference);
    }

    /// <summary>
    /// The marker area depends on the screen rect, so it is recomputed each time the rect is.
    /// </summary>
    protected override void CalculateScreenRect()
    {
        base.CalculateScreenRect();

        CalculateMarkerArea();
    }

    protected override void FlipHorizontal(bool theFlip)
    {
        base.FlipHorizontal(theFlip);
    }

    /// <summary>
    /// Halves the pointer position when not at full resolution and mirrors x in left-handed mode,
    /// so it matches the field's coordinates.
    /// </summary>
    protected Vector2 GetMousePosition(Vector2 thePosition)
    {
        Vector2 position = thePosition;
        if (!TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution, 0)) position /= 2;
        if (TTGlobals.GetSettingLeftHanded()) position.x = Screen.width - position.x;
        return position;
    }
}
