/*
 * Shows queued messages one at a time in a bar that slides in from the top of the screen, each
 * with optional Yes/No buttons, a picture, a progress bar or a pin. UpdateMethod must be called
 * every frame: it advances the progress of every queued message and, when nothing is shown, passes
 * the queue head to ShowMessage. ShowMessage sets up the controls and starts an iTween slide-in.
 * An automatic message then chains OnComplete1 (hold), OnComplete2 (slide out) and OnComplete3.
 * Other messages wait for a button tap, a finished progress bar or HideMessage. OnComplete3 clears
 * the displaying flag and removes the head, so the next message can show.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class TTGuiMessageSystem : TTGuiControl 
{
    // delegates ----------------------------------------------------------------------------------
    public System.Action EventMessageStatusChanged;

    // member variables ---------------------------------------------------------------------------
    public RectTransform itsPanel;
    /// <summary>
    /// Looked up in StartInternal; used to open the buy menu from the Pro message's Yes button.
    /// </summary>
    private TTGuiMenuManager itsMenuManager;
    private TTGuiSpriteManager itsSpriteManager;
    public TTGuiButton itsButtonYes;
    public TTGuiButton itsButtonNo;
    public TTGuiControl itsLine1;
    public TTGuiControl itsLine2;
    public RectTransform itsProgressBar;
    public GameObject itsProgressBarContainer;
    /// <summary>
    /// Width of this control's own rect, read once at start. It is the full width of the progress
    /// bar.
    /// </summary>
    private float itsProgressControlWidth;

    public float itsDurationMessage = 1f;
    public float itsDurationStay = 2f;
    public iTween.EaseType itsEaseType = iTween.EaseType.easeInOutElastic;

    /// <summary>
    /// Index 0 is the message on screen (or about to be). It is removed only in OnComplete3, so it
    /// stays at the head for the whole slide-in, hold and slide-out.
    /// </summary>
    private List<TTGuiMessage> itsMessageQueue = new List<TTGuiMessage>();
    private TTData itsData;
    public UnityEngine.UI.RawImage itsPicture;

    /// <summary>
    /// Set in ShowMessage and cleared in OnComplete3. It stops UpdateMethod from starting the head
    /// message again on later frames.
    /// </summary>
    private bool itsIsDisplayingAMessage = false;
    /// <summary>
    /// The tween moves the control's top inset between these two values: 0 when hidden, 85 when
    /// shown.
    /// </summary>
    private float itsAnimationStartPosition = 0f;
    private float itsAnimationDistance = 85;

    // methods ------------------------------------------------------------------------------------
    public override void StartInternal()
    {
        base.StartInternal();

        // The tap handlers act on itsMessageQueue[0]. They rely on the buttons being active only
        // while a message with that callback is shown.
        itsButtonYes.EventTap += HandleEventButtonYesTap;
        itsButtonNo.EventTap += HandleEventButtonNoTap;

        itsProgressControlWidth = GetRectTransform().rect.width;

        itsSpriteManager = DORRATECAccessor.GetObject<TTGuiSpriteManager>();
        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventFullScreenStart += HandleEventFullscreenStart;
        itsData.EventFullScreenEnd += HandleEventFullscreenEnd;
        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
        itsData.EventSelectEnd += HandleEventSelectEnd;

        // The queue is empty here, so this only hides the picture and text, clears the displaying
        // flag and raises the status event.
        OnComplete3();
    }

    public bool GetIsShowingMessage()
    {
        return itsIsDisplayingAMessage;
    }

    private void HandleEventFullscreenStart(bool theBool)
    {
        // A top inset of -85 with height 85 puts the panel entirely above its parent, which hides
        // it while fullscreen is on.
        itsPanel.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, -85, 85f);
    }

    private void HandleEventFullscreenEnd()
    {
        RefreshVisibility();
    }

    private void HandleEventGuiModeChanged( bool theVacuumLayers )
    {
        RefreshVisibility();
    }

    private void HandleEventSelectEnd()
    {
        RefreshVisibility();
    }

    /// <summary>
    /// Slides the panel in (inset 0) or out (inset -85), then sizes its width to the space between
    /// a fixed left column and an optional right column.
    /// </summary>
    private void RefreshVisibility()
    {
        // In Pro mode the panel also needs ShowMeta. Otherwise it is visible whenever the GUI is
        // in animation mode with no active selection.
        if (TTGlobals.GetSetting(TTSetting.IsPro, 0)) {
            if (TTGlobals.GetSetting(TTSetting.ShowMeta, 0) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && itsData.GetSelectActive() == false ) {
                itsPanel.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, 85f);
            }
            else {
                itsPanel.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, -85, 85f);
            }
        }
        else {
            if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && itsData.GetSelectActive() == false ) {
                itsPanel.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, 85f);
            }
            else {
                itsPanel.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, -85, 85f);
            }
        }

        // Turns the reference height into a canvas width at the current aspect. For example, with
        // a reference height of 1080 on a 2400x1080 screen, the ratio is 2.222 and the width is
        // 2400.
        float aCurrentCanvasRatio = (float)Screen.width / (float)Screen.height;
        float aNewWidth = itsCanvasScaler.referenceResolution.y * aCurrentCanvasRatio;

        float aLeftSideWidth = 510;
        float aRightSideWidth = 0;

        if (TTGlobals.GetSetting(TTSetting.ShowDeck, 0) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation) {
            aRightSideWidth = 170;
        }

        // Continuing the example with the deck shown: 2400 - 510 - 170 = 1720 units, starting 510
        // from the left.
        float aCenterWidth = aNewWidth - aLeftSideWidth - aRightSideWidth ;
        itsPanel.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, aLeftSideWidth, aCenterWidth);
    }
    
    protected override void HandleEventSettingsChanged( object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);

        // Only a ShowMeta change refreshes the layout here; other settings wait for the next mode,
        // selection or fullscreen event.
        if (arg2 == TTSetting.ShowMeta) {
            RefreshVisibility();
        }
    }
    
    private void HandleEventButtonYesTap( object theObject, PointerEventData theData )
    {
        // Runs the head message's Yes callback and then slides it out. OnComplete3 removes it from
        // the queue afterwards.
        itsMessageQueue[0].itsEventYes();
        OnComplete2();
    }
    
    private void HandleEventButtonNoTap( object theObject, PointerEventData theData )
    {
        itsMessageQueue[0].itsEventNo();
        OnComplete2();
    }
    
    public static void AddMessageStatic( TTGuiMessage theMessage, bool theForceShowMessage = false )
    {
        var aMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
        aMessageSystem.AddMessage( theMessage, theForceShowMessage );
    }

    public void AddMessage( TTGuiMessage theMessage, bool theForceShowMessage = false )
    {
        // While fullscreen is on, messages are dropped rather than queued, unless the caller
        // forces them.
        if (itsData.GetFullScreen() && ( ! theForceShowMessage)) {
            return;
        }

        // Messages without their own picture get the default message sprite's texture.
        if (theMessage.itsTexture == null) {
            theMessage.itsTexture = itsSpriteManager.GetSpriteMessage().texture;
        }

        itsMessageQueue.Add(theMessage);
    }

    private void HandleEventProgressFinished( TTGuiMessage theMessage )
    {
        if (itsMessageQueue[0] == theMessage) {
            StartCoroutine( OnComplete2WithWait() );
        }
    }

    /// <summary>
    /// Only the Yes/No buttons, the progress bar and the pin keep a message on screen. A message
    /// with none of them dismisses itself after the slide-in.
    /// </summary>
    private void ShowMessage( TTGuiMessage theMessage )
    {
        if (theMessage.itsProgressBarProgressMax != 0f) {
            itsProgressBarContainer.SetActive( true );
        }
        else {
            itsProgressBarContainer.SetActive( false );
        }

        // Each button and its divider line start hidden and are shown only when the message has
        // that callback.
        itsButtonYes.gameObject.SetActive( false );
        itsLine2.gameObject.SetActive( false );
        if (theMessage.itsEventYes != null) {
            itsButtonYes.gameObject.SetActive( true );
            itsLine2.gameObject.SetActive(true);
        }

        itsButtonNo.gameObject.SetActive(false);
        itsLine1.gameObject.SetActive(false);
        if (theMessage.itsEventNo != null) {
            itsButtonNo.gameObject.SetActive(true);
            itsLine1.gameObject.SetActive(true);
            // With both buttons, No takes the rightmost 170 units, Yes sits 170 from the right and
            // its divider at 339. With Yes alone, Yes sits at the right edge and its divider at
            // 170.
            itsButtonYes.GetRectTransform().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Right, 170, 170f);
            itsLine2.GetRectTransform().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Right, 339, 2);
        }
        else {
            itsButtonYes.GetRectTransform().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Right, 0, 170f);
            itsLine2.GetRectTransform().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Right, 170, 2);
        }

        itsIsDisplayingAMessage = true;
        if (EventMessageStatusChanged != null) {
            EventMessageStatusChanged();
        }

        itsPicture.enabled = true;
        itsTexts[0].enabled = true;
        itsPicture.texture = theMessage.itsTexture;

        // A big texture fills the 85x85 picture area at full colour. Otherwise a grey 40x40 icon
        // is inset by 22.5 on the left and top.
        if (theMessage.itsShowBigTexture) {
            itsPicture.color = Color.white;
            itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, 0, 85);
            itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, 85);
        }
        else {
            itsPicture.color = Color.gray;
            itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, 22.5f, 40);
            itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 22.5f, 40);
        }


        itsTexts[0].text = theMessage.itsMessage;

        Hashtable aHashTable;

        // Only a message with no buttons, no progress bar and no pin gets an oncomplete, which
        // chains it into the automatic hold and hide. Others stop at the shown position until
        // dismissed.
        if (theMessage.itsEventYes == null && theMessage.itsEventNo == null && theMessage.itsProgressBarProgressMax == 0f && ! theMessage.itsPinMessage) {
            aHashTable = iTween.Hash(
                                "from", itsAnimationStartPosition,
                                "to", itsAnimationDistance, 
                                "time", itsDurationMessage, 
                                "onupdatetarget", gameObject,
                                "onupdate", "SetPositionY",
                                "oncompletetarget", gameObject,
                                "oncomplete", "OnComplete1",
                                "easeType", itsEaseType
                            );
        }
        else {
            aHashTable = iTween.Hash(
                                "from", itsAnimationStartPosition,
                                "to", itsAnimationDistance, 
                                "time", itsDurationMessage, 
                                "onupdatetarget", gameObject,
                                "onupdate", "SetPositionY",
                                "oncompletetarget", gameObject,
                                "easeType", itsEaseType
                            );
        }

        iTween.ValueTo(gameObject, aHashTable);
    }

    /// <summary>
    /// Called by iTween every frame of a slide. It moves the control's top inset and keeps its
    /// current height.
    /// </summary>
    private void SetPositionY(float theY)
    {
        GetRectTransform().SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, theY, GetRectTransform().rect.size.y);
    }
    
    /// <summary>
    /// Update target for the hold tween in OnComplete1. That tween is only a timer, so nothing
    /// moves.
    /// </summary>
    private void Wait(float theParameter)
    {
    }
    
    /// <summary>
    /// Holds the message for itsDurationStay seconds, then calls OnComplete2.
    /// </summary>
    private void OnComplete1()
    {
        Hashtable aHashTable;
        
        aHashTable = iTween.Hash(
                            "from", itsAnimationDistance, 
                            "to", itsAnimationStartPosition, 
                            "time", itsDurationStay,
                            "onupdatetarget", gameObject,
                            "onupdate", "Wait",
                            "oncompletetarget", gameObject,
                            "oncomplete", "OnComplete2",
                            "easeType", itsEaseType
                        );;
        
        iTween.ValueTo(gameObject, aHashTable);
    }
    
    /// <summary>
    /// Slides the message back to the start position, then calls OnComplete3. Used by the automatic
    /// chain and by button taps.
    /// </summary>
    private void OnComplete2()
    {
        Hashtable aHashTable;

        aHashTable = iTween.Hash(
                            "from", itsAnimationDistance,
                            "to", itsAnimationStartPosition, 
                            "time", itsDurationMessage, 
                            "onupdatetarget", gameObject,
                            "onupdate", "SetPositionY",
                            "oncompletetarget", gameObject,
                            "oncomplete", "OnComplete3",
                            "easeType", itsEaseType
                        );
        
        iTween.ValueTo(gameObject, aHashTable);
    }
    
    /// <summary>
    /// Same slide-out as OnComplete2, after a half-second pause. Used when a progress bar finishes
    /// or a pinned message is hidden.
    /// </summary>
    private IEnumerator OnComplete2WithWait()
    {
        yield return new WaitForSeconds( 0.5f );
        
        Hashtable aHashTable;
        
        aHashTable = iTween.Hash(
            "from", itsAnimationDistance,
            "to", itsAnimationStartPosition, 
            "time", itsDurationMessage, 
            "onupdatetarget", gameObject,
            "onupdate", "SetPositionY",
            "oncompletetarget", gameObject,
            "oncomplete", "OnComplete3",
            "easeType", itsEaseType
            );
        
        iTween.ValueTo(gameObject, aHashTable);
        yield return null;
    }
    
    /// <summary>
    /// Ends a message: hides the picture and text, raises the status event, runs the head's hide
    /// callback, then removes the head so UpdateMethod can show the next one.
    /// </summary>
    private void OnComplete3()
    {
        itsPicture.enabled = false;
        itsTexts[0].enabled = false;
        itsIsDisplayingAMessage = false;

        if (EventMessageStatusChanged != null) {
            EventMessageStatusChanged();
        }

        if (itsMessageQueue.Count != 0) {
            var aMessage = itsMessageQueue[0];
            if (aMessage.itsEventHideMessage != null) {
                aMessage.itsEventHideMessage( aMessage);
            }
            
            itsMessageQueue.RemoveAt(0);
        }
    }

    /// <summary>
    /// Acts only when the head message is pinned; other messages are dismissed by their own timer,
    /// buttons or progress.
    /// </summary>
    public void HideMessage()
    {
        TTGuiMessage theMessage = itsMessageQueue.Count > 0 ? itsMessageQueue[0] : null;
        if (theMessage != null) {
            if (theMessage.itsPinMessage) {
                StartCoroutine( OnComplete2WithWait() );
            }
        }
    }
    
    public void UpdateMethod()
    {
        // Progress is advanced for every queued message, including ones not yet shown.
        foreach ( var aMessage in itsMessageQueue ) {
            aMessage.LerpProgress();
        }

        if (itsMessageQueue.Count != 0) {
            var aMessage = itsMessageQueue[0];

            if (itsIsDisplayingAMessage == false) {
                ShowMessage( aMessage );
            }

            if (aMessage.itsProgressBarProgressMax != 0f) {
                // For example, with a control width of 600 and a lerped progress of 0.5, the bar
                // is 300 wide from the left edge.
                float aProgressBarWidth = itsProgressControlWidth * aMessage.GetLerpedNormalizedProgress();
                itsProgressBar.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, 0, aProgressBarWidth );

                if (aMessage.GetLerpedNormalizedProgress() > 0.99f) {
                    // Zeroing the max makes the check above false on later frames, so the
                    // slide-out coroutine starts only once.
                    aMessage.itsProgressBarProgressMax = 0;
                    StartCoroutine( OnComplete2WithWait() );
                }
            }
        }
    }

    /// <summary>
    /// The No callback does nothing, but setting it makes the No button appear next to Yes. The
    /// message goes through AddMessageStatic without forcing, so it is dropped in fullscreen.
    /// </summary>
    public void ShowTagtoolProMessage( string theMessage = "This is a <color=#ffffff>Tagtool Pro</color> feature. Wanna know more?")
    {
        TTGuiMessage aMessage = new TTGuiMessage();
        aMessage.itsMessage = theMessage;
        aMessage.itsEventYes += HandleEventYes;
        aMessage.itsEventNo += HandleEventNo;
        aMessage.itsTexture = itsSpriteManager.GetSpriteMessage().texture;
        AddMessageStatic( aMessage, false );
    }

    private void HandleEventYes()
    {
        itsMenuManager.OpenMenuBuy(true);
    }

    private void HandleEventNo()
    {
    }

}
