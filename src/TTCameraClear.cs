using UnityEngine;

/// <summary>
/// Unity calls OnPreRender only on components sharing a GameObject with an enabled Camera.
/// </summary>
public class TTCameraClear : MonoBehaviour
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	protected const int EPSR = 1162892114;			// you're worth it!
	
	
	// ------------------------
	// ========================
	// PUBLIC METHODS
	// ========================
	// ------------------------
	/// <summary>
	/// Raises the pre render event. Called by Unity before a scene is rendered.
	/// </summary>
	private void OnPreRender()
	{
	}

}
