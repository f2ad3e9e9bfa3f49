/*
 * Wraps the Unity Camera found on this object or, failing that, on a child, and exposes its depth,
 * orthographic size and screen-to-world conversion; subclasses override the size methods.
 */
using DORRATECCore;
using UnityEngine;

public class TTCamera : DORRATECObject
{
    protected Camera itsCamera;

    protected Transform itsCameraTransform;
    
    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();
        itsCamera = GetComponent<Camera>();
        if (itsCamera == null)
        {
            itsCamera = GetComponentInChildren<Camera>();
        }
        // Orthographic sorting orders transparent objects by distance along the view direction
        // only.
        itsCamera.transparencySortMode = TransparencySortMode.Orthographic;

        itsCameraTransform = transform;
    }

    public void SetDepth(float theDepth)
    {
        itsCamera.depth = theDepth;
    }

    public void SetRect(Rect theRect) {

    }

    public Camera GetCamera()
    {
        return itsCamera;
    }

    public virtual float GetOrthographicSize()
    {
        return itsCamera.orthographicSize;
    }

	/// <summary>
	/// This base version applies the size at once; TTCameraGraphics overrides it to store a target
	/// instead.
	/// </summary>
	public virtual void SetOrthographicSizeTarget(float theSize)
	{
		itsCamera.orthographicSize = theSize;
	}

    public Vector3 ScreenPointToWorld(Vector3 theVector3)
    {
        return itsCamera.ScreenToWorldPoint(theVector3);
    }
}
