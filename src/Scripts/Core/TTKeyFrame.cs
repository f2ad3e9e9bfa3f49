using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A key frame recorded by TTAnimationManager. It is a TTAnimationKeyFrame, so the recorded frames go into
/// TTDrawCommandAnimationAdd as they are.
/// </summary>
[Serializable]
public class TTKeyFrame : TTAnimationKeyFrame
{
    #region constructor
    public TTKeyFrame(float theTime, Vector2 thePosition, Quaternion theRotation, float theScale, float theDepth, float theAlpha)
        : base(theTime, thePosition, theRotation, theScale, theDepth, theAlpha)
    {
    }
    #endregion

    #region public
    /// <summary>
    /// True if both key frames hold the same values. The kinds of value that differ are added to theAnimationTypes
    /// (position, rotation or scale: eTransform; alpha: eAlpha; depth: eDepth), each once.
    /// </summary>
    public bool IsSameAs(TTKeyFrame theOther, List<TTAnimation.eAnimationType> theAnimationTypes)
    {
        bool aIsSame = true;
        if (theOther.itsPosition != itsPosition || theOther.itsRotation != itsRotation || theOther.itsScale != itsScale)
        {
            AddAnimationType(theAnimationTypes, TTAnimation.eAnimationType.eTransform);
            aIsSame = false;
        }
        if (theOther.itsAlpha != itsAlpha)
        {
            AddAnimationType(theAnimationTypes, TTAnimation.eAnimationType.eAlpha);
            aIsSame = false;
        }
        if (theOther.itsDepth != itsDepth)
        {
            AddAnimationType(theAnimationTypes, TTAnimation.eAnimationType.eDepth);
            aIsSame = false;
        }
        return aIsSame;
    }
    #endregion

    #region private
    private static void AddAnimationType(List<TTAnimation.eAnimationType> theAnimationTypes, TTAnimation.eAnimationType theAnimationType)
    {
        if (!theAnimationTypes.Contains(theAnimationType))
        {
            theAnimationTypes.Add(theAnimationType);
        }
    }
    #endregion
}
