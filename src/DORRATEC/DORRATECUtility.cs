/*
 * Static helpers with no shared state. They convert colours between RGB and the project's
 * hue/saturation/value layout in Color channels, extend collections, and set Transform and
 * GameObject values, either on one object or down its whole hierarchy. They also clamp points,
 * build circle outlines and draw polylines with GL.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers of the DORRATEC framework, usable as extension methods.
/// Colours "HSL" here follow the project's convention: r = hue (0..1), g = saturation, b = value, a = alpha.
/// </summary>
public static class DORRATECUtility
{
	#region COLOR

	public static Color RGB_to_HSL(Color theColor)
	{
		float aMax = Math.Max(theColor.r, Math.Max(theColor.g, theColor.b));
		float aMin = Math.Min(theColor.r, Math.Min(theColor.g, theColor.b));
		float aDelta = aMax - aMin;
		float aHue = 0f;
		if (aDelta > 0f)
		{
			// When red is largest, (g-b)/delta lies in -1..1, and a negative result wraps by +6.
			// Magenta (1,0,1) gives -1, then 5, and after the division by 6 a hue of 0.833.
			if (aMax == theColor.r)
			{
				aHue = (theColor.g - theColor.b) / aDelta;
				if (aHue < 0f)
				{
					aHue += 6f;
				}
			}
			else if (aMax == theColor.g)
			{
				aHue = (theColor.b - theColor.r) / aDelta + 2f;
			}
			else
			{
				aHue = (theColor.r - theColor.g) / aDelta + 4f;
			}
			aHue /= 6f;
			// Keeps the hue below 1, so a full turn maps back to 0, which is the same colour.
			if (aHue >= 1f)
			{
				aHue -= 1f;
			}
		}
		// Value is the largest channel. Black has max 0 and gets saturation 0, which avoids a
		// division by zero.
		float aSaturation = (aMax > 0f) ? aDelta / aMax : 0f;
		return new Color(aHue, aSaturation, aMax, theColor.a);
	}

	public static Color HSL_to_RGB(Color theColorHSL)
	{
		// Wraps any hue into 0..1 by subtracting its floor, so 1.25 becomes 0.25 and -0.25 becomes
		// 0.75.
		float aHue = theColorHSL.r - (float)Math.Floor(theColorHSL.r);
		float aSaturation = theColorHSL.g;
		float aValue = theColorHSL.b;
		float aSector = aHue * 6f;
		// Example: hue 0.5 gives sector 3, index 3 and fraction 0, so q equals the value and the
		// result is (p, v, v), cyan.
		int anIndex = (int)Math.Floor(aSector) % 6;
		float aFraction = aSector - (float)Math.Floor(aSector);
		float aP = aValue * (1f - aSaturation);
		float aQ = aValue * (1f - aSaturation * aFraction);
		float aT = aValue * (1f - aSaturation * (1f - aFraction));
		switch (anIndex)
		{
			case 0:
				return new Color(aValue, aT, aP, theColorHSL.a);
			case 1:
				return new Color(aQ, aValue, aP, theColorHSL.a);
			case 2:
				return new Color(aP, aValue, aT, theColorHSL.a);
			case 3:
				return new Color(aP, aQ, aValue, theColorHSL.a);
			case 4:
				return new Color(aT, aP, aValue, theColorHSL.a);
			default:
				return new Color(aValue, aP, aQ, theColorHSL.a);
		}
	}

	#endregion

	#region COLLECTIONS

	public static List<T> ToDynList<T>(this IEnumerable<T> theItems)
	{
		return new List<T>(theItems);
	}

	public static bool ContainsItem<T>(this IEnumerable<T> theItems, T theItem)
	{
		foreach (T anItem in theItems)
		{
			if (Equals(anItem, theItem))
			{
				return true;
			}
		}
		return false;
	}

	#endregion

	#region TRANSFORM

	public static void SetLPZ(this Transform theTransform, float theZ)
	{
		// localPosition returns a copy of the struct, so the changed copy must be assigned back;
		// changing the returned value alone does nothing.
		Vector3 aPosition = theTransform.localPosition;
		aPosition.z = theZ;
		theTransform.localPosition = aPosition;
	}

	public static void SetPX(this Transform theTransform, float theX)
	{
		Vector3 aPosition = theTransform.position;
		aPosition.x = theX;
		theTransform.position = aPosition;
	}

	public static void SetPY(this Transform theTransform, float theY)
	{
		Vector3 aPosition = theTransform.position;
		aPosition.y = theY;
		theTransform.position = aPosition;
	}

	/// <summary>
	/// Every descendant gets the same localScale instead of keeping its own, so scales compound.
	/// With scale 2, a child ends up at world scale 4.
	/// </summary>
	public static void SetScaleRecursively(this Transform theTransform, Vector3 theScale)
	{
		theTransform.localScale = theScale;
		for (int i = 0; i < theTransform.childCount; i++)
		{
			SetScaleRecursively(theTransform.GetChild(i), theScale);
		}
	}

	public static void ResetLocal(this Transform theTransform)
	{
		theTransform.localPosition = Vector3.zero;
		theTransform.localRotation = Quaternion.identity;
		theTransform.localScale = Vector3.one;
	}

	public static void SetLayerRecursively(this GameObject theGameObject, int theLayer)
	{
		theGameObject.layer = theLayer;
		Transform aTransform = theGameObject.transform;
		for (int i = 0; i < aTransform.childCount; i++)
		{
			SetLayerRecursively(aTransform.GetChild(i).gameObject, theLayer);
		}
	}

	#endregion

	#region GEOMETRY

	public static Vector3 RestrictInRect(Vector3 thePoint, Rect theRect)
	{
		// Clamps x and y only and leaves z unchanged. The point (5,-1) in a rect spanning 0..2
		// becomes (2,0).
		thePoint.x = Math.Min(Math.Max(thePoint.x, theRect.xMin), theRect.xMax);
		thePoint.y = Math.Min(Math.Max(thePoint.y, theRect.yMin), theRect.yMax);
		return thePoint;
	}

	/// <summary>
	/// theNumber points on a circle; the last one equals the first, so a line through them closes the ring.
	/// </summary>
	public static Vector2[] GenerateCircle2D(Vector2 theCenter, float theRadius, int theNumber)
	{
		Vector2[] aPoints = new Vector2[theNumber];
		for (int i = 0; i < theNumber; i++)
		{
			// Dividing by n-1 puts the last point at 2π, on top of the first. Max(1, …) avoids a
			// division by zero when n is 1. With n = 4 the angles are 0°, 120°, 240° and 360°.
			double anAngle = 2.0 * Math.PI * i / Math.Max(1, theNumber - 1);
			aPoints[i] = new Vector2(theCenter.x + theRadius * (float)Math.Cos(anAngle), theCenter.y + theRadius * (float)Math.Sin(anAngle));
		}
		return aPoints;
	}

	public static void DrawGLLine(Vector3[] thePoints, Color theColor)
	{
		GL.Begin(GL.LINES);
		GL.Color(theColor);
		// GL.LINES takes vertex pairs, so each segment sends both of its endpoints. n points give
		// n-1 segments, and fewer than 2 points draw nothing.
		for (int i = 0; i + 1 < thePoints.Length; i++)
		{
			GL.Vertex3(thePoints[i].x, thePoints[i].y, thePoints[i].z);
			GL.Vertex3(thePoints[i + 1].x, thePoints[i + 1].y, thePoints[i + 1].z);
		}
		GL.End();
	}

	#endregion
}
