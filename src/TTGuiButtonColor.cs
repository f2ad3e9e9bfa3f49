/*
 * Toggle control that swaps its icon sprite on and off. Press flips the toggle state and raises
 * EventPressed. UpdateAppearance is empty, so no style colours are applied here. StartInternal
 * must find the icon before the base runs and resets the toggle to off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class TTGuiButtonColor : TTGuiControl
{
    public Action<TTGuiButtonColor> EventPressed;
    public Action EventReleased;
	
	public bool itsCanBeUntoggled = true;
	public bool itsIsToggle;
	public Sprite itsSpriteToggled;
	private Sprite itsSpriteDefault;
	public bool itsIsToggled;
		
	private Image itsButtonImage;
	private Image itsIconImage;

    // -------------------------------------------------------------------------

    public override void StartInternal ()
    {
		// Requires an "Icon" child with an Image; without one this line throws. The icon is
		// fetched before base.StartInternal.
		itsIconImage = transform.Find("Icon").GetComponent<Image>();
		itsIconImage.color = Color.white;
		itsSpriteDefault = itsIconImage.sprite;
        
        // Also sets the apperance.
        base.StartInternal();

		SetToggled(false);
    }

    public void Press(PointerEventData theData)
    {
        // A toggled button that cannot be untoggled ignores the press and raises no event.
        if(GetToggled() == true && itsCanBeUntoggled == false)
        {
            return;
        }
        
        SetToggled(!GetToggled());
        if (EventPressed != null) EventPressed(this);
    }

    // -------------------------------------------------------------------------

    public void SetToggled(bool theToggled)
    {
        itsIsToggled = theToggled;

        if(theToggled == true)
        {
            if(itsSpriteToggled != null)
            {
                itsIconImage.sprite = itsSpriteToggled;
            }
        }
        else
        {
            // The default sprite is restored only when a toggled sprite exists, because only then
            // was it replaced.
            if(itsSpriteToggled != null)
            {
                itsIconImage.sprite = itsSpriteDefault;
            }
        }
    }
    public bool GetToggled()
    {
        return itsIsToggled;
    }

    // ------------------------------------------------------------------------

	protected override void UpdateAppearance()
	{
	}
	
}
