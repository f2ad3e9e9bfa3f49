/*
 * Mirrors a 2D box onto five transforms, a center and four corners, so the box can be set from
 * Bounds, read back from the transforms' current positions, measured, and outlined with gizmos.
 */
using UnityEngine;

public class TTBoundingBox : MonoBehaviour 
{
	public Transform itsC;
	public Transform itsTL;
	public Transform itsTR;
	public Transform itsBL;
	public Transform itsBR;

	/// <summary>
	/// Everything is placed at z = 0, so the input depth is dropped: min (0,0) and max (4,2) put
	/// the corners at (0,2), (4,2), (0,0) and (4,0), and the center at (2,1).
	/// </summary>
	public void SetBounds(Bounds theBounds)
	{
		float theLeft = theBounds.min.x;
		float theRight = theBounds.max.x;
		float theBottom = theBounds.min.y;
		float theTop = theBounds.max.y;
		float theZ = 0.0f;

		itsTL.position = new Vector3 (theLeft, theTop, theZ);
		itsTR.position = new Vector3 (theRight, theTop, theZ);
		itsBL.position = new Vector3 (theLeft, theBottom, theZ);
		itsBR.position = new Vector3 (theRight, theBottom, theZ);

		itsC.position = new Vector3 (theBounds.center.x, theBounds.center.y, theZ);
	}

	public Bounds GetBounds()
	{
		// Encapsulating each corner into a zero-size box at the center gives the axis-aligned box
		// around all five points, even after the corners have been moved independently.
		Bounds theResult = new Bounds (itsC.position, Vector3.zero);
		theResult.Encapsulate (itsTL.position);
		theResult.Encapsulate (itsTR.position);
		theResult.Encapsulate (itsBL.position);
		theResult.Encapsulate (itsBR.position);
		return theResult;
	}

	public Vector3 GetCenter()
	{
		return itsC.position;
	}

	public float GetSize()
	{
		float theSize1 = Vector3.Distance (itsBL.position, itsTL.position);
		float theSize2 = Vector3.Distance (itsBL.position, itsBR.position);
		if (theSize1 > theSize2) 
		{
			return theSize1;
		}
		return theSize2;
	}

	public void DrawGizmos()
	{
		if (gameObject.activeInHierarchy == true) 
		{
			Gizmos.DrawCube (itsC.position, new Vector3 (1, 1, 1));
			Gizmos.DrawLine (itsTL.position, itsTR.position);
			Gizmos.DrawLine (itsTR.position, itsBR.position);
			Gizmos.DrawLine (itsBR.position, itsBL.position);
			Gizmos.DrawLine (itsBL.position, itsTL.position);
		}
	}
}
