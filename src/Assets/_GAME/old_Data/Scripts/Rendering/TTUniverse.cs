using UnityEngine;

/// <summary>
/// The wrap-around ("donut") world: its size and centre. Whatever leaves one edge comes back at the opposite edge.
/// </summary>
public class TTUniverse : DORRATECObject
{
    #region member
    private Vector2 itsWorldSize = new Vector2(2048f, 1536f);
    private Vector3 itsWorldCenter = Vector3.zero;
    #endregion

    #region public
    /// <summary>
    /// Full width and height of the world in world units.
    /// </summary>
    public Vector2 WorldSize
    {
        get
        {
            return itsWorldSize;
        }
    }

    public Vector3 WorldCenter
    {
        get
        {
            return itsWorldCenter;
        }
    }

    /// <summary>
    /// Wraps a world point into the world rectangle (x and y; z is kept).
    /// </summary>
    public Vector3 CorrectWorldPoint(Vector3 thePoint)
    {
        Vector3 aPoint = thePoint;
        aPoint.x = WrapValue(thePoint.x, itsWorldCenter.x, itsWorldSize.x);
        aPoint.y = WrapValue(thePoint.y, itsWorldCenter.y, itsWorldSize.y);
        return aPoint;
    }
    #endregion

    #region private
    private static float WrapValue(float theValue, float theCenter, float theSize)
    {
        float aHalfSize = theSize / 2f;
        float aOffset = (theValue - theCenter + aHalfSize) % theSize;
        if (aOffset < 0f)
        {
            aOffset += theSize;
        }
        return theCenter - aHalfSize + aOffset;
    }
    #endregion
}
