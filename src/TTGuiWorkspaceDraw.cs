/*
 * Turns touch pointers into drawn lines. A pointer going down starts a line on the current layer,
 * drags add smoothed, pressure-scaled points, and lifting the pointer finishes the line, with each
 * step sent to the data store as a draw command. Per-pointer dictionaries keyed by pointer ID hold
 * the line GUID, the smoothing filter, the last accepted position and a thickness ramp. They are
 * filled in DoOnPointerDown, read in AddPoint and cleared in DoOnPointerUp. Aiming, eraser and
 * colour-picking events finish and restart the open lines, so drawing stops or switches brush
 * mid-stroke.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class TTGuiWorkspaceDraw : TTGuiGestureHandler
{
	/// <summary>
	/// Raised after the base class handles a pointer down or up, with the pointer count at that
	/// moment; it is not raised while a lock control is set.
	/// </summary>
	public Action<int> EventTouchCountChanged;


	TTData itsData;

	TTCameraGraphics itsCameraGraphics;
	TTDataStore itsDataStore;
	TTDataStoreNodeDepthManager itsDepthManager;

	TTSceneGraph itsSceneGraph;

	TTInputPressure itsInputPressure;

	public TTNetworkClient itsNetworkClient;

	/// <summary>
	/// Scales the minimum distance between consecutive points in AddPoint; larger values drop more
	/// points.
	/// </summary>
	public float itsMinDistMulti = 1.0f;

	/// <summary>
	/// One smoothing filter per pointer ID, created on the first down and kept across strokes;
	/// DoOnPointerUp only resets it.
	/// </summary>
	public Dictionary<int, DoubleExponentialFilterVector2> itsPointerToFilterMapping 
			   = new Dictionary<int, DoubleExponentialFilterVector2>();
	/// <summary>
	/// Pointer ID to the GUID of its open line; a key here means a line init was sent and a finish
	/// is still owed.
	/// </summary>
	Dictionary<int, Guid> itsPointerToLineMapping = new Dictionary<int, Guid>();
	/// <summary>
	/// Last accepted point in layer space; when a pointer has no entry, the next AddPoint for it is
	/// the first point of its stroke.
	/// </summary>
	Dictionary<int, Vector3> itsPointerToLastPositionMapping = new Dictionary<int, Vector3>();
	/// <summary>
	/// Thickness ramp per pointer, set to 0.001 on down and raised by 0.1 for each added point, see
	/// AddPoint.
	/// </summary>
	Dictionary<int, float> itsPointerToThicknessMapping = new Dictionary<int, float>();

	void Start()
	{
		itsData = DORRATECAccessor.GetObject<TTData>();
		// Aiming start finishes every open line and aiming end starts new ones for pointers still
		// held, so no points are drawn while aiming.
		itsData.EventAimingStart += AllPointersUp;
		itsData.EventAimingEnd += AllPointersDown;
		itsData.EventEraserStart += HandleEventEraserStart;
		itsData.EventEraserEnd += HandleEventEraserEnd;
		itsData.EventColorPickingStart += AllPointersUp;
		itsData.EventNodeScaleUp += HandleEventNodeScaleUp;
		itsData.EventNodeScaleDown += HandleEventNodeScaleDown;

		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsCameraGraphics = itsCameraManager.GetCameraGraphics();
		itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
		itsDepthManager = DORRATECAccessor.GetObject<TTDataStoreNodeDepthManager>();

		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		// A selection change makes the first selected root node the current layer for new lines.
		itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;

		itsInputPressure = DORRATECAccessor.GetObject<TTInputPressure>();

		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
	}

	void HandleEventEraserStart()
	{
		// With no pointers down there is no line to restart.
		if (itsPointerIDs.Count == 0)
			return;

		//restart the active lines with the new brush
		AllPointersUp();
		AllPointersDown();
	}
	void HandleEventEraserEnd()
	{
		if (itsPointerIDs.Count == 0)
			return;

		//restart the active lines with the new brush
		AllPointersUp();
		AllPointersDown();
	}
	public void AllPointersUp()
	{
		// Passing null data makes DoOnPointerUp finish the line without adding a final point.
		foreach (int id in itsPointerIDs)
			DoOnPointerUp(null, id);
	}

	public void AllPointersDown()
	{
		// Each held pointer starts a new line at its last stored position; CheckPrerequisites can
		// still block it.
		foreach(int id in itsPointerIDs)
			DoOnPointerDown(id);
	}

	void HandleEventSelectionChanged(int theCountOfSelectedLayers)
	{

		List<TTSceneGraphNode> nodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
		if (nodes.Count > 0)
			SetCurrentLayerID(nodes[0].GetID());
	}

	void HandleEventNodeScaleUp()
	{
		// Each selected root node gets 1.2 times its global scale, written as local scale; scale
		// down uses 1/1.2, so one step each way gives back the original value.
		List<TTSceneGraphNode> layers = itsSceneGraph.GetSceneGraphRootNodesSelected();
		foreach (TTSceneGraphNode layer in layers)
		{
			float scale = layer.GetScaleGlobal();
			layer.SetScaleLocal(scale * 1.2f);
		}
	}

	void HandleEventNodeScaleDown()
	{
		List<TTSceneGraphNode> layers = itsSceneGraph.GetSceneGraphRootNodesSelected();
		foreach (TTSceneGraphNode layer in layers)
		{
			float scale = layer.GetScaleGlobal();
			layer.SetScaleLocal(scale * (1.0f/1.2f));
		}
	}

	public void SetCurrentLayerID(Guid theLayerID)
	{
		itsData.SetCurrentLayerID(theLayerID);
	}

	bool CheckPrerequisites()
	{
		// Drawing is allowed only in paint mode with zoom, aiming and colour picking all off.
		bool prerequisites = true;

		if (itsData.GetZoomActive())
		{
			prerequisites = false;
		}
		else
		{
			if (itsData.GetGuiMode() != TTData.eGuiMode.ePaint)
				prerequisites = false;
		}

		if (itsData.GetAimingActive())
			prerequisites = false;

		if(itsData.GetColorPickingActive())
			prerequisites = false;

		return prerequisites;

	}

	public override void OnPointerDown(PointerEventData theData)
	{

		// With pencil mode on, a touch whose pressure reads exactly 1 returns before the base
		// class sees it, so it never counts as a pointer here.
		if(TTGlobals.GetSetting(TTSetting.PencilMode,0)  && itsInputPressure.GetPreassureForFinger(theData.pointerId) == 1 )
		{
			return;
		}
			
		base.OnPointerDown(theData);
		
		// A lock control blocks drawing, and the count event is skipped with it.
		if (GetLockControl() != null)
			return;

		if (EventTouchCountChanged != null)
			EventTouchCountChanged(itsPointerIDs.Count);
		
		DoOnPointerDown(theData.pointerId);

	}

	void SelectEmptyLayersIfAvailable()
	{
		// Picks the first root layer without content, so a fresh stroke reuses an empty layer
		// instead of creating another.
		List<TTSceneGraphLayer> layers = itsSceneGraph.GetSceneGraphRootLayers();

		TTSceneGraphLayer layer = null;
		foreach ( TTSceneGraphLayer it in layers)
		{
			if(!it.GetHasContent())
			{
				layer = it;
				break;
			}
		}

		if(layer != null)
		{
			itsSceneGraph.SetNodeSelected(layer, true);
			itsSceneGraph.SelectionChanged();
			itsData.SetCurrentLayerID(layer.GetID());
		}
	}

	void DoOnPointerDown(int thePointerID)
	{
		if (!CheckPrerequisites())
			return;

		// Uses the position stored for this pointer in itsPointerPositions, which must already
		// hold it.
		Vector2 pointerPos = itsPointerPositions[thePointerID];
		Vector3 pos3 = itsCameraGraphics.ScreenPointToWorld(pointerPos);

		// Order matters: an empty layer is selected first, and CreateNewLayerIfNeccessary then
		// creates one only if nothing is selected.
		if(itsSceneGraph.GetSceneGraphLayersSelected().Count == 0)
			SelectEmptyLayersIfAvailable();

		CreateNewLayerIfNeccessary(pos3);

		// A pointer that already has an open line keeps it; only the filter and the thickness ramp
		// are touched.
		if (!itsPointerToLineMapping.ContainsKey(thePointerID))
		{



			Guid lineGuid = Guid.NewGuid();

			Color color = itsData.GetBrushColorHSLA(true);

			float thickness = GetThickness(thePointerID, true);


			TTData.eBrush brush = TTData.eBrush.eLine;
			if(itsData.GetEraserActive())
				brush = TTData.eBrush.eEraser;


			//positioning for new layer
			TTSceneGraphLayer layer = itsSceneGraph.GetSceneGraphLayer(itsData.GetCurrentLayerID());
			// An empty layer is moved so its origin sits under the touch, and its transform is
			// synced over the network before any point is stored.
			if(!layer.GetHasContent()) // a new layer was created
			{
				layer.SetPositionLocal(new Vector2(pos3.x,pos3.y), true);
				itsNetworkClient.SendNodeSyncTransform(layer);
			}
			//end positioning for new layer



			TTDrawCommandLineInit commandInit = new TTDrawCommandLineInit();
			commandInit.Init(lineGuid, itsData.GetCurrentLayerID(), brush,
			                 color, thickness, false);
			itsDataStore.AddDrawCommand(commandInit, false, true, false);

			itsPointerToLineMapping.Add(thePointerID, lineGuid);
		}

		

		 if (!itsPointerToFilterMapping.ContainsKey(thePointerID))
		 {
			itsPointerToFilterMapping.Add(thePointerID, new DoubleExponentialFilterVector2(1.0f));
			itsPointerToFilterMapping[thePointerID].set_alpha(TTGlobals.GetSettingLineFilter());
		}
		

		// Restarting the ramp near zero makes each stroke begin thin.
		itsPointerToThicknessMapping[thePointerID] = 0.001f;

		
		
	}

	void CreateNewLayerIfNeccessary(Vector3 thePositionWorld)
	{
		bool createNewLayerBecauseTooBig = false;

		if (itsSceneGraph.GetSceneGraphRootNodesSelected().Count > 0)
		{
			Guid layerGuid = itsData.GetCurrentLayerID();
			TTSceneGraphLayer layer = itsSceneGraph.GetSceneGraphLayer(layerGuid);
			// A current layer with more than 50000 vertices triggers a new layer, capping layer
			// size.
			if (layer.GetVertexCount() > 50000)
				createNewLayerBecauseTooBig = true;
		}
		
		// A layer is also created when no root node is selected at all.
		if(itsSceneGraph.GetSceneGraphRootNodesSelected().Count == 0 || createNewLayerBecauseTooBig)
		{
			itsData.CreateNewLayer();
		}
	}


	public override void OnPointerUp(PointerEventData theData)
	{
		

		base.OnPointerUp(theData);
		
		if (GetLockControl() != null)
			return;

		if (EventTouchCountChanged != null)
			EventTouchCountChanged(itsPointerIDs.Count);
		
		

		DoOnPointerUp(theData, theData.pointerId);
	
	}

	void DoOnPointerUp(PointerEventData theData, int thePointerID)
	{
		if (itsPointerToLineMapping.ContainsKey(thePointerID))
		{
			// With event data, AddPoint runs with the up flag and adds a point only when the
			// stroke has none yet, so a tap still leaves a dot.
			if(theData != null)
				AddPoint(theData, true);

			Guid lineGuid = itsPointerToLineMapping[thePointerID];

			

			TTDrawCommandLineFinish commandFinish = new TTDrawCommandLineFinish();
			commandFinish.Init(lineGuid);
			itsDataStore.AddDrawCommand(commandFinish, false, true, false);
			// Once the mapping is removed, drags from this pointer add nothing until it goes down
			// again.
			itsPointerToLineMapping.Remove(thePointerID);
		}
		
		if (itsPointerToFilterMapping.ContainsKey(thePointerID))
		{
			itsPointerToFilterMapping[thePointerID].reset();
		}
		
		
		if (itsPointerToLastPositionMapping.ContainsKey(thePointerID))
		{
			itsPointerToLastPositionMapping.Remove(thePointerID);
		}
	}

	public override void OnDrag(PointerEventData theData)
	{
		base.OnDrag(theData);

		if (GetLockControl() != null)
			return;
		
		AddPoint(theData, false);

		
	}

	void AddPoint(PointerEventData theData, bool thePointerUp)
	{
		int pointerID = theData.pointerId;
		
		bool prerequisitesFullfilled = CheckPrerequisites();
		if (!prerequisitesFullfilled)
			return;
		
		// Drags from pointers without an open line, such as touches ignored in pencil mode, are
		// dropped.
		if (!itsPointerToLineMapping.ContainsKey(theData.pointerId))
			return;

		Guid lineGuid = itsPointerToLineMapping[pointerID];
		
		Vector2 pointerPos = theData.position;
		// The screen point is converted with z 10, then mapped into the current layer's local
		// space.
		Vector3 pos3 = itsCameraGraphics.ScreenPointToWorld(new Vector3(pointerPos.x, pointerPos.y, 10.0f));
		
		Vector3 pos3Layer = CoordinateTransformToLayer(pos3);

		bool isFirstPoint = false;
		if (!itsPointerToLastPositionMapping.ContainsKey(pointerID))
		{
			itsPointerToLastPositionMapping[pointerID] = pos3Layer;
			isFirstPoint = true;
		}
		else
		{
			if (thePointerUp)
				return;

			Vector3 lastPosition = itsPointerToLastPositionMapping[pointerID];
			float distance = Vector3.Distance(pos3Layer, lastPosition);
			// Points closer than this in layer space are skipped. Example: brush size 0.01,
			// orthographic size 4 and multiplier 1 give 0.01 * 2 * 1 = 0.02.
			float minDist = itsData.GetBrushSize() * (this.itsCameraManager.GetOrthographicSize() / 2.0f) * itsMinDistMulti;

			if (distance < minDist)
			{
				return;
			}
			else
				itsPointerToLastPositionMapping[pointerID] = pos3Layer;
		}


		Color color = itsData.GetBrushColorHSLA(true);

		float thickness = GetThickness(pointerID, true);
		
		
		//close to beginning and end is thinner

		itsPointerToThicknessMapping[pointerID] = Mathf.Clamp(itsPointerToThicknessMapping[pointerID],0.0f, 1.0f);
		// The square root eases the ramp: the 0.001 stored on down gives about 0.03 and the next
		// value, 0.101, about 0.32. After ten points the clamp holds the value at 1, which is full
		// thickness.
		float multiplicator = Mathf.Sqrt(itsPointerToThicknessMapping[pointerID]);

		// A tap, whose first point arrives with the up event, is drawn at full thickness.
		if ((thePointerUp)&& isFirstPoint)
			multiplicator = 1.0f;

		thickness *= multiplicator;
		itsPointerToThicknessMapping[pointerID] = itsPointerToThicknessMapping[pointerID] + 0.1f;
		
		
		//end close to beginning and end is thinner

		//smooth position

		itsPointerToFilterMapping[pointerID].observe(pos3Layer);
		// The filter output replaces the raw position; z is taken from the unfiltered point.
		Vector3 posFiltered = itsPointerToFilterMapping[pointerID].predict(0);
		posFiltered.z = pos3Layer.z;

		//smooth position end

		TTDrawCommandLineAddPoint commandAdd = new TTDrawCommandLineAddPoint();
		commandAdd.Init(lineGuid, new Vector2(posFiltered.x, posFiltered.y),
		                thickness, color, Time.time, !TTGlobals.GetIsPro());
		
		itsDataStore.AddDrawCommand(commandAdd, false, true, false);

	}

	public Vector3 CoordinateTransformToLayer(Vector3 thePosition)
	{
		// Inverts the current layer's global translation, rotation and uniform scale, with z scale
		// kept at 1. Example: a layer at (2,0) with scale 2 and no rotation maps world (4,2) to
		// ((4-2)/2, 2/2) = (1,1).
		TTSceneGraphNode layer = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID());
		TTSceneGraphAnimations animation = layer.GetNodeAnimations();

		float multi = animation.GetScaleGlobal();
		Matrix4x4 trans = Matrix4x4.TRS(animation.GetPositionGlobal(), animation.GetRotationGlobal(),  new Vector3(multi, multi, 1)).inverse;
		return trans.MultiplyPoint(thePosition);
	}

	public float GetThickness(int thePointerID, bool theIncludeLayerScale)
	{
		// Width grows with pressure, brush size and half the orthographic size, and shrinks with
		// layer scale, since points are stored in layer space. Example: pressure 1, brush 0.02,
		// orthographic size 5 and layer scale 2 give 1 * 0.02 * 2.5 / 2 = 0.025.
		float pressure = itsInputPressure.GetPreassureForFinger(thePointerID);
		float layerScale = 1;
		if (theIncludeLayerScale)
		{
			TTSceneGraphNode layer = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID());
			layerScale = layer.GetScaleGlobal();
		}

		return (pressure
			* itsData.GetBrushSize()
			* (this.itsCameraManager.GetOrthographicSize() / 2.0f)
			* 1.0f
			/ layerScale
		);
	}
}
