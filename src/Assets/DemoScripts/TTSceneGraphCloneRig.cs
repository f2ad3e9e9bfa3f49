/*
 * Holds three copies of an object, each one world width or height away from the rig, so content is
 * also drawn in the neighbouring tiles across from it. Init must be called first: it derives eight
 * offsets from TTUniverse.WorldSize and creates three child containers, Clone_0 to Clone_2.
 * AddClone and the raster methods parent content under one container and collect its renderers,
 * mesh filters and colliders into lists. Later calls toggle, relayer, offset or destroy those
 * lists as groups. SetPosition moves the rig and picks, from the quadrant of the bounds center,
 * which three neighbouring tiles the containers occupy.
 */
using UnityEngine;
using System.Collections.Generic;

public class TTSceneGraphCloneRig : MonoBehaviour
{
	/// <summary>
	/// Remembers the last chosen quadrant so that SetPosition rewrites container offsets only when
	/// it changes; eNone is the start value, so the first call inside any quadrant or at the origin
	/// always sets them.
	/// </summary>
	private enum eQuadrant
	{
		eNone,
		eTopLeft,
		eTopRight,
		eBottomLeft,
		eBottomRight,
		eCenter
	}
		
	TTData itsData;
	TTUniverse itsUniverse;
	/// <summary>
	/// With WorldSize (20, 10), for example, this is (-20, -10, 0) and itsCloneOffsetTop is (0, 10,
	/// 0).
	/// </summary>
	Vector3 itsCloneOffsetBottomLeft;
	Vector3 itsCloneOffsetLeft;
	Vector3 itsCloneOffsetTopLeft;
	Vector3 itsCloneOffsetTop;
	Vector3 itsCloneOffsetTopRight;
	Vector3 itsCloneOffsetRight;
	Vector3 itsCloneOffsetBottomRight;
	Vector3 itsCloneOffsetBottom;
	Transform itsTransform;
	/// <summary>
	/// Exactly three containers; the index given to AddClone and the raster methods must be 0, 1 or
	/// 2.
	/// </summary>
	Transform[] itsCloneTransforms;
	
	/// <summary>
	/// Renderers under objects named "mesh_desaturated" are kept apart from the rest so that layer
	/// changes can treat them separately.
	/// </summary>
	List<MeshRenderer> itsMeshRenderer = new List<MeshRenderer>();
	List<MeshRenderer> itsMeshRendererDesaturated = new List<MeshRenderer>();
	List<MeshFilter> itsMeshFilter = new List<MeshFilter>();
	List<MeshCollider> itsCollider = new List<MeshCollider>();
	List<MeshFilter> itsMeshFilterDesaturated = new List<MeshFilter>();
	List<MeshRenderer> itsRasterGraphicsColorsReal = new List<MeshRenderer>();
	List<MeshRenderer> itsRasterGraphicsColorsGrayscale = new List<MeshRenderer>();
	
	eQuadrant itsQuadrant = eQuadrant.eNone;
	
	/// <summary>
	/// Must run before any other method, because they all use itsTransform, the offsets or
	/// itsCloneTransforms.
	/// </summary>
	public void Init(TTUniverse theUniverse)
	{
		itsTransform = transform;
		itsUniverse = theUniverse;
		
		Vector2 aWorldSize = itsUniverse.WorldSize;
		itsCloneOffsetBottomLeft 	= new Vector3(-aWorldSize.x, 	-aWorldSize.y, 0);
		itsCloneOffsetBottom 		= new Vector3(0, 				-aWorldSize.y, 0);
		itsCloneOffsetBottomRight 	= new Vector3(aWorldSize.x, 	-aWorldSize.y, 0);
		itsCloneOffsetLeft 			= new Vector3(-aWorldSize.x, 	 0, 0);
		itsCloneOffsetRight 		= new Vector3(aWorldSize.x, 	 0, 0);
		itsCloneOffsetTopLeft 		= new Vector3(-aWorldSize.x, 	 aWorldSize.y, 0);
		itsCloneOffsetTop 			= new Vector3(0, 				 aWorldSize.y, 0);
		itsCloneOffsetTopRight 		= new Vector3(aWorldSize.x, 	 aWorldSize.y, 0);
		
		// Each container starts at the rig's origin and is moved only once SetPosition picks a
		// quadrant.
		itsCloneTransforms = new Transform[3];
		for (int i = 0; i < itsCloneTransforms.Length; i++)
		{
			CreateCloneTransform(i);
		}
	}
	
	public void SetName(string theName)
	{
		gameObject.name = theName;	
	}
	
