/*
 * Before the camera it sits on culls, puts every scene graph line back on the plain material and
 * the paint render layers. This undoes, for this camera's render, the styling that the desaturated
 * pre-cull pass applies to the same shared lines.
 */
using UnityEngine;

public class TTCameraPrerenderReal : MonoBehaviour
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	private TTSceneGraph itsSceneGraph;
	
	
	// ------------------------
	// ========================
	// PUBLIC METHODS
	// ========================
	// ------------------------
	private void Start()
	{
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
	}
	
	
	/// <summary>
	/// Raises the pre cull event.
	/// </summary>
	private void OnPreCull()
	{
		// Loops over a list built from the dictionary's values rather than over the dictionary
		// itself.
		var sceneGraphLines = DORRATECUtility.ToDynList<TTSceneGraphLine>(itsSceneGraph.GetSceneGraphLines().Values);
		
		foreach (TTSceneGraphLine line in sceneGraphLines)
		{
			line.SetUseDesaturatedMaterial(false);
			line.SetRenderLayer(TTSceneGraphLayerManager.itsRenderLayerPaint, TTSceneGraphLayerManager.itsRenderLayerClonesPaint);
		}
	}
}
