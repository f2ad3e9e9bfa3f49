/*
 * Keeps a smoothed pointer position and the previous one. Both come from a double exponential
 * filter with factor 0.3.
 */
using System;
using InControl;
using UnityEngine;

public class TTPointer
{
	public Vector2 itsPositionOld;
	public Vector2 itsPositionCurrent;

	public DoubleExponentialFilterVector2 itsFilter = new DoubleExponentialFilterVector2(0.3f);
	public DoubleExponentialFilterVector2 itsFilterDirection = new DoubleExponentialFilterVector2(0.3f);


	/// <summary>
	/// predict(0) gives the filter's current smoothed estimate, which replaces the raw input. The
	/// previous current position becomes the old one.
	/// </summary>
	public void SetPosition(Vector2 thePosition)
	{
		itsFilter.observe(thePosition);

		thePosition = itsFilter.predict(0f);

		itsPositionOld = itsPositionCurrent;
		itsPositionCurrent = thePosition;
	}

	/// <summary>
	/// Example: old (0,0) and current (3,4) give (0.6,0.8). With no movement the result is a zero
	/// vector.
	/// </summary>
	public Vector2 GetDirection()
	{
		Vector2 aDirection = itsPositionCurrent - itsPositionOld;
		aDirection.Normalize();
		return aDirection;
	}

	/// <summary>
	/// The raw delta between the last two SetPosition calls, measured per call rather than per
	/// second.
	/// </summary>
	public Vector2 GetSpeed()
	{
		return itsPositionCurrent - itsPositionOld;
	}


}
