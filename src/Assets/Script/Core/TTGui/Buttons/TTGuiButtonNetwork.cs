/*
 * Button whose icon is tinted by the current network type. At start it subscribes to TTNetwork's
 * network-type changes and begins with white. Each change picks a status colour and redraws.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using TinyTeam.UI;
using UnityEngine.EventSystems;
using DORRATEC;

public class TTGuiButtonNetwork : TTGuiButton
{
    TTNetwork itsNetwork;
    Color itsColorNetworkStatus;

    /// <summary>
    /// Host and client tints are converted from the colour manager's hex values when the object is
    /// created.
    /// </summary>
    Color itsColorNetworkNone = Color.white;
    Color itsColorNetworkHost = TTSceneGraphColorManager.HexToColorDecimal(TTSceneGraphColorManager.itsColorUser);
    Color itsColorNetworkClient = TTSceneGraphColorManager.HexToColorDecimal(TTSceneGraphColorManager.itsColorOthers);
    
    public override void StartInternal()
    {
        base.StartInternal();

        itsNetwork = DORRATECAccessor.GetObject<TTNetwork>();
        itsNetwork.EventChangedNetworkType += HandleEventChangedNetworkType;

        itsColorNetworkStatus = itsColorNetworkNone;

        UpdateAppearance();
    }

    void HandleEventChangedNetworkType(TTNetwork.eNetworkType theNetworkType) 
    {
        // Any type other than eNone and eOffline uses the client colour.
        if (theNetworkType == TTNetwork.eNetworkType.eNone)
        {
            itsColorNetworkStatus = Color.white;
        }
        else if ( theNetworkType == TTNetwork.eNetworkType.eOffline)
        {
            itsColorNetworkStatus = itsColorNetworkHost;
        }
        else
        {
            itsColorNetworkStatus = itsColorNetworkClient;
        }
        UpdateAppearance();
    }

    /// <summary>
    /// States are checked in this order: disabled or locked, then pressed, then hovered, then
    /// normal. Only the icon colour is multiplied, channel by channel, by the status colour, while
    /// the background and content keep the plain style colours. Multiplying by white leaves the
    /// style's icon colour unchanged. Nothing is drawn without a control style.
    /// </summary>
    protected override void UpdateAppearance()
    {
        if (itsControlStyle != null)
        {
            if (!GetInteractable() || itsLockControl != null)
            {
                SetColor(itsControlStyle.itsColorButtonDisabled);
                SetIconColor(itsControlStyle.itsColorIconDisabled * itsColorNetworkStatus);
                SetContentColor(itsControlStyle.itsColorIconDisabled);
            }
            else if (itsIsPressed)
            {
                SetColor(itsControlStyle.itsColorButtonPressed);
                SetIconColor(itsControlStyle.itsColorIconPressed * itsColorNetworkStatus);
                SetContentColor(itsControlStyle.itsColorIconPressed);
            }
            else if (itsIsHovered)
            {
                SetColor(itsControlStyle.itsColorButtonHover);
                SetIconColor(itsControlStyle.itsColorIconHover * itsColorNetworkStatus);
                SetContentColor(itsControlStyle.itsColorIconHover);
            }
            else
            {
                SetColor(itsControlStyle.itsColorButtonNormal);
                SetIconColor(itsControlStyle.itsColorIconNormal * itsColorNetworkStatus);
                SetContentColor(itsControlStyle.itsColorIconNormal);
            }
        }
    }

}
