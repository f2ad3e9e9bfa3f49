// Stand-in for the FXAA image effect of Unity's Standard Assets: a camera component that only holds whether it is on
// (this host draws nothing, so there is nothing to smooth).
using UnityEngine;

/// <summary>
/// Empty here, while the Standard Assets effect filters the camera image.
/// </summary>
public class FXAA : MonoBehaviour
{
}
