/*
 * Shows a start crosshair and a movable current crosshair while the data state is eRecording, and
 * reports whether the two match. The first one or two pointer-downs of a touch, or a status change
 * with fingers down, place the start crosshair at the mean pointer position. The current crosshair
 * is parented under the first active root node's recording transform and gets eight clones offset
 * by the world size in every direction. UpdateMethod, in animation GUI mode, tests the match by
 * distance, angle and scale, turns the start crosshair red and hides the current one and its
 * clones while they match. Everything is destroyed when the last pointer lifts or when the status
 * changes without recording.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/**
 * Crosshair Handling
 **/
public class TTGuiWorkspaceCrosshair : TTGuiGestureHandler
{
	//Size and Distance Parameters
	private TTCrossHair itsCrossHairStart; //Only one, displays the start position of the crosshair matching animation
	/// <summary>
	/// Parented to the recording transform, so it moves with that transform; matching is judged
	/// against itsCrossHairStart.
	/// </summary>
	private TTCrossHair itsCrossHairCurrent; //Movable crosshair
	/// <summary>
	/// The same grey value on all three channels.
	/// </summary>
	private Color itsColorCrossHairGrey = new Color(0.2509803922f,0.2509803922f,0.2509803922f); //Grey color for inactive crosshair
	private Color itsColorCrossHairRed = Color.red; //Red color for active crosshair
	/// <summary>
	/// World x,y offset from start to current, written only when a match test passes.
	/// </summary>
	private Vector3 itsCrosshairPositionDifference = Vector3.zero;
	/// <summary>
	/// Fraction of the orthographic size; with size 5 the current crosshair may be up to 1.25 world
	/// units from the start.
	/// </summary>
	private const float itsCrossHairMaxDistance = 0.25f; //How far can the second crosshairs be away from the first crosshair
	/// <summary>
	/// Divisor for crosshair scale; an orthographic size of 6 gives a scale of 2.
	/// </summary>
	private const float itsCrossHairStartSize = 3f;
	/// <summary>
	/// World z given to the start crosshair whenever it is placed.
	/// </summary>
	private float itsCrosshairDepth = 1.1f;
	
	public TTCrossHair itsGOCrossHair;
	private TTCameraGraphics itsCameraMain;
	private TTSceneGraph itsSceneGraph;
	private TTData itsData;
	/// <summary>
	/// Eight slots, filled together with itsCrossHairCurrent and nulled in RemoveCrossHair.
	/// </summary>
	private TTCrossHair[] itsCrossHairCurrentClones;

	//Matching 
	private bool itsCrosshairWasMatching;
	/// <summary>
	/// Reset to false on creation and set true the first time a match test fails; it stays true
	/// until the next creation.
	/// </summary>
	private bool itsCrosshairLeavedMatchAtLeastOnce;

	//Clone offsets to create the endless cross hair feeling
	private Vector3 itsCloneOffsetBottomLeft;
	private Vector3 itsCloneOffsetLeft;
	private Vector3 itsCloneOffsetTopLeft;
	private Vector3 itsCloneOffsetTop;
	private Vector3 itsCloneOffsetTopRight;
	private Vector3 itsCloneOffsetRight;
	private Vector3 itsCloneOffsetBottomRight;
	private Vector3 itsCloneOffsetBottom;

	/// <summary>
	/// Counts pointer-downs in the current touch so only the first two can place the crosshair;
	/// reset when all pointers lift.
	/// </summary>
	private int itsCrosshairUpdateCounter = 0;

	private void Start ()
	{
		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsCameraMain = itsCameraManager.GetCameraGraphics();
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsData.EventRecordingAnimationStatusChanged += HandleRecordAnimationChanged;
		itsData.EventNodeFlip += HandleEventNodeFlip;
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();

		TTUniverse aUniverse = DORRATECAccessor.GetObject<TTUniverse>();
		Vector2 size = aUniverse.WorldSize;
		itsCloneOffsetBottomLeft = new Vector3(-size.x, -size.y, 0);
		itsCloneOffsetBottom = new Vector3(0, -size.y, 0);
		itsCloneOffsetBottomRight = new Vector3(size.x, -size.y, 0);

		itsCloneOffsetLeft = new Vector3(-size.x, 0, 0);
		itsCloneOffsetRight = new Vector3(size.x, 0, 0);

		itsCloneOffsetTopLeft = new Vector3(-size.x, size.y, 0);
		itsCloneOffsetTop = new Vector3(0, size.y, 0);
		itsCloneOffsetTopRight = new Vector3(size.x, size.y, 0);

		// Clone slot order: bottom-left, left, top-left, top, top-right, right, bottom-right,
		// bottom.
		itsCrossHairCurrentClones = new TTCrossHair[8];
	}

