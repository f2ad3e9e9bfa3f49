/*
 * Calls Trigger on the frame itsKeyCode goes down, whenever UpdateMethod polls it.
 */
using UnityEngine;

public class TTKeyBoardShortcut : DORRATECEvent
{
    public KeyCode itsKeyCode;

    public void UpdateMethod()
    {
        if(Input.GetKeyDown(itsKeyCode))
        {
            Trigger();
        }
    }
}
