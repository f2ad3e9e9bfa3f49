/*
 * Base handler for drag-to-select over a UI panel. Pointer down takes a snapshot of the selected
 * root node IDs and, while selection is active, opens a selection box. Each drag clamps the
 * pointer to the panel, moves the box end, and passes the start and current normalized y to
 * UpdateSelection, which subclasses override. Pointer up, or the data object's box-select-end
 * event, removes the box and compares the selection against the snapshot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiSelection : MonoBehaviour
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	private TTSelectionBoxManager itsSelectionBoxManager;
	private TTDataStore itsDataStore;
	public Canvas itsCanvas;
	private TTData itsData;
	
	private RectTransform itsRectTransform;
	
	/// <summary>
	/// Null while no box is open, which is exactly what GetIsSelectionActive reports.
	/// </summary>
	private int? itsBoxID;
	
	private float itsPointTouchStart;
	
	
	// ------------------------
	// ========================
	// PUBLIC METHODS
	// ========================
	// ------------------------
	public virtual void Start()
	{
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsData.EventBoxSelectEnd += new System.Action(HandleEventBoxSelectionEnd);
		
		itsSelectionBoxManager = DORRATECAccessor.GetObject<TTSelectionBoxManager>();
		itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
		
		itsCanvas = GetComponentInParent<Canvas>();
		itsRectTransform = GetComponent<RectTransform>();
	}
	
	
	
	public void OnPointerDown(PointerEventData theData, Vector2 theNormalizedPosition)
	{
		itsDataStore.SaveSelectedRootNodeIDsAtStart();
		
		// Removes a box left over from an earlier press, so at most one box exists per handler.
		if (itsBoxID != null)
		{
			itsSelectionBoxManager.RemoveBox(itsBoxID.Value);
			itsBoxID = null;
		}
		
		if (itsData.GetSelectActive())
		{
			itsBoxID = itsSelectionBoxManager.AddBox(itsCanvas.worldCamera.ScreenToWorldPoint(theData.position),
			                                           itsCanvas.worldCamera, LayerMask.NameToLayer("UI"));
			// Stored so every later drag measures the swept band from where the press began.
			itsPointTouchStart = theNormalizedPosition.y;
		}
	}
	
	
	
	public void OnPointerUp(PointerEventData theData)
	{
		EndSelection();
	}
	
	
	/// <summary>
	/// Handles the event select box end.
	/// </summary>
	private void HandleEventBoxSelectionEnd()
	{
		EndSelection();
		
	}
	
	
	// wrap up selection stuff on button up
	private void EndSelection()
	{
		ClearBox();
		
		// Runs even when no box was opened, so every save made at pointer down gets a matching
		// comparison.
		itsDataStore.CompareSelectedRootNodeIDsAtEnd();
	}
	
	
	public void OnPointerDrag(PointerEventData theData, Vector2 theNormalizedPosition)
	{
		if (itsBoxID != null)
		{
			Vector3[] corners = new Vector3[4];
			itsRectTransform.GetWorldCorners(corners);
			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Corners 0 and
			// 3 therefore give the width, and corners 0 and 1 the height.
			float width = Mathf.Abs(corners[0].x - corners[3].x);
			float height = Mathf.Abs(corners[0].y - corners[1].y);
			
			Rect boundingArea = new Rect(corners[0].x, corners[0].y, width, height);
			
			// Left-handed mode anchors the bounding rect at the bottom-right corner instead of the
			// bottom-left.
			if (TTGlobals.GetSetting(TTSetting.LeftHanded))
			{	boundingArea = new Rect(corners[3].x, corners[3].y, width, height);
			}
			
			Vector3 worldCoordsNewBoxEnd = itsCanvas.worldCamera.ScreenToWorldPoint(theData.position);
			worldCoordsNewBoxEnd = DORRATECUtility.RestrictInRect(worldCoordsNewBoxEnd, boundingArea);
			worldCoordsNewBoxEnd.z += 5;
			
			itsSelectionBoxManager.UpdateBox(itsBoxID.Value, (Vector2)worldCoordsNewBoxEnd);
			
			UpdateSelection(itsPointTouchStart, theNormalizedPosition.y);
		}
	}

	
	protected virtual void UpdateSelection(float theDepth1, float theDepth2)
	{
	}
	
	
	public bool GetIsSelectionActive()
	{
		return itsBoxID != null;
	}
	
	
	public void ClearBox()
	{
		if (itsBoxID != null)
		{
			itsSelectionBoxManager.RemoveBox(itsBoxID.Value);
			itsBoxID = null;
		}
	}
}