	public override void OnPointerDown(PointerEventData theData)
	{
		base.OnPointerDown(theData);

		if (GetLockControl() != null)
		{
			return;
		}

		if (itsPointerIDs.Count == 1 || itsPointerIDs.Count == 2)
		{
			if (itsCrosshairUpdateCounter < 2)
			{
				if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
				{
					UpdateCrossHairCreation();
				}
				// Counted even when not recording, so those pointer-downs still use up the two
				// allowed updates.
				itsCrosshairUpdateCounter++;
			}
		}
	}

	public override void OnPointerUp(PointerEventData theData)
	{
		base.OnPointerUp(theData);

		//Early exit if dragging last drag has been controlled by an overlay
		if (GetLockControl() != null)
		{
			return;
		}

		if (itsPointerIDs.Count == 0)
		{
			RemoveCrossHair();
			itsCrosshairUpdateCounter = 0;
		}
	}

	public void UpdateMethod()
	{
		//CrossHair
		if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
		{
			UpdateCrossHair();
			UpdateCrossHairCloneTransforms();
		}
	}

	/// <summary>
	/// Each flip turns the start crosshair 180 degrees about its up axis, so two flips restore it.
	/// </summary>
	private void HandleEventNodeFlip ()
	{
		//Hack that turns the head to the back of the crosshair
		if (itsCrossHairStart != null)
		{
			itsCrossHairStart.transform.Rotate(Vector3.up, 180.0f);
		}
	}

