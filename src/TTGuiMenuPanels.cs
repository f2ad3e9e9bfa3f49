/*
 * Drives three tab buttons that switch the meta, deck and animations panels on and off through
 * TTGlobals settings, and keeps their toggle state and sprites in step. In paint mode, a tap
 * switches the GUI to animation mode, turns that panel's setting on and closes the menus. In any
 * other mode, a tap flips the setting. Every tap and every enable ends in RefreshVisibility, which
 * reads the mode and the three settings to pick toggles and sprites. When the pro setting changes
 * and GetIsPro is false, all three settings are switched back on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiMenuPanels: TTGuiControl
{
    /// <summary>
    /// This active sprite is used by all three tabs when no neighbouring tab changes their shape.
    /// </summary>
    public Sprite itsSpriteLascheActive;

    public Sprite itsSpriteLascheLeft;
    public Sprite itsSpriteLascheLeftActive;
    public Sprite itsSpriteLascheTop;
    public Sprite itsSpriteLascheTopActive;
    public Sprite itsSpriteLascheBottom;
    public Sprite itsSpriteLascheBottomActive;

	public TTGuiButton itsButtonMeta;
	public TTGuiButton itsButtonDeck;
	public TTGuiButton itsButtonAnimations;

	private TTGuiMenuManager itsMenuManager;
	private TTData itsData;
	
	public override void StartInternal ()
	{
		base.StartInternal();
		
		itsButtonMeta.EventReleased += HandleButtonMetaReleased;
		itsButtonDeck.EventReleased += HandleButtonDeckReleased;
		itsButtonAnimations.EventReleased += HandleButtonAnimationsReleased;

		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsData = DORRATECAccessor.GetObject<TTData>();

        itsData.EventGuiModeChanged += HandleEventGuiModeChanged;
	}

    void HandleEventGuiModeChanged (bool theVacuumLayers)
    {
    }

    /// <summary>
    /// Both branches end in RefreshVisibility, so the sprites match the setting that was just
    /// written.
    /// </summary>
    public void HandleButtonMetaReleased(TTGuiButton theButton, PointerEventData theData)
	{
        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
            TTGlobals.SetSetting(TTSetting.ShowMeta, true);
            this.itsMenuManager.CloseAll();
        }
        else
        {
            bool tToggle = TTGlobals.GetSetting(TTSetting.ShowMeta);
            TTGlobals.SetSetting(TTSetting.ShowMeta,!tToggle);
        }

        RefreshVisibility();
	}

    protected override void HandleEventSettingsChanged (object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged (arg1,arg2);

        // Only a change of IsPro is handled here; the three panel settings are forced on only
        // while GetIsPro returns false.
        if (arg2 == TTSetting.IsPro)
        {
            if (!TTGlobals.GetIsPro())
            {
                TTGlobals.SetSetting(TTSetting.ShowDeck, true);
                TTGlobals.SetSetting(TTSetting.ShowAnimations, true);
                TTGlobals.SetSetting (TTSetting.ShowMeta, true);
            }
        }
    }

	public void HandleButtonDeckReleased(TTGuiButton theButton, PointerEventData theData)
	{
        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
            TTGlobals.SetSetting(TTSetting.ShowDeck, true);
            this.itsMenuManager.CloseAll();
        }
        else
        {
            // Outside paint mode the setting is flipped, so two taps in a row restore it.
            bool tToggle = TTGlobals.GetSetting(TTSetting.ShowDeck);
            TTGlobals.SetSetting(TTSetting.ShowDeck,!tToggle);
        }
        
        RefreshVisibility();
	}
	
	public void HandleButtonAnimationsReleased(TTGuiButton theButton, PointerEventData theData)
	{
        if (itsData.GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            itsData.SetGuiMode(TTData.eGuiMode.eAnimation, true);
            TTGlobals.SetSetting(TTSetting.ShowAnimations, true);
            this.itsMenuManager.CloseAll();
        }
        else
        {
            bool tToggle = TTGlobals.GetSetting(TTSetting.ShowAnimations);
            TTGlobals.SetSetting(TTSetting.ShowAnimations,!tToggle);
        }

        RefreshVisibility();
	}

    /// <summary>
    /// RefreshVisibility returns early until StartInternal has set itsData.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        
        RefreshVisibility();
    }
    
    /// <summary>
    /// Applies a toggle state and a sprite to each tab from the current settings, adjusting the
    /// meta and animations sprites when the deck is shown.
    /// </summary>
    private void RefreshVisibility()
    {
        if (itsData == null) return;

        bool tPaintMode = itsData.GetGuiMode() == TTData.eGuiMode.ePaint;

        // Deck and animations count as hidden in paint mode whatever their settings are, while
        // meta does not. For example, ShowDeck true in paint mode gives an untoggled deck tab with
        // the left sprite.
        bool tShowAnimations = TTGlobals.GetSetting (TTSetting.ShowAnimations) && !tPaintMode;
        bool tShowDeck = TTGlobals.GetSetting (TTSetting.ShowDeck) && !tPaintMode;
        bool tShowMeta = TTGlobals.GetSetting (TTSetting.ShowMeta);

        if (tShowMeta)
        {
            itsButtonMeta.SetToggled(true);

            // When meta and deck are both shown, meta takes the top-active sprite instead of the
            // plain active one.
            if (tShowDeck)
            {
                itsButtonMeta.SetImageTexture(itsSpriteLascheTopActive);
            }
            else
                itsButtonMeta.SetImageTexture(itsSpriteLascheActive);
        }
        else
        {
            itsButtonMeta.SetToggled(false);
            itsButtonMeta.SetImageTexture(itsSpriteLascheTop);
        }

        if (tShowDeck)
        {
            itsButtonDeck.SetToggled(true);
            itsButtonDeck.SetImageTexture(itsSpriteLascheActive);
        }
        else
        {
            itsButtonDeck.SetToggled(false);
            itsButtonDeck.SetImageTexture(itsSpriteLascheLeft);
        }

        if (tShowAnimations)
        {
            itsButtonAnimations.SetToggled(true);

            // Likewise, animations takes the bottom-active sprite while the deck is also shown.
            if (tShowDeck)
            {
                itsButtonAnimations.SetImageTexture(itsSpriteLascheBottomActive);            
            }
            else
                itsButtonAnimations.SetImageTexture(itsSpriteLascheActive); 
        }
        else
        {
            itsButtonAnimations.SetToggled(false);
            itsButtonAnimations.SetImageTexture(itsSpriteLascheBottom); 
        }
    }
}
