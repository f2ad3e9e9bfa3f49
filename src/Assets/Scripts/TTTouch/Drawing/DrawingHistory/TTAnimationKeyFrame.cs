using UnityEngine;

/// <summary>
/// The other half of the partial TTAnimationKeyFrame (TTDrawCommandAnimation.cs): the rotation of the key frame.
/// </summary>
public partial class TTAnimationKeyFrame
{
    #region member
    public Quaternion itsRotation = Quaternion.identity;
    #endregion
}
