/*
 * Moves, rotates and scales the selected root layers with touches in animation mode. One finger
 * drags the selected nodes by the world-space motion of that finger. With two fingers, a shared
 * Transform is placed at the first finger and turned toward the second. Copies of the selected
 * nodes' transforms are parented under it, so moving it carries the copies, whose world poses are
 * written back to the nodes and synced over the network. The copies are rebuilt on pointer down,
 * when recording starts and after zoom ends, and the transformer returns to identity when one
 * pointer is left.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class TTGuiWorkspaceTransform : TTGuiGestureHandler
{
	/// <summary>
	/// Smallest world length the longest side of a node's bounds may be scaled to; it sets the
	/// lower limit in GetMinMaxScale.
	/// </summary>
	public static float itsMinObjectSize = .05f;


	private TTData itsData;
	private TTSceneGraph itsSceneGraph;
	private TTCameraGraphics itsCameraGraphics;
	private TTUniverse itsUniverse;
	private TTAnimationManager itsAnimationManager;
	private TTNetworkClient itsNetworkClient;
		
	//the original control object
	public Transform itsTransformer;
	/// <summary>
	/// When false, a single finger does not move nodes.
	/// </summary>
	bool itsOneFingerTransformEnabled = true;

	//new views of selected layers. the layers fit in the views exactly only when there is no stretch or scew.
	//so when you stretch the view, you can keep track of how you would have stretched the layer in its 
	Dictionary<TTSceneGraphNode, Transform> itsDummyTransforms = new Dictionary<TTSceneGraphNode, Transform>();

	void Start()
	{
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsData.EventRecordingAnimationStatusChanged += HandleRecordingAnimationStatusChanged;
		itsData.EventZoomEnd += HandleEventTagtoolEnd;

		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsCameraGraphics = itsCameraManager.GetCameraGraphics();
		itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();
		itsAnimationManager = DORRATECAccessor.GetObject<TTAnimationManager>();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
		itsTransformer.name = "transformer";
		
		InitTransformer();
	}

	public void SetOneFingerTransformEnabled(bool theEnabled)
	{
		itsOneFingerTransformEnabled = theEnabled;
	}

	void HandleEventTagtoolEnd(PointerEventData theData)
	{
		// After zooming the camera has moved, so the transformer is re-anchored to the fingers and
		// the copies are rebuilt from the nodes' current poses.
		if(itsSceneGraph.GetSceneGraphRootNodesActive().Count > 0)
		{
			this.ApplyPositionAndRotation();
			this.RecreateDummyTransforms();
		}
	}

	public override void OnTap(PointerEventData theData)
	{
		base.OnTap(theData);

		int noPointers = GetPointerCount();
		// A tap with three pointers down flips the node, and only in animation mode.
		if(noPointers == 3)
		{
			if(itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
				itsData.FlipNode();	
		}

	}

	public override void OnPointerDown(PointerEventData theData)
	{
		base.OnPointerDown(theData);
		
		if (GetLockControl() != null)
			return;

		if(!itsData.GetSelectActive()
			&& !itsData.GetZoomActive()
		   && itsData.GetGuiMode()==TTData.eGuiMode.eAnimation)
		{
			// The transformer is placed before the copies are made, so they are parented at the
			// fingers' current pose.
			ApplyPositionAndRotation();
			CreateDummyTransforms();
			
		}
	}

	void DeleteDummyTransforms()
	{
		foreach(TTSceneGraphNode dummyKey in itsDummyTransforms.Keys)
		{
			// Destroys the copies' GameObjects; the nodes keep the pose last written to them.
			GameObject.Destroy(itsDummyTransforms[dummyKey].gameObject);
			
		}
		
		itsDummyTransforms.Clear();
	}

	void HandleRecordingAnimationStatusChanged()
	{
		// While recording, the copies track each node's recording node; otherwise they are
		// removed.
		if (this.itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
		{
			this.CreateDummyTransforms();
		}
		else
		{
			this.DeleteDummyTransforms();
		}
		
	}

	public void RecreateDummyTransforms()
	{
		CreateDummyTransforms();
	}

	private void CreateDummyTransforms()
	{


		// Clearing first keeps one copy per node, so the Add below never meets an existing key.
		DeleteDummyTransforms();


		List<TTSceneGraphNode> nodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
		foreach (TTSceneGraphNode node in nodes)
		{
			TTSceneGraphNode nodeRecording = node;
			if (this.itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
			{
				//create transform for reacording animation layer, if exists
				nodeRecording = nodeRecording.GetNodeRecording();
			}

			Transform nodeTransform = nodeRecording.GetTransform();
			Transform newTransform = new GameObject("dummytransform: " + nodeRecording.GetID()).transform;

			
			newTransform.position = nodeTransform.position;
			newTransform.rotation = nodeTransform.rotation;
			newTransform.localScale = nodeTransform.localScale;

			
			// SetParent keeps the world pose, so later changes to the transformer move the copy as
			// the node would move.
			newTransform.SetParent(this.itsTransformer);
			
			itsDummyTransforms.Add(nodeRecording, newTransform);
		}
		
	}

	public override void OnPointerUp(PointerEventData theData)
	{
		

		
		base.OnPointerUp(theData);
		
		if (GetLockControl() != null)
			return;
		
		// With one pointer left, the transformer returns to identity; the next two-finger gesture
		// places it again.
		if (itsPointerIDs.Count == 1)
		{
			InitTransformer();
		}		
	}

	void ApplyPositionAndRotation()
	{

		if (itsPointerIDs.Count == 2)
		{
			
			// Both finger positions are converted to world space with z zeroed, and the
			// transformer sits at the first finger.
			Vector2 pos1 = itsPointerPositions[itsPointerIDs[0]];
			
			Vector2 pos2 = itsPointerPositions[itsPointerIDs[1]];
			
			Vector3 newPos1 = itsCameraGraphics.ScreenPointToWorld(pos1);
			
			Vector3 newPos2 = itsCameraGraphics.ScreenPointToWorld(pos2);
			newPos1.z = 0;
			newPos2.z = 0;
			
			Vector3 diff = newPos2 - newPos1;
			diff.Normalize();
			float angle = Vector3.Angle(Vector3.up, diff);
			
			
			// Angle returns 0 to 180 degrees without a sign; negating it when the second finger is
			// to the right gives a z rotation that turns up toward that finger. Example: a second
			// finger straight to the right gives diff (1,0), angle 90, then -90.
			if (diff.x > 0.0f)
				angle *= -1;
			
			itsTransformer.position = newPos1;
			itsTransformer.eulerAngles = new Vector3(0.0f, 0.0f, angle);
			
			
		}
	}

	void AdaptDummyTransforms()
	{
		

		foreach (TTSceneGraphNode node in itsDummyTransforms.Keys)
		{
			Transform trans = itsDummyTransforms[node];
			
			// Only position and rotation are read back here; ApplyScale sets scale on the nodes
			// directly.
			node.SetPositionGlobal(new Vector2(trans.position.x, trans.position.y));			
			node.SetRotationGlobal(trans.rotation);
			itsNetworkClient.SendNodeSyncTransform(node);
		}

	}

	void ApplyScale(PointerEventData theData)
	{
		
		int currentPointerID = theData.pointerId;
		
		Vector2 currentPos = theData.position;
		Vector2 currentPreviousPos = currentPos - theData.delta;
		
		Vector2 pos1 = itsPointerPositions[itsPointerIDs[0]];
		
		// pos1 is the finger that did not move in this event; only the current pointer's delta is
		// used.
		if (currentPointerID == itsPointerIDs[0])
			pos1 = itsPointerPositions[itsPointerIDs[1]];
		
		float distancePrevious = Vector2.Distance(currentPreviousPos, pos1);
		float distanceCurrent = Vector2.Distance(currentPos, pos1);
		
		// Ratio of the new finger distance to the old one. Example: 100 pixels apart before and
		// 110 now gives 1.1.
		float scaleFactor = (distanceCurrent / distancePrevious);


		float scaleMax = float.MaxValue;
		float scaleMin = float.MinValue;

		List<TTSceneGraphNode> nodes = itsSceneGraph.GetSceneGraphRootNodesActive();
		
		GetMinMaxScale(nodes, out scaleMin, out scaleMax);

		if (scaleFactor < scaleMin)
			scaleFactor = scaleMin;
		
		if (scaleFactor > scaleMax)
			scaleFactor = scaleMax;

		if (scaleFactor < 0)
		{
			Debug.Log("scale factor smaller than 0!!: " + scaleMin + "/" + scaleMax);
		}

		// The factor is applied to both the transformer and each node that has a copy, so the
		// copies' positions follow while node scale is set directly.
		itsTransformer.localScale *= scaleFactor;



		foreach (TTSceneGraphNode node in itsDummyTransforms.Keys)
		{
			float newScale = node.GetScaleLocal() * scaleFactor;
			node.SetScaleLocal(newScale);
		}
		
	}

	void InitTransformer()
	{
		itsTransformer.localPosition = Vector3.zero;
		itsTransformer.localRotation = Quaternion.identity;
		itsTransformer.localScale = Vector3.one;
	}

	public override void OnDrag(PointerEventData theData)
	{
		base.OnDrag(theData);

		if (GetLockControl() != null)
			return;

		if (itsSceneGraph.GetSceneGraphRootNodesActive().Count > 0
			&& !itsData.GetSelectActive()
			&& !itsData.GetZoomActive()
		 	&& itsData.GetRecordingAnimationStatus() != TTData.eRecordingAnimationStatus.eRecordingLinear
		   	&& itsData.GetGuiMode()==TTData.eGuiMode.eAnimation)
		{
			
			if (itsPointerIDs.Count == 1 && itsOneFingerTransformEnabled)
			{
				DoOneFingerTransform();
			}
			else if (itsPointerIDs.Count == 2)
			{

				
				ApplyPositionAndRotation();
				ApplyScale(theData);
			
				AdaptDummyTransforms();
			}
			
			// Runs for any pointer count once the mode checks pass, including three or more
			// fingers where nothing moves.
			this.itsAnimationManager.RecordAnimations(false);			
			
		}
	}

	public float GetPointerTotalDelta()
	{
		// Returns the magnitude of the first entry the dictionary enumerates, or 0 when it is
		// empty.
		if (itsPointerTotalDeltas.Count > 0)
		{
			foreach (KeyValuePair<int, Vector2> kvp in itsPointerTotalDeltas)
			{
				return kvp.Value.magnitude;
			}
		}
		return 0.0f;
	}

	private void DoOneFingerTransform()
	{
		List<TTSceneGraphNode> nodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
				
		foreach (TTSceneGraphNode node in nodes)
		{
			TTSceneGraphNode nodeRecording = node;
			if (this.itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording)
			{
				nodeRecording = nodeRecording.GetNodeRecording();
			}

			Vector3 position = nodeRecording.GetPositionGlobal();
			// The previous screen position is the current one minus this event's delta, and both
			// go through the camera, so the offset is in world units.
			Vector3 screenDelta = itsPointerDeltas[itsPointerIDs[0]];
			Vector3 screenPos = itsPointerPositions[itsPointerIDs[0]];
			
			Vector3 screenPosOld = screenPos - screenDelta;
			
			Vector3 worldPos = this.itsCameraGraphics.GetCamera().ScreenToWorldPoint(screenPos);
			Vector3 worldPosOld = this.itsCameraGraphics.GetCamera().ScreenToWorldPoint(screenPosOld);
			Vector3 worldOffset = worldPos - worldPosOld;
			// z is zeroed so only x and y move.
			worldOffset.z = 0;
			
			position += worldOffset;
			nodeRecording.SetPositionGlobal(position);
			itsNetworkClient.SendNodeSyncTransform(nodeRecording);
			
		}
	}

	void GetMinMaxScale(List<TTSceneGraphNode> theNodes, out float theScaleMin, out float theScaleMax)
	{
		// With no nodes, there is no upper limit and the lower limit is 0.00001.
		float scaleMax = float.MaxValue;
		float scaleMin = 0.00001f;
		
		foreach (TTSceneGraphNode node in theNodes)
		{
			
			// Each node must have bounds, since Value throws on a null result.
			Bounds localBounds = node.GetBounds().Value;
			
			
			float xLengthLocal = localBounds.size.x;
			if (localBounds.size.y > xLengthLocal)
				xLengthLocal = localBounds.size.y;
			
			float dimensionWorldSpace = this.itsUniverse.WorldSize.y;
			
			// The upper limit is the smallest ratio of world height to a node's longest side,
			// never below 1. Example: world height 10 and side 4 give 2.5.
			if (dimensionWorldSpace / xLengthLocal < scaleMax)
			{
				scaleMax = dimensionWorldSpace / xLengthLocal;
				scaleMax = Mathf.Clamp(scaleMax, 1.0f, float.MaxValue);
			}
			
			
			// The lower limit is the largest ratio of itsMinObjectSize to a node's longest side,
			// kept between 0.00001 and 1. Example: side 4 gives 0.05 / 4 = 0.0125.
			if (TTGuiWorkspaceTransform.itsMinObjectSize / xLengthLocal > scaleMin)
			{
				scaleMin = TTGuiWorkspaceTransform.itsMinObjectSize / xLengthLocal;
				scaleMin = Mathf.Clamp(scaleMin, 0.00001f, 1.0f);
			}
			
		}
		
		theScaleMin = scaleMin;
		theScaleMax = scaleMax;
	}
	
}
