/*
 * Shows a help panel for a GUI control while the user holds it in learning mode. Start hooks the
 * control's learning-mode pointer events. On press, the entry checks the learning-mode setting and
 * whether its eMode fits the current Pro status and the paint or animation GUI mode. It then fills
 * the panel with a translated title, description and image and makes the control blink. On
 * release, the panel is reset and the blink removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TTLearningModeEntry : DORRATECObject, IKGFGetText
{
    /// <summary>
    /// Basic and Pro test the Pro status, PM and AM test for the paint or animation GUI mode,
    /// combined values need both, and eAll always matches; for example, eProAM matches only with
    /// Pro on in animation mode.
    /// </summary>
    public enum eMode { eAll, eBasic, ePro, eBasicPM, eProPM, eBasicAM, eProAM, ePM, eAM };
    public eMode itsMode; // if in learning mode, only display this entry depending on this enum
    public TTGuiControl itsControl;
    public Sprite itsImage;
    public string itsTitle;
    [TextArea(4, 100)]
    public string itsDescription;
    public TTGuiLearningModePanel itsPanel;

    private TTData itsData;

    void Start()
    {
        if (itsControl != null)
        {
            itsControl.EventPointerDownLearningMode += HandleEventPointerDown;
            itsControl.EventPointerUpLearningMode += HandleEventPointerUp;
        }

        itsData = DORRATECAccessor.GetObject<TTData>();
    }

    public Transform GetTransform()
    {
        return transform;
    }

    /// <summary>
    /// Returns the title, then the description, in that order.
    /// </summary>
    public List<string> GetTexts()
    {
        List<string> aTexts = new List<string>();
        aTexts.Add(itsTitle);
        aTexts.Add(itsDescription);
        return aTexts;
    }

    private void HandleEventPointerDown()
    {
        bool aIsPro = TTGlobals.GetIsPro();
        bool aThisModeMatched = false;

        if (itsMode == eMode.eAll)
        {
            aThisModeMatched = true;
        }
        else if (itsMode == eMode.eBasic && aIsPro == false)
        {
            aThisModeMatched = true;
        }
        else if (itsMode == eMode.ePro && aIsPro == true)
        {
            aThisModeMatched = true;
        }
        else if (itsMode == eMode.eBasicPM && aIsPro == false && itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            aThisModeMatched = true;
        }
        else if (itsMode == eMode.eBasicAM && aIsPro == false && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            aThisModeMatched = true;
        }
        else if (itsMode == eMode.eProPM && aIsPro == true && itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            aThisModeMatched = true;
        }
        else if (itsMode == eMode.eProAM && aIsPro == true && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            aThisModeMatched = true;
        }
        else if (itsMode == eMode.ePM && itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            aThisModeMatched = true;
        }
        else if (itsMode == eMode.eAM && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            aThisModeMatched = true;
        }

        if (TTGlobals.GetSetting(TTSetting.LearningMode, 0) == true && aThisModeMatched == true)
        {
            Sprite aImage = null;

            // The button's icon is the default image and a set itsImage overrides it; a non-button
            // control with no itsImage passes null.
            TTGuiButton aButton = itsControl as TTGuiButton;

            if (aButton != null)
            {
                aImage = aButton.GetIconImage();
            }

            if (itsImage != null)
            {
                aImage = itsImage;
            }
            
            // The control's legend is the fallback title whenever itsTitle is empty.
            string aTitle = itsControl.itsLegende;

            if(itsTitle != string.Empty)
            {
                aTitle = itsTitle;
            }

            string aTitleTr = DORRATEC.GetText.GetTranslation(aTitle);
            string aDescriptionTr = DORRATEC.GetText.GetTranslation(itsDescription);

            if (itsDescription.StartsWith("1"))
            {
                Debug.Log("description: " + aDescriptionTr + "/" + itsDescription);
            }

            itsPanel.Init(aImage, aTitleTr, aDescriptionTr);

            DoBlink(true);
        }
    }

    private void HandleEventPointerUp()
    {
        // Resets only when the control reports exactly one pointer; with more, the panel stays
        // shown.
        if (itsControl.GetPointerCount() == 1)
        {
            itsPanel.ResetToDefaultValues();
            DoBlink(false);
        }
    }

    /// <summary>
    /// Fills the panel straight from this entry's own title, description and image, skipping the
    /// mode check and the control fallbacks used on press.
    /// </summary>
    public void ApplyValues()
    {
        string aTitleTr = DORRATEC.GetText.GetTranslation(itsTitle);
        string aDescriptionTr = DORRATEC.GetText.GetTranslation(itsDescription);

        itsPanel.Init(itsImage, aTitleTr, aDescriptionTr);
    }

    /// <summary>
    /// Static, so all entries share one blink: while any control blinks, other entries add none,
    /// and a release on any entry removes it.
    /// </summary>
    private static TTGuiBlink itsBlink = null;

    private void DoBlink(bool theBlink)
    {
        if(theBlink)
        {
            if (itsBlink == null)
            {
                itsBlink = itsControl.gameObject.AddComponent<TTGuiBlink>();
                itsBlink.itsColor1 = itsControl.GetColor();
                itsBlink.itsColor2 = new Color(0.0f, 0.7f, 1.0f, 0.4f);
                itsBlink.itsBlinkSpeed = 0.8f;
            }
        }
        else
        {
            if(itsBlink != null)
            {
                // itsIgnoreSkin is cleared only around SetColor and then restored, so the control
                // gets its pre-blink color back without its flag changing.
                bool aIgnoreBackup = itsControl.itsIgnoreSkin;

                itsControl.itsIgnoreSkin = false;
                itsControl.SetColor(itsBlink.itsColor1);
                itsControl.itsIgnoreSkin = aIgnoreBackup;

                Destroy(itsBlink);
                itsBlink = null;
            }
        }
    }
}
