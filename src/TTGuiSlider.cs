/*
 * A UI slider that turns pointer drags and taps into a normalized value. It shows the value by
 * moving the anchors of a fill panel and, for horizontal sliders, an optional handle. GetValue
 * maps the value to an output range. Pointer down calls Reset, which records the screen origin and
 * the current normalized position. Drags add the pointer delta, scaled by sensitivity over the
 * screen-space width or height, to that stored position and apply the axis wrap style. Taps only
 * set a target that Update eases towards frame by frame. The screen rect is computed in
 * StartInternal and again when the full-resolution setting changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TTGuiSlider : TTGuiControl
{
	public enum eWrapStyle
	{
		eClamp,
		eRepeat,
		eInfinite
	}

	/// <summary>
	/// When false, taps leave the target unchanged, so only drags move the value.
	/// </summary>
	public bool itsUseTapAnimation = true;

	public RectTransform itsHandle;
	/// <summary>
	/// In centre mode the fill spans from 0.5 to the value on either side instead of from the start
	/// edge.
	/// </summary>
	public bool itsIsCenterSlider;
	/// <summary>
	/// Output range used by GetValue and SetValue; itsValue itself stays normalized.
	/// </summary>
	public float itsOutputValueMin;
	public float itsOutputValueMax = 1.0f;
	/// <summary>
	/// itsValue is the value currently shown; itsTargetValue is where Update eases it to.
	/// </summary>
	protected float itsValue;
	protected float itsTargetValue;

	public bool itsIsVertical;
	/// <summary>
	/// A drag across the full width or height changes the value by this amount; at 2, half the
	/// width covers the whole range.
	/// </summary>
	public float itsSensitivity = 1.0f;

	private Canvas itsCanvas;
	protected RectTransform itsRectTransformSlider;
	protected TTGuiControl itsRectTransformSliderControl;
	public TTGuiControl itsMask;
	public Image itsSlider;

	public System.Action EventValueChanged;
	public System.Action EventTouchStart;
	public System.Action EventTouchEnd;

	/// <summary>
	/// Normalized position per axis from the last drag, tap or SetValue. Reset takes it as the base
	/// for the next drag, so a value preset in the inspector is where the first drag starts.
	/// </summary>
	public float itsCurrentPositionX;
	public float itsCurrentPositionY;
	protected float itsCurrentPositionOldX;
	protected float itsCurrentPositionOldY;
	protected float itsStartPositionX;
	protected float itsStartPositionY;

	/// <summary>
	/// Screen points of the corners in GetWorldCorners order: itsLeft is bottom-left, itsTop
	/// top-left, itsRight top-right, itsBottom bottom-right.
	/// </summary>
	private Vector2 itsLeft;
	private Vector2 itsTop;
	private Vector2 itsRight;
	private Vector2 itsBottom;

	protected float itsWidth;
	protected float itsHeight;
	protected float itsValueOld;

	public Image itsIconImage;

	private Vector3 itsIconPosition;
	private Vector3 itsIconPositionIncButtonLabel;

	public GameObject itsLineTop;
	public GameObject itsLineBottom;

	public eWrapStyle itsWrapStyleX;
	public eWrapStyle itsWrapStyleY;

	/// <summary>
	/// Caches the icon's rest position and a copy 15 units higher, used while button labels are
	/// shown.
	/// </summary>
	protected override void DORRATECAwake()
	{
		base.DORRATECAwake();

		itsIconPosition = itsIconImage.transform.localPosition;
		itsIconPositionIncButtonLabel = itsIconPosition;
		itsIconPositionIncButtonLabel.y += 15;
	}

	/// <summary>
	/// The legend text is appended to itsTexts. The fill panel is the child named "Panel_Slider";
	/// without it, value changes still raise events but nothing is drawn. A nonzero preset position
	/// on the active axis is applied both as the value and as the target, so Update does not ease
	/// it back to zero. The final SetInteractable reapplies the colours for the current state.
	/// </summary>
	public override void StartInternal()
	{
		base.StartInternal();

		List<Text> texts = new List<Text>(itsTexts);

		texts.Add(itsLegendeText);

		itsTexts = texts.ToArray();

		itsCanvas = GetComponentInParent<Canvas>();

		Transform panelSlider = transform.Find("Panel_Slider");

		if(panelSlider != null)
		{
			itsRectTransformSlider = panelSlider.GetComponent<RectTransform>();
			itsRectTransformSliderControl = panelSlider.GetComponent<TTGuiControl>();
		}

		CalculateClientRect();

		Reset(new Vector2(itsCurrentPositionX, itsCurrentPositionY));

		if(itsIsVertical && itsCurrentPositionY != 0)
		{
			SetValueInternal(itsCurrentPositionY, true);
			SetTargetValue(itsCurrentPositionY);
		}
		else if(!itsIsVertical && itsCurrentPositionX != 0)
		{
			SetValueInternal(itsCurrentPositionX, true);
			SetTargetValue(itsCurrentPositionX);
		}

		SetInteractable(GetInteractable());
	}

	protected void AdaptLines(bool theEnableTopLine, bool theEnableBottomLine)
	{
		itsLineTop.SetActive(theEnableTopLine);
		itsLineBottom.SetActive(theEnableBottomLine);
	}

	public virtual void SetHideSliderImage(bool theHide)
	{
		itsSlider.enabled = !theHide;
	}

	/// <summary>
	/// Uses the canvas camera to convert to screen space, matching pointer positions. For example,
	/// corners at (100,50), (100,90), (300,90), (300,50) give a width of 200 and a height of 40.
	/// </summary>
	private void CalculateClientRect()
	{
		Vector3[] verts = new Vector3[4];

		itsRectTransform.GetWorldCorners(verts);

		itsLeft = RectTransformUtility.WorldToScreenPoint(itsCanvas.worldCamera, verts[0]);
		itsTop = RectTransformUtility.WorldToScreenPoint(itsCanvas.worldCamera, verts[1]);
		itsRight = RectTransformUtility.WorldToScreenPoint(itsCanvas.worldCamera, verts[2]);
		itsBottom = RectTransformUtility.WorldToScreenPoint(itsCanvas.worldCamera, verts[3]);

		itsWidth = Mathf.Abs(itsRight.x - itsLeft.x); 
		itsHeight = itsTop.y - itsBottom.y;
	}

	public void StopAnimating()
	{
		SetValueInternal(itsTargetValue, true);
	}

	/// <summary>
	/// Entering counts as touching: it resets the drag origin and raises EventTouchStart. Exiting
	/// raises EventTouchEnd.
	/// </summary>
	public override void OnPointerEnter(PointerEventData theData)
	{
		base.OnPointerEnter(theData);

		DoOnPointerDown(theData);
	}

	public override void OnPointerExit(PointerEventData theData)
	{
		base.OnPointerExit(theData);

		DoOnPointerUp(theData);
	}

	public override void OnPointerDown(PointerEventData theData)
	{
		// Ignored while any pointer id is already tracked, so a second finger cannot take over a
		// running drag.
		if(itsPointerIDs.Count != 0) return;

		base.OnPointerDown(theData);

		DoOnPointerDown(theData);
	}

	public override void OnPointerUp(PointerEventData theData)
	{
		if(!itsPointerIDs.Contains(theData.pointerId)) return;

		base.OnPointerUp(theData);

		DoOnPointerUp(theData);
	}

	/// <summary>
	/// Reset keeps the current normalized position as the base, so the drag moves the value
	/// relative to where it was rather than jumping to the pointer.
	/// </summary>
	public virtual void DoOnPointerDown(PointerEventData theData)
	{
		if(GetInteractable())
		{
			Vector2 mousePosition = GetMousePosition(theData.position);

			Reset(mousePosition);

			if(EventTouchStart != null)  EventTouchStart();
		}
	}

	/// <summary>
	/// Priority is disabled, then pressed, then hovered, then normal. The fill control and mask are
	/// switched to the same state. Nothing changes while no style is assigned.
	/// </summary>
	protected override void UpdateAppearance()
	{
		base.UpdateAppearance();

		if(itsControlStyle != null)
		{
			if(!GetInteractable())
			{
				SetColor(itsControlStyle.itsColorButtonDisabled);
				SetContentColor(itsControlStyle.itsColorIconDisabled);

				if(itsRectTransformSliderControl != null)
				{
					itsRectTransformSliderControl.SetColorDisabled();
				}

				if(itsMask != null)
				{
					itsMask.SetColorDisabled();
				}
			}
			else
			{
				if(itsIsPressed)
				{
					SetColor(itsControlStyle.itsColorButtonPressed);
					SetContentColor(itsControlStyle.itsColorIconPressed);

					if(itsRectTransformSliderControl != null)
					{
						itsRectTransformSliderControl.SetColorPressed();
					}

					if(itsMask != null)
					{
						itsMask.SetColorPressed();
					}
				}
				else if(itsIsHovered)
				{
					SetColor(itsControlStyle.itsColorButtonHover);
					SetContentColor(itsControlStyle.itsColorIconHover);

					if(itsRectTransformSliderControl != null)
					{
						itsRectTransformSliderControl.SetColorHover();
					}

					if(itsMask != null)
					{
						itsMask.SetColorHover();
					}
				}
				else
				{
					SetColor(itsControlStyle.itsColorButtonNormal);
					SetContentColor(itsControlStyle.itsColorIconNormal);

					if(itsRectTransformSliderControl != null)
					{
						itsRectTransformSliderControl.SetColorNormal();
					}

					if(itsMask != null)
					{
						itsMask.SetColorNormal();
					}
				}
			}
		}
	}

	/// <summary>
	/// Tap position is absolute within the rect. Targets below 0.15 snap to 0 and above 0.85 snap
	/// to 1, so a tap at 0.9 targets 1. In centre mode, targets within 0.075 of the middle snap to
	/// 0.5, so 0.46 becomes 0.5. Only the target changes here; Update animates the value.
	/// </summary>
	public override void OnTap(PointerEventData theData)
	{
		base.OnTap(theData);

		if(GetInteractable() && itsUseTapAnimation)
		{
			Vector2 mousePosition = GetMousePosition(theData.position);

			Vector2 normalizedValue = CalculateNormalizedValueClick(mousePosition);

			if(itsIsVertical)
			{
				itsTargetValue = normalizedValue.y;
			}
			else
			{
				itsTargetValue = normalizedValue.x;
			}

			if(itsTargetValue < 0.15f) itsTargetValue = 0;
			if(itsTargetValue > 0.85f) itsTargetValue = 1;

			if(itsIsCenterSlider)
			{
				if(itsTargetValue > 0.425f && itsTargetValue < 0.5f) itsTargetValue = 0.5f;
				if(itsTargetValue < 0.575f && itsTargetValue > 0.5f) itsTargetValue = 0.5f;
			}
		}
	}

	public virtual void DoOnPointerUp(PointerEventData theData)
	{
		if(GetInteractable())
		{
			if(EventTouchEnd != null)  EventTouchEnd();
		}
	}

	/// <summary>
	/// Returns the screen position unchanged.
	/// </summary>
	protected Vector2 GetMousePosition(Vector2 thePosition)
	{
		Vector2 mousePosition = thePosition;
		
		return mousePosition;
	}

	/// <summary>
	/// Moves 10% of the remaining gap per frame, so from 0 towards 1 the value runs 0.1, 0.19,
	/// 0.271 and so on. Each step raises EventValueChanged. Easing stops once the gap is within
	/// 0.001, so the exact target is reached only through StopAnimating or a direct set.
	/// </summary>
	private void Update()
	{
		float newValue = 0;
		float easeOutAmount = Mathf.Abs(itsValue - itsTargetValue);

		if(easeOutAmount > 0.001f)
		{
			newValue = Mathf.Lerp(itsValue, itsTargetValue, 0.1f);
			SetValueInternal(newValue, true);
		}
	}

	public override void OnDrag(PointerEventData theData)
	{
		if(!itsPointerIDs.Contains(theData.pointerId)) return;

		base.OnDrag(theData);

		DoOnDrag(theData);
	}

	/// <summary>
	/// Value and target are set together so Update has nothing to ease back after a drag.
	/// </summary>
	public virtual void DoOnDrag(PointerEventData theData)
	{
		if(GetInteractable())
		{
			Vector2 mousePosition = GetMousePosition(theData.position);

			Vector2 normalizedValue = CalculateNormalizedValueDrag(mousePosition, itsWrapStyleX, itsWrapStyleY);

			if(itsIsVertical)
			{
				SetValueInternal(normalizedValue.y, true);
				SetTargetValue(normalizedValue.y);
			}
			else
			{
				SetValueInternal(normalizedValue.x, true);
				SetTargetValue(normalizedValue.x);
			}
		}
	}

	private void SetCurrentPosition(Vector2 thePosition)
	{
		itsCurrentPositionX = thePosition.x;
		itsCurrentPositionY = thePosition.y;
	}

	protected void SetTargetValue(float theTargetValue)
	{
		itsTargetValue = theTargetValue;
	}

	public void SetIsCenterSlider(bool theIsCenterSlider)
	{
		itsIsCenterSlider = theIsCenterSlider;
	}

	/// <summary>
	/// Horizontal non-centre mode sets only anchorMax.x and leaves anchorMin.x as laid out. The
	/// handle is centred on the value. For example, with a width of 200, a handle width of 20 and a
	/// value of 0.25, the handle's left inset is 0.25·200 − 10 = 40. Vertical sliders move no
	/// handle but toggle the edge lines instead. The comparison is exact, so only values of exactly
	/// 1 or 0 (from clamping or tap snapping) show a line.
	/// </summary>
	protected virtual void SetValueInternal(float theValue, bool theSendEvent)
	{
		itsValue = theValue;

		itsValueOld = itsValue;

		if(itsRectTransformSlider != null)
		{
			if(!itsIsVertical)
			{
				if(itsIsCenterSlider)
				{
					if(theValue > 0.5f)
					{
						itsRectTransformSlider.anchorMin = new Vector2(0.5f, 			itsRectTransformSlider.anchorMin.y);
						itsRectTransformSlider.anchorMax = new Vector2(theValue,		itsRectTransformSlider.anchorMax.y);
					}
					else
					{
						itsRectTransformSlider.anchorMin = new Vector2(theValue, 		itsRectTransformSlider.anchorMin.y);
						itsRectTransformSlider.anchorMax = new Vector2(0.5f, 			itsRectTransformSlider.anchorMax.y);
					}

					if(itsHandle != null)
					{
						float handlePos = theValue * GetRectTransform().rect.width - itsHandle.rect.width / 2f;
						
						itsHandle.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, handlePos, itsHandle.rect.size.x);
					}
				}
				else
				{
					itsRectTransformSlider.anchorMax = new Vector2(theValue, itsRectTransformSlider.anchorMax.y);

					if(itsHandle != null)
					{
						float handlePos = theValue * GetRectTransform().rect.width - itsHandle.rect.width / 2f;
						
						itsHandle.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, handlePos, itsHandle.rect.size.x);
					}
				}
			}
			else
			{
				if(itsIsCenterSlider)
				{
					if(theValue > 0.5f)
					{
						itsRectTransformSlider.anchorMin = new Vector2(itsRectTransformSlider.anchorMin.x, 	0.5f);
						itsRectTransformSlider.anchorMax = new Vector2(itsRectTransformSlider.anchorMax.x, 	theValue);
					}
					else
					{
						itsRectTransformSlider.anchorMin = new Vector2(itsRectTransformSlider.anchorMin.x, 	theValue);
						itsRectTransformSlider.anchorMax = new Vector2(itsRectTransformSlider.anchorMax.x, 	0.5f);
					}
				}
				else
				{
					itsRectTransformSlider.anchorMin = new Vector2(itsRectTransformSlider.anchorMin.x, 0);
					itsRectTransformSlider.anchorMax = new Vector2(itsRectTransformSlider.anchorMax.x, theValue);
				}

				AdaptLines(theValue == 1, theValue == 0);
			}
		}

		// SetValue passes false, so values set from code do not raise EventValueChanged.
		if(EventValueChanged != null  &&  theSendEvent)
			EventValueChanged();
	}

	/// <summary>
	/// With infinite wrap on the active axis, the raw, unbounded normalized value is returned
	/// without mapping. Otherwise Lerp clamps it to the output range; with a min of −1, a max of 1
	/// and a value of 0.75, the result is 0.5.
	/// </summary>
	public float GetValue()
	{
		if(itsIsVertical)
		{
			if(itsWrapStyleY == eWrapStyle.eInfinite)
			{
				return itsValue;
			}
			else
			{
				return Mathf.Lerp(itsOutputValueMin, itsOutputValueMax, itsValue);
			}
		}
		else
		{
			if(itsWrapStyleX == eWrapStyle.eInfinite)
			{
				return itsValue;
			}
			else
			{
				return Mathf.Lerp(itsOutputValueMin, itsOutputValueMax, itsValue);
			}
		}
	}

	/// <summary>
	/// InverseLerp clamps to [0,1]; with a min of 0 and a max of 10, an input of 2.5 gives 0.25.
	/// The current position is updated too, so the next drag continues from the new value.
	/// </summary>
	public void SetValue(float theValue)
	{
		float normalizedValue = Mathf.InverseLerp(itsOutputValueMin, itsOutputValueMax, theValue);

		SetValueInternal(normalizedValue, false);
		SetTargetValue(normalizedValue);

		if(itsIsVertical)
		{
			SetCurrentPosition(new Vector2(0, normalizedValue));
		}
		else
		{
			SetCurrentPosition(new Vector2(normalizedValue, 0));
		}
	}

	public void SetOutputValueMin(float theOutputValueMin)
	{
		itsOutputValueMin = theOutputValueMin;
	}

	public void SetOutputValueMax(float theOutputValueMax)
	{
		itsOutputValueMax = theOutputValueMax;
	}

	/// <summary>
	/// The position comes from the rect edges rather than the drag origin and is not clamped. It is
	/// stored as the current position, so the next Reset uses the tapped spot as its base.
	/// </summary>
	protected virtual Vector2 CalculateNormalizedValueClick(Vector2 thePosition)
	{
		float left = itsLeft.x;
		float bottom = itsBottom.y;

		itsCurrentPositionX = (thePosition.x - left) / itsWidth;
		itsCurrentPositionY = (thePosition.y - bottom) / itsHeight;

		return new Vector2(itsCurrentPositionX, itsCurrentPositionY);
	}

	/// <summary>
	/// For example, with a width of 200, a sensitivity of 1, a start x of 100 and a base of 0.3, a
	/// pointer at 150 gives 50/200 + 0.3 = 0.55. Clamp keeps the result in [0,1], repeat wraps it,
	/// and infinite leaves it unbounded.
	/// </summary>
	protected virtual Vector2 CalculateNormalizedValueDrag(Vector2 thePosition, eWrapStyle theWrapStyleX, eWrapStyle theWrapStyleY)
	{
		float dragScale = itsSensitivity;

		itsCurrentPositionX = (thePosition.x - itsStartPositionX) / (itsWidth / dragScale);
		itsCurrentPositionX += itsCurrentPositionOldX;

		switch(theWrapStyleX)
		{
		case eWrapStyle.eClamp: itsCurrentPositionX = Mathf.Clamp(itsCurrentPositionX, 0, 1);break;
		case eWrapStyle.eRepeat: 
			// C# % keeps the sign, so −0.2 stays −0.2 here and is then shifted to 0.8.
			itsCurrentPositionX %= 1;
			if(itsCurrentPositionX < 0)
			{
				itsCurrentPositionX = 1 + itsCurrentPositionX;
			}
			else if(itsCurrentPositionX > 1)
			{
				itsCurrentPositionX = itsCurrentPositionX - 1;
			}
			break;
		case eWrapStyle.eInfinite: break;
		}

		itsCurrentPositionY = (thePosition.y - itsStartPositionY) / (itsHeight / dragScale);
		itsCurrentPositionY += itsCurrentPositionOldY;

		switch(theWrapStyleY)
		{
		case eWrapStyle.eClamp: itsCurrentPositionY = Mathf.Clamp(itsCurrentPositionY, 0, 1);break;
		case eWrapStyle.eRepeat:
			itsCurrentPositionY %= 1;
			if(itsCurrentPositionY < 0)
			{
				itsCurrentPositionY = 1 + itsCurrentPositionY;
			}break;
		case eWrapStyle.eInfinite: break;
		}

		return new Vector2(itsCurrentPositionX, itsCurrentPositionY);
	}

	/// <summary>
	/// Call on each new touch: the stored position becomes the base and the given screen point the
	/// origin for the following drags.
	/// </summary>
	public void Reset(Vector2 thePosition)
	{
		itsCurrentPositionOldX = itsCurrentPositionX;
		itsCurrentPositionOldY = itsCurrentPositionY;

		itsStartPositionX = thePosition.x;
		itsStartPositionY = thePosition.y;
	}

	/// <summary>
	/// Enabling restores the normal colours and the fill's normal state. Disabling applies the
	/// disabled colours. The base call comes last, after the colours are set.
	/// </summary>
	public override void SetInteractable(bool theInteractable)
	{
		if(theInteractable)
		{
			if(itsControlStyle != null)
			{
				if(itsImage != null)
				{
					if(itsImage.color != itsControlStyle.itsColorButtonPressed
					   || itsImage.color != itsControlStyle.itsColorButtonToggled)
					{
						SetColor(itsControlStyle.itsColorButtonNormal);	
						SetContentColor(itsControlStyle.itsColorIconNormal);
					}
				}

				if(itsRectTransformSliderControl != null)
				{
					itsRectTransformSliderControl.SetColorNormal();
				}
			}
		}
		else
		{
			if(itsControlStyle != null)
			{
				SetColor(itsControlStyle.itsColorButtonDisabled);
				SetContentColor(itsControlStyle.itsColorIconDisabled);
			}

			if(itsRectTransformSliderControl != null)
			{
				itsRectTransformSliderControl.SetColorDisabled();
			}
		}

		base.SetInteractable(theInteractable);
	}

	/// <summary>
	/// Screen-space corners go stale when the device resolution setting changes, so they are
	/// recomputed.
	/// </summary>
	protected override void HandleEventSettingsChange(object arg1, TTSetting arg2)
	{
		base.HandleEventSettingsChange(arg1, arg2);

		if(arg2 == TTSetting.UseFullDeviceResolution)
		{
			CalculateClientRect();
		}
	}

	protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
	{
		base.HandleEventSettingsChanged(arg1, arg2);

		if(arg2 == TTSetting.UseFullDeviceResolution)
		{
			CalculateClientRect();
		}
		else if(arg2 == TTSetting.ShowButtonLabels && itsLegendeText != null)
		{
			itsLegendeText.font = itsFont;
			itsLegendeText.fontSize = 18;
			itsLegendeText.text = DORRATEC.GetText.GetTranslation(itsLegende);
			itsLegendeText.raycastTarget = false;
			itsLegendeText.color = Color.white;

			if(TTGlobals.GetSetting(TTSetting.ShowButtonLabels))
			{
				itsLegendeText.gameObject.SetActive(true);
				itsIconImage.transform.localPosition = itsIconPositionIncButtonLabel;
			}
			else
			{
				itsLegendeText.gameObject.SetActive(false);
				itsIconImage.transform.localPosition = itsIconPosition;
			}
		}
		else if(arg2 == TTSetting.Language && itsLegendeText != null && itsLegende != string.Empty)
		{
			itsLegendeText.text = DORRATEC.GetText.GetTranslation(itsLegende);
		}
	}
}
