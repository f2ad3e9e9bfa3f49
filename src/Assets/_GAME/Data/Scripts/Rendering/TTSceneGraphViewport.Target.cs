using UnityEngine;

/// <summary>
/// The other half of the partial TTSceneGraphViewport: the rotation the viewport moves to in UpdateMethod.
/// </summary>
public partial class TTSceneGraphViewport
{
    #region member
    private Quaternion itsTargetRotation = Quaternion.identity;
    #endregion
}
