/*
 * Pans and pinch-zooms the graphics camera while zoom mode is on and selection is off. One finger
 * moves the camera by the finger's pixel delta. Two fingers change the target orthographic size
 * and shift the camera so the content under the pinch midpoint stays there. Zoom in and out events
 * divide or multiply the target size by 1.1, a zoom tap zooms fully out and centres, and after all
 * data is read the target size is set to show part of the world.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiWorkspaceZoom : TTGuiGestureHandler
{
    public const float BorderMultiDefault = 0.20f;
    public const float MinZoomMultiDefault = 1.0f;
    public const float BorderMultiZoomActive = 0.30f;
    public const float MinZoomMultiZoomActive = 0.85f;

    private TTFileIO itsFileIO;
	TTData itsData;
	TTCameraGraphics itsCameraGraphics;
	
	void Start()
	{
		itsFileIO = DORRATECAccessor.GetObject<TTFileIO>();
        itsFileIO.EventFinishedReadingAllData += HandleEventFinishedReadingAllData;
        
        itsData = DORRATECAccessor.GetObject<TTData>();
		itsData.EventZoomStart += HandleEventZoomStart;
		itsData.EventZoomEnd += HandleEventZoomEnd;
		itsData.EventZoomIn += HandleEventZoomIn;
		itsData.EventZoomOut += HandleEventZoomOut;
		itsData.EventZoomTap += HandleEventZoomTap;
		
		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsCameraGraphics = itsCameraManager.GetCameraGraphics();
	}

    void HandleEventFinishedReadingAllData()
    {
        TTUniverse universe = DORRATECAccessor.GetObject<TTUniverse>();

        // A quarter of the world height. Example: world height 20 gives 20 / 2 * 0.5 = 5.
        float orthoSizeShow = universe.WorldSize.y / 2.0f * 0.50f;

        itsCameraGraphics.SetOrthographicSizeTarget(orthoSizeShow);
    }

    public override void OnDrag(PointerEventData theData)
	{
		base.OnDrag(theData);
		
		if (GetLockControl() != null)
			return;

		if (itsData.GetZoomActive() && !itsData.GetSelectActive())
		{
			// Branches on the number of tracked total deltas: one pans, two zoom, and other counts
			// do nothing.
			if (itsPointerTotalDeltas.Count == 1)
			{
				itsCameraGraphics.MoveRelativePixel(itsPointerDeltas[itsPointerIDs[0]]);
			}
			else if (itsPointerTotalDeltas.Count == 2)
			{
				Zoom(theData.pointerId);
			}
			
		}
	}

	void Zoom(int theCurrentPointerID)
	{
		if (itsData.GetZoomActive() && itsPointerDeltas.Count == 2)
		{
			int pointerID1 = itsPointerIDs[0];
			int pointerID2 = itsPointerIDs[1];
		
			// Skips the step if either pointer lacks a stored position or delta.
			if( !itsPointerPositions.ContainsKey(pointerID1) 
			 || !itsPointerPositions.ContainsKey(pointerID2) 
			 || !itsPointerDeltas.ContainsKey(pointerID1) 
			 || !itsPointerDeltas.ContainsKey(pointerID2))
			{
				return;
			}
		
		
			Vector2 pos1 = itsPointerPositions[pointerID1];
			Vector2 pos2 = itsPointerPositions[pointerID2];
			
			Vector2 midPoint = (pos1 + pos2) / 2;
			
			Vector2 previousPos1 = pos1 - itsPointerDeltas[pointerID1];
			// Only the pointer of this event has moved, so the other pointer's previous position
			// is its current one.
			if (theCurrentPointerID == pointerID2)
				previousPos1 = pos1;
			
			Vector2 previousPos2 = pos2 - itsPointerDeltas[pointerID2];
			if (theCurrentPointerID == pointerID1)
				previousPos2 = pos2;
			
			
			Vector2 previousMidPoint = (previousPos1 + previousPos2) / 2;
			
			float distPrevious = Vector2.Distance(previousPos1, previousPos2);
			float dist = Vector2.Distance(pos1, pos2);
			
			float relativeDist = dist / distPrevious;
			
			Vector3 objectWorldPositionMidPointPrevious = itsCameraGraphics.GetCamera().ScreenToWorldPoint(previousMidPoint);
			
			// Spreading the fingers shrinks the target size. Example: going from 100 to 200 pixels
			// apart gives 2, so a target of 6 becomes 3.
			float zoom = itsCameraGraphics.GetOrthographicSizeTarget() / relativeDist;
			
			itsCameraGraphics.SetOrthographicSizeTarget(zoom);
			// The midpoint is converted to world coordinates before and after this update, and the
			// camera is moved by the difference, so the point under the fingers stays put.
			itsCameraGraphics.UpdateMethod();
			
			Vector3 objectWorldPositionMidPoint = itsCameraGraphics.GetCamera().ScreenToWorldPoint(midPoint);
			
			Vector3 diff = objectWorldPositionMidPoint - objectWorldPositionMidPointPrevious;
			
			itsCameraGraphics.transform.position -= diff;
			
		}
	}

    public void ZoomMaxOut()
    {
        itsCameraGraphics.ZoomOutMax();
        itsCameraGraphics.Center();
    }

	void HandleEventZoomIn()
	{
		// Dividing by 1.1 narrows the view; zoom out multiplies by the same factor, so one step
		// each way returns to the start.
		this.itsCameraGraphics.SetOrthographicSizeTarget(this.itsCameraGraphics.GetOrthographicSizeTarget() / 1.1f);
	}
	
	void HandleEventZoomOut()
	{
		this.itsCameraGraphics.SetOrthographicSizeTarget(this.itsCameraGraphics.GetOrthographicSizeTarget() * 1.1f);
	}
	
	void HandleEventZoomTap()
	{
		this.ZoomMaxOut();
	}
	
	void HandleEventZoomStart()
	{
	}
	
	void HandleEventZoomEnd(PointerEventData theData)
	{

	}
	
	
	
}
