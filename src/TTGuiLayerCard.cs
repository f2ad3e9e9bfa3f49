using System.Collections;
using UnityEngine;
using System;

/// <summary>
/// The layer card that moves according to its layers depth in the scene
/// </summary>
public class TTGuiLayerCard : MonoBehaviour 
{
	private Transform itsTransform;

	public MeshRenderer itsLine;
	public MeshRenderer itsLine2;
	public MeshRenderer itsBackground;
	public TTGuiLayerCardCollider itsCollider;

	private float itsCurrentDepth;
	private float itsTargetDepth;
	private float itsDifferenceDepth;
	public Texture2D itsTexture;

	#region PRIVATE

	void Awake() {
		itsTransform = transform;
		SetAlpha (1.0f);
	}

	#endregion //PRIVATE

	#region PUBLIC

	public void SetIsViewport()
	{
	}

	public void SetTexture(Texture2D theTexture)
	{
		itsTexture = theTexture;
		itsBackground.material.SetTexture ("_MainTex", theTexture);
	}
		

	public Texture2D GetTexture()
	{
		return (Texture2D)itsBackground.material.GetTexture ("_MainTex");
	}
	
	public void SetLayerID(System.Guid theLayerID)
	{
		// The ID lives on the collider so click handling can identify the layer.
		itsCollider.itsLayerID = theLayerID;
	}

	public System.Guid GetLayerID()
	{
		return itsCollider.itsLayerID;
	}
		
	public void SetLineColor(Color theColor)
	{
		itsLine.material.color = theColor;
		itsLine2.material.color = theColor;
	}

	public void SetBackgroundMaterial(Material theMaterial)
	{
		itsBackground.sharedMaterial = theMaterial;
		// Reapply the stored texture, since the new material brings its own _MainTex.
		itsBackground.material.SetTexture("_MainTex", itsTexture);
	}

	public void SetIsGroup(bool theIsGroup) 
	{
		Vector3 aScale = itsLine.transform.localScale;
		if (theIsGroup) {
			
			itsLine2.gameObject.SetActive (true);
		} else {
			itsLine2.gameObject.SetActive (false);
		}
	}
	/// <summary>
	/// Sets the visibility.
	/// </summary>
	/// <param name="theAlpha">The alpha.</param>
	public void SetAlpha(float theAlpha)
	{
		// Below 0.01 the whole card is deactivated rather than faded.
		if (theAlpha < 0.01f) {
			gameObject.SetActive (false);
		} else {
			gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Sets the target depth.
	/// Only if we have a target position a loop ist necessary to lerp to the target position
	/// </summary>
	/// <param name="theDepth">The depth.</param>
	public void SetTargetDepth(float theDepth)
	{

		itsTargetDepth = theDepth;
		// The gap is stored once here so the speed stays constant during the move. A target equal
		// to the current depth gives zero and no movement.
		itsDifferenceDepth = Mathf.Abs (itsCurrentDepth - itsTargetDepth);

	}

	/// <summary>
	/// If we just set the current depth the card moves there immediately and no loop is engaged
	/// </summary>
	/// <param name="theDepth">The depth.</param>
	public void SetCurrentDepth(float theDepth)
	{
		itsTargetDepth = theDepth;
		itsCurrentDepth = theDepth;
		itsDifferenceDepth = 0.0f;
		SetDepth (itsCurrentDepth);
	}

	/// <summary>
	/// Sets the depth directly
	/// </summary>
	/// <param name="theDepth">The depth.</param>
	private void SetDepth(float theDepth)
	{
		Vector3 aPosition = itsTransform.localPosition;
		// Depth is stored in local y only, so SetPosition can keep y while setting x and z.
		aPosition.y = theDepth;
		itsTransform.localPosition = aPosition;
	}

	public void SetPosition(Vector3 thePosition)
	{
		Vector3 aPosition = itsTransform.localPosition;
		aPosition.x = thePosition.x;
		aPosition.z = thePosition.z;
		itsTransform.localPosition = aPosition;
	}

	/// <summary>
	/// Triggered by LayerArea on UIUpdate
	/// </summary>
	public void UpdateMethod ()
	{
		if (itsDifferenceDepth != 0.0f) {
			// Speed is the starting gap times four per second, so any move takes about a quarter
			// second. For example, a gap of 2 gives 8 units per second.
			itsCurrentDepth = Mathf.MoveTowards (itsCurrentDepth, itsTargetDepth, itsDifferenceDepth * Time.deltaTime * 4.0f);
			SetDepth (itsCurrentDepth);
		}
	}

	public void Bounce()
	{
		Hashtable aHash = iTween.Hash (
			"amount", new Vector3 (15.0f, 15.0f, 1.0f),
			"time", 0.8f);
		
		iTween.PunchScale (gameObject, aHash);
	}


	#endregion //PUBLIC
}
