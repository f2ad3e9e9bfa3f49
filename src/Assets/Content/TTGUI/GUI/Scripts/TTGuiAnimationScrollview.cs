/*
 * Wraps a ScrollRect so vertical scrolling works with a single pointer only, and stops it once a
 * drag moves more sideways than up or down. Each pointer id gets a smoothing filter on pointer
 * down; the filter is fed that pointer's total delta on drag and removed on pointer up.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class TTGuiAnimationScrollview : TTGuiControl {

	private ScrollRect itsScrollRect;

	public Dictionary<int, DoubleExponentialFilterVector2> itsFilterDrag = new Dictionary<int, DoubleExponentialFilterVector2>();

	// -----------------------------------------------------------------
	public TTGuiAnimationScrollview() {
	}

	// -----------------------------------------------------------------
	protected override void DORRATECAwake() {
		base.DORRATECAwake();

		itsScrollRect = GetComponent<ScrollRect>();
	}

	//------------------------------------------------------------
	public override void OnPointerDown(PointerEventData theData) {
		base.OnPointerDown(theData);

		if (!itsFilterDrag.ContainsKey(theData.pointerId)) {
			itsFilterDrag.Add(theData.pointerId, new DoubleExponentialFilterVector2(0.01f));
		}
		
		// Only scroll for first touch
		itsScrollRect.vertical = false;
		// Vertical scrolling is enabled only when itsPointerIDs holds exactly one pointer, so a
		// second finger stops it.
		if (itsPointerIDs.Count == 1) {
			itsScrollRect.vertical = true;
		}

	}

	//------------------------------------------------------------
	public override void OnPointerUp(PointerEventData theData) {
		base.OnPointerUp(theData);

		if (itsFilterDrag.ContainsKey(theData.pointerId)) {
			itsFilterDrag.Remove(theData.pointerId);
		}

		// Disallow scroll
		itsScrollRect.vertical = false;
		// Scrolling comes back once at most one pointer remains.
		if (itsPointerIDs.Count <= 1) {
			itsScrollRect.vertical = true;
		}

	}

	//------------------------------------------------------------
	public override void OnDrag(PointerEventData theData) {
		base.OnDrag(theData);

		// Check if finger is moved left or right instead of up or down, disable scrolling then
		itsFilterDrag[theData.pointerId].observe(itsPointerTotalDeltas[theData.pointerId]);

		// Reads the smoothed total delta, which damps jitter at the start of a drag.
		Vector2 aDelta = itsFilterDrag[theData.pointerId].predict(0);

		// For example, a smoothed delta of (30, 10) counts as sideways and turns vertical
		// scrolling off until the next pointer down or up.
		if (Mathf.Abs(aDelta.x) > Mathf.Abs(aDelta.y)) {
			// Disable scroll
			itsScrollRect.vertical = false;
		}

		
	}

}
