/*
 * Turns pointer gestures in the workspace into linear animation recordings and live changes to
 * animation strength. Each pointer event first runs the base gesture handler, stops if an overlay
 * holds the lock control, then forwards to the HUD and moves the on-screen cursor. In
 * eRecordingLinear state, a one-finger drag past 15 units on one axis starts a horizontal or
 * vertical translation recording, and a two-finger twist adding up to more than 5 degrees starts a
 * rotation recording. On every drag in that state, the pointer delta or angle for the current
 * itsAnimationType is scaled and added to each active node's linear strength, which is then sent
 * over the network. itsIsRecordingLinear lets only one recording start per touch and is cleared
 * once all pointers lift.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/**
 * The central Creation Area
 */

public class TTGuiWorkspace : TTGuiGestureHandler {
	//Components
	private TTGuiHUD itsGuiHud;
	/// <summary>
	/// Fetched in Start; the drag and pointer handlers below assume Start has already run.
	/// </summary>
	private TTData itsData;
	private TTSceneGraph itsScenegraph;
	private TTAnimationManager itsAnimationManager;
	private TTNetworkClient itsNetworkClient;

	/// <summary>
	/// Moved to the single pointer or to the midpoint of two pointers; its RectTransform is cached
	/// in Start.
	/// </summary>
	public TTGuiButton itsCursor;

	//Controls
	public float itsSensitivityLinearRotation = 0.01f;
	/// <summary>
	/// Converts pointer delta per drag event into strength change, e.g. a delta of 20 with 0.01
	/// adds 0.2.
	/// </summary>
	public float itsSensitivityLinearTransform = 0.01f;

	//Animation Parameters
	private TTAnimation.eAnimationType itsAnimationType = TTAnimation.eAnimationType.eLinearTransformHorizontal;
	/// <summary>
	/// Normalized screen direction from the second pointer to the first, or Vector3.up with one
	/// pointer; written by CalculateCursorPosition.
	/// </summary>
	private Vector3 itsDirectionBetweenTwoPointers;
	private RectTransform itsCursorRectTransform;

	//Tresholds for Control
	private bool itsIsRecordingLinear;
	/// <summary>
	/// Signed degrees summed over two-finger drag events; reset on pointer down and after a
	/// rotation recording starts.
	/// </summary>
	private float itsAngleSum;
	/// <summary>
	/// Sum of per-event changes in finger distance over two-finger drags.
	/// </summary>
	private float itsDifferenceSum;

	// Use this for initialization
	void Start () {
		//Components
		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsEvaluateTwoFingerGestures = true;

		//Controls
		itsCursorRectTransform = itsCursor.GetComponent<RectTransform>();

		//Components
		itsGuiHud = DORRATECAccessor.GetObject<TTGuiHUD>();
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsScenegraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsAnimationManager = DORRATECAccessor.GetObject<TTAnimationManager>();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
	}