	public void AddClone(int theIndex, Transform theClone, bool theKeepScale)
	{
		// The clone sits at the container's origin with no local rotation, so SetPosition and
		// SetRotationAndScale on the container fully decide where it appears.
		theClone.parent = itsCloneTransforms[theIndex];
		theClone.localPosition = Vector3.zero;
		theClone.localRotation = Quaternion.identity;
		if (theKeepScale)
		{
			theClone.localScale = theClone.localScale;
		}
		else
		{
			theClone.localScale = Vector3.one;
		}
		
		// Passing true also collects components on inactive children.
		MeshRenderer[] aMeshRenderers = theClone.GetComponentsInChildren<MeshRenderer>(true);
		foreach (MeshRenderer aMeshRenderer in aMeshRenderers)
		{
			if (aMeshRenderer.gameObject.name == "mesh_desaturated")
			{
				itsMeshRendererDesaturated.Add(aMeshRenderer);
			}
			else
			{
				itsMeshRenderer.Add(aMeshRenderer);					
			}				
		}
		
		MeshFilter[] aMeshFilters = theClone.GetComponentsInChildren<MeshFilter>(true);
		foreach (MeshFilter aMeshFilter in aMeshFilters)
		{
			if (aMeshFilter.gameObject.name == "mesh_desaturated")
			{
				itsMeshFilterDesaturated.Add(aMeshFilter);
			}
			else
			{
				itsMeshFilter.Add(aMeshFilter);					
			}					
		}
		
		MeshCollider[] aMeshColliders = theClone.GetComponentsInChildren<MeshCollider>(true);
		foreach (MeshCollider aMeshCollider in aMeshColliders)
		{
			itsCollider.Add(aMeshCollider);
			// Colliders start disabled and stay so until ActivateCollider(true).
			aMeshCollider.enabled = false;
		}
	}
	
	public void ActivateCollider(bool theActivate)
	{
		foreach (MeshCollider aMeshCollider in itsCollider)
		{
			aMeshCollider.enabled = theActivate;
		}
	}
	
	public void SetRenderLayer(int theRenderLayer)
	{
		// The selection-camera layer puts every mesh renderer on that layer. Any other value is
		// not used itself: normal meshes go to the clones-paint layer and desaturated ones to the
		// clones-animation layer.
		if (theRenderLayer == TTSceneGraphLayerManager.itsRenderLayerSelectionCamera)
		{
			foreach (MeshRenderer aMeshRenderer in itsMeshRenderer)
			{
				aMeshRenderer.gameObject.layer = theRenderLayer;	
			}
			foreach (MeshRenderer aMeshRenderer in itsMeshRendererDesaturated)
			{
				aMeshRenderer.gameObject.layer = theRenderLayer;	
			}
		}
		else
		{
			foreach (MeshRenderer aMeshRenderer in itsMeshRenderer)
			{
				aMeshRenderer.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerClonesPaint;	
			}
			foreach (MeshRenderer aMeshRenderer in itsMeshRendererDesaturated)
			{
				aMeshRenderer.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerClonesAnimation;	
			}
		}
	}
	
	public void AddRasterGraphicsColorsReal(int theIndex, Transform theRasterGraphicsColorsReal)
	{
		// Local position and rotation are zeroed, but the scale is left as it was.
		theRasterGraphicsColorsReal.parent = itsCloneTransforms[theIndex];
		theRasterGraphicsColorsReal.localPosition = Vector3.zero;
		theRasterGraphicsColorsReal.localRotation = Quaternion.identity;
		itsRasterGraphicsColorsReal.Add(theRasterGraphicsColorsReal.GetComponent<MeshRenderer>());
	}
	
	public void AddRasterGraphicsColorsGrayscale(int theIndex, Transform theRasterGraphicsColorsGrayscale)
	{
		theRasterGraphicsColorsGrayscale.parent = itsCloneTransforms[theIndex];
		theRasterGraphicsColorsGrayscale.localPosition = Vector3.zero;
		theRasterGraphicsColorsGrayscale.localRotation = Quaternion.identity;
		
		itsRasterGraphicsColorsGrayscale.Add(theRasterGraphicsColorsGrayscale.GetComponent<MeshRenderer>());
	}
	
	private void CreateCloneTransform(int theIndex)
	{
		// The container is named Clone_ plus its index, and its local transform is identity under
		// the rig.
		GameObject aCloneGameObject = new GameObject("Clone_" + theIndex);
		aCloneGameObject.transform.parent = transform;
		aCloneGameObject.transform.localPosition = Vector3.zero;
		aCloneGameObject.transform.localRotation = Quaternion.identity;
		aCloneGameObject.transform.localScale = Vector3.one;
		itsCloneTransforms[theIndex] = aCloneGameObject.transform;
	}
	
