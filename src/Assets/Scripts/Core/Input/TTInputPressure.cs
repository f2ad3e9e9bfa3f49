/*
 * Records per-finger touch pressure as a fraction of each touch's maximum and reports it shaped by
 * an editable curve.
 */
using System.Collections.Generic;
using UnityEngine;

public class TTInputPressure : DORRATECObject
{
    public AnimationCurve itsCurve;
    private Dictionary<int, float> itsFingerPreassure = new Dictionary<int, float>();

    public TTInputPressure()
    {

    }

    private void Start()
    {
        DORRATECDebug.LogInfo("touch pressure supported: " + Input.touchPressureSupported, "TTInputPressure");
        DORRATECDebug.LogInfo("stylus touch pressure supported: " + Input.stylusTouchSupported, "TTInputPressure");
    }

    public void UpdateMethod()
    {
        if (Input.touchPressureSupported)
        {
            foreach (Touch aTouch in Input.touches)
            {
                float aMaxPreassure = aTouch.maximumPossiblePressure;
                float aPreassure = aTouch.pressure;

                // Example: pressure 1.5 of a 3.0 maximum stores 0.5. Entries are never removed, so
                // a lifted finger ID keeps its last value.
                float aPreassurePct = aPreassure / aMaxPreassure;

                itsFingerPreassure[aTouch.fingerId] = aPreassurePct;
            }
        }
    }

    public float GetPreassureForFinger(int theFingerID)
    {
        if (itsFingerPreassure.ContainsKey(theFingerID))
        {
            return itsCurve.Evaluate(itsFingerPreassure[theFingerID]);
        }

        // Fingers never seen, or any finger on devices without pressure support, count as full
        // pressure.
        return 1.0f;
    }
}
