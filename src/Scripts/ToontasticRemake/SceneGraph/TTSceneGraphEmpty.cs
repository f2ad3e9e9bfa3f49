/*
 * A scene graph node with no content of its own that groups children, reports flip state from its
 * animations node, and keeps a bounds-center child transform. Its depth combines its own itsDepth
 * with its recording node's depth, and optionally the animations' depth, each clamped to [0, 1].
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class TTSceneGraphEmpty : TTSceneGraphNode, TTIFlipable
{
	//============================================================================================================
	// Declarations
	//============================================================================================================
	private Transform itsBoundsCenter; //We can't use the rotation / scale of the transform for BBox bounds Center


	//============================================================================================================
	// Constructor
	//============================================================================================================
	public TTSceneGraphEmpty(Guid theID, bool theIsFavourite, string theName, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : 
		base(theID, theIsFavourite, theName, true, theSceneGraph, theUniverse)
	{
		// Marks this node so RecalculateWorldDepth adds it to the depth-sorted list.
		itsIsImportantForDepth = true;

		InitializeBoundsCenter();
	}
	


	//============================================================================================================
	// Methods
	//============================================================================================================
	public bool GetIsFlipped()
	{
		// Flipped means the animations node's forward axis no longer points along world forward,
		// that is, the dot product is 0 or less.
		if (GetNodeAnimations() == null) return false;

		Transform theTransform = GetNodeAnimations().GetTransform();

		if (Vector3.Dot(Vector3.forward, theTransform.forward) > 0.0f) return false;

		return true;
	}

	public override float GetThickness()
	{
		return TTDataStoreNodeDepthManager.itsLineThickness;
	}
	
	private void InitializeBoundsCenter()
	{
		// A child transform that is moved to the bounds center only by position, so it does not
		// take on the node's own rotation or scale.
		itsBoundsCenter = new GameObject("BoundsCenter").transform;
		itsBoundsCenter.SetParent(GetTransform());
		itsBoundsCenter.localPosition = Vector3.zero;
		itsBoundsCenter.localRotation = Quaternion.identity;
		itsBoundsCenter.localScale = Vector3.one;
	}

	public override Color GetGizmoColor() 
	{
		return Color.blue;
	}


	public override void DrawGizmos()
	{
		base.DrawGizmos();

		Gizmos.DrawWireCube(itsBoundsCenter.position, Vector3.one * 1.5f);
		Gizmos.DrawSphere(GetTransform().position, 1.0f);
	}

	//BOUNDINGBOX
	public override Bounds? CalculateBounds()
	{
		// A null result leaves the center transform where it was.
		Bounds? theResult = base.CalculateBounds();

		if (theResult != null)
			itsBoundsCenter.position = ((Bounds)theResult).center;

		return theResult;
	}

	//BOUNDINGBOX
	public override Vector3 GetBoundsCenter()
	{
		return itsBoundsCenter.position;
	}


	//DEPTH
	public override float GetDepth()
	{
		// Own depth plus recording depth, clamped to [0, 1].
		float theResult = GetRecordingDepth();
		theResult = Mathf.Clamp(theResult, 0.0f, 1.0f);

		return theResult;
	}

	public override float GetDepthModyfiedByAnimations()
	{
		float theResult = 0.0f;

		TTSceneGraphAnimations theAnimations = GetNodeAnimations();

		if (theAnimations.GetAnimations().Count != 0)
		{
			// Animation depth, which can be negative, is added to the recording depth; for
			// example, 0.7 + 0.5 gives 1 after the clamp.
			theResult = GetRecordingDepth() + theAnimations.GetDepth();
		}
		else
		{
			theResult = GetRecordingDepth();
		}

		theResult = Mathf.Clamp(theResult, 0.0f, 1.0f);

		return theResult;
	}

	private float GetRecordingDepth()
	{
		TTSceneGraphNode theRecording = GetNodeRecording();

		if (theRecording == null)
		{
			return itsDepth;
		}

		// Without a recording node only itsDepth counts; for example, 0.4 + 0.3 gives 0.7.
		float theResult = itsDepth + theRecording.GetDepth();
		theResult = Mathf.Clamp(theResult, 0.0f, 1.0f);

		return theResult;
	}

	public override void SetDepth(float theDepth, bool theModifyRecordingNode = false)
	{
		if (theModifyRecordingNode)
		{
			// The recording node gets the difference, so its depth plus itsDepth equals the
			// target; for example, target 0.5 with itsDepth 0.2 gives the recording 0.3.
			GetNodeRecording().SetDepth(theDepth - itsDepth);
		}
		else
		{
			itsDepth = theDepth;
		}
	}
}
