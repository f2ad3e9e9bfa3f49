/*
 * Extends a button with a long-press event. The event fires once when exactly one pointer has been
 * held down longer than itsPointerDonwLongDuration. A press that has a second pointer on it at any
 * time does not count, and that state is only cleared once all pointers are up. Update checks the
 * timing every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class TTGuiButtonLongEvent : TTGuiButton
{	
	public System.Action EventPointerDownLong;

	public	float itsPointerDonwLongDuration = 0.25f;
	bool	itsPointerDownLongEventFired = false;
	//More or less indicates if someone is pinching
	bool	itsInterruptedBySecondPointer = false;

	public override void OnPointerDown(PointerEventData theData)
	{
		//base has to be called before setting interrupted
		base.OnPointerDown(theData);

		// The base class records the new pointer first, so a count above 1 means a second finger
		// joined.
		if( itsPointerIDs.Count > 1 )
		{
			itsInterruptedBySecondPointer = true;
		}
	}

	public override void OnPointerUp(PointerEventData theData)
	{
		//base has to be called before checking count
		base.OnPointerUp(theData);

		// Re-arms the long event for the next press.
		itsPointerDownLongEventFired = false;

		if( itsPointerIDs.Count == 0 )
		{
			itsInterruptedBySecondPointer = false;
		}
	}

	public virtual void OnPointerDownLong()
	{
		if(itsLockControl)
		{
			return;
		}
		
		if (EventPointerDownLong != null) 
		{
			EventPointerDownLong();
		}
	}

	/// <summary>
	/// Example with a duration of 0.25: a press at Time.time 2.0 fires on the first frame after
	/// 2.25, and only once. Because the count must be 1, the loop body runs for a single entry.
	/// </summary>
	private void EvaluatePointerDownLong()
	{
		if( 
			GetInteractable() 
			&& 
			itsInterruptedBySecondPointer == false
			&&
			itsPointerDownTimes.Count == 1
		)
		{
			foreach(var aPointerDownTime in itsPointerDownTimes)
			{
				bool aCanFire =  Time.time > aPointerDownTime.Value + itsPointerDonwLongDuration;

				if( aCanFire && itsPointerDownLongEventFired == false )
				{
					OnPointerDownLong();
					itsPointerDownLongEventFired = true;
				}
			}
		}
	}

	public override void SetLocked(TTGuiControl theControl)
	{
		base.SetLocked(theControl);
			
		// Locking clears all pointer tracking, so no long press can complete while locked.
		if( theControl != null )
		{
			itsPointerIDs.Clear();
			itsPointerDeltas.Clear();
			itsPointerPositions.Clear();
			itsPointerPositionsStart.Clear();
			itsPointerTotalDeltas.Clear();
			itsPointerDownTimes.Clear();
		}
	}

	void Update()
	{
		EvaluatePointerDownLong();
	}
}
