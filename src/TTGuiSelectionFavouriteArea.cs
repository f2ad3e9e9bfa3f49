/*
 * Selection for the favourites panel. A tap fires every favourite control under the point, or
 * clears the favourite selection if none is hit. A drag marks each control selected or not
 * depending on the vertical band swept since pointer down.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiSelectionFavouriteArea : TTGuiSelection
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	public RectTransform itsPanelFavourites;
	private TTSceneGraph itsSceneGraph;
	private TTGuiFavouriteList itsTTGuiFavouriteList;
	private TTGUI itsTTGui;
	
	
	// ------------------------
	// ========================
	// PUBLIC METHODS
	// ========================
	// ------------------------
	public override void Start()
	{
		base.Start();
		
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsTTGuiFavouriteList = DORRATECAccessor.GetObject<TTGuiFavouriteList>();
		itsTTGui = DORRATECAccessor.GetObject<TTGUI>();
	}
	
	
	public void OnTap(PointerEventData theData)
	{
		var controls = itsTTGuiFavouriteList.GetControls();
		
		var controlWasTapped = false; 
		foreach (TTGuiFavouriteControl control in controls.Values)
		{
			if (RectTransformUtility.RectangleContainsScreenPoint(control.GetRectTransform(), theData.position, itsTTGui.GetCamera()))
			{
				control.HandleEventButtonTap(null, null);
				controlWasTapped = true;
			}
		}
		
		if (!controlWasTapped)
		{
			itsSceneGraph.ClearFavouritesSelected();
			itsSceneGraph.FavouriteSelectionChanged();		// have GUI update as well
		}
	}
	
	
	protected override void UpdateSelection(float theDepth1, float theDepth2)
	{
		// assumes that 1 is top and 0 is bottom
		
		float panelHeight = itsPanelFavourites.rect.height;
		
		// Flips the normalized y (1 at the top) into distance from the top, so 1 becomes 0 and 0
		// becomes 1.
		float egde1 = Mathf.Abs(theDepth1 - 1.0f);
		float edge2 = Mathf.Abs(theDepth2 - 1.0f);
		
		// arangen edges from small to large
		float lowerSelectionEdge = Mathf.Min(egde1, edge2);
		float higherSelectionEdge = Mathf.Max(egde1, edge2);
		
		var favourites = itsTTGuiFavouriteList.GetControls();
		foreach (TTGuiFavouriteControl control in favourites.Values)
		{
			var controlRectTransform = control.GetRectTransform();
		
			var controlDepthBegin = Mathf.Abs(controlRectTransform.localPosition.y) / panelHeight;
			// Control extents are measured from the panel top, and the list spacing is added to
			// the end. Example: panel 500, control at y -100, height 80, spacing 20 gives begin
			// 0.2 and end 0.4. A drag from 0.9 to 0.75 gives edges 0.1 and 0.25, so begin falls
			// inside and the control is selected.
			var controlDepthEnd = (Mathf.Abs(controlRectTransform.localPosition.y) + controlRectTransform.rect.height + itsTTGuiFavouriteList.itsSpacing) / panelHeight;
			
			// check if depth in selection edges
			if ((higherSelectionEdge > controlDepthBegin && lowerSelectionEdge < controlDepthBegin) ||		// check if begin of control was hit
			    (higherSelectionEdge > controlDepthEnd && lowerSelectionEdge < controlDepthEnd) ||				// check if end of control was hit
			    (lowerSelectionEdge >= controlDepthBegin && higherSelectionEdge <= controlDepthEnd))			// check if selection lies within control
			{
				// Every control is set on each drag, so shrinking the band deselects controls it
				// no longer touches.
				control.Select(true);
			}
			else
			{
				control.Select(false);
			}
		}
	}
}
