/*
 * Adds nothing to TTCamera and only gives the base camera its own concrete type.
 */
using UnityEngine;
using DORRATECCore;

public class TTCameraFullscreen : TTCamera
{
}
