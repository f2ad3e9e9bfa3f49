/*
 * Builds a chain, or a flat set, of empty child objects under itsRoot, then moves them each frame
 * either through Transform properties or by multiplying TRS matrices; the D and M keys switch
 * between the two.
 */
using System.Collections.Generic;
using UnityEngine;

public class HierarchyTest : DORRATECObject 
{
	private int itsChildID = 0;

	public Transform itsRoot;

	public  bool 				itsUseHierarchy = true;
	public 	int 				itsMaxNumberOfChildren = 10;
	private List<Transform> 	itsChildren = new List<Transform>();
	private Vector3				itsPositionOffset;
	private Vector3				itsRotationOffset;
	private Vector3				itsScaleOffset;
	private bool				itsUseDefaultTransforms = true;

	private void Start()
	{
		CreateChild(itsRoot);
	}

	/// <summary>
	/// Recurses until itsChildID reaches itsMaxNumberOfChildren, so the default 10 yields child_0
	/// to child_9, and a maximum of 1 or less still makes one child; itsUseHierarchy nests each
	/// child under the previous one, otherwise all children go under itsRoot.
	/// </summary>
	public void CreateChild(Transform theParent)
	{
		Transform aTransform 		= new GameObject("child_" + itsChildID).transform;
		aTransform.SetParent(theParent);
		aTransform.transform.localPosition = Vector3.zero;
		aTransform.transform.localRotation = Quaternion.identity;
		aTransform.transform.localScale 	= Vector3.one;
		itsChildren.Add(aTransform);

		itsChildID++;
		
		if(itsChildID < itsMaxNumberOfChildren)
		{
			if(itsUseHierarchy)
			{
				CreateChild(aTransform);
			}
			else
			{
				CreateChild(itsRoot);
			}		
		}
	}

	public void Update()
	{
		if(itsUseDefaultTransforms)
		{
			DoDefaultTransforms();
		}
		else
		{
			DoMatrixTransforms();
		}

		// Mode keys are read after the transform step, so a switch takes effect from the next
		// frame.
		if(Input.GetKeyDown(KeyCode.D))
		{
			itsUseDefaultTransforms = true;
		}
		if(Input.GetKeyDown(KeyCode.M))
		{
			itsUseDefaultTransforms = false;
		}
	}

	private void DoDefaultTransforms()
	{
		// Offsets grow by 0.1 per axis on each call; position is set to the offset, while rotation
		// and scale keep accumulating on top of earlier frames.
		itsPositionOffset += 	new Vector3(0.1f, 0.1f, 0.1f);
		itsRotationOffset += 	new Vector3(0.1f, 0.1f, 0.1f);
		itsScaleOffset += 		new Vector3(0.1f, 0.1f, 0.1f);

		foreach(Transform aTransform in itsChildren)
		{
            aTransform.localPosition      = itsPositionOffset;
            aTransform.localRotation     *= Quaternion.EulerRotation(itsRotationOffset);
            aTransform.localScale         += itsScaleOffset;
		}
	}

	private void DoMatrixTransforms()
	{
		itsPositionOffset += 	new Vector3(0.1f, 0.1f, 0.1f);
		itsRotationOffset += 	new Vector3(0.1f, 0.1f, 0.1f);
		itsScaleOffset += 		new Vector3(0.1f, 0.1f, 0.1f);

		Matrix4x4 aParentMatrix = new Matrix4x4();
		aParentMatrix.SetTRS(Vector3.zero, Quaternion.identity, Vector3.one);

		foreach(Transform aTransform in itsChildren)
		{
			Matrix4x4 aChildMatrix = new Matrix4x4();
            // Quaternion.EulerRotation takes radians; each child's matrix multiplies onto a
            // running product that starts from the identity set above.
            aChildMatrix.SetTRS(itsPositionOffset, Quaternion.EulerRotation(itsRotationOffset), itsScaleOffset);
			aParentMatrix = aParentMatrix * aChildMatrix;
		}
	}
}
