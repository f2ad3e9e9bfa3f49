/*
 * Draws a repeating timeline strip for one TTSceneGraphAnimation. SetAnimation builds a chain of
 * copies of the time-slot template, each nested in the one before and shifted one slot width from
 * it. Each slot's width is the animation length as a share of theMaximumLength across the
 * control's width. UpdateMethod then slides the root slot, and with it the whole chain, so the
 * strip scrolls with the animation's current time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiAnimation : TTGuiControl {
	// Reference
	private TTSceneGraphAnimation itsAnimation;

	public RectTransform itsTimeSlotTemplate;
	private RectTransform itsRootTimeSlot;

	private List<RectTransform> itsTimeSlots = new List<RectTransform>();

	// Animation timeline
	private float itsTimeSlotWidth;

	// The maximum known length of a timeline based on all animations in scene
	private float itsSize = 0.1f;
	private float itsMaxAnimationLenght = 10f;
	
	// Textures
	public Texture2D[] itsTextures;
	
	// UI
	public float itsGuiDuration = 5f; // In seconds
	public float itsGuiSpeed = 1f;
	public float itsGuiPosition;

	// -----------------------------------------------------------------
	public TTGuiAnimation () {
	}	
	
	// -----------------------------------------------------------------
	public override void StartInternal() {
		
		base.StartInternal();
	}
	
	// -----------------------------------------------------------------
	public void SetAnimation(TTSceneGraphAnimation theAnimation, float theMaximumLength) {

		SetAnimationNew(theAnimation, theMaximumLength);

		itsMaxAnimationLenght = theMaximumLength;
		itsAnimation = theAnimation;

		float aAnimationLength = itsAnimation.GetAnimationLength();
		aAnimationLength = Mathf.Clamp(aAnimationLength, 0f, itsMaxAnimationLenght);

		// For example, a maximum length of 10 and an animation length of 4 give itsSize 2.5.
		itsSize = itsMaxAnimationLenght / aAnimationLength;
	}

	// -----------------------------------------------------------------
	public void SetAnimationNew(TTSceneGraphAnimation theAnimation, float theMaximumLength) {
		
		float aAnimationLength = theAnimation.GetAnimationLength();
		// For example, a maximum length of 10 and an animation length of 4 give ceil(2.5) + 3 = 6
		// slots.
		int aCount = Mathf.CeilToInt(theMaximumLength / aAnimationLength) + 3;

		float aWidth = GetRectTransform().rect.width;
		// For example, an 800-wide control with those lengths gives slots 800 / 10 * 4 = 320 wide.
		itsTimeSlotWidth = (aWidth / theMaximumLength) * aAnimationLength;

		RectTransform aTimeSlotParent = null;

		// TimeSlots
		for (int i = 0; i < aCount; i++) {

			RectTransform aTimeSlot = UnityEngine.Object.Instantiate(itsTimeSlotTemplate);
			aTimeSlot.gameObject.SetActive(true);

			// The first slot goes under this control and each later slot under the previous one,
			// so moving the root moves the whole chain.
			if (aTimeSlotParent == null) {
				aTimeSlot.transform.SetParent(transform);
			} else {
				aTimeSlot.transform.SetParent(aTimeSlotParent);	
			}

			aTimeSlotParent = aTimeSlot;

			// TimeSlot
			aTimeSlot.transform.localPosition = Vector3.zero;
			aTimeSlot.transform.localRotation = Quaternion.identity;
			aTimeSlot.transform.localScale = Vector3.one;
		
			// Pos X
			float aPosX = itsTimeSlotWidth;

			// The root sits at x 0; each child is inset one slot width inside its parent, so the
			// slots line up end to end.
			if (i == 0) {
				aPosX = 0;
				itsRootTimeSlot = aTimeSlot;
			}

			aTimeSlot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aPosX, itsTimeSlotWidth);

			itsTimeSlots.Add(aTimeSlot);

		}

	}

	// -----------------------------------------------------------------
	public void AdjustHeight() {
	
		foreach (RectTransform aTimeSlot in itsTimeSlots) {
			// Gives each slot the control's full height, anchored to the bottom.
			aTimeSlot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, GetRectTransform().rect.height);
		}
	
	}
	
	// -----------------------------------------------------------------
	public void UpdateMethod() {
	
		if (itsAnimation != null) {	
			
			float aAnimationLength = itsAnimation.GetAnimationLength();
			// Current position as a fraction of one loop. For example, offset 1, current time 6
			// and length 4 give 7 % 4 = 3, so 0.75; subtracting itsSize / 2 = 1.25 leaves -0.5.
			float aPositionVisual = ((itsAnimation.GetAnimationTimeOffset() + itsAnimation.GetAnimationTimeCurrent()) % aAnimationLength) / aAnimationLength;
			aPositionVisual -= itsSize / 2;
			
			// Half the slots, rounded up, are placed before the current position; 6 slots give 3.
			int aSlotsInFront = Mathf.CeilToInt(itsTimeSlots.Count / 2f);

			// With the numbers above: 320 * 0.5 - 320 * 3 = -800.
			float aPosX = itsTimeSlotWidth * -aPositionVisual - itsTimeSlotWidth * aSlotsInFront;
			itsRootTimeSlot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aPosX, itsTimeSlotWidth);
					
		}
		
	}
}
