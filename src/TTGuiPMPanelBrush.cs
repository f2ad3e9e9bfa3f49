/*
 * Connects three panel buttons to the shared TTData object. Pressing and releasing the eraser
 * button brackets erasing with SetEraserStart and SetEraserEnd, and the aimer button does the same
 * for aiming. The brush button's handlers leave all state unchanged.
 */
using UnityEngine;

public class TTGuiPMPanelBrush : TTGuiControl {

    public TTGuiButton itsButtonBrush;
    public TTGuiButton itsButtonEraser;
    public TTGuiButton itsButtonAimer;

    private TTData itsData;

	// Use this for initialization
	void Start () {

        itsButtonBrush.EventPressed += HandleEventButtonBrushPressed;
        itsButtonBrush.EventReleased += HandleEventButtonBrushReleased;
        itsButtonEraser.EventPressed += HandleEventButtonEraserPressed;
        itsButtonEraser.EventReleased += HandleEventButtonEraserReleased;
        itsButtonAimer.EventPressed += HandleEventButtonAimerPressed;
        itsButtonAimer.EventReleased += HandleEventButtonAimerReleased;
        // The eraser and aimer handlers call into this object, so they depend on Start having run
        // before any button event arrives.
        itsData = DORRATECAccessor.GetObject<TTData>();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Both brush handlers are empty, so the brush button is subscribed but has no effect.
    /// </summary>
    private void HandleEventButtonBrushPressed(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        
    }

    private void HandleEventButtonBrushReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {

    }

    private void HandleEventButtonEraserPressed(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsData.SetEraserStart();
    }

    private void HandleEventButtonEraserReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsData.SetEraserEnd();
    }

    private void HandleEventButtonAimerPressed(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsData.SetAimingStart();

    }

    private void HandleEventButtonAimerReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsData.SetAimingEnd();
    }
}
