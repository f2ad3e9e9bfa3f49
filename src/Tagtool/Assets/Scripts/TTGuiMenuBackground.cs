/*
 * Lets the user set the background colour, with a colour chooser for Pro and a fixed palette
 * otherwise, and keeps the chooser in sync with the stored colour. Chooser edits are written to
 * the shared data object and sent through the network client. Changes in the data are read back
 * into the chooser, including each time the menu is enabled.
 */
using UnityEngine;

public class TTGuiMenuBackground : TTGuiControl
{
    public GameObject  itsColorPalette;
    public TTGuiColorChooser  itsColorChooser;
    private TTData  itsData;
    public TTNetworkClient  itsNetworkClient;

    //////

    public override void StartInternal()
    {
        base.StartInternal();
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventBackgroundColorChanged += HandleEventBackgroundColorChanged;
        itsColorChooser.EventColorChanged += HandleEventColorChooserColorChanged;
        itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
     
    }

    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        base.HandleEventSettingsChanged(arg1, arg2);
        if (arg2 == TTSetting.IsPro )
        {
            // After an IsPro change exactly one of chooser and palette is active.
            if (!TTGlobals.GetIsPro())
            {
                itsColorChooser.gameObject.SetActive(false);
                itsColorPalette.SetActive(true);
            }
            else
            {
                itsColorChooser.gameObject.SetActive(true);
                itsColorPalette.SetActive(false);

            }
        }
    }

    //////

    private void HandleEventColorChooserColorChanged(Color theColor)
    {
        Color aColor = theColor;
        // Alpha is forced to 1, so a colour set from the chooser is always opaque.
        aColor.a = 1.0f;
        itsData.SetBackgroundColorHSLA(aColor);
        itsNetworkClient.SendChangeBackgroundColor(aColor);
    }

    private void HandleEventBackgroundColorChanged(bool theFromNetwork)
    {
        // itsData is assigned only in StartInternal, so an OnEnable that runs before it finds null
        // and returns.
        if (itsData == null)
        {
            return;
        }
        Color aColor = itsData.GetBackgroundColorHSLA(true);
        itsColorChooser.SetColorHSL(aColor, false);
        itsColorChooser.SetAlpha(aColor.a, false);
    }

    ////
    protected override void OnEnable()
    {
       base.OnEnable();
        HandleEventBackgroundColorChanged(false );
    }
}
