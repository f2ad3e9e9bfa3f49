/*
 * Shows a brush preview and turns pointer drags into brush-size change events. StartInternal
 * subscribes to TTData so the brush colour is mirrored into a shader material and two picker
 * images. A one-pointer vertical drag or a two-pointer pinch gives a difference that is scaled by
 * screen width, shaped by a curve and the sensitivity, and raised through EventBrushSizeChanged.
 * OnRenderObject draws a ring around the colour panel, using the radius last computed by
 * UpdateMethod. All pointer handling past the base call is skipped when TTGlobals.GetIsPro() is
 * true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class TTGuiBrushometer : TTGuiButtonLongEvent
{
    /// <summary>
    /// Receives a signed size change. This class does not resize anything itself; ChangeBrushSize
    /// only raises this event.
    /// </summary>
    public Action<float> EventBrushSizeChanged;

    public GameObject itsPickingImageBorder;
    public Image itsPickingImageAlpha;
    public Image itsPickingImageSolid;
    public Transform itsPanelColor;
    public Material itsMaterialColor;

    private Vector3 itsMinScale;
    
    /// <summary>
    /// Unit-circle points are generated once. itsPointsCircleScaled is reused on every render to
    /// hold the ring's world positions.
    /// </summary>
    private Vector2[] itsPointsCircle;
    private Vector3[] itsPointsCircleScaled;
    private const int itsPointsCircleNumber = 32;

    private float itsRadiusCurrent;
    private float itsRadiusStart = 12.5f; 

    private Color itsColorBrushHSLA;
    private Color itsColorBrushRGBA;
    private Color itsColorBackgroundHSLA;

    public Camera itsUICamera;

    private TTData itsData;

    private Dictionary<int, TTPointer> itsDownPointers = new Dictionary<int, TTPointer>();
    private float itsDistanceCurrent;
    private float itsDistanceOld;

    private bool itsRenderGLRing = true;

    public float itsSensitivityBrush = 1f;
    public AnimationCurve itsCurveBrush;

    /// <summary>
    /// Two-slot arrays, one slot per pointer. Only slot 0 is reset in this class.
    /// </summary>
    protected float[] itsCurrentPositionX;
    protected float[] itsCurrentPositionY;
    private float[] itsCurrentPositionOldX;
    private float[] itsCurrentPositionOldY;
    private float[] itsStartPositionX;
    private float[] itsStartPositionY;

    // ----------------------------------------------------------------------------

    public override void StartInternal ()
    {
        base.StartInternal();
        
        // OnRenderObject returns early while itsPointsCircle is null, so no ring is drawn before
        // StartInternal has run.
        itsPointsCircle = DORRATECUtility.GenerateCircle2D(Vector2.zero, 1f, itsPointsCircleNumber);
        itsPointsCircleScaled = new Vector3[itsPointsCircle.Length];

        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventColorPickingStart += HandleEventColorPickingStart;
        itsData.EventColorPickingEnd += HandleEventColorPickingEnd;
        itsData.EventBrushColorChanged += HandleEventBrushColorChanged;
        // This minimum scale is the 0 end of SetSize's lerp.
        itsMinScale = Vector3.one * itsData.GetBrushSizeMin();

        itsCurrentPositionX = new float[2];
        itsCurrentPositionY = new float[2];
        itsCurrentPositionOldX = new float[2];
        itsCurrentPositionOldY = new float[2];
        itsStartPositionX = new float[2];
        itsStartPositionY = new float[2];
    }

    void HandleEventBrushColorChanged ()
    {
        Color theColorHSLA = itsData.GetBrushColorHSLA(true);

        // The alpha is set after the colour, because SetColorBrushHSLA overwrites the whole stored
        // HSLA value, alpha included.
        SetColorBrushHSLA(theColorHSLA);
        SetAlpha(theColorHSLA.a);

        // The alpha image shows the brush colour with its own alpha, and the solid image shows the
        // same colour with alpha forced to 1.
        itsPickingImageAlpha.color = DORRATECUtility.HSL_to_RGB(theColorHSLA);
        theColorHSLA.a = 1;
        itsPickingImageSolid.color = DORRATECUtility.HSL_to_RGB(theColorHSLA);        
    }

    void HandleEventColorPickingStart ()
    {
        itsPickingImageBorder.gameObject.SetActive(true);
    }
    
    void HandleEventColorPickingEnd ()
    {
        itsPickingImageBorder.gameObject.SetActive(false);
    }

    // ----------------------------------------------------------------------------

    protected override void UpdateAppearance()
	{
        base.UpdateAppearance();
	}
	
    // ------------------------------------------------------------------------

    public void SetSize(float theValue)
    {
        // Example: with a minimum scale of 0.2, a value of 0.5 gives a scale of 0.6. Vector3.Lerp
        // clamps values outside 0–1.
        itsPanelColor.localScale = Vector3.Lerp(itsMinScale, Vector3.one, theValue);
    }

    public void SetAlpha(float theValue)
    {
        itsColorBrushHSLA.a = theValue;
        itsMaterialColor.SetFloat("_Alpha", itsColorBrushHSLA.a);
    }

    public void SetColorBrushHSLA(Color theColor)
    {
        itsColorBrushHSLA = theColor;
        // H, S and L are stored in the Color's r, g and b channels. The cached RGB copy is what
        // OnRenderObject uses for the ring colour.
        itsMaterialColor.SetFloat("_Hue", itsColorBrushHSLA.r);
        itsMaterialColor.SetFloat("_Sat", itsColorBrushHSLA.g);
        itsMaterialColor.SetFloat("_Lum", itsColorBrushHSLA.b);
        
        itsColorBrushRGBA = DORRATECUtility.HSL_to_RGB(itsColorBrushHSLA);
    }

    public void SetColorBackgroundHSLA(Color theColor)
    {
        itsColorBackgroundHSLA.r = theColor.r;
        itsColorBackgroundHSLA.g = theColor.g;
        itsColorBackgroundHSLA.b = theColor.b;
        // Only the HSL channels are copied; the alpha is always stored as 1.
        itsColorBackgroundHSLA.a = 1.0f;
    }

    // ------------------------------------------------------------------------

    private void UpdateUVs(Mesh theMesh, ref Color theColorHSLA, ref Color theColorRGB, ref Vector2[] theUV1, ref Vector2[] theUV2)
    {
        // Writes the colour into two UV sets on every vertex: hue / 8 wrapped to 0–1 with
        // saturation into uv2, and alpha with lightness into uv3. Example: hue 1.5 becomes 0.1875
        // in the UVs. The ref hue is wrapped separately, to 0.5 here, before the RGB value is
        // produced. Unity requires both arrays to match the mesh's vertex count.
        Color theColor = theColorHSLA;
        theColor.r = (theColor.r / 8f) % 1;
        Vector2 theUVColor1 = new Vector2(theColor.r, theColor.g);
        Vector2 theUVColor2 = new Vector2(theColor.a, theColor.b);
        
        // RGB
        theColorHSLA.r = theColorHSLA.r % 1;
        theColorRGB = DORRATECUtility.HSL_to_RGB(theColorHSLA);

        // UV
        for(int i = 0; i < theUV1.Length; i++)
        {
            theUV1[i] = theUVColor1;
            theUV2[i] = theUVColor2;
        }
        theMesh.uv2 = theUV1;
        theMesh.uv3 = theUV2;
    }

    void OnRenderObject()
    {
        if(itsPointsCircle == null) return;

        // The ring is drawn only during the UI camera's render pass, not for any other camera.
        if(Camera.current == itsUICamera)
        {
            Vector3 thePositionCircleCenter = itsPanelColor.position;
            // The ring is placed 0.5 lower on z than the panel.
            thePositionCircleCenter.z = itsPanelColor.position.z - 0.5f;

            for(int i = 0; i < itsPointsCircle.Length; i++)
            {
                itsPointsCircleScaled[i] = thePositionCircleCenter + itsRadiusCurrent * (Vector3)itsPointsCircle[i];
            }

            Color theColor = itsColorBrushRGBA;
            theColor.a = 1;
            // If all three RGB channels are below 0.15, the ring is drawn white instead of the
            // near-black brush colour.
            if(itsColorBrushRGBA.r < 0.15f && itsColorBrushRGBA.g < 0.15f && itsColorBrushRGBA.b < 0.15f)
            {
                theColor = Color.white;
            }

            if(itsRenderGLRing)
            {
                DORRATECUtility.DrawGLLine(itsPointsCircleScaled, theColor);
            }
        }
    }

    // ----------------------------------------------------------------------------

    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);

        // The base handler still runs before the Pro check and the lock check.
        if(TTGlobals.GetIsPro()) return;

        if(itsLockControl == true) return;

        Vector2 thePosition = GetMousePosition(theData.position);
        // A pointer id that is already tracked is not added again and keeps its stored positions.
        if(itsDownPointers.ContainsKey(theData.pointerId) == false)
        {
            TTPointer theNewPointerData = new TTPointer();
            theNewPointerData.itsPositionCurrent = thePosition;
            theNewPointerData.itsPositionOld = theNewPointerData.itsPositionCurrent;

            itsDownPointers.Add(theData.pointerId, theNewPointerData);
        }

        // With one pointer, slot 0 is reset to its position. With two, it is reset to their
        // midpoint and the starting distance is recorded, so the first pinch drag is measured from
        // here.
        if(itsDownPointers.Count == 1)
        {
            Vector2 thePositionSum = thePosition;

            // Reset everything with new values to remove jumps.
            Reset(0, thePositionSum);
        }
        // 2 simultaneous Pointers.
        else if(itsDownPointers.Count == 2)
        {
            List<TTPointer> theTemp = DORRATECUtility.ToDynList(itsDownPointers.Values);
            Vector2 thePositionSum = (theTemp[0].itsPositionCurrent + theTemp[1].itsPositionCurrent) / 2f;
            
            Reset(0, thePositionSum);

            itsDistanceOld = Vector2.Distance(theTemp[0].itsPositionCurrent, theTemp[1].itsPositionCurrent);
        }
    }

    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);

        if(TTGlobals.GetIsPro()) return;

        // Lifting a pointer that is not tracked changes nothing. When exactly one pointer remains,
        // it becomes the new reset point.
        if(itsDownPointers.ContainsKey(theData.pointerId))
        {
            itsDownPointers.Remove(theData.pointerId);
        }

        if(itsDownPointers.Count == 1)
        {
            // We just took our second finger off, so we should remove the jump effect.

            List<TTPointer> theTemp = DORRATECUtility.ToDynList(itsDownPointers.Values);
            
            Reset(0, theTemp[0].itsPositionCurrent);
        }
    }

    public override void OnDrag (PointerEventData theData)
    {
        base.OnDrag(theData);

        if(TTGlobals.GetIsPro()) return;

        Vector2 thePosition = GetMousePosition(theData.position);

        float theDifference = 0;

        // Save information.
        if(itsDownPointers.ContainsKey(theData.pointerId))
        {
            itsDownPointers[theData.pointerId].SetPosition(thePosition);
        }

        // Calculate differences.
        if(itsDownPointers.Count == 1)
        {
            // With one pointer, the id comes from itsPointerIDs, which is not declared in this
            // class. The difference is the vertical movement between the pointer's current and old
            // positions.
            int theID0 = itsPointerIDs[0];
            Vector2 theCurrentPosition0 = itsDownPointers[theID0].itsPositionCurrent;
            Vector2 theOldPosition0 = itsDownPointers[theID0].itsPositionOld;
            theDifference = theCurrentPosition0.y - theOldPosition0.y;
        }
        else if(itsDownPointers.Count == 2 || (Input.GetMouseButtonDown(0) && Input.GetMouseButtonDown(1)))
        {
            List<TTPointer> theTemp = DORRATECUtility.ToDynList(itsDownPointers.Values);

            Vector2 theCurrentPosition0 = theTemp[0].itsPositionCurrent;
            Vector2 theCurrentPosition1 = theTemp[1].itsPositionCurrent;

            itsDistanceCurrent = Vector2.Distance(theCurrentPosition0, theCurrentPosition1);
            theDifference = itsDistanceCurrent - itsDistanceOld;
        }

        if(itsDownPointers.Count == 1 || itsDownPointers.Count == 2)
        {
            // The difference is normalised by the screen width, halved when full device resolution
            // is off, which matches the halving in GetMousePosition. Example: width 1000 gives
            // 500, so a 25-unit change becomes 0.05. The curve is evaluated at 0.05, multiplied by
            // the sensitivity, and the sign is then restored.
            float theHundredPercent = itsWidthScreen;
            if(TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution) == false)
            {
                theHundredPercent = itsWidthScreen / 2f;
            }

            theDifference = theDifference / theHundredPercent;
            
            float theValue = itsCurveBrush.Evaluate(Mathf.Abs(theDifference));
            theValue *= itsSensitivityBrush;

            if(theDifference < 0)
            {
                theValue *= -1;
            }

            ChangeBrushSize(theValue, true);
            
            // This also runs for a single pointer, in which case itsDistanceCurrent keeps its
            // value from the last pinch.
            itsDistanceOld = itsDistanceCurrent;
        }
    }

    //-------------------------------------------------------------------------

    public virtual void Reset(int theIndex, Vector2 thePosition)
    {
        // Copies the current position into the old slot and stores the new start. The current
        // arrays are not written anywhere in this class.
        itsCurrentPositionOldX[theIndex] = itsCurrentPositionX[theIndex];
        itsCurrentPositionOldY[theIndex] = itsCurrentPositionY[theIndex];
        itsStartPositionX[theIndex] = thePosition.x;
        itsStartPositionY[theIndex] = thePosition.y;
    }

    public virtual void ChangeBrushSize(float theDifference, bool theFireEvent)
    {
        if(EventBrushSizeChanged != null && theFireEvent) EventBrushSizeChanged(theDifference);
    }

    /// <summary>
    /// Compares directions by dot product. A zero vector on either side gives false, a positive dot
    /// gives true, a negative dot gives false, and perpendicular vectors give null.
    /// </summary>
    public bool? CheckForSameDirection(Vector2 aDirection1, Vector2 aDirection2)
    {
        if (aDirection1 == Vector2.zero || aDirection2 == Vector2.zero)
        {
            return false;
        }

        if (aDirection1 == Vector2.zero && aDirection2 == Vector2.zero)
        {
            return null; // undefined
        }

        var dot = Vector2.Dot(aDirection1, aDirection2);

        if (dot > 0)
        {
            return true;
        }

        if (dot < 0)
        {
            return false;
        }

        return null; // undefined

    }    

    //---------------------------------------------------------------------

    public void UpdateMethod()
    {
        // Example: a start radius of 12.5 at scale 0.6 gives 12.5 × 0.6 × 0.95 = 7.125. The ring
        // keeps the last computed radius until this is called again.
        itsRadiusCurrent = itsRadiusStart * itsPanelColor.localScale.x * 0.95f;
    }

    public void RenderGLRing(bool theRender)
    {
        itsRenderGLRing = theRender;
    }

    //---------------------------------------------------------------------

    protected Vector2 GetMousePosition(Vector2 thePosition)
    {
        // Halves the position when full resolution is off, then mirrors x for left-handed mode
        // using the unhalved Screen.width. Example: Screen.width 1080 and x 300 give 150, which is
        // then mirrored to 930.
        Vector2 theMousePosition = thePosition;
        if(TTGlobals.GetSetting(TTSetting.UseFullDeviceResolution) == false)
        {
            theMousePosition /= 2f;
        }

		if(TTGlobals.GetSettingLeftHanded())
		{
			theMousePosition.x = Screen.width - theMousePosition.x;
		}

        return theMousePosition;
    }
}
