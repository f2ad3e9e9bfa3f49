/*
 * Selection for the layer area. On each drag it widens the swept vertical band slightly, then
 * converts the band and each root node's depth (as modified by animations) into the layer area's
 * depth units. A root and its whole node tree are selected when the root's card upper edge falls
 * inside the band.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class TTGuiSelectionLayerArea : TTGuiSelection
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	private TTSceneGraph itsSceneGraph;
	private TTDataStoreNodeDepthManager itsDataStoreDepthManager;
	private TTGuiLayerArea itsLayerArea;
	
	private TTNetworkClient itsNetworkClient;
	
	
	// ------------------------
	// ========================
	// PUBLIC METHODS
	// ========================
	// ------------------------
	public override void Start()
	{
		base.Start();

		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsDataStoreDepthManager = DORRATECAccessor.GetObject<TTDataStoreNodeDepthManager>();
		itsLayerArea = DORRATECAccessor.GetObject<TTGuiLayerArea>();
		
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
	}
	
	
	
	protected override void UpdateSelection(float theDepth1, float theDepth2)
	{
		// assumes that 1 is top and 0 is bottom
		
		// arrange edges from small to large
		float lowerSelectionEdge = Mathf.Min(theDepth1, theDepth2);
		// Clamp01(0.02f) is simply 0.02, so each edge moves outward by 0.02. A drag from 0.40 to
		// 0.60 tests 0.38 to 0.62.
		lowerSelectionEdge = lowerSelectionEdge - Mathf.Clamp01(0.02f);	// aprox. rim of card
		float lowerSelectionEdgeCardDepth = itsLayerArea.ConvertToControlDepth(lowerSelectionEdge);
		
		float higherSelectionEdge = Mathf.Max(theDepth1, theDepth2);
		higherSelectionEdge = higherSelectionEdge + Mathf.Clamp01(0.02f);	// aprox. rim of card
		float higherSelectionEdgeCardDepth = itsLayerArea.ConvertToControlDepth(higherSelectionEdge);
		
		var roots = itsSceneGraph.GetSceneGraphRootNodes();
		foreach (TTSceneGraphNode root in roots)
		{
			var rootID = root.GetID();
			
			var nodeDepth = itsDataStoreDepthManager.GetNodeDepthModyfiedByAnimations(rootID);
			var nodeControlDepth = itsLayerArea.ConvertToCardDepth(nodeDepth);
			
			// A twelfth of the layer area's world height is added to reach the card's upper edge.
			// The band test below is inclusive at both ends.
			var cardDepthMax = nodeControlDepth + itsLayerArea.GetHeightWorld() / 12.0f;		// the upper edge of the card
			
			bool isSelectedNode = cardDepthMax >= lowerSelectionEdgeCardDepth && cardDepthMax <= higherSelectionEdgeCardDepth;
			bool wasSelectedPreviously = itsSceneGraph.GetSceneGraphNodesSelected().Contains(root);
			
			// Only roots whose state flips are touched, so repeated drag events leave unchanged
			// trees alone.
			if (wasSelectedPreviously != isSelectedNode)
			{
				List<TTSceneGraphNode> nodes = new List<TTSceneGraphNode>();
				itsSceneGraph.GetNodeTree(root, ref nodes);
				foreach (TTSceneGraphNode node in nodes)
				{
					bool isViewport = node is TTSceneGraphViewport;
					// Viewport nodes are skipped unless the pro flag and the viewports setting are
					// both on.
					bool isViewportEnabled = TTGlobals.GetIsPro() && TTGlobals.GetSetting(TTSetting.EnableViewports);
					if (isViewport && !isViewportEnabled)
					{
						// don't select viewport ID
						continue;
					}
					
					itsSceneGraph.SetNodeSelected(node, isSelectedNode);
				}
				
				// After a deselection, the scene graph's active nodes are passed to
				// SendNodesLockActive.
				if (!isSelectedNode)		// only sync if something is deselected
				{
					// sync active
					itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
				}
			}
		}
	}
}
