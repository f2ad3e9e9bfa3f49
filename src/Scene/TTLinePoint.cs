/*
 * Holds one sampled point of a drawn line: position, color, thickness, time stamp, an
 * interpolation flag and two vertex slots.
 */
using UnityEngine;
public struct TTLinePoint
{
    public Vector3 itsPosition;
    public Color itsColor;
    public float itsThickness;
    public Vector3 itsVertex1;
    public Vector3 itsVertex2;
    public float itsTimeStamp;
    public bool itsIsInterPolated;

    public TTLinePoint(Vector3 thePosition, Color theColor, float theThickness, float theTimeStamp, bool theIsInterpolated)
    {
        itsPosition = thePosition;
        itsColor = theColor;
        itsThickness = theThickness;
        // Both vertex slots start at zero; this constructor never derives them from the position
        // or thickness.
        itsVertex1 = Vector3.zero;
        itsVertex2 = Vector3.zero;
        itsIsInterPolated = theIsInterpolated;
        itsTimeStamp = theTimeStamp;
    }
}