	/// <summary>
	/// Recording with fingers down creates or moves the crosshair; any other status change removes
	/// it.
	/// </summary>
	private void HandleRecordAnimationChanged()
	{
		if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording
			&& itsPointerIDs.Count > 0)
		{
			UpdateCrossHairCreation();
		}
		else
		{
			RemoveCrossHair();
		}
	}

	/**
	 * Crosshair Methods
	 */

	private void UpdateCrossHairCreation()
	{
		// Creates both crosshairs if the current one is missing; otherwise moves the start
		// crosshair and shifts the current one by the same amount. If nothing was placed, an
		// existing crosshair is removed.
		bool aDidCreateCrossHair = false;

		if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording
			&& itsPointerIDs.Count > 0)
		{
			Vector2? aPositionTouchOriginal = GetCurrentTouchPositionOriginal();

			if (aPositionTouchOriginal != null)
			{
				aDidCreateCrossHair = true;

				if (itsCrossHairCurrent == null)
				{
					CreateCrossHair(aPositionTouchOriginal.Value, itsCrossHairStartSize);
				}
				else
				{
					SetCrossHairPositionStart(aPositionTouchOriginal.Value);
				}
			}
			else
			{
				Debug.LogWarning("position is null");
			}
		}

		if (!aDidCreateCrossHair && itsCrossHairCurrent != null)
		{
			RemoveCrossHair();
		}
	}

	private void UpdateCrossHairCloneTransforms ()
	{
		// Clones exist only while itsCrossHairCurrent does, so checking slot 0 covers all of them.
		// Each clone copies the current world rotation, and its local scale is set to the current
		// crosshair's world scale.
		if (itsCrossHairCurrentClones[0] != null)
		{
			itsCrossHairCurrentClones[0].GetTransform().position =
				itsCrossHairCurrent.GetTransform().position + itsCloneOffsetBottomLeft;
			itsCrossHairCurrentClones[1].GetTransform().position =
				itsCrossHairCurrent.GetTransform().position + itsCloneOffsetLeft;
			itsCrossHairCurrentClones[2].GetTransform().position =
				itsCrossHairCurrent.GetTransform().position + itsCloneOffsetTopLeft;
			itsCrossHairCurrentClones[3].GetTransform().position =
				itsCrossHairCurrent.GetTransform().position + itsCloneOffsetTop;
			itsCrossHairCurrentClones[4].GetTransform().position =
				itsCrossHairCurrent.GetTransform().position + itsCloneOffsetTopRight;
			itsCrossHairCurrentClones[5].GetTransform().position =
				itsCrossHairCurrent.GetTransform().position + itsCloneOffsetRight;
			itsCrossHairCurrentClones[6].GetTransform().position =
				itsCrossHairCurrent.GetTransform().position + itsCloneOffsetBottomRight;
			itsCrossHairCurrentClones[7].GetTransform().position =
				itsCrossHairCurrent.GetTransform().position + itsCloneOffsetBottom;

			for (int i = 0; i < itsCrossHairCurrentClones.Length; i++)
			{
				itsCrossHairCurrentClones[i].GetTransform().rotation = itsCrossHairCurrent.GetTransform().rotation;
				itsCrossHairCurrentClones[i].GetTransform().localScale = itsCrossHairCurrent.GetTransform().lossyScale;
			}
		}
	}

	public bool GetCrosshairLeavedMatchAtLeastOnce ()
	{
		return itsCrosshairLeavedMatchAtLeastOnce;
	}

	private void UpdateCrossHair()
	{
		if (itsCrossHairCurrent != null)
		{
			// Both crosshairs are non-null here, since they are created and removed together.
			bool aIsCrossHairMatching = GetIsCrossHairMatch(itsCrossHairCurrent);

			if (!aIsCrossHairMatching && !itsCrosshairLeavedMatchAtLeastOnce)
			{
				itsCrosshairLeavedMatchAtLeastOnce = true;
			}

			if (aIsCrossHairMatching)
			{
				SetWasCrossHairMatching(true);
				itsCrossHairStart.SetColor(itsColorCrossHairRed);
				itsCrossHairCurrent.Show(false);

				for (int i = 0; i < itsCrossHairCurrentClones.Length; i++)
				{
					if (itsCrossHairCurrentClones[i] != null)
						itsCrossHairCurrentClones[i].Show(false);
				}
			}
			else
			{
				SetWasCrossHairMatching(false);
				itsCrossHairStart.SetColor(itsColorCrossHairGrey);
				itsCrossHairCurrent.Show(true);

				for (int i = 0; i < itsCrossHairCurrentClones.Length; i++)
				{
					if (itsCrossHairCurrentClones[i] != null)
						itsCrossHairCurrentClones[i].Show(true);
				}
			}
		}
	}

	/// <summary>
	/// Mean of all pointer positions in screen space, e.g. (100,200) and (300,400) give (200,300);
	/// null only when no pointers are down.
	/// </summary>
	public Vector2? GetCurrentTouchPositionOriginal()
	{
		Vector2 aResult = Vector2.zero;

		foreach (int aIndex in itsPointerIDs)
		{
			aResult += itsPointerPositions[aIndex];
		}
		if (itsPointerIDs.Count > 0)
		{
			aResult /= itsPointerIDs.Count;
			return aResult;
		}

		return null;
	}

	/// <summary>
	/// Moves the start crosshair to the screen point at the fixed depth and shifts the current one
	/// by the same world delta, keeping their relative offset; both must already exist.
	/// </summary>
	private void SetCrossHairPositionStart(Vector2 thePosition)
	{
		Vector3 aOldPosition = itsCrossHairStart.transform.position;

		Camera aCamera = itsCameraMain.GetCamera();
		Vector3 aPositionOrig = new Vector3(thePosition.x, thePosition.y);
		Vector3 aNewPosition = aCamera.ScreenToWorldPoint(aPositionOrig);
		aNewPosition.z = itsCrosshairDepth;

		itsCrossHairStart.transform.position = aNewPosition;

		itsCrossHairCurrent.transform.position += itsCrossHairStart.transform.position - aOldPosition;
	}

	private void CreateCrossHair(Vector2 thePosition, float theStartSize)
	{
		itsCrosshairLeavedMatchAtLeastOnce = false;

		if (itsCrossHairStart == null)
		{
			// The start crosshair is made only once; a later call with only the current crosshair
			// missing leaves its position unchanged.
			itsCrossHairStart = Instantiate(itsGOCrossHair.gameObject).GetComponent<TTCrossHair>();
			itsCrossHairStart.transform.SetParent(itsSceneGraph.transform);
			DORRATECUtility.ResetLocal(itsCrossHairStart.transform);
			itsCrossHairStart.gameObject.SetActive(true);

			Camera aCamera = itsCameraMain.GetCamera();
			Vector3 aPositionOrig = new Vector3(thePosition.x, thePosition.y);
			Vector3 aNewPosition = aCamera.ScreenToWorldPoint(aPositionOrig);
			aNewPosition.z = itsCrosshairDepth;

			itsCrossHairStart.transform.position = aNewPosition;
			// Scale follows zoom: orthographic size 6 divided by start size 3 gives 2.
			itsCrossHairStart.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f) * 
				itsCameraMain.GetCamera().orthographicSize / theStartSize;
			itsCrossHairStart.SetColor(itsColorCrossHairRed);
		}

		if (itsCrossHairCurrent == null)
		{
			itsCrossHairCurrent = Instantiate(itsGOCrossHair.gameObject).GetComponent<TTCrossHair>();
			itsCrossHairCurrent.transform.SetParent(itsSceneGraph.transform);
			DORRATECUtility.ResetLocal(itsCrossHairCurrent.transform);
			itsCrossHairCurrent.gameObject.SetActive(true);
			itsCrossHairCurrent.Show(false);

			//Show Bars at the current position

			List<TTSceneGraphNode> aRootNodes = itsSceneGraph.GetSceneGraphRootNodesActive();
			// Requires at least one active root node; its recording transform carries the current
			// crosshair.
			TTSceneGraphNode aRootNode = aRootNodes[0];
			TTSceneGraphRecording aRecording = aRootNode.GetNodeRecording();
			itsCrossHairCurrent.transform.SetParent(aRecording.GetTransform());
			DORRATECUtility.ResetLocal(itsCrossHairCurrent.transform);

			// Divides by the parent's world x scale so the world size equals the start's; parent
			// scale 2 with orthographic size 6 gives 0.5, i.e. 1 in world.
			float aScale = 1 / aRecording.GetTransform().lossyScale.x * itsCameraMain.GetCamera().orthographicSize / itsCrossHairStartSize;

			//Transfer crosshair position and scale
			itsCrossHairCurrent.transform.position = itsCrossHairStart.transform.position;
			Vector3 aPosition = itsCrossHairCurrent.transform.localPosition;
			// Local z is zeroed so the crosshair lies in the recording transform's plane rather
			// than at the start's depth.
			aPosition.z = 0.0f;
			itsCrossHairCurrent.transform.localPosition = aPosition;
			itsCrossHairCurrent.transform.eulerAngles = new Vector3(0,0,0);
			itsCrossHairCurrent.transform.localScale = new Vector3(aScale, aScale, 1.0f);

			for (int i = 0; i < 8; i++)
			{
				// Clones hang under the scene graph, hidden, until UpdateCrossHair shows them and
				// UpdateCrossHairCloneTransforms positions them.
				TTCrossHair aCrossHair = Instantiate(itsGOCrossHair.gameObject).GetComponent<TTCrossHair>();
				aCrossHair.transform.SetParent(itsSceneGraph.transform);
				DORRATECUtility.ResetLocal(aCrossHair.transform);
				aCrossHair.gameObject.SetActive(true);
				aCrossHair.Show(false);

				itsCrossHairCurrentClones[i] = aCrossHair;
			}
		}
	}

	private void RemoveCrossHair()
	{
		// Each part is null-checked, so calling this with no crosshair present changes nothing.
		if (itsCrossHairStart != null)
		{
			Destroy(itsCrossHairStart.gameObject);
		}

		if (itsCrossHairCurrent != null)
		{
			Destroy(itsCrossHairCurrent.gameObject);
		}

		itsCrossHairStart = null;
		itsCrossHairCurrent = null;

		for (int i = 0; i < 8; i++)
		{
			TTCrossHair aCrossHair = itsCrossHairCurrentClones[i];
			if (aCrossHair != null)
			{
				Destroy(aCrossHair.gameObject);
				itsCrossHairCurrentClones[i] = null;
			}
		}
	}

	public bool GetWasCrossHairMatching()
	{
		return itsCrosshairWasMatching;
	}

	public Vector3 GetCrossHairPositionDiffernce()
	{
		return itsCrosshairPositionDifference;
	}

	public void SetWasCrossHairMatching(bool theWasCrosshairMatching)
	{
		itsCrosshairWasMatching = theWasCrosshairMatching;
	}

	/// <summary>
	/// Three tests must all pass: the x,y distance is at most 0.25 times the orthographic size, the
	/// up vectors are within 20 degrees, and the world x scale ratio is within 30 percent of 1.
	/// Example: start scale 2 and current 2.5 give ratio 1.25, off by 0.25, which passes.
	/// </summary>
	public bool GetIsCrossHairMatch(TTCrossHair theCrossHair)
	{
		if (theCrossHair == null || itsCrossHairStart == null)
		{
			return false;
		}

		// Converting to Vector2 drops z, since the start sits at the fixed depth while the current
		// crosshair lies in the recording plane.
		Vector2 aVectorPosition = theCrossHair.GetTransform().position;
		Vector2 aVectorPositionStart = itsCrossHairStart.GetTransform().position;

		Vector2 aDifference = aVectorPosition - aVectorPositionStart;
		Vector3 aDifferenceVector = aDifference;
		float aDifferenceScalar = aDifferenceVector.magnitude;

		if (aDifferenceScalar > itsCrossHairMaxDistance * itsCameraMain.GetOrthographicSize())
		{
			return false;
		}

		if (Mathf.Abs(Vector3.Angle(theCrossHair.GetTransform().up, itsCrossHairStart.GetTransform().up)) > 20)
		{
			return false;
		}

		if (Mathf.Abs(theCrossHair.GetTransform().lossyScale.x / itsCrossHairStart.GetTransform().lossyScale.x - 1) > 0.3f)
		{
			return false;
		}

		itsCrosshairPositionDifference = aDifferenceVector;
		return true;
	}
}
