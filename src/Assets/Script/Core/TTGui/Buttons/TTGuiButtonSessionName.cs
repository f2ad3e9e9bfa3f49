/*
 * Button whose label shows the user's network name, with a translated prefix and the user colour.
 * It updates when TTNetwork reports a name change and each time the object is re-enabled after
 * start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using TinyTeam.UI;
using UnityEngine.EventSystems;
using DORRATEC;

public class TTGuiButtonSessionName : TTGuiButton
{
    TTNetwork itsNetwork;
    
    public override void StartInternal()
    {
        base.StartInternal();

        itsNetwork = DORRATECAccessor.GetObject<TTNetwork>();
        itsNetwork.EventNetworkNameChanged += HandleNetworkIDChanged;
    }

    void HandleNetworkIDChanged()
    {
        if( itsNetwork != null ) 
        {
            var aPrefix = DORRATEC.GetText.GetTranslation("My name is ");
            var aSessionName = aPrefix + "<color=#"+TTSceneGraphColorManager.itsColorUser+">" + " " + itsNetwork.GetNetworkName() + " </color>";

            SetText(aSessionName);
        }
    }

    /// <summary>
    /// OnEnable can run before StartInternal has found the network, so the check skips the update
    /// until then.
    /// </summary>
    void OnEnable()
    {
        if(itsNetwork != null )
        {
            HandleNetworkIDChanged();
        }
    }
}
