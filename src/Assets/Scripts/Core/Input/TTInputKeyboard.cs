/*
 * Turns keyboard shortcuts into editing actions on the shared TTData object, but only while the
 * text input panel is inactive. Start must run before UpdateMethod, which is not a Unity message
 * and acts only when another object calls it. Keys are read through Input's per-frame key state.
 * Keys that start a mode on press (aiming, recording, zoom, select, eraser, color picking) end
 * that mode on release.
 */
using UnityEngine;

public class TTInputKeyboard : DORRATECObject
{
    private TTData itsData;
    private TTGuiPanelInput itsPanelInput;

    public TTInputKeyboard()
    {

    }

    public void Start()
    {
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsPanelInput = DORRATECAccessor.GetObject<TTGuiPanelInput>();
    }

    /// <summary>
    /// The if/else chain handles at most one key event per call, checked in the order written; the
    /// zoom arrow check is separate and can fire in the same call.
    /// </summary>
    public void UpdateMethod()
    {
        // only do keyboard stuff is no text field is selected, otherwise changing text doesn't work properly
        if(itsPanelInput.gameObject.activeInHierarchy == false)
        {
            if (Input.GetKeyDown(KeyCode.D))
            {
                itsData.DuplicateLayer();
            }
            else if (Input.GetKeyDown(KeyCode.Delete))
            {
                itsData.DeleteNode();
            }
            else if (Input.GetKeyDown(KeyCode.A))
            {
                itsData.SetAimingStart();
            }
            else if (Input.GetKeyUp(KeyCode.A))
            {
                itsData.SetAimingEnd();
            }
            else if (Input.GetKeyDown(KeyCode.G))
            {
                // g is combined with others (translation, rotation, scaling, ...)
                itsData.GroupSelectedLayers(); 
            }
            else if (Input.GetKeyDown(KeyCode.U))
            {
                itsData.UnGroupSelectedLayers(); 
            }
            else if (Input.GetKeyDown(KeyCode.R) && Input.GetKey(KeyCode.Space))
            {
                itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eRecordingLinear);
            }
            else if (Input.GetKeyDown(KeyCode.R))
            {
                itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eRecording);
            }
            else if (Input.GetKeyUp(KeyCode.R))
            {
                itsData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eNone);
            }
            else if (Input.GetKeyDown(KeyCode.T))
            {
                itsData.SetZoomStart();
            }
            else if (Input.GetKeyUp(KeyCode.T))
            {
                itsData.SetZoomEnd(null);
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                itsData.SetSelectStart();
            }
            else if (Input.GetKeyUp(KeyCode.S))
            {
                itsData.SetSelectEnd();
            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                itsData.SetEraserStart();
            }
            else if (Input.GetKeyUp(KeyCode.E))
            {
                itsData.SetEraserEnd();
            }
            else if (Input.GetKeyDown(KeyCode.F))
            {
                itsData.FlipNode();
            }
            else if (Input.GetKeyDown(KeyCode.P))
            {
                itsData.SetColorPickingStart();
            }
            else if (Input.GetKeyUp(KeyCode.P))
            {
                itsData.SetColorPickingEnd();
            }
            else if (Input.GetKeyDown(KeyCode.N))
            {
                itsData.CreateNewLayer();
            }
            else if (Input.GetKey(KeyCode.S) && Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Events are raised only when someone subscribes, since invoking a null delegate
                // throws.
                if (itsData.EventNodeScaleUp != null)
                {
                    itsData.EventNodeScaleUp();
                }
            }
            else if (Input.GetKey(KeyCode.S) && Input.GetKeyDown(KeyCode.DownArrow))
            {
                if (itsData.EventNodeScaleDown != null)
                {
                    itsData.EventNodeScaleDown();
                }
            }

            // Separate from the chain above, so Z plus an arrow still works when another shortcut
            // fired in the same frame.
            if (Input.GetKey(KeyCode.Z) && Input.GetKeyDown(KeyCode.UpArrow))
            {
                if (itsData.EventZoomIn != null)
                {
                    itsData.EventZoomIn();
                }
            }
            else if (Input.GetKey(KeyCode.Z) && Input.GetKeyDown(KeyCode.DownArrow))
            {
                if (itsData.EventZoomOut != null)
                {
                    itsData.EventZoomOut();
                }
            }
        }
    }
}
