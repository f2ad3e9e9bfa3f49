/*
 * Base behaviour for skinned UI controls. StartInternal registers the control with the skin
 * manager, fetches a style for its control type, applies colours, starts child controls and may
 * then deactivate itself. Pointer handlers track hover and press, and a press can lock other
 * controls through the static LockAllOtherControlsOnPress, which is released once no pointers
 * remain. SetColor tints backgrounds and maps the colour back to a style state for child controls,
 * while SetContentColor tints icons and texts recursively. World and screen corner rects are
 * recomputed on resolution changes and flips, and the settings subscriptions taken in Awake are
 * removed in OnDestroy, which also raises EventDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiControl: TTGuiGestureHandler, IKGFGetText {

  /// <summary>
  /// Selects which style StartInternal requests from the skin manager.
  /// </summary>
  public TTGuiSkin.eControlType itsControlType = TTGuiSkin.eControlType.eButton;

  public Text itsLegendeText;
  public string itsLegende;
  public Font itsFont;

  /// <summary>
  /// Invoked with this control from OnDestroy.
  /// </summary>
  public Action<TTGuiControl> EventDestroy;

  /// <summary>
  /// UpdateFlipState mirrors the control only when the left-handed setting is on and this flag is
  /// set.
  /// </summary>
  public bool itsIgnoreFlip = false;
  /// <summary>
  /// Filled by CalculateWorldRect in GetWorldCorners order: bottom-left, top-left, top-right,
  /// bottom-right.
  /// </summary>
  protected Vector3 itsBottomLeftWorld;
  protected Vector3 itsTopLeftWorld;
  protected Vector3 itsTopRightWorld;
  protected Vector3 itsBottomRightWorld;
  protected Rect itsRectWorld;
  protected float itsDepthWorld;
  protected float itsWidthWorld;
  protected float itsHeightWorld;

  /// <summary>
  /// Screen-space projections of the world corners, computed through the GUI camera in
  /// CalculateScreenRect.
  /// </summary>
  protected Vector3 itsBottomLeftScreen;
  protected Vector3 itsTopLeftScreen;
  protected Vector3 itsTopRightScreen;
  protected Vector3 itsBottomRightScreen;
  protected float itsWidthScreen;
  protected float itsHeightScreen;

  public TTGuiSkin.TTGuiControlStyle itsControlStyle;

  /// <summary>
  /// When false, StartInternal deactivates the GameObject after styling it and starting its
  /// children.
  /// </summary>
  public bool itsIsActiveOnStart = true;
  private bool itsIsInteractable = true;

  public bool itsIgnoreSkin = false;

  /// <summary>
  /// When true, a press locks every other control except those that are exempted in either
  /// control's list.
  /// </summary>
  public bool itsLockOtherButtonsOnPress = true;
  public List<TTGuiControl> itsButtonToNotLock = new List<TTGuiControl>();

  [HideInInspector] protected bool itsIsPressed = false;
  [HideInInspector] public bool itsIsHovered = false;

  /// <summary>
  /// Shared by all instances: records controls that have been started from a parent, so each one is
  /// started that way only once.
  /// </summary>
  private static List<TTGuiControl> itsStartedControls = new List<TTGuiControl>();

  private bool itsIsStarted = false;

  protected Image itsImage;

  public Image[] itsBackgrounds;
  public Image[] itsImages;
  public Text[] itsTexts;
  public TTGuiControl[] itsChildControls;
  protected CanvasScaler itsCanvasScaler = null;

  /// <summary>
  /// Set to true whenever LockAllOtherControlsOnPress locks a control.
  /// </summary>
  public static bool itsSomeControlsAreLocked = false;


  /// <summary>
  /// Looks for a CanvasScaler in the parents first, then in the children; the settings
  /// subscriptions are removed again in OnDestroy.
  /// </summary>
  protected override void DORRATECAwake() {
    base.DORRATECAwake();
    itsCanvasScaler = GetComponentInParent<CanvasScaler>();
    if(itsCanvasScaler == null)
    {
      itsCanvasScaler = GetComponentInChildren<CanvasScaler>();
    }
    TTGlobals.EventSettingsChange += HandleEventSettingsChange;
    TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
  }

  public Transform GetTransform() {
    return transform;
  }
  public virtual List<string> GetTexts() {
    List<string> aTexts = new List<string>();
    aTexts.Add(itsLegende);
    return aTexts;
  }

  /// <summary>
  /// Locking gives each other control theControl as its lock owner, unless either control exempts
  /// the other or the control already has an owner, so the first presser keeps its lock. Unlocking
  /// with a control releases only the controls it owns. Unlocking with null releases every control.
  /// </summary>
  public static void LockAllOtherControlsOnPress(bool theLock, TTGuiControl theControl) {
    List<TTGuiControl> aControls = DORRATECAccessor.GetObjects<TTGuiControl>();

    foreach(TTGuiControl aControl in aControls) {
      if(aControl != theControl) {

        if(theLock) {

          if(theControl == null)
          {
            Debug.LogError("Cannot lock with null control!");
            continue;
          }

          if(theControl.GetControlsNotToLock().Contains(aControl)) {
            continue;
          }

          if(aControl.GetControlsNotToLock().Contains(theControl)) {
            continue;
          }

          if(aControl.GetLockControl() != null) {
            continue;
          }

          itsSomeControlsAreLocked = true;
          aControl.SetLocked(theControl);
        }

        else if(theControl != null) {
          if(aControl.GetLockControl() == theControl) {
            aControl.SetLocked(null);
          }
        }
        else {
          aControl.SetLocked(null);
        }

      }
    }
  }

  public List<TTGuiControl> GetControlsNotToLock() {
    return itsButtonToNotLock;
  }

  public void AddControlNotToLock(TTGuiControl theControl) {
    itsButtonToNotLock.Add(theControl);
  }

  public void RemoveButtonNotToLock(TTGuiButton theButton) {
    itsButtonToNotLock.Remove(theButton);
  }

  /// <summary>
  /// Refreshes the appearance so that overriding UpdateAppearance can show the lock state.
  /// </summary>
  public override void SetLocked(TTGuiControl theControl) {
    base.SetLocked(theControl);

    UpdateAppearance();
  }

  public Rect GetRectWorld() {
    // Takes the smaller x of the two bottom corners because FlipHorizontal sets localScale.x to
    // -1, which puts the bottom-left corner to the right of bottom-right; the width is already
    // absolute.
    Rect aRect = new Rect(Mathf.Min(itsBottomLeftWorld.x, itsBottomRightWorld.x), itsBottomLeftWorld.y, itsWidthWorld, itsHeightWorld);
    return aRect;
  }
  public float GetWidthWorld() {
    return itsWidthWorld;
  }
  public float GetHeightWorld() {
    return itsHeightWorld;
  }

  /// <summary>
  /// Without a RectTransform, all rects keep their previous values.
  /// </summary>
  public virtual void CalculateWorldRect() {

    if(itsRectTransform == null) {
      return;
    }

    Vector3[] aCorners = new Vector3[4];
    itsRectTransform.GetWorldCorners(aCorners);

    itsBottomLeftWorld = aCorners[0];
    itsTopLeftWorld = aCorners[1];
    itsTopRightWorld = aCorners[2];
    itsBottomRightWorld = aCorners[3];

    // Abs covers the flipped case; the height needs no Abs, because FlipHorizontal always keeps
    // the y scale at 1.
    itsWidthWorld = Mathf.Abs(itsBottomRightWorld.x - itsBottomLeftWorld.x);
    itsHeightWorld = itsTopLeftWorld.y - itsBottomLeftWorld.y;

    itsDepthWorld = itsBottomLeftWorld.z;

    // Screen corners derive from the world corners, so they must be computed after them.
    CalculateScreenRect();
  }

  protected virtual void CalculateScreenRect() {
    Camera aCamera = DORRATECAccessor.GetObject<TTCameraManager>().GetCameraGui();
    itsBottomLeftScreen = RectTransformUtility.WorldToScreenPoint(aCamera, itsBottomLeftWorld);
    itsTopLeftScreen = RectTransformUtility.WorldToScreenPoint(aCamera, itsTopLeftWorld);
    itsTopRightScreen = RectTransformUtility.WorldToScreenPoint(aCamera, itsTopRightWorld);
    itsBottomRightScreen = RectTransformUtility.WorldToScreenPoint(aCamera, itsBottomRightWorld);

    // The width comes from the top edge and the height from the right edge.
    itsWidthScreen = Mathf.Abs(itsTopRightScreen.x - itsTopLeftScreen.x);
    itsHeightScreen = itsTopRightScreen.y - itsBottomRightScreen.y;
  }

  public bool GetIsStarted() {
    return itsIsStarted;
  }

  /// <summary>
  /// The itsIsStarted guard makes repeat calls no-ops. When the skin manager returns no style,
  /// colours are left untouched. Children are searched including inactive ones, and they are
  /// started before this object may deactivate itself.
  /// </summary>
  public virtual void StartInternal() {

    if(!itsIsStarted) {
      itsIsStarted = true;

      TTGuiSkinManager aGuiSkinManager = DORRATECAccessor.GetObject<TTGuiSkinManager>();
      aGuiSkinManager.RegisterControl(this);

      itsControlStyle = aGuiSkinManager.GetControlStyle(itsControlType);

      itsImage = GetComponent<Image>();

      if(itsControlStyle != null) {
        UpdateAppearance();
      }

      TTGuiControl[] aChildControls = GetComponentsInChildren<TTGuiControl>(true);
      foreach(TTGuiControl aControl in aChildControls) {
        if(aControl != this && !itsStartedControls.Contains(aControl)) {
          aControl.StartInternal();
          itsStartedControls.Add(aControl);
        }
      }

      if(!itsIsActiveOnStart) {
        gameObject.SetActive(false);
      }

    }
  }

  /// <summary>
  /// OnPointerDown presses only interactable controls; the flag is then applied through
  /// UpdateAppearance.
  /// </summary>
  public virtual void SetInteractable(bool theInteractable) {
    itsIsInteractable = theInteractable;
    UpdateAppearance();
  }

  public bool GetInteractable() {
    return itsIsInteractable;
  }

  public void SetImageTexture(Sprite theSprite) {
    itsImage.sprite = theSprite;
  }

  /// <summary>
  /// Tints the own image and backgrounds unless the image is missing or the skin is ignored. For
  /// each child, the colour is compared with this style's button colours in the order normal,
  /// disabled, pressed, toggled, hover, and the first match calls the child's matching setter, so
  /// the child uses its own style's colour for that state. A colour that matches none of them
  /// leaves the children unchanged.
  /// </summary>
  public virtual void SetColor(Color theColor) {

    if(itsImage != null && !itsIgnoreSkin) {
      itsImage.color = theColor;
      foreach(Image aBackground in itsBackgrounds) {
        if(aBackground == null) {
          Debug.LogError("null: " + gameObject.name);
        }
        aBackground.color = theColor;
      }
    }

    foreach(TTGuiControl aControl in itsChildControls) {
      if(itsControlStyle != null) {

        if(theColor == itsControlStyle.itsColorButtonNormal) {
          if(aControl == null)
          {
            Debug.Log("null: " + gameObject.name);
          }
          aControl.SetColorNormal();

        } else if(theColor == itsControlStyle.itsColorButtonDisabled) {
          aControl.SetColorDisabled();

        } else if(theColor == itsControlStyle.itsColorButtonPressed) {
          aControl.SetColorPressed();

        } else if(theColor == itsControlStyle.itsColorButtonToggled) {
          aControl.SetColorToggled();

        } else if(theColor == itsControlStyle.itsColorButtonHover) {
          aControl.SetColorHover();

        }
      }
    }
  }

  /// <summary>
  /// Clears hover so that a re-enabled control does not show a stale hover colour.
  /// </summary>
  void OnDisable() {
    itsIsHovered = false;
    UpdateAppearance();
  }

  protected virtual void OnEnable() {
    itsIsHovered = false;
    UpdateAppearance();
  }

  public override void OnPointerEnter(PointerEventData theData) {

    base.OnPointerEnter(theData);

    itsIsHovered = true;
    UpdateAppearance();
  }

  public override void OnPointerExit(PointerEventData theData) {

    base.OnPointerExit(theData);

    itsIsHovered = false;
    UpdateAppearance();
  }

  public override void OnPointerDown(PointerEventData theData) {

    base.OnPointerDown(theData);

    // A control that is locked by another control neither presses nor locks anything, but it still
    // refreshes its appearance below.
    if(itsLockControl)
      return;

    if(GetInteractable()) {

      itsIsPressed = true;
      if(itsLockOtherButtonsOnPress) {
        LockAllOtherControlsOnPress(true, this);
      }

    }

    UpdateAppearance();
  }

  public override void OnPointerUp(PointerEventData theData) {

    base.OnPointerUp(theData);

    // Releases locks and the press only when the last pointer tracked by the base class has
    // lifted.
    if(itsPointerIDs.Count == 0) {
      LockAllOtherControlsOnPress(false, this);
      itsIsPressed = false;
    }

    // Hover is cleared on every release, even while other pointers remain down.
    itsIsHovered = false;
    UpdateAppearance();
  }

  public virtual void SetColorContentNormal() {
    if(itsControlStyle != null) {
      SetContentColor(itsControlStyle.itsColorIconNormal);
    }
  }

  public void SetColorContentDisabled() {
    if(itsControlStyle != null) {
      SetContentColor(itsControlStyle.itsColorIconDisabled);
    }
  }

  public virtual void SetColorContentPressed() {
    if(itsControlStyle != null) {
      SetContentColor(itsControlStyle.itsColorIconPressed);
    }
  }

  public void SetColorContentToggled() {
    if(itsControlStyle != null) {
      SetContentColor(itsControlStyle.itsColorIconToggled);
    }
  }

  public void SetColorContentHover() {
    if(itsControlStyle != null) {
      SetContentColor(itsControlStyle.itsColorIconHover);
    }
  }

  public void SetColorNormal() {
    if(itsControlStyle != null) {
      SetColor(itsControlStyle.itsColorButtonNormal);
    }
  }

  public void SetColorDisabled() {
    if(itsControlStyle != null) {
      SetColor(itsControlStyle.itsColorButtonDisabled);
    }
  }

  public void SetColorPressed() {
    if(itsControlStyle != null) {
      SetColor(itsControlStyle.itsColorButtonPressed);
    }
  }

  public void SetColorToggled() {
    if(itsControlStyle != null) {
      SetColor(itsControlStyle.itsColorButtonToggled);
    }
  }

  public void SetColorHover() {
    if(itsControlStyle != null) {
      SetColor(itsControlStyle.itsColorButtonHover);
    }
  }

  public Color GetColor() {
    if(itsImage != null) {
      return itsImage.color;
    }
    return Color.white;
  }

  public Color GetContentColor() {
    if(itsImages[0] != null) {
      return itsImages[0].color;
    }
    return Color.white;
  }

  /// <summary>
  /// Tints every icon image and text, then recurses into the child controls with the same colour.
  /// </summary>
  protected virtual void SetContentColor(Color theColor) {

    foreach(Image aImage in itsImages) {
      if(aImage == null) {
        Debug.Log("Image is null: " + gameObject.name);
      }
      aImage.color = theColor;
    }

    foreach(Text aText in itsTexts) {
      if(aText == null) {
        Debug.LogError("nulltext!" + gameObject.name);
      }
      aText.color = theColor;
    }

    foreach(TTGuiControl aControl in itsChildControls) {
      aControl.SetContentColor(theColor);
    }
  }

  /// <summary>
  /// Called with a new style, such as when the skin changes; the appearance is reapplied at once.
  /// </summary>
  public void UpdateStyle(TTGuiSkin.TTGuiControlStyle theStyle) {
    itsControlStyle = theStyle;
    UpdateAppearance();
  }

  /// <summary>
  /// The base appearance always uses the normal colours; subclasses override it to show press,
  /// hover or lock.
  /// </summary>
  protected virtual void UpdateAppearance() {
    if(itsControlStyle != null) {

      SetColor(itsControlStyle.itsColorButtonNormal);
      SetContentColor(itsControlStyle.itsColorIconNormal);

    }
  }

  protected virtual void HandleEventSettingsChange(object arg1, TTSetting arg2) {
  }

  /// <summary>
  /// A resolution change recomputes the rects, and a left-handed change re-evaluates mirroring.
  /// </summary>
  protected virtual void HandleEventSettingsChanged(object arg1, TTSetting arg2) {

    if(arg2 == TTSetting.UseFullDeviceResolution) {
      CalculateWorldRect();
    } else if(arg2 == TTSetting.LeftHanded) {
      UpdateFlipState();
    }
  }

  public void UpdateFlipState() {
    if(TTGlobals.GetSettingLeftHanded() && itsIgnoreFlip) {
      FlipHorizontal(true);
    } else {
      FlipHorizontal(false);
    }
  }

  private void OnDestroy() {
    TTGlobals.EventSettingsChange -= HandleEventSettingsChange;
    TTGlobals.EventSettingsChanged -= HandleEventSettingsChanged;
    if(EventDestroy != null) {
      EventDestroy(this);
    }
  }

  /// <summary>
  /// Mirrors the control with a negative x scale, then recomputes the rects because the corners
  /// swap sides.
  /// </summary>
  protected virtual void FlipHorizontal(bool theFlip) {
    if(theFlip) {
      transform.localScale = new Vector3(-1f, 1f, 1f);
    } else {
      transform.localScale = new Vector3(1f, 1f, 1f);
    }

    CalculateWorldRect();
  }
}
