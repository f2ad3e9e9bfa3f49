using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The key frames of one node recorded by TTAnimationManager while the user records an animation,
/// and the kinds of value the recording changes.
/// </summary>
public class TTAnimation
{
    #region types
    /// <summary>
    /// Stored as int in draw commands and deck files: keep the order.
    /// </summary>
    public enum eAnimationType
    {
        eTransform = 0,
        eAlpha = 1,
        eDepth = 2,
        eLinearTransformHorizontal = 3,
        eLinearTransformVertical = 4,
        eLinearTransformRotation = 5,
        eLinearTransformScale = 6
    }
    #endregion

    #region member
    public List<TTKeyFrame> itsKeyFrames = new List<TTKeyFrame>();
    private List<eAnimationType> itsAnimationTypes = new List<eAnimationType>();
    #endregion

    #region constructor
    /// <summary>
    /// Starts a recording of a node with the given state; the key frames hold the recorded values themselves.
    /// </summary>
    public TTAnimation(Vector2 thePosition, Quaternion theRotation, float theScale, float theAlpha)
    {
    }
    #endregion

    #region public
    public void AddKeyFrame(TTKeyFrame theKeyFrame)
    {
        itsKeyFrames.Add(theKeyFrame);
    }

    public TTKeyFrame GetKeyFrameLast()
    {
        if (itsKeyFrames.Count == 0)
        {
            return null;
        }
        return itsKeyFrames[itsKeyFrames.Count - 1];
    }

    public void AddAnimationType(eAnimationType theAnimationType)
    {
        if (!itsAnimationTypes.Contains(theAnimationType))
        {
            itsAnimationTypes.Add(theAnimationType);
        }
    }

    public List<eAnimationType> GetAnimationTypes()
    {
        return itsAnimationTypes;
    }
    #endregion
}
