/*
 * Button control built on TTGuiControl. Awake finds optional "Icon" and "Label" children, and
 * StartInternal applies the style, the toggle state and the interactable state, then creates an
 * optional legend text. Pointer-down raises EventPressed, pointer-up raises EventReleased, and
 * taps flip the toggle state. UpdateAppearance picks style colours in the priority disabled,
 * pressed, hover, toggled, normal. Settings changes show or hide the legend and re-translate it,
 * and OnDisable clears the pressed, toggled and hover state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class TTGuiButton : TTGuiControl
{
    /// <summary>
    /// Raised on pointer down only when the button is interactable, not locked, and has no scroll
    /// rect assigned.
    /// </summary>
    public Action<TTGuiButton, PointerEventData> EventPressed;
    public Action<TTGuiButton, PointerEventData> EventReleased;

    /// <summary>
    /// When this is false, tapping a toggled button leaves it toggled.
    /// </summary>
    public bool itsCanBeUntoggled = true;
    public bool itsIsToggle;
    public Sprite itsSpriteToggled;
    private Sprite itsSpriteDefault;
    public bool itsIsToggled;

    [HideInInspector]
    private Button itsButton;
    [HideInInspector]
    protected Image itsIconImage;
    [HideInInspector]
    private Vector3 itsIconPosition;
    [HideInInspector]
    private Vector3 itsIconPositionIncButtonLabel;
    [HideInInspector]
    protected Text itsLabel;
	[HideInInspector]
	private TTGuiScrollRect itsGuiScrollRect;

    // -------------------------------------------------------------------------

    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();

        itsButton = GetComponent<Button>();

		// The Icon child is optional, but SetIcon, the toggled sprite swap and the
		// label-visibility setting all use itsIconImage.
		Transform theChildIcon = transform.Find("Icon");
		if(theChildIcon != null)
		{
            itsIconImage = theChildIcon.GetComponent<Image>();
            itsSpriteDefault = itsIconImage.sprite;

            itsIconPosition = itsIconImage.transform.localPosition;
            itsIconPositionIncButtonLabel = itsIconPosition;
            // When legends are shown, the icon moves to this position, 15 units higher.
            itsIconPositionIncButtonLabel.y += 15f;
		}

        Transform theChildLabel = transform.Find("Label");
        if(theChildLabel != null)
        {
            itsLabel = theChildLabel.GetComponent<Text>();
        }
    }

    public override void StartInternal ()
    {
        base.StartInternal();

        // StartInternal sets the icon colour, then the toggle state, then the interactable state,
        // and only then creates the legend text.
        if(itsControlStyle != null)
        {
            SetIconColor(itsControlStyle.itsColorIconNormal);
        }
        if (itsIsToggle)
        {
            SetToggled(itsIsToggled);
        }
        SetInteractable(GetInteractable());

        CreateText();
    }

    // -------------------------------------------------------------------------

    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
		base.HandleEventSettingsChanged(arg1, arg2);

        if(arg2 == TTSetting.ShowButtonLabels)
        {
            // Only buttons whose legend text was created by CreateText react to this setting, and
            // they move the icon between the two positions saved in Awake.
            if(itsLegendeText != null)
            {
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
        }
        else if(arg2 == TTSetting.Language)
        {
            if(itsLegendeText != null)
            {
                // The legend key is translated again with the new language.
                if(itsLegende != string.Empty)
                {
                    itsLegendeText.text = DORRATEC.GetText.GetTranslation(itsLegende);
                }
            }
        }
    }

    private void CreateText()
    {
        // The legend is created only when the button has a non-empty legend and a font. itsTexts
        // is rebuilt as a new array that includes the new Text.
        if(itsLegende != string.Empty)
        {
            if(itsFont != null)
            {
                GameObject theGameObject = new GameObject("Text");
                theGameObject.transform.SetParent(transform);
                theGameObject.transform.localPosition = Vector3.zero;
                theGameObject.transform.localRotation = Quaternion.identity;
                theGameObject.transform.localScale = Vector3.one;
                itsLegendeText = theGameObject.AddComponent<Text>();
                // The legend spans the full width and is anchored at the bottom. Example: a button
                // 100 high gives a text height of 100 / 2 − 10 = 40.
                itsLegendeText.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, GetRectTransform().rect.width);
                itsLegendeText.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, GetRectTransform().rect.height/2f - 10);
                itsLegendeText.text = DORRATEC.GetText.GetTranslation(itsLegende); ;
                itsLegendeText.font = itsFont;
                itsLegendeText.fontSize = 18;
                itsLegendeText.alignment = TextAnchor.UpperCenter;
                itsLegendeText.raycastTarget = false;
                itsLegendeText.color = Color.white;

                List<Text> theNewTexts = new List<Text>(itsTexts);
                theNewTexts.Add(itsLegendeText);
                itsTexts = theNewTexts.ToArray();
            }
        }
    }
    
	public void SetScrollRect(TTGuiScrollRect theScrollRect)
	{
		itsGuiScrollRect = theScrollRect;
	}

    public override void SetInteractable(bool theInteractable)
    {
        // Fetches the Button again in case this runs before Awake. If none is found, it logs an
        // error and still calls base.
        if(itsButton == null)
        {
            itsButton = GetComponent<Button>();
        }
        if(itsButton == null)
        {
            Debug.LogError("No button component found on: " + gameObject.name);
        }
        else
        {
            itsButton.interactable = theInteractable;
        }

        // Also sets the apperance.
        base.SetInteractable(theInteractable);
    }

    // -------------------------------------------------------------------------

    public override void OnPointerDown (PointerEventData theData)
    {
        base.OnPointerDown(theData);
        
		if(itsLockControl == true) return;

		// Will the ScrollRect perform DoOnPointerDown() if required?
		if(itsGuiScrollRect != null) return; 

        DoOnPointerDown(true, theData);
    }

    protected void DoOnPointerDown(bool theSendEvent, PointerEventData theData)
    {
        if(GetInteractable() == true)
        {
            // If theSendEvent is false or the button is not interactable, nothing is raised.
            if(EventPressed != null && theSendEvent) EventPressed(this, theData);
        }
    }

    public override void OnPointerUp (PointerEventData theData)
    {
        base.OnPointerUp(theData);
        
        // Raised whether or not the button is interactable or locked.
        if (EventReleased != null)
        {
            EventReleased(this, theData);
        }
    }

    public override void OnTap (PointerEventData theData)
    {
        if(itsLockControl == true)
        {
            return;
        }

        if(itsButton.interactable == true)
        {
            if(itsIsToggle == true)
            {
                bool theToggled = GetToggled();
                // A toggled button that can be untoggled turns off, and an untoggled button turns
                // on. A toggled button that cannot be untoggled stays on, but base.OnTap still
                // runs.
                if(theToggled == true && itsCanBeUntoggled == true)
                {
                    SetToggled(false);
                }
                else if(theToggled == false)
                {
                    SetToggled(true);
                }

            }

            base.OnTap(theData);
        }
    }

    // -------------------------------------------------------------------------

    public virtual void SetToggled(bool theToggled)
    {
        // On a button that is not a toggle, this call is ignored.
        if(itsIsToggle == true)
        {
            itsIsToggled = theToggled;
            UpdateAppearance();
        }
    }
    public bool GetToggled()
    {
        return itsIsToggled;
    }

    // ------------------------------------------------------------------------

    protected override void UpdateAppearance()
	{
        // Without a style, nothing changes. The branches are checked in priority order, so a
        // pressed button shows its pressed colours even when it is toggled.
        if(itsControlStyle != null)
        {
            // Disabled.
            if(GetInteractable() == false || itsLockControl == true)
            {
                SetColor(itsControlStyle.itsColorButtonDisabled);
                SetIconColor(itsControlStyle.itsColorIconDisabled);
				SetContentColor(itsControlStyle.itsColorIconDisabled);
            }
            // Pressed.
            else if(itsIsPressed == true)
            {
                SetColor(itsControlStyle.itsColorButtonPressed);
                SetIconColor(itsControlStyle.itsColorIconPressed);
				SetContentColor(itsControlStyle.itsColorIconPressed);
            }
            // Hover.
            else if(itsIsHovered == true)
            {
                SetColor(itsControlStyle.itsColorButtonHover);
                SetIconColor(itsControlStyle.itsColorIconHover);
				SetContentColor(itsControlStyle.itsColorIconHover);
            }
            // Toggled.
            else if(itsIsToggle == true)
            {
                if(itsIsToggled == true)
                {
                    SetColor(itsControlStyle.itsColorButtonToggled);
                    SetIconColor(itsControlStyle.itsColorIconToggled);
					SetContentColor(itsControlStyle.itsColorIconToggled);
                    // Sprites are swapped only in the toggled branch, so the pressed and hover
                    // states keep whatever sprite was set last.
                    if(itsSpriteToggled != null)
                    {
                        if(itsIconImage == null)
                        {
                            Debug.LogError("itsIconImage == null: " + gameObject.name);
                        }
                        itsIconImage.sprite = itsSpriteToggled;
                    }
                }
                else
                {
                    SetColor(itsControlStyle.itsColorButtonNormal);
                    SetIconColor(itsControlStyle.itsColorIconNormal);
					SetContentColor(itsControlStyle.itsColorIconNormal);
                    if(itsSpriteDefault != null)
                    {
                        itsIconImage.sprite = itsSpriteDefault;
                    }
                }
            }
            // Normal.
            else
            {
                SetColor(itsControlStyle.itsColorButtonNormal);
                SetIconColor(itsControlStyle.itsColorIconNormal);
				SetContentColor(itsControlStyle.itsColorIconNormal);
            }
        }
	}

    protected void SetIconColor(Color theColor)
    {
        if(itsIconImage != null)
        {
            itsIconImage.color = theColor;
        }
        // The label uses the same colour as the icon.
        if(itsLabel != null)
        {
            itsLabel.color = theColor;
        }
	}

    public void SetIcon(Sprite theSprite)
    {
        itsIconImage.sprite = theSprite;
    }

    public void SetText(string theText)
    {
        itsLabel.text = theText;
    }
    
    public override void SetColor(Color theColor)
    {
        base.SetColor(theColor);

        // Set icon can be used in inherited classes.
    }
    
    // ----------------------------------------------------------------------------

    public Sprite GetIconImage()
    {
        if(itsIconImage != null)
        {
            return itsIconImage.sprite;
        }
        return null;
    }

    // ----------------------------------------------------------------------------

    void OnDisable()
    {
        // Reset values.
        itsIsPressed = false;
        // Disabling clears the toggled state too, so a toggle is off after being re-enabled.
        itsIsToggled = false;
        itsIsHovered = false;
        UpdateAppearance();
    }

    // ----------------------------------------------------------------------------
}
