using UnityEngine;

public class TTCameraPostRenderRenderTextureDiscardContents : MonoBehaviour
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	private RenderTexture itsRenderTexture;
	
	
	// ------------------------
	// ========================
	// PUBLIC METHODS
	// ========================
	// ------------------------
	/// <summary>
	/// Raises the post render event. Called by Unity after a scene is rendered.
	/// </summary>
	private void OnPostRender()
	{
		// Nothing is discarded until SetRenderTexture supplies a texture. Passing null stops the
		// per-frame discard.
		if (itsRenderTexture != null)
		{
			// Runs after every render of this camera, so the texture's contents are not kept for
			// later frames.
			itsRenderTexture.DiscardContents();
		}
	}
	
	public void SetRenderTexture(RenderTexture theRenderTexture)
	{
		itsRenderTexture = theRenderTexture;
	}
}
