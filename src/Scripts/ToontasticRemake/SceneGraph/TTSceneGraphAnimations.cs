/*
 * Keeps a stack of animations wrapped around one scene graph node and lets callers drive that
 * stack as a single unit. Each animation added is inserted as a new parent above the previous one,
 * and the newest animation hangs under the node's recording node, so transforms compose from the
 * recording downwards through every animation to this node. Removing an animation pops the newest
 * one, bakes its values into the scene graph node looked up by itsNodeID, and keeps that node's
 * depth unchanged. Speed, pause, offset and manual-control calls are forwarded to every animation,
 * while the getters read the first or the newest animation. A bounding box child caches the last
 * computed bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

public class TTSceneGraphAnimations : TTSceneGraphNode
{
	//============================================================================================================
	// Declarations
	//============================================================================================================
	private List<TTSceneGraphAnimation> itsAnimations;
	/// <summary>
	/// Position, rotation, scale and alpha restored on this node once the last animation is
	/// removed; the constructor sets them to zero, identity, 1 and 1.
	/// </summary>
	private Vector2                     itsPositionOffset;
	private Quaternion                  itsRotationOffset;
	private float                       itsScaleOffset;
	private float                       itsAlphaOffset;

	/// <summary>
	/// Id of the scene graph node these animations belong to; RemoveAnimation looks it up to copy
	/// values and keep its depth.
	/// </summary>
	private Guid itsNodeID;
	/// <summary>
	/// Caches bounds from CalculateBounds; GetBounds and GetBoundsCenter read it back, so they show
	/// the last non-null result.
	/// </summary>
	protected TTBoundingBox itsBoundingBox = null;

	//============================================================================================================
	// Constructor
	//============================================================================================================
	public TTSceneGraphAnimations(Guid theID, Guid theNodeID, string theName, TTSceneGraph theSceneGraph, TTUniverse theUniverse) :
		base(theID, false, theName, false, theSceneGraph, theUniverse)
	{
		itsAnimations = new List<TTSceneGraphAnimation>();
		itsPositionOffset = Vector2.zero;
		itsRotationOffset = Quaternion.identity;
		itsScaleOffset = 1.0f;
		itsAlphaOffset = 1.0f;

		{
			// The box is cloned from the scene graph's template and parented at identity under
			// this node, so it moves with the animated transform.
			TTBoundingBox theTemplate = itsSceneGraph.GetBoundingBoxTemplate();

			itsBoundingBox = GameObject.Instantiate(theTemplate);
			itsBoundingBox.transform.SetParent(GetTransform());

			itsBoundingBox.transform.localPosition = Vector3.zero;
			itsBoundingBox.transform.localRotation = Quaternion.identity;
			itsBoundingBox.transform.localScale = Vector3.one;
		}

		itsNodeID = theNodeID;
	}

	//============================================================================================================
	// Methods
	//============================================================================================================
	public TTSceneGraphAnimation AddAnimation(
		Guid theNodeID,
		TTSceneGraphNode theNode,
		TTAnimationKeyFrameBase[] theKeyFrames,
		List<TTAnimation.eAnimationType> theAnimationTypes,
		float theSpeed,
		float theLinearAnimationStrength,
		float theAnimationCreateTime,
		float theAnimationTimeOffset,
		bool theIsPaused)
	{
		TTSceneGraphAnimation theNewAnimation = new TTSceneGraphAnimation(
			theNodeID,
			"animation",
			itsSceneGraph,
			itsUniverse,
			theNode,
			theKeyFrames,
			theAnimationTypes,
			theSpeed,
			theLinearAnimationStrength);

		// The recording node becomes the parent of the newest animation, so the whole animation
		// chain sits under it.
		TTSceneGraphNode theRecording = theNode.GetNodeRecording();
		
		TTSceneGraphNode theLastNode = null;
		// With no animations yet, this node goes under the new animation; otherwise the previous
		// newest animation does. Adding A then B gives recording → B → A → this node.
		if (itsAnimations.Count == 0)
		{
			theLastNode = this;
			theLastNode.SetParent(theNewAnimation);
		}
		else
		{
			TTSceneGraphAnimation theLastAnim = itsAnimations[itsAnimations.Count - 1];
			theLastNode = theLastAnim;
			theLastNode.SetParent(theNewAnimation);
		}

		// The reparented node is reset to identity so that only the animations above it move it,
		// not a leftover local transform.
		theLastNode.SetTransformToIdentity();

		theNewAnimation.SetParent(theRecording);
		theNewAnimation.SetTransformToIdentity();

		itsAnimations.Add(theNewAnimation);
		// The new animation is started first, and then every animation in the chain is evaluated
		// once so the stacked pose is right at once.
		theNewAnimation.StartAnimation(theAnimationCreateTime, theAnimationTimeOffset, theIsPaused);

		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			anim.Animate();
		}

		return theNewAnimation;
	}

	public Guid GetNodeID() 
	{
		return itsNodeID;
	}

	public void RemoveAnimation()
	{
		if (itsAnimations.Count == 0)
		{
			DORRATECDebug.LogWarning("No animations to remove on animations node with id: " + this.GetID());
			return;
		}

		// Only the newest animation, the one directly under the recording node, can be removed;
		// older ones stay in place.
		TTSceneGraphAnimation lastAnimation = itsAnimations[itsAnimations.Count - 1];

		// The first child of the newest animation is either the previous animation or this node,
		// as set up by AddAnimation.
		TTSceneGraphNode theLastNodeInLastAnimation = lastAnimation.GetChildNodes()[0];
		TTSceneGraphNode theAnimationParent = lastAnimation.GetParent();

		TTSceneGraphNode theSceneGraphNode = itsSceneGraph.GetSceneGraphNode(itsNodeID);
		// Depth is read before the chain changes and written back after the values are copied, so
		// removing an animation does not change the node's depth.
		float theDepthBeforeRemoval = theSceneGraphNode.GetDepthModyfiedByAnimations();

		// The child moves up to the removed animation's parent and is reset to identity, closing
		// the gap in the chain.
		theLastNodeInLastAnimation.SetParent(theAnimationParent);
		theLastNodeInLastAnimation.SetTransformToIdentity();

		itsAnimations.RemoveAt(itsAnimations.Count - 1);
		lastAnimation.Destroy();

		// Apply the removed animations' values to the node
		theSceneGraphNode.CopyValuesFromNode(lastAnimation);
		// Restore depth to before removal
		theSceneGraphNode.SetDepth(theDepthBeforeRemoval);

		// The remaining animations are re-evaluated after one of them has been removed from the
		// chain.
		UpdateAnimations();

		// If no animations remain, reset offsets
		if (itsAnimations.Count == 0)
		{
			// With an empty chain, this node takes back its stored offsets so no animated pose is
			// left on it.
			SetPositionLocal(itsPositionOffset, true);
			SetRotationLocal(itsRotationOffset);
			SetScaleLocal(itsScaleOffset);
			SetAlphaLocal(itsAlphaOffset);
		}
	}

	public List<TTSceneGraphAnimation> GetAnimations() 
	{
		return itsAnimations;
	}

	/// <summary>
	/// True if any animation in the stack animates alpha; GetDepthAnimationsAttached below does the
	/// same for depth.
	/// </summary>
	public bool GetAlphaAnimationsAttached()
	{
		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			if (anim.GetAnimationTypes().Contains(TTAnimation.eAnimationType.eAlpha)) return true;
		}
		return false;
	}

	public bool GetDepthAnimationsAttached()
	{
		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			if (anim.GetAnimationTypes().Contains(TTAnimation.eAnimationType.eDepth)) return true;
		}
		return false;
	}

	public override Color GetGizmoColor() 
	{
		return Color.red;
	}

	public override void DrawGizmos()
	{
		base.DrawGizmos();

		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			// Each animation draws its gizmo relative to the world position of this node's parent
			// transform.
			anim.DrawGizmos(GetTransform().parent.position);
		}

		if (itsBoundingBox != null) itsBoundingBox.DrawGizmos();

		Gizmos.DrawSphere(GetTransform().position, 1.0f);
	}

	public void UpdateAnimations() 
	{
		foreach(TTSceneGraphAnimation anim in itsAnimations) {
			anim.UpdateAnimations();
		}
	}

	public override void SetAnimationSpeedLocal(float theAnimationSpeed)
	{
		base.SetAnimationSpeedLocal(theAnimationSpeed);

		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			// Every animation is given the node's total speed after the base class has stored the
			// new local value.
			anim.SetSpeed(GetAnimationSpeedTotal());
		}
	}

	public void ModifyAnimationOffsetNormalized(float theOffset, float theLongestAnimationTime) 
	{
		foreach (TTSceneGraphAnimation anim in itsAnimations) {
			anim.ModifyAnimationOffsetNormalized(theOffset, theLongestAnimationTime);
		}
	}

	public override void SetAnimationSpeedTotalParent(float theSpeed)
	{
		base.SetAnimationSpeedTotalParent(theSpeed);

		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			anim.SetSpeed(GetAnimationSpeedTotal());
		}
	}

	public void SetAnimationOffsetNormalized(float theNormalizedOffset)
	{
		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			anim.SetAnimationOffsetNormalized(theNormalizedOffset);
		}
	}

	public float GetAnimationOffsetNormalized()
	{
		// Reads only the first animation and assumes the others match. For example, offset 2 and
		// length 8 give 0.25. An empty list throws, since index 0 does not exist.
		return itsAnimations[0].GetAnimationTimeOffset() / itsAnimations[0].GetAnimationLength();
	}

	public void SetAnimationOffset(float theOffset)
	{
		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			anim.SetAnimationTimeOffset(theOffset);
		}
	}

	public float GetAnimationOffset()
	{
		// Needs at least one animation; the first one stands for all of them.
		return itsAnimations[0].GetAnimationTimeOffset();
	}
		
	public void OnApplicationPause(bool thePause)
	{
		if (!thePause)
		{
			foreach (TTSceneGraphAnimation anim in itsAnimations)
			{
				// On resume, each animation is synced from its current animation time to the
				// current Time.time.
				anim.SyncAnimation(anim.GetAnimationTimeCurrent(), Time.time);
			}
		}
	}

	public bool GetIsPaused()
	{
		// An empty stack counts as paused; otherwise the first animation decides.
		if (itsAnimations.Count == 0) return true;

		return itsAnimations[0].GetIsPaused();
	}

	public void SetPaused(bool thePaused)
	{
		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			anim.SetPaused(thePaused);
		}
	}


	public void SetManualControlEnabled(bool theManualControlEnabled)
	{
		foreach (TTSceneGraphAnimation anim in itsAnimations)
		{
			if (theManualControlEnabled)
			{
				anim.SetManualControlEnabled();
			}
			else
			{
				anim.SetManualControlDisabled();
			}
		}
	}

	public bool GetManualControlEnabled()
	{
		// An empty stack reports manual control as off; otherwise the first animation decides.
		if (itsAnimations.Count == 0) return false;

		return itsAnimations[0].GetManualControlEnabled();
	}

	public void SetLinearAnimationStrength(float theLinearAnimationStrength) 
	{
		if (itsAnimations.Count != 0)
		{
			// Only the newest animation is changed; older ones keep their strength.
			// GetLinearAnimationStrength reads the same one, or gives 0 when the stack is empty.
			itsAnimations[itsAnimations.Count - 1].SetLinearAnimationStrength(theLinearAnimationStrength);
		}
	}

	public float GetLinearAnimationStrength() 
	{
		if (itsAnimations.Count != 0)
		{
			return itsAnimations[itsAnimations.Count - 1].GetLinearAnimationStrength();
		}
		return 0.0f;
	}

	//BOUNDINGBOX
	public override Bounds? CalculateBounds()
	{
		// A non-null result is stored in the bounding box; a null result leaves the earlier bounds
		// in place.
		Bounds? theResult = base.CalculateBounds();

		if (theResult != null)
		{
			itsBoundingBox.SetBounds((Bounds)theResult);
		}

		return theResult;
	}

	//BOUNDINGBOX
	public override Bounds? GetBounds()
	{
		return itsBoundingBox.GetBounds();
	}

	//BOUNDINGBOX
	public override Vector3 GetBoundsCenter()
	{
		return itsBoundingBox.GetCenter();
	}


	//DEPTH
	public override float GetDepth()
	{
		// Depths of all stacked animations add up and are clamped to [-1, 1]; for example, 0.6 +
		// 0.7 = 1.3 gives 1.
		float theResult = 0.0f;

		foreach (TTSceneGraphAnimation animation in itsAnimations)
		{
			theResult += animation.GetDepth();
		}

		theResult = Mathf.Clamp(theResult, -1.0f, 1.0f);

		return theResult;
	}

	public override void RecalculateWorldDepth(List<TTSceneGraphNode> theSceneGraphNodesSortedByDepth)
	{
		List<TTSceneGraphNode> theChildNodes = GetChildNodes();

		// Children are sorted by their animation-modified depth, then walked depth-first; only
		// children marked important for depth are added to the output list, but every child is
		// visited.
		theChildNodes.Sort(CompareDepthModyfiedByAnimations);

		foreach (TTSceneGraphNode node in theChildNodes)
		{
			if (node.GetIsImportantForDepth())
			{
				theSceneGraphNodesSortedByDepth.Add(node);
			}
			node.RecalculateWorldDepth(theSceneGraphNodesSortedByDepth);
		}
	}
}
