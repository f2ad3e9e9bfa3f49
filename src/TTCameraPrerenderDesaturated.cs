/*
 * Before the camera it sits on culls, sets every scene graph line to the in-progress render
 * layers, using the desaturated material while the GUI is in animation mode and the plain one
 * otherwise. The lines are shared, so each camera's pre-cull pass restyles them just for its own
 * render.
 */
using UnityEngine;
using System.Collections.Generic;

public class TTCameraPrerenderDesaturated : MonoBehaviour
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	private TTSceneGraph itsSceneGraph;
	private TTData itsData;
	
	
	// ------------------------
	// ========================
	// PUBLIC METHODS
	// ========================
	// ------------------------
	private void Start()
	{
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsData = DORRATECAccessor.GetObject<TTData>();
	}
	
	
	/// <summary>
	/// Raises the pre cull event.
	/// </summary>
	private void OnPreCull()
	{
		Dictionary<System.Guid, TTSceneGraphLine> sceneGraphLines = itsSceneGraph.GetSceneGraphLines();
		// Read once per cull, so every line in this pass gets the same choice.
		var isAnimationMode = itsData.GetGuiMode() == TTData.eGuiMode.eAnimation;
		
		foreach (KeyValuePair<System.Guid, TTSceneGraphLine> lineKVP in sceneGraphLines)
		{
			lineKVP.Value.SetUseDesaturatedMaterial(isAnimationMode);
			lineKVP.Value.SetRenderLayer(TTSceneGraphLayerManager.itsRenderLayerInProgress, TTSceneGraphLayerManager.itsRenderLayerClonesInProgress);
		}
	}
}
