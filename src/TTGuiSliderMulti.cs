using System;
using System.Collections.Generic;

/// <summary>
/// A slider for one value per node (the transparency of several selected nodes). It starts at the highest value;
/// moving it scales every node's value by the same factor, so their differences are kept.
/// </summary>
public class TTGuiSliderMulti : TTGuiSlider
{
	private Dictionary<Guid, float> itsValues = new Dictionary<Guid, float>();
	private float itsValueStart;

	#region PUBLIC

	public void RemoveAllValues()
	{
		itsValues.Clear();
		itsValueStart = 0f;
	}

	public void InitValue(Guid theID, float theValue)
	{
		itsValues[theID] = theValue;
		// The first value always becomes the start, whatever its size; later values only raise it,
		// so the slider opens at the highest value.
		if (itsValues.Count == 1 || theValue > itsValueStart)
		{
			itsValueStart = theValue;
		}
		SetValue(itsValueStart);
	}

	public float GetValue(Guid theID)
	{
		float aSliderValue = GetValue();
		// An unknown ID, or a start of zero or below, gets the plain slider value instead of
		// dividing by that start.
		if (!itsValues.ContainsKey(theID) || itsValueStart <= 0f)
		{
			return aSliderValue;
		}
		// Example: values 0.4 and 0.8 start the slider at 0.8; moving it to 0.4 halves both,
		// giving 0.2 and 0.4.
		return itsValues[theID] * aSliderValue / itsValueStart;
	}

	#endregion
}