	public override void OnDrag(PointerEventData theData)
	{
		// The base handler is called before anything below reads the pointer lists, positions or
		// deltas.
		base.OnDrag(theData);

		//Early exit if dragging last drag has been controlled by an overlay
		if (GetLockControl() != null)
		{
			return;
		}

		itsGuiHud.OnDrag(theData);

		CalculateCursorPosition();

		if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear)
		{
			//Start Recording Linear Animations
			if (itsPointerIDs.Count == 1)
			{
				//Do not transform if it is a two finger drag
				int aFirstID = itsPointerIDs[0];
				// Horizontal is tested first, so if both axes pass 15 a horizontal recording
				// starts; e.g. totals (20, 30) start horizontal.
				float aDeltaX = itsPointerTotalDeltas[aFirstID].x;
				float aDeltaY = itsPointerTotalDeltas[aFirstID].y;
				if (Mathf.Abs(aDeltaX) > 15 && !itsIsRecordingLinear)
				{
					RecordLinearTranslationHorizontal();
				}
				else if (Mathf.Abs(aDeltaY) > 15 && !itsIsRecordingLinear)
				{
					RecordLinearTranslationVertical();
				}
			}
			else if (itsPointerIDs.Count == 2)
			{
				// Each two-finger drag adds this event's signed angle; once the absolute sum
				// passes 5 degrees a rotation recording starts and the sum restarts from 0.
				itsAngleSum += GetAngleBetweenTwoPointers();
				itsDifferenceSum += GetDistanceDifferenceBetweenTwoPointers();
				if (Mathf.Abs(itsAngleSum) > 5 && !itsIsRecordingLinear)
				{
					Debug.Log("RecordLinearRotation");
					RecordLinearRotation();
					itsAngleSum = 0;
				}
			}

			//Control Linear Animations
			if (itsAnimationType == TTAnimation.eAnimationType.eLinearTransformRotation) //Rotation
			{
				// Control also runs on the same drag that started a recording, and a scale type
				// matches neither branch, so nothing is adjusted for it.
				ControlLinearRotation();
			}
			else if (itsAnimationType == TTAnimation.eAnimationType.eLinearTransformHorizontal || itsAnimationType == TTAnimation.eAnimationType.eLinearTransformVertical) //Translation
			{
				ControlLinearTranslation();
			}
		}
	}

	/// <summary>
	/// Uses the first pointer's per-event delta, x for horizontal and y for vertical, and adds
	/// delta times sensitivity to each active node's strength, with the sign reversed for flipped
	/// nodes. Example: delta x 30, sensitivity 0.01 and a flipped node change strength by -0.3.
	/// Runs only with exactly one pointer.
	/// </summary>
	private void ControlLinearTranslation ()
	{

		if (itsPointerIDs.Count == 1)
		{
			int aFirstID = itsPointerIDs[0];

			float aVelocity = itsPointerDeltas[aFirstID].x;
			if (itsAnimationType == TTAnimation.eAnimationType.eLinearTransformVertical)
			{
				aVelocity = itsPointerDeltas[aFirstID].y;
			}
				

			List<TTSceneGraphNode> aSceneGraphNodes = itsScenegraph.GetSceneGraphNodesActive();
			foreach (TTSceneGraphNode aSceneGraphNode in aSceneGraphNodes)
			{
				float aFlipMultiplier = 1.0f;
				TTIFlipable aFlippable = aSceneGraphNode as TTIFlipable;
				if (aFlippable != null)
				{
					if (aFlippable.GetIsFlipped())
					{
						aFlipMultiplier = -1.0f;
					}
				}

				TTSceneGraphAnimations aSceneGraphNodeAnimations = aSceneGraphNode.GetNodeAnimations();
				float aLinearAnimationStrength = aSceneGraphNodeAnimations.GetLinearAnimationStrength();
				aLinearAnimationStrength += aVelocity * itsSensitivityLinearTransform * aFlipMultiplier;
				itsData.SetNodeLinearAnimationStrength(aSceneGraphNode.GetID(), aLinearAnimationStrength);
				// Sent once per node, after the new strength has been stored through itsData.
				itsNetworkClient.SendLinearAnimationStrength(aSceneGraphNodeAnimations);
			}

		}
	}

	/// <summary>
	/// Rebuilds each finger's previous position by subtracting its per-event delta, then returns
	/// current minus previous distance. Fingers now 100 apart that were 90 apart return 10, so
	/// spreading gives positive values. Needs at least two pointers.
	/// </summary>
	float GetDistanceDifferenceBetweenTwoPointers()
	{
		int aFirstIndex = itsPointerIDs[0];
		Vector2 aPosFirst = itsPointerPositions[aFirstIndex];
		Vector2 aDeltaFirst = itsPointerDeltas[aFirstIndex];
		Vector2 aPastPositionFirst = aPosFirst - aDeltaFirst;

		int aSecondIndex = itsPointerIDs[1];
		Vector2 aPosSecond = itsPointerPositions[aSecondIndex];
		Vector2 aDeltaSecond = itsPointerDeltas[aSecondIndex];
		Vector2 aPastPositionSecond = aPosSecond - aDeltaSecond;

		float aCurrentDistance = Vector2.Distance(aPosFirst, aPosSecond);
		float aPastDistance = Vector2.Distance(aPastPositionFirst, aPastPositionSecond);

		return aCurrentDistance - aPastDistance;
	}

	/// <summary>
	/// Compares the finger-to-finger vector before and after this event. Vector2.Angle gives an
	/// unsigned 0 to 180 degrees, and the sign comes from the cross product: past (1,0) and current
	/// (0,1) give 90 with cross z 1, so the result is -90. Counterclockwise turns are negative and
	/// clockwise turns positive.
	/// </summary>
	float GetAngleBetweenTwoPointers ()
	{
		int aFirstIndex = itsPointerIDs[0];
		Vector2 aPosFirst = itsPointerPositions[aFirstIndex];
		Vector2 aDeltaFirst = itsPointerDeltas[aFirstIndex];
		Vector2 aPastPositionFirst = aPosFirst - aDeltaFirst;

		int aSecondIndex = itsPointerIDs[1];
		Vector2 aPosSecond = itsPointerPositions[aSecondIndex];
		Vector2 aDeltaSecond = itsPointerDeltas[aSecondIndex];
		Vector2 aPastPositionSecond = aPosSecond - aDeltaSecond;

		//Calculate the difference between the two fingers
		//(They would be equal if both fingers moved the same amount and direction)
		Vector2 aDirectionCurrent = aPosFirst - aPosSecond;
		Vector2 aDirectionPast = aPastPositionFirst - aPastPositionSecond;

		//Angle between two fingers
		float aAngle = Vector2.Angle(aDirectionPast, aDirectionCurrent);
		// The Vector2 arguments convert to Vector3 with z 0, so only the z component of the cross
		// is non-zero.
		Vector3 aCross = Vector3.Cross(aDirectionPast, aDirectionCurrent);
		float aMultiplier = -1;

		//If the cross product points to the back of the screen, the angle is inverted
		if (aCross.z < 0)
		{
			aMultiplier = 1;
		}

		aAngle = aAngle * aMultiplier;
		return aAngle;
	}

	/// <summary>
	/// Same per-node update as translation, but driven by the signed angle of this event and used
	/// only with exactly two pointers; e.g. -10 degrees at 0.01 changes an unflipped node's
	/// strength by -0.1.
	/// </summary>
	private void ControlLinearRotation()
	{

		if (itsPointerIDs.Count == 2)
		{
			float aAngle = GetAngleBetweenTwoPointers();

			List<TTSceneGraphNode> aSceneGraphNodes = itsScenegraph.GetSceneGraphNodesActive();

			foreach (TTSceneGraphNode aSceneGraphNode in aSceneGraphNodes)
			{
				float aFlipMultiplier = 1.0f;
				TTIFlipable aFlippable = aSceneGraphNode as TTIFlipable;
				if (aFlippable != null)
				{
					if (aFlippable.GetIsFlipped())
					{
						aFlipMultiplier = -1.0f;
					}
				}

				TTSceneGraphAnimations aSceneGraphNodeAnimations = aSceneGraphNode.GetNodeAnimations();
				float aLinearAnimationStrength = aSceneGraphNodeAnimations.GetLinearAnimationStrength();
				aLinearAnimationStrength += aAngle * itsSensitivityLinearRotation * aFlipMultiplier;
				itsData.SetNodeLinearAnimationStrength(aSceneGraphNode.GetID(), aLinearAnimationStrength);
				itsNetworkClient.SendLinearAnimationStrength(aSceneGraphNodeAnimations);
			}
		}
	}

	public override void OnPointerDown(PointerEventData theData)
	{
		base.OnPointerDown(theData);

		//Early exit if dragging last drag has been controlled by an overlay
		if (GetLockControl() != null)
		{
			return;
		}

		// A new touch starts the rotation threshold from zero.
		itsAngleSum = 0;
		itsData.SetPointersActiveInWorkspace(true);

		itsGuiHud.OnPointerDown(theData);
		CalculateCursorPosition();
	}

	/// <summary>
	/// Starts a scale recording anchored at the first finger's world position, with the same status
	/// and single-start guard as the other record methods.
	/// </summary>
	private void RecordLinearScale ()
	{
		if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear)
		{
			if (GetPointerCount() == 2 && !itsIsRecordingLinear)
			{
				Vector3 aPosition = GetFirstFingerPosition();

				itsAnimationManager.RecordLinearTransform(aPosition, TTAnimation.eAnimationType.eLinearTransformScale);
                itsIsRecordingLinear = true;
                itsAnimationType = TTAnimation.eAnimationType.eLinearTransformScale;
            }
		}
	}

	/// <summary>
	/// Rotation recordings are anchored at the first finger, not at the cursor midpoint.
	/// </summary>
	private void RecordLinearRotation()
	{
		if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear)
		{
			if (GetPointerCount() == 2 && !itsIsRecordingLinear)
			{
				Vector3 aPosition = GetFirstFingerPosition();
				itsAnimationManager.RecordLinearTransform(aPosition, TTAnimation.eAnimationType.eLinearTransformRotation);
				itsIsRecordingLinear = true;
				itsAnimationType = TTAnimation.eAnimationType.eLinearTransformRotation;
			}
		}
	}

	private void RecordLinearTranslationHorizontal()
	{
		if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear)
		{
			if (GetPointerCount() == 1 && !itsIsRecordingLinear)
			{
				// One-finger recordings are anchored at the cursor, which CalculateCursorPosition
				// has already moved to the finger on this drag.
				Vector3 aPosition = GetCursorPosition();

				itsAnimationManager.RecordLinearTransform(aPosition, TTAnimation.eAnimationType.eLinearTransformHorizontal);
				itsIsRecordingLinear = true;
				itsAnimationType = TTAnimation.eAnimationType.eLinearTransformHorizontal;

			}
		}
	}

	private void RecordLinearTranslationVertical()
	{
		if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecordingLinear)
		{
			if (GetPointerCount() == 1 && !itsIsRecordingLinear)
			{
				Vector3 aPosition = GetCursorPosition();

				itsAnimationManager.RecordLinearTransform(aPosition, TTAnimation.eAnimationType.eLinearTransformVertical);
				itsIsRecordingLinear = true;
				itsAnimationType = TTAnimation.eAnimationType.eLinearTransformVertical;
			}
		}
	}

	public override void OnPointerUp(PointerEventData theData)
	{
		base.OnPointerUp(theData);

		//Early exit if dragging last drag has been controlled by an overlay
		if (GetLockControl() != null)
		{
			return;
		}

		// Lifting one of two fingers keeps the flag set, so a new recording can only begin after
		// every finger is up.
		if (itsPointerIDs.Count == 0)
		{
			itsIsRecordingLinear = false;
			itsData.SetPointersActiveInWorkspace(false);
		}

		itsGuiHud.OnPointerUp(theData);
	}

	public override void OnPointerExit(PointerEventData theData)
	{
		// Unlike the other handlers, exit is forwarded to the HUD even while an overlay holds the
		// lock control.
		base.OnPointerExit(theData);

		itsGuiHud.OnPointerExit(theData);
	}

	/**
	 * Coordinate Helpers
	 * */

	public Vector3 GetCursorPosition()
	{
		// The screen-space z, the cursor's depth in front of the GUI camera, is reused as the
		// distance in front of the graphics camera.
		Vector3 aScreenSpacePosition = itsCameraManager.GetCameraGui().WorldToScreenPoint(itsCursor.transform.position);
		Vector3 aWorldSpacePosition = itsCameraManager.GetCameraGraphics().GetCamera().ScreenToWorldPoint(aScreenSpacePosition);

		return aWorldSpacePosition;
	}

	public Vector3 GetFirstFingerPosition()
	{
		int aFirstID = itsPointerIDs[0];
		// The pointer position converts with z 0, so the world point lies at the graphics camera's
		// own depth.
		Vector3 aControlSpacePos = itsPointerPositions[aFirstID];
		Vector3 aWorldSpacePosition = itsCameraManager.GetCameraGraphics().GetCamera().ScreenToWorldPoint(aControlSpacePos);

		return aWorldSpacePosition;
	}

	public Vector3 GetDirectionBetweenTwoPointers()
	{
		return itsDirectionBetweenTwoPointers;
	}

	/// <summary>
	/// Scales the normalized control position by the rect size and shifts y by half the height;
	/// e.g. normalized (0.25, -0.1) in an 800 by 600 rect gives (200, 240). With no pointers or
	/// more than two, both the cursor and the stored direction keep their last values.
	/// </summary>
	private void CalculateCursorPosition()
	{
		Vector2 aCursorPosition = Vector2.zero;
		if (itsPointerIDs.Count == 1)
		{
			int aFirstIndex = itsPointerIDs[0];
			Vector2 aPos = itsPointerPositions[aFirstIndex];

			aCursorPosition = GetNormalizedControlSpacePosition(aPos);
			aCursorPosition.x *= GetRectTransform().rect.width;
			aCursorPosition.y *= GetRectTransform().rect.height;
			aCursorPosition.y += GetRectTransform().rect.height / 2;

			itsCursorRectTransform.anchoredPosition = aCursorPosition;
			itsDirectionBetweenTwoPointers = Vector3.up;
		}
		else if (itsPointerIDs.Count == 2)
		{
			//Positions
			int aFirstIndex = itsPointerIDs[0];
			Vector2 aPosFirst = itsPointerPositions[aFirstIndex];
			Vector2 aFirstPositionNormalized = GetNormalizedControlSpacePosition(aPosFirst);
			aFirstPositionNormalized.x *= GetRectTransform().rect.width;
			aFirstPositionNormalized.y *= GetRectTransform().rect.height;
			aFirstPositionNormalized.y += GetRectTransform().rect.height / 2;

			int aSecondIndex = itsPointerIDs[1];
			Vector2 aPosSecond = itsPointerPositions[aSecondIndex];
			Vector2 aSecondPositionNormalized = GetNormalizedControlSpacePosition(aPosSecond);
			aSecondPositionNormalized.x *= GetRectTransform().rect.width;
			aSecondPositionNormalized.y *= GetRectTransform().rect.height;
			aSecondPositionNormalized.y += GetRectTransform().rect.height / 2;

			//Direction
			itsDirectionBetweenTwoPointers = itsPointerPositions[itsPointerIDs[0]] - itsPointerPositions[itsPointerIDs[1]];
			itsDirectionBetweenTwoPointers.z = 0;
			itsDirectionBetweenTwoPointers.Normalize();

			// With two fingers the cursor sits at their midpoint in rect coordinates.
			aCursorPosition = (aFirstPositionNormalized + aSecondPositionNormalized) / 2.0f;
			itsCursorRectTransform.anchoredPosition = aCursorPosition;
		}
	}
}
