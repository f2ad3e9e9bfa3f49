/*
 * Keeps a RawImage filled with a capture of this panel's own screen rect. Each GUI mode change
 * asks the camera manager to capture the rect. The texture arrives later through the manager's
 * EventCapturedGuiRect and is assigned to the image.
 */
using UnityEngine;
using DORRATEC;
using UnityEngine.UI;

public class TTGuiPanelCapture : TTGuiControl
{
    TTData          itsData;
    RawImage        itsRawImage;

    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();

        // The RawImage must sit on the same GameObject as this component.
        itsRawImage = GetComponent<RawImage>();
        itsRectTransform = GetComponent<RectTransform>();
    }

    public override void StartInternal()
    {
        base.StartInternal();

        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventGuiModeChange += HandleEventGuiModeChange;

        itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
        itsCameraManager.EventCapturedGuiRect += HandleEventCapturedGuiRect;
    }

    void HandleEventGuiModeChange()
    {
        itsCameraManager.CaptureGuiRect(itsRectTransform);
    }

    void HandleEventCapturedGuiRect(Texture2D theTexture)
    {
        Debug.Log("HandleEventCapturedGuiRect: " + theTexture);

        itsRawImage.texture = theTexture;
    }
}
