/*
 * Plays a keyframe animation by setting this scene graph node's alpha, depth, scale, position and
 * rotation from a precomputed frame array. The constructor turns the animation types into flags
 * and builds that array in one of four ways: Catmull-Rom resampling of the source keyframes, a
 * plain copy of them, a generated circle for linear rotation, or a generated straight segment for
 * the other linear types. UpdateAnimations advances the current time on each tick unless the
 * animation is paused or under manual control. Animate then wraps current time plus offset into
 * the animation length, finds the two neighbouring frames and applies them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TTSceneGraphAnimation : TTSceneGraphNode
{
	// ================================================================================================================
	// DATA.
	// ================================================================================================================

	// ------------------------------------------------------
	// CONSTANTS.
	// ------------------------------------------------------

	private int itsFramesPerSecond = 60;
	private int itsFramesPerSecondLinearRotation = 180;
	/// <summary>
	/// Loaded from the global setting in the constructor. When false, non-linear animations index
	/// the copied source keyframes directly instead of resampled frames.
	/// </summary>
	private bool itsDoCatmullRomInterpolation = false;


	// ------------------------------------------------------
	// VARS.
	// ------------------------------------------------------

	private bool itsPaused = true;
	/// <summary>
	/// Multiplier on elapsed time in ProgressAnimationTime.
	/// </summary>
	private float itsSpeed = 1.0f;
	/// <summary>
	/// Extra time multiplier, applied only when a linear animation type is present.
	/// </summary>
	private float itsLinearAnimationStrength = 1.0f;

	/// <summary>
	/// The constructor stores the caller's list itself, not a copy, and GetAnimationTypes hands
	/// back that same list. The flags below are computed from it once, in the constructor.
	/// </summary>
	private List<TTAnimation.eAnimationType> itsAnimationTypes = new List<TTAnimation.eAnimationType>();
	private TTSceneGraphNode itsNode;
	/// <summary>
	/// Source keyframes in time order. The last one's time is the animation length. The linear
	/// setup methods overwrite some of these times.
	/// </summary>
	private TTAnimationKeyFrame[] itsKeyFrames;
	/// <summary>
	/// The frames Animate actually reads. Depending on the constructor path, this is either a copy
	/// of itsKeyFrames or frames sampled at itsFramesPerSecond.
	/// </summary>
	private TTAnimationKeyFrame[] itsKeyFramesOptimizedForward;
	
	private bool itsManualControlEnabled;
	/// <summary>
	/// Added to the current time before wrapping, so several animations can share a clock yet play
	/// at different phases.
	/// </summary>
	private float itsAnimationTimeOffset;
	private float itsAnimationTimeCurrent;
	
	/// <summary>
	/// Set once in the constructor. Animate applies a channel only when its flag is set.
	/// </summary>
	private bool itsHasAlphaAnimation = false;
	private bool itsHasTransformAnimation = false;
	private bool itsHasLinearAnimation = false;
	private bool itsHasDepthAnimation = false;

	private Vector2 itsLinearTransformDirectionLocal;

	/// <summary>
	/// Scratch vector reused by CalculateLinearRotationKeyFrame.
	/// </summary>
	Vector3 aVectorCache = new Vector3();
	
	
	
	// ================================================================================================================
	// PUBLIC.
	// ================================================================================================================
	
	// ----------------------------------------------------------------------------------------------------------------
	// METHODS.
	// ----------------------------------------------------------------------------------------------------------------
	
	public TTSceneGraphAnimation(System.Guid theNodeID, string theName, TTSceneGraph theSceneGraph, TTUniverse theUniverse, TTSceneGraphNode theNode, TTAnimationKeyFrameBase[] theKeyFrames, List<TTAnimation.eAnimationType> theAnimationTypes, float theSpeed, float theLinearAnimationStrength) : base(theNodeID, false, theName, false, theSceneGraph, theUniverse)
	{
		// Read before the frames are built, because the default path resamples only when this is
		// true.
		itsDoCatmullRomInterpolation = TTGlobals.GetSetting(TTSetting.EnableCatmullRom);

		itsIsImportantForDepth = false;
		itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();

		// An array cast that checks the runtime element type; it throws InvalidCastException if
		// the array was not created as TTAnimationKeyFrame[].
		itsKeyFrames = (TTAnimationKeyFrame[])theKeyFrames;
		itsAnimationTypes = theAnimationTypes;

		if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eAlpha) == true)
		{
			itsHasAlphaAnimation = true;
		}

		if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eDepth) == true)
		{
			itsHasDepthAnimation = true;
		}

		// Every linear type also counts as a transform, because the generated frames carry
		// position and rotation for Animate to apply.
		if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eTransform) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformHorizontal) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformVertical) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale) == true)
		{
			itsHasTransformAnimation = true;
		}

		if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformHorizontal) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformVertical) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale) == true)
		{
			itsHasLinearAnimation = true;
		}

		// Must run before CalculateFramesForLinearRotation and before any Animate call, so that
		// frame generation and frame lookup use the same rate.
		if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation) == true)
		{
			itsFramesPerSecond = itsFramesPerSecondLinearRotation;
		}

		itsSpeed = theSpeed;
		itsLinearAnimationStrength = theLinearAnimationStrength;
		
		itsNode = theNode;

		// Chooses how itsKeyFramesOptimizedForward is built. Rotation takes priority, and any
		// other linear type uses the straight-segment generator.
		if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation) == true)
		{
			CalculateFramesForLinearRotation();
		}
		else if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformHorizontal) == true ||
		         itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformVertical) == true ||
		         itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale) == true)
		{
			CalculateFramesForLinearTransform();
		}
		else if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale) == true)
		{
			CalculateFramesForLinearScale();
		}
		else
		{
			CalculateHighResolutionOptimizedAnimationKeyFrames();
		}
	}
	
	public System.Guid GetNodeID()
	{
		return itsNode.GetID();
	}

	public List<TTAnimation.eAnimationType> GetAnimationTypes()
	{
		return itsAnimationTypes;
	}
	
	/// <summary>
	/// For linear types, a zero offset leaves the value in place, so the offset
	/// CalculateFramesForLinearTransform set at construction survives. Other types always take the
	/// argument. Animate then applies the pose once, even when the animation starts paused.
	/// </summary>
	public void StartAnimation(float theAnimationCreateTime, float theAnimationTimeOffset, bool theIsPaused)
	{
		itsAnimationTimeCurrent = theAnimationCreateTime;

		if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformHorizontal) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformVertical) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformRotation) == true ||
		    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eLinearTransformScale) == true)
		{
			if (theAnimationTimeOffset != 0)
			{
				itsAnimationTimeOffset = theAnimationTimeOffset;
			}
		}
		else
		{
			itsAnimationTimeOffset = theAnimationTimeOffset;
		}
		itsPaused = theIsPaused;
		Animate();
	}

	public bool GetIsPaused()
	{
		return itsPaused;
	}

	public void SetPaused(bool thePaused)
	{
		itsPaused = thePaused;
	}

	public float GetDepthChange()
	{
		return 0.0f;
	}

	/// <summary>
	/// The current time is wrapped into [0, length) by Animate, so after any Animate call this lies
	/// in [0, 1). The offset is not included.
	/// </summary>
	public float GetPercent()
	{
		return GetAnimationTimeCurrent() / GetAnimationLength();
	}

	/// <summary>
	/// The difference is a fraction of theLongestAnimationTime. Mathf.Lerp clamps its factor, so
	/// magnitudes above 1 count as 1. For example, a difference of -0.25 with a longest time of 4
	/// subtracts 1 second from the offset.
	/// </summary>
	public void ModifyAnimationOffsetNormalized(float theDifference, float theLongestAnimationTime)
	{
		float anAbsoluteDifference = Mathf.Abs(theDifference);
		float anAnimationOffset = Mathf.Lerp(0, theLongestAnimationTime, anAbsoluteDifference);

		float aDirection = 1;

		if (theDifference < 0)
		{
			aDirection = -1;
		}

		itsAnimationTimeOffset += aDirection * anAnimationOffset;
		Animate();
	}
	
	/// <summary>
	/// The argument is treated as seconds, not as a fraction. Its sign is dropped and it is wrapped
	/// by the length, so 2.5 with a length of 2 gives an offset of 0.5.
	/// </summary>
	public void SetAnimationOffsetNormalized(float theNormalizedOffset)
	{
		float anAbsoluteOffset = Mathf.Abs(theNormalizedOffset);
		anAbsoluteOffset %= GetAnimationLength();
		
		if (anAbsoluteOffset > 0)
		{
			itsAnimationTimeOffset = anAbsoluteOffset;
		}
		else
		{
			itsAnimationTimeOffset = -anAbsoluteOffset;
		}
		
		Animate();
	}
	
	public float GetAnimationTimeCurrent()
	{
		return itsAnimationTimeCurrent;
	}
	
	/// <summary>
	/// Unlike SetAnimationTimeOffset, this does not call Animate, so the pose changes only on the
	/// next Animate.
	/// </summary>
	public void SetAnimationTimeCurrent(float theAnimationTimeCurrent)
	{
		itsAnimationTimeCurrent = theAnimationTimeCurrent;
		
	}
	
	public float GetAnimationTimeOffset()
	{
		return itsAnimationTimeOffset;
	}
	
	public void SetAnimationTimeOffset(float theOffset)
	{
		itsAnimationTimeOffset = theOffset;
		Animate();
	}
	
	/// <summary>
	/// Assumes at least one keyframe and that the keyframes are in time order. CalculateCorrectTime
	/// needs this value to be positive.
	/// </summary>
	public float GetAnimationLength()
	{
		return itsKeyFrames [itsKeyFrames.Length - 1].GetTime();
	}
	
	/// <summary>
	/// While enabled, UpdateAnimations stops advancing time. The offset setters still reapply the
	/// pose.
	/// </summary>
	public void SetManualControlEnabled()
	{
		itsManualControlEnabled = true;
	}
	
	public bool GetManualControlEnabled()
	{
		return itsManualControlEnabled;
	}
	
	public void SyncAnimation(float theAnimationTimeCurrent, float theSessionTime)
	{
	}
	
	public void SetManualControlDisabled()
	{
		itsManualControlEnabled = false;
	}
	
	// ----------------------------------------------------------------------------------------------------------------
	// PRIVATE.
	// ----------------------------------------------------------------------------------------------------------------
	
	// ------------------------------------------------
	// ANIMATION KEY FRAMES.
	// ------------------------------------------------
	
		private void CalculateHighResolutionOptimizedAnimationKeyFrames()
		{
		// With fewer than two keyframes there is nothing to interpolate, and
		// CatmullRomInterpolateKeyFrame would divide by a zero span.
		if (itsKeyFrames.Length < 2)
		{
			itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[itsKeyFrames.Length];
			itsKeyFrames.CopyTo(itsKeyFramesOptimizedForward, 0);
			return;
		}

		float anAnimationLength = GetAnimationLength();
		
		// The step is shortened so that the frames exactly fill the length. For example, a length
		// of 2.5 at 60 fps gives 150 frames spaced 1/60 second apart, the first at time 0.
		int aFrameCount = Mathf.CeilToInt (anAnimationLength * itsFramesPerSecond);
		float aStepSize = anAnimationLength / aFrameCount;

		// Without resampling, Animate indexes this copy by the ratio of time to length instead of
		// by frames per second.
		if (itsDoCatmullRomInterpolation == false)
		{
			itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[itsKeyFrames.Length];
			itsKeyFrames.CopyTo(itsKeyFramesOptimizedForward, 0);
		}
		else
		{
			itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[aFrameCount];

			float aNextFrameTime = 0;

			for (int i = 0; i < itsKeyFramesOptimizedForward.Length; i++)
			{
				TTAnimationKeyFrame aNewOptimizedKeyFrame = CatmullRomInterpolateKeyFrame(aNextFrameTime);
				itsKeyFramesOptimizedForward[i] = aNewOptimizedKeyFrame;
				aNextFrameTime += aStepSize;
			}

			// Runs after sampling because it compares neighbouring sampled rotations.
			AdaptTimeForFlips();
		}
	}

	/// <summary>
	/// When the forward direction flips sign between two neighbouring frames, the later frame gets
	/// the earlier frame's time. Animate sees the equal times and snaps to the later frame instead
	/// of blending through the flip.
	/// </summary>
	private void AdaptTimeForFlips()
	{
		for (int i = 0; i < itsKeyFramesOptimizedForward.Length; i++)
		{
			TTAnimationKeyFrame aKeyFrame1 = itsKeyFramesOptimizedForward[i];
			// This skips the final pair, so the last frame is never adjusted.
			if (i + 1 < itsKeyFramesOptimizedForward.Length - 1)
			{
				TTAnimationKeyFrame aKeyFrame2 = itsKeyFramesOptimizedForward[i + 1];
				
				if (CheckForFlip(aKeyFrame1.itsRotation, aKeyFrame2.itsRotation) == true)
				{
					aKeyFrame2.SetTime(aKeyFrame1.GetTime());
				}
			}
		}
	}

	/// <summary>
	/// Builds frames on a circle around keyframe 0's position that starts at the parent's local
	/// origin, while the rotation turns once over the animation length.
	/// </summary>
	void CalculateFramesForLinearRotation()
	{
		// Moves a keyframe's time to 1 second. With exactly three keyframes, or with one, this
		// makes the animation length 1.
		if (itsKeyFrames.Length > 2)
		{
			itsKeyFrames[2].SetTime(1);
		}
		else
		{
			itsKeyFrames[0].SetTime(1);
		}

		float anAnimationLength = GetAnimationLength();

		// The step is a fixed 1/180 second, not the length divided by the frame count. Frame index
		// i therefore lies at i/180 seconds, which matches how Animate looks frames up.
		int aFrameCount = Mathf.CeilToInt (anAnimationLength * itsFramesPerSecondLinearRotation);
		float aStepSize = 1.0f / itsFramesPerSecondLinearRotation;

		itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[aFrameCount];

		float aNextFrameTime = 0;

		Vector2 aPivotPosition2 = itsKeyFrames[0].itsPosition;
		Vector2 aDirectionToPivot2 = -1 * aPivotPosition2;
		// Vector3.Angle gives 0 to 180 degrees measured from +y. Mirroring it for negative x gives
		// a full-circle angle whose sine and cosine, times the radius, rebuild aDirectionToPivot2.
		float aStartAngle = Vector3.Angle(Vector3.up, aDirectionToPivot2);

		// Angle is counter-clockwise.
		if (aDirectionToPivot2.x < 0)
		{
			aStartAngle = 360 - aStartAngle;
		}

		// Because the circle's offset at the start angle equals minus the pivot, the first frame
		// lands at pivot plus minus-pivot, which is the local origin.
		float aRadius = aDirectionToPivot2.magnitude;

		for (int i = 0; i < itsKeyFramesOptimizedForward.Length; i++)
		{
			TTAnimationKeyFrame aNewOptimizedKeyFrame = CalculateLinearRotationKeyFrame(aNextFrameTime, aPivotPosition2, aRadius, aDirectionToPivot2, aStartAngle);
			itsKeyFramesOptimizedForward[i] = aNewOptimizedKeyFrame;
			aNextFrameTime += aStepSize;
		}
	}

	/// <summary>
	/// Needs at least three keyframes. Frames run in a straight line from keyframe 1's position
	/// toward keyframe 2's position, with identity rotation, scale 1, depth 0 and alpha 1.
	/// </summary>
	void CalculateFramesForLinearTransform()
	{
		Vector3 aSourceKeyFramePosition = itsKeyFrames[1].itsPosition;
		Vector3 aTargetKeyFramePosition = itsKeyFrames[2].itsPosition;

		float aDistance = Vector3.Distance(aTargetKeyFramePosition, aSourceKeyFramePosition);

		// Fraction of the segment lying between its start and the local origin, assuming the
		// segment passes through the origin. For example, from (-3, 0) to (3, 0) the distance is 6
		// and the fraction is 0.5.
		float aStartTimeFraction = aSourceKeyFramePosition.magnitude / aDistance;

		itsKeyFrames[2].SetTime(1);

		float anAnimationLength = GetAnimationLength();
		
		int aFrameCount = Mathf.CeilToInt (anAnimationLength * itsFramesPerSecond);
		float aStepSize = 1.0f / itsFramesPerSecond;
		
		itsKeyFramesOptimizedForward = new TTAnimationKeyFrame[aFrameCount];
		
		float aNextFrameTime = 0;

		for (int i = 0; i < itsKeyFramesOptimizedForward.Length; i++)
		{
			// Uses i over the frame count, so the last frame stops one step short of the target.
			float aLerpValue = (float)i / (float)itsKeyFramesOptimizedForward.Length;
			Vector3 aCurrentPosition = Vector3.Lerp(aSourceKeyFramePosition, aTargetKeyFramePosition, aLerpValue);
			TTAnimationKeyFrame aNewOptimizedKeyFrame = new TTAnimationKeyFrame(aNextFrameTime, aCurrentPosition, Quaternion.identity, 1, 0, 1);
			itsKeyFramesOptimizedForward[i] = aNewOptimizedKeyFrame;
			aNextFrameTime += aStepSize;
		}


		// Shifts playback so that time 0 sits at the origin. In the example, a length of 1 gives
		// an offset of 0.5, and Animate reads frame 30 of 60 at position (0, 0).
		itsAnimationTimeOffset = GetAnimationLength() * aStartTimeFraction;
	}

	void CalculateFramesForLinearScale()
	{
	}

	/// <summary>
	/// Maps time to a full turn over the length. Sine drives x and cosine drives y, so at a quarter
	/// of the length a pivot of (0, -2) with start angle 0 gives position (2, -2), with the z
	/// rotation at 270 degrees.
	/// </summary>
	TTAnimationKeyFrame CalculateLinearRotationKeyFrame(float theAnimationTime, Vector3 thePivot, float theRadius, Vector3 theDirectionToPivot, float theStartAngle)
	{
		float aNormalizedTime = 360 * theAnimationTime / GetAnimationLength();

		float anAngle = aNormalizedTime + theStartAngle;

		float aPositionX = Mathf.Sin(Mathf.Deg2Rad * anAngle) * theRadius;
		float aPositionY = Mathf.Cos(Mathf.Deg2Rad * anAngle) * theRadius;

		aVectorCache.x = aPositionX;
		aVectorCache.y = aPositionY;
		aVectorCache.z = 0;

		Vector3 aPosition = aVectorCache + thePivot;

		float aRotation = 360 - aNormalizedTime;
		Quaternion aRotationQuat = Quaternion.Euler(0, 0, aRotation);

		TTAnimationKeyFrame aNewOptimizedKeyFrame = new TTAnimationKeyFrame(theAnimationTime, aPosition, aRotationQuat, 1, 0, 1);
		return aNewOptimizedKeyFrame;
	}

	/// <summary>
	/// Callers must pass a time below the last keyframe's time. With three or more keyframes, no
	/// bracketing pair is found otherwise and aNextKeyFrame stays null.
	/// </summary>
	TTAnimationKeyFrame CatmullRomInterpolateKeyFrame(float theAnimationTime)
	{
		TTAnimationKeyFrame aLastLastKeyFrame = null;
		TTAnimationKeyFrame aLastKeyFrame = null;
		TTAnimationKeyFrame aNextKeyFrame = null;
		TTAnimationKeyFrame aNextNextKeyFrame = null;

		if (itsKeyFrames.Length == 1)
		{
			aLastKeyFrame = itsKeyFrames[0];
			aNextKeyFrame = itsKeyFrames[0];
		}
		else if (itsKeyFrames.Length == 2)
		{
			aLastKeyFrame = itsKeyFrames[0];
			aNextKeyFrame = itsKeyFrames[1];
		}
		else // We have more than two keyframes.
		{
			// Finds the first keyframe, from index 1 on, whose time is later than the requested
			// time; it and the keyframe before it bracket that time.
			for (int i = 1; i < itsKeyFrames.Length; i++)
			{
				TTAnimationKeyFrame aKeyFrame = itsKeyFrames[i];

				if (aKeyFrame.GetTime() > theAnimationTime)
				{
					aNextKeyFrame = aKeyFrame;
					aLastKeyFrame = itsKeyFrames[i - 1];

					// The spline is used only when index i is above 2 and a keyframe exists after
					// it. Otherwise position falls back to a linear blend.
					if (itsKeyFrames.Length - i >= 2 && i > 2)
					{
						aNextNextKeyFrame = itsKeyFrames[i + 1];
						aLastLastKeyFrame = itsKeyFrames[i - 2];
					}

					break;
				}
			}
		}

		// The local progress between the two bracketing keyframes, from 0 to 1. For example,
		// keyframes at 1 s and 3 s with a time of 1.5 s give 0.25.
		float aLength = aNextKeyFrame.GetTime() - aLastKeyFrame.GetTime();
		float anPercentage = (theAnimationTime - aLastKeyFrame.GetTime()) / aLength;


		Quaternion anInterpolatedRotation = Quaternion.Lerp(aLastKeyFrame.itsRotation, aNextKeyFrame.itsRotation, anPercentage);
		Vector2 anInterpolatedPosition = Vector2.zero;

		// Only the position follows the spline, and only in 2D. Rotation, scale, depth and alpha
		// are always blended linearly.
		if (aLastLastKeyFrame != null && aNextNextKeyFrame != null)
		{
			anInterpolatedPosition = CatmullPointOnCurve(aLastLastKeyFrame.itsPosition, aLastKeyFrame.itsPosition, aNextKeyFrame.itsPosition, aNextNextKeyFrame.itsPosition, anPercentage);
		}
		else
		{
			anInterpolatedPosition = Vector2.Lerp(aLastKeyFrame.itsPosition, aNextKeyFrame.itsPosition, anPercentage);
		}

		float anInterpolatedScale = Mathf.Lerp(aLastKeyFrame.itsScale, aNextKeyFrame.itsScale, anPercentage);
		float anInterpolatedDepth = Mathf.Lerp(aLastKeyFrame.itsDepth, aNextKeyFrame.itsDepth, anPercentage);
		float anInterpolatedAlpha = Mathf.Lerp(aLastKeyFrame.itsAlpha, aNextKeyFrame.itsAlpha, anPercentage);

		TTAnimationKeyFrame aNewOptimizedKeyFrame = new TTAnimationKeyFrame(theAnimationTime, anInterpolatedPosition, anInterpolatedRotation, anInterpolatedScale, anInterpolatedDepth, anInterpolatedAlpha);

		return aNewOptimizedKeyFrame;
	}

	/// <summary>
	/// Rotates the forward axis by each rotation and compares the signs of the resulting z
	/// components. Rotations of 0 and 180 degrees about y give z values of 1 and -1, which counts
	/// as a flip. Rotations only about z never flip, and a z of exactly zero never counts.
	/// </summary>
	private bool CheckForFlip(Quaternion theRotationKeyFrame1, Quaternion theRotationKeyFrame2)
	{
		Vector3 anEulerAngles1 = theRotationKeyFrame1 * Vector3.forward;
		Vector3 anEulerAngles2 = theRotationKeyFrame2 * Vector3.forward;

		float aDotA = Vector3.Dot(anEulerAngles1, Vector3.forward);
		float aDotB = Vector3.Dot(anEulerAngles2, Vector3.forward);

		if ((aDotA >  0.0f && aDotB < 0.0f) ||
		    (aDotA < 0.0f && aDotB > 0.0f))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// The four lists are parallel and read by the same index, so each must be at least as long as
	/// theListOfStartTimes. Each entry holds position and rotation constant on the frames strictly
	/// inside its time span.
	/// </summary>
	void RemoveInterpolationForKeyFrames(List<float> theListOfStartTimes, List<Vector3> theListOfPositions, List<Quaternion> theListOfRotations, List<float> theListOfEndTimes)
	{
		for(int i = 0;  i < theListOfStartTimes.Count; i++)
		{
			float aStartTime = theListOfStartTimes[i];
			Vector3 aPosition = theListOfPositions[i];
			Quaternion aRotation = theListOfRotations[i];
			float anEndTime = theListOfEndTimes[i];

			for (int j = 0; j < itsKeyFramesOptimizedForward.Length; j++)
			{
				if (j > 0)
				{
					TTAnimationKeyFrame aKeyFrame = itsKeyFramesOptimizedForward[j];

					// Frame 0 is never changed, and frames exactly at a span's start or end keep
					// their interpolated values.
					if (aKeyFrame.GetTime() > aStartTime && aKeyFrame.GetTime() < anEndTime)
					{
						aKeyFrame.itsPosition = aPosition;
						aKeyFrame.itsRotation = aRotation;
					}
				}
			}
		}
	}

	 /// <summary>
	 /// Uniform Catmull-Rom segment between p1 and p2: t = 0 returns p1 and t = 1 returns p2. At t
	 /// = 0.5 the weights are -0.0625, 0.5625, 0.5625 and -0.0625, which sum to 1.
	 /// </summary>
	 public static Vector2 CatmullPointOnCurve(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t, bool theNormalized = false)
	 {
		 Vector2 aPointOnCurve = Vector2.zero;

		//Catmull = 0.5 *((2 x P1) + (-P0 + P2) x t + (2 x P0 - 5 x P1 + 4 x P2 - P3) x t2 + (-P0 + 3 x P1- 3 x P2 + P3) x t3)
		
		var factor1 = (((-t + 2f) * t) - 1f) * t * 0.5f;//-0.5f * t3 + t2 - 0.5f * t;
		var factor2 = (((3f * t - 5f) * t) * t + 2f) * 0.5f;//1.5f * t3 - 2.5f * t2 + 1.0f;
		var factor3 = (((-3f * t + 4f) * t) + 1f) * t * 0.5f; //-1.5f * t3 + 2.0f * t2 + 0.5f * t;
		var factor4 = ((t - 1f) * t) * t * 0.5f; //0.5f * t3 - 0.5f * t2;
		
		aPointOnCurve.x =  p0.x * factor1 + p1.x * factor2 + p2.x * factor3 + p3.x * factor4;
		aPointOnCurve.y =  p0.y * factor1 + p1.y * factor2 + p2.y * factor3 + p3.y * factor4;
		return aPointOnCurve;
	}

	/// <summary>
	/// Draws small spheres at every precomputed frame and larger spheres at each source keyframe
	/// after the first, placed with the parent's local-to-world matrix. A sphere is yellow when its
	/// rotation flips relative to the previous keyframe and black otherwise. The previous gizmo
	/// colour is restored afterwards.
	/// </summary>
	public void DrawGizmos(Vector3 theParentPosition)
	{
		if (itsKeyFramesOptimizedForward != null)
		{
			foreach(TTAnimationKeyFrame aKeyFrame in itsKeyFramesOptimizedForward)
			{
				Vector3 aPosition = GetParent ().GetTransform().localToWorldMatrix.MultiplyPoint((Vector3)aKeyFrame.itsPosition);

				Gizmos.DrawSphere(aPosition, 0.1f);
			}

			Color aColor = Gizmos.color;

			for (int i = 0; i < itsKeyFrames.Length - 1; i++)
			{
				TTAnimationKeyFrame aKeyFrame1 = itsKeyFrames[i];
				TTAnimationKeyFrame aKeyFrame2 = itsKeyFrames[i + 1];

				Vector3 aPosition = GetParent ().GetTransform().localToWorldMatrix.MultiplyPoint((Vector3)aKeyFrame2.itsPosition);

				Gizmos.color = Color.black;

				if (CheckForFlip(aKeyFrame1.itsRotation, aKeyFrame2.itsRotation) == true)
				{
					Gizmos.color = Color.yellow;
				}

				Gizmos.DrawSphere(aPosition, 0.3f);
			}

			Gizmos.color = aColor;
		}
	}

	public void SetSpeed(float theSpeed)
	{
		itsSpeed = theSpeed;
	}

	public float GetSpeed()
	{
		return itsSpeed;
	}

	public void SetLinearAnimationStrength(float theStrength)
	{
		itsLinearAnimationStrength = theStrength;
	}

	public float GetLinearAnimationStrength()
	{
		return itsLinearAnimationStrength;
	}

	/// <summary>
	/// Called each tick. Time moves only while the animation is unpaused and not under manual
	/// control.
	/// </summary>
	public void UpdateAnimations()
	{
		if (itsManualControlEnabled == false && itsPaused == false)
		{
			ProgressAnimationTime();
		}
	}
	
	private void ProgressAnimationTime()
	{
		float aSpeedFactor = 1.0f;

		if (itsHasLinearAnimation == true)
		{
			aSpeedFactor = itsLinearAnimationStrength;
		}
		
		// For example, a delta of 0.016 s with speed 2 and linear strength 0.5 advances the time
		// by 0.016 s.
		itsAnimationTimeCurrent += Time.deltaTime * itsSpeed * aSpeedFactor;
		Animate();
	}
	
	/// <summary>
	/// Closed when the first and last source keyframes match according to IsTheSameAs.
	/// </summary>
	private bool GetIsClosedLoop()
	{
		bool aIsClosedLoop = itsKeyFrames [0].IsTheSameAs(itsKeyFrames [itsKeyFrames.Length - 1]);
		return aIsClosedLoop;
	}
	
	/// <summary>
	/// Wraps any time into [0, length). For example, -2.5 with a length of 1 becomes 0.5. The loop
	/// would not end for negative input if the length were zero.
	/// </summary>
	private float CalculateCorrectTime(float theTime)
	{
		float aTime = theTime;
		
		while (aTime < 0)
		{
			aTime += GetAnimationLength ();
		}
		
		aTime %= GetAnimationLength();
		
		return aTime;
	}

	/// <summary>
	/// Works in world space. A position more than half the world size past centre on one axis is
	/// moved back by one world size, so x = 12 in a 20-wide world becomes -8. Only the first axis
	/// that fails is corrected, and the result is returned in the parent's local space.
	/// </summary>
	protected Vector2 RestrictAnimationPosition(Vector3 thePosition)
	{
		Vector2 aPosition = GetParent ().GetTransform().localToWorldMatrix.MultiplyPoint(thePosition);
		
		Vector2 aModifiedPosition = aPosition;
		
		Vector2 aMoveVectorX = new Vector2(itsUniverse.WorldSize.x, 0);
		Vector2 aMoveVectorY = new Vector2(0, itsUniverse.WorldSize.y);
		
		if (aPosition.x < -itsUniverse.WorldSize.x / 2)
		{
			aModifiedPosition = aModifiedPosition + aMoveVectorX;
		}
		else if (aPosition.x > itsUniverse.WorldSize.x / 2)
		{
			aModifiedPosition -= aMoveVectorX;
		}
		else if (aPosition.y < -itsUniverse.WorldSize.y / 2)
		{
			aModifiedPosition += aMoveVectorY;
		}
		else if (aPosition.y > itsUniverse.WorldSize.y / 2)
		{
			aModifiedPosition -= aMoveVectorY;
		}


		return GetParent().GetTransform().worldToLocalMatrix.MultiplyPoint(aModifiedPosition);
	}

	
	public void Animate()
	{
		// Wrapping the stored time first keeps it bounded, so long runs do not lose float
		// precision. The sum with the offset is then wrapped again.
		itsAnimationTimeCurrent = CalculateCorrectTime(itsAnimationTimeCurrent);
		float anAnimationTime = itsAnimationTimeCurrent + itsAnimationTimeOffset;
		anAnimationTime = CalculateCorrectTime(anAnimationTime);

		float aFrameAnimationTime = anAnimationTime * itsFramesPerSecond;

		if (itsDoCatmullRomInterpolation == false)
		{
			if (itsAnimationTypes.Contains(TTAnimation.eAnimationType.eTransform) ||
			    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eAlpha) ||
			    itsAnimationTypes.Contains(TTAnimation.eAnimationType.eDepth))
			{
				// Here the frames are the copied source keyframes, so the index is the fraction of
				// length times the keyframe count. For example, four keyframes, a length of 3 and
				// a time of 1.5 give index 2.0.
				aFrameAnimationTime = (anAnimationTime / GetAnimationLength()) * itsKeyFrames.Length;
			}
		}

		// Floor and ceiling pick the two frames around the index. When the index is a whole
		// number, both are the same frame.
		int aFrameAnimationTimeLow = Mathf.FloorToInt(aFrameAnimationTime);
		if (aFrameAnimationTimeLow < 0)
		{
			aFrameAnimationTimeLow = 0;
		}

		int aFrameAnimationTimeHigh = Mathf.CeilToInt(aFrameAnimationTime);
		if (aFrameAnimationTimeHigh > itsKeyFramesOptimizedForward.Length - 1)
		{
			aFrameAnimationTimeHigh = itsKeyFramesOptimizedForward.Length - 1;
		}

		// The fractional part of the index. For example, an index of 10.4 reads frames 10 and 11
		// with a blend of 0.4.
		float aLerpValue = aFrameAnimationTime - aFrameAnimationTimeLow;

		TTAnimationKeyFrame aLowFrame = itsKeyFramesOptimizedForward[aFrameAnimationTimeLow];
		TTAnimationKeyFrame aHighFrame = itsKeyFramesOptimizedForward[aFrameAnimationTimeHigh];

		// Alpha and depth use the lower frame without blending. Only the transform channels are
		// interpolated.
		if (itsHasAlphaAnimation == true)
		{
			SetAlphaLocal(aLowFrame.itsAlpha);
		}
		
		if (itsHasTransformAnimation == true)
		{
			float anInterpolatedScale = Mathf.Lerp(aLowFrame.itsScale, aHighFrame.itsScale, aLerpValue);
			Vector3 anInterpolatedPosition = Vector3.Lerp(aLowFrame.itsPosition, aHighFrame.itsPosition, aLerpValue);
			Quaternion anInterpolatedRotation = Quaternion.Lerp(aLowFrame.itsRotation, aHighFrame.itsRotation, aLerpValue);

			// Equal times mean either the same frame or a pair that AdaptTimeForFlips marked, so
			// the later frame is used as is to avoid blending across the flip.
			if (aLowFrame.GetTime() == aHighFrame.GetTime())
			{
				anInterpolatedScale = aHighFrame.itsScale;
				anInterpolatedPosition = aHighFrame.itsPosition;
				anInterpolatedRotation = aHighFrame.itsRotation;
			}

			SetScaleLocal(anInterpolatedScale);
			SetPositionLocal(anInterpolatedPosition, true);
			SetRotationLocal(anInterpolatedRotation);
		}


		if (itsHasDepthAnimation == true)
		{
			SetDepth(aLowFrame.itsDepth);
		}
	}

	public override void SetDepthWorld(float theDepth)
	{
		base.SetDepthWorld(theDepth);
	}

}
