/// <summary>
/// A scene graph node that can tell whether it is mirrored (its forward axis points away from the camera).
/// </summary>
public interface TTIFlipable
{
    /// <summary>
    /// True when mirrored; false when facing the camera normally.
    /// </summary>
    bool GetIsFlipped();
}