	public void SetPosition(Vector3 thePosition, Vector3 theBoundsCenter)
	{
		itsTransform.localPosition = thePosition;
		
		// Bounds center (-3, 2) is top-left, so the containers go right, bottom-right and bottom;
		// a center at (3, -2) gives left, top-left and top. A second call in the same quadrant
		// matches no branch and leaves the offsets alone. A center on an axis other than the
		// origin, such as (0, 5), matches no branch either.
		if (theBoundsCenter.x < 0 && theBoundsCenter.y > 0 && itsQuadrant != eQuadrant.eTopLeft)
		{
			itsQuadrant = eQuadrant.eTopLeft;
			itsCloneTransforms[0].localPosition = itsCloneOffsetRight;		
			itsCloneTransforms[1].localPosition = itsCloneOffsetBottomRight;		
			itsCloneTransforms[2].localPosition = itsCloneOffsetBottom;
		}
		else if (theBoundsCenter.x > 0 && theBoundsCenter.y > 0 && itsQuadrant != eQuadrant.eTopRight)
		{
			itsQuadrant = eQuadrant.eTopRight;
			itsCloneTransforms[0].localPosition = itsCloneOffsetLeft;		
			itsCloneTransforms[1].localPosition = itsCloneOffsetBottomLeft;		
			itsCloneTransforms[2].localPosition = itsCloneOffsetBottom;
		}
		else if (theBoundsCenter.x < 0 && theBoundsCenter.y < 0 && itsQuadrant != eQuadrant.eBottomLeft)
		{
			itsQuadrant = eQuadrant.eBottomLeft;
			itsCloneTransforms[0].localPosition = itsCloneOffsetRight;		
			itsCloneTransforms[1].localPosition = itsCloneOffsetTopRight;		
			itsCloneTransforms[2].localPosition = itsCloneOffsetTop;
		}
		else if (theBoundsCenter.x > 0 && theBoundsCenter.y < 0 && itsQuadrant != eQuadrant.eBottomRight)
		{
			itsQuadrant = eQuadrant.eBottomRight;
			itsCloneTransforms[0].localPosition = itsCloneOffsetLeft;		
			itsCloneTransforms[1].localPosition = itsCloneOffsetTopLeft;		
			itsCloneTransforms[2].localPosition = itsCloneOffsetTop;
		}
		else if (theBoundsCenter.x == 0 && theBoundsCenter.y == 0 && itsQuadrant != eQuadrant.eCenter)
		{
			// The exact origin uses the same three offsets as the bottom-right quadrant.
			itsQuadrant = eQuadrant.eCenter;
			itsCloneTransforms[0].localPosition = itsCloneOffsetLeft;		
			itsCloneTransforms[1].localPosition = itsCloneOffsetTopLeft;		
			itsCloneTransforms[2].localPosition = itsCloneOffsetTop;
		}
	}
	
	/// <summary>
	/// Applied to the three containers, not to the rig, so the rig's own position from SetPosition
	/// is untouched.
	/// </summary>
	public void SetRotationAndScale(Quaternion theRotation, Vector3 theScale)
	{
		for (int i = 0; i < itsCloneTransforms.Length; i++)
		{
			itsCloneTransforms[i].localRotation = theRotation;
			itsCloneTransforms[i].localScale = theScale;
		}
	}
		
	/// <summary>
	/// Mesh renderers and raster renderers are switched oppositely, so only one of the two
	/// representations is enabled.
	/// </summary>
	public void SetUseRasterGraphics(bool theUseRasterGraphics)
	{
		foreach (MeshRenderer aMeshRenderer in itsMeshRenderer)
		{
			aMeshRenderer.enabled = !theUseRasterGraphics;
		}
		foreach (MeshRenderer aMeshRenderer in itsMeshRendererDesaturated)
		{
			aMeshRenderer.enabled = !theUseRasterGraphics;
		}
		foreach (MeshRenderer aMeshRenderer in itsRasterGraphicsColorsReal)
		{
			aMeshRenderer.enabled = theUseRasterGraphics;
		}
		foreach (MeshRenderer aMeshRenderer in itsRasterGraphicsColorsGrayscale)
		{
			aMeshRenderer.enabled = theUseRasterGraphics;
		}
	}
	
	public void SetRasterGraphicsOffset(Vector2 theOffset)
	{
		foreach (MeshRenderer aMeshRenderer in itsRasterGraphicsColorsReal)
		{
			// The Vector2 converts to a Vector3 with z = 0, relative to the clone container.
			aMeshRenderer.gameObject.transform.localPosition = theOffset;
		}
		foreach (MeshRenderer aMeshRenderer in itsRasterGraphicsColorsGrayscale)
		{
			aMeshRenderer.gameObject.transform.localPosition = theOffset;
		}
	}
		
	/// <summary>
	/// This parameterless method is its own overload; the calls with an argument resolve to Unity's
	/// Object.Destroy, which takes effect at the end of the frame.
	/// </summary>
	public void Destroy()
	{
		foreach (MeshRenderer aMeshRenderer in itsMeshRenderer)
		{
			// Shared materials and meshes are destroyed along with their components, since
			// destroying a component does not free those assets.
			Destroy(aMeshRenderer.sharedMaterial);
			Destroy(aMeshRenderer);
		}
		foreach (MeshRenderer aMeshRenderer in itsMeshRendererDesaturated)
		{
			Destroy(aMeshRenderer.sharedMaterial);
			Destroy(aMeshRenderer);
		}
		foreach (MeshFilter aMeshFilter in itsMeshFilter)
		{
			Destroy(aMeshFilter.sharedMesh);
			Destroy(aMeshFilter);
		}
		foreach (MeshFilter aMeshFilter in itsMeshFilterDesaturated)
		{
			Destroy(aMeshFilter.sharedMesh);
			Destroy(aMeshFilter);
		}
		
		// Destroying the rig's GameObject also removes the clone containers and everything
		// parented under them.
		Destroy(gameObject);
	}
}
