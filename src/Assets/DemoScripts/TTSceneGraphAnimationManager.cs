/*
 * Connects the animations of scene graph nodes to two sources of commands: local events from
 * TTData (pause, continue, manual control, node edit) and messages from TTNetworkClient (time
 * sync, play/pause, offset, manual control). Start resolves TTSceneGraph, TTData, TTNetwork and
 * TTNetworkClient through DORRATECAccessor and subscribes the handlers, so it must run before any
 * other method uses those fields. UpdateMethod advances every animation registered in the scene
 * graph and then adapts each layer's rig transform. At most once per sync interval, and only on a
 * connected client, it sends all animation times. Incoming message keys are GUID strings, and ids
 * that match no animation set are skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TTSceneGraphAnimationManager : DORRATECObject 
{
	/// <summary>
	/// Shared by all instances and starts at 10000; the post-increment hands out the current value,
	/// so the first call returns 10000 and the next returns 10001.
	/// </summary>
	private static int itsAnimationIDCounter = 10000;
	
	/// <summary>
	/// Raised with the node id after AddAnimation and after DeleteAnimation; both are null-checked
	/// before invoking, so having no subscriber is allowed.
	/// </summary>
	public Action<System.Guid> EventAnimationAdded;
	public Action<System.Guid> EventAnimationDeleted;
	
	TTNetwork itsNetwork;
	TTNetworkClient itsNetworkClient;
	/// <summary>
	/// With an interval of 1, a sync stamped at 3.0 allows the next one only once Time.time passes
	/// 4.0.
	/// </summary>
	float itsLastSyncTime = 0;
	TTSceneGraph itsSceneGraph;
	TTData itsData;
	int itsSyncInterval = 1;
	
	void Start () 
	{
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsData = DORRATECAccessor.GetObject<TTData>();
		// These TTData events all pass a node id, and each handler looks up that node in the scene
		// graph.
		itsData.EventAnimationPause += new Action<System.Guid>(HandleEventAnimationPause);
		itsData.EventAnimationContinue += new Action<System.Guid>(HandleEventAnimationContinue);
		itsData.EventAnimationManualControlEnable += new Action<System.Guid>(HandleEventAnimationManualControlEnable);
		itsData.EventAnimationManualControlDisable += new Action<System.Guid>(HandleEventAnimationManualControlDisable);
		itsData.EventNodeEdit += HandleEventNodeEdit;
		
		itsNetwork = DORRATECAccessor.GetObject<TTNetwork>();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
		// Each network handler looks up animation sets by GUID strings taken from the message.
		itsNetworkClient.EventReceivedMessageAnimationsTimeSync += new Action<TTNetworkMessageAnimationsSyncTime>(HandleEventReceivedAnimationsTimeSync);
		itsNetworkClient.EventReceivedMessageAnimationsPlayPause += new Action<TTNetworkMessageAnimationsPlayPause>(HandleEventReceivedAnimationsPlayPause);
		itsNetworkClient.EventReceivedMessageAnimationsOffset += HandleEventReceivedAnimationsOffset;
		itsNetworkClient.EventReceivedMessageAnimationManualControl += HandleEventReceivedAnimationManualControl;
	}
	
	public static int GetNextAnimationID()
	{
		// Not tied to any instance, so ids keep rising for the life of the static field.
		return itsAnimationIDCounter++;
	}
	
	//is called if the user clicks into a new node inside the unity scene graph. in these case, the animations must be syncronized with the animations on the ipad
	void HandleEventNodeEdit(bool theSaveAnimationStateOfCurrentNode)
	{	
		// Stores whether the current layer was playing (the inverse of paused) before the pause
		// below overwrites that state.
		if (theSaveAnimationStateOfCurrentNode)
		{
			TTSceneGraphLayer aLayer = itsSceneGraph.GetSceneGraphLayer(itsData.GetCurrentLayerID());
			TTSceneGraphAnimations aNodeAnimations = aLayer.GetNodeAnimations();
			itsData.SetCurrentLayerAnimationState(!aNodeAnimations.GetIsPaused());	
		}
	
		//pause the animations of the current node
		HandleEventAnimationPause(itsData.GetCurrentLayerID());
		
		//sync the play pause with the current node
		TTSceneGraphNode aCurrentNode = itsSceneGraph.GetSceneGraphNode(itsData.GetCurrentLayerID());
		// SendAnimationPlayPause takes a list, so the one node's animation set is wrapped in a
		// single-element list.
		List<TTSceneGraphAnimations> aCurrentNodeAnimationsList = new List<TTSceneGraphAnimations>();
		TTSceneGraphAnimations aCurrentNodeAnimations = aCurrentNode.GetNodeAnimations();
		aCurrentNodeAnimationsList.Add(aCurrentNodeAnimations);
		itsNetworkClient.SendAnimationPlayPause(aCurrentNodeAnimationsList, false);
	
		//sync the animation time
		List<TTSceneGraphAnimation> aCurrentNodeAnimationList = aCurrentNodeAnimations.GetAnimations();
		// Sends the times of the current node's animations only; UpdateMethod's periodic sync
		// sends every registered animation.
		itsNetworkClient.SendAnimationsTimeSync(aCurrentNodeAnimationList);
		
	}
	
	void OnDrawGizmos()
	{
		// Skipped in edit mode and before Start has assigned itsSceneGraph.
		if (Application.isPlaying && itsSceneGraph != null)
		{
			foreach(TTSceneGraphAnimations aSceneGraphAnimations in itsSceneGraph.GetSceneGraphAnimationsNodes().Values)
			{
				aSceneGraphAnimations.DrawGizmos();
			}
		}
	}
	
	/// <summary>
	/// Never returns null: an unknown node or a node without an animation set yields a new empty
	/// list, and otherwise the node set's own GetAnimations result is returned.
	/// </summary>
	public List<TTSceneGraphAnimation> GetAnimationsForNode(Guid theNodeID)
	{
		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
		if (aNode == null)
		{
			return new List<TTSceneGraphAnimation>();
		}
		
		if (aNode.GetNodeAnimations() == null)
		{
			return new List<TTSceneGraphAnimation>();
		}
		
		return aNode.GetNodeAnimations().GetAnimations();
	}
	
	public void SetAnimationIsControlledManually(Guid theNodeID, bool theManualControl)
	{
		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
		if (aNode != null)
		{
			TTSceneGraphAnimations aSceneGraphAnimations = aNode.GetNodeAnimations();
			aSceneGraphAnimations.SetManualControlEnabled(theManualControl);
		}
		else
		{
			// An unknown node is logged, not thrown, so a stray manual-control event does not stop
			// the caller.
			Debug.LogError("Cannot find node with id: " + theNodeID);	
		}
	}
			
	public void AddAnimation(Guid theNodeID, Guid theAnimationID, TTAnimationKeyFrameBase[] theKeyFrames, List<TTAnimation.eAnimationType> theAnimationTypes, float theSpeed, float theLinearAnimationStrength, float theAnimationCreateTime, float theAnimationTimeOffset, bool theIsPaused)
	{
		
		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
		TTSceneGraphAnimations aSceneGraphAnimations = aNode.GetNodeAnimations();
		
		// The node's own animation set creates the animation and receives the node, the keyframes
		// and the timing values.
		TTSceneGraphAnimation aSceneGraphAnimation = aSceneGraphAnimations.AddAnimation(theAnimationID, aNode, theKeyFrames, theAnimationTypes, theSpeed, theLinearAnimationStrength, theAnimationCreateTime, theAnimationTimeOffset, theIsPaused);
		
		// Registering in the scene graph's animation dictionary is what lets UpdateMethod advance
		// the animation and lets time-sync messages find it by id.
		itsSceneGraph.AddSceneGraphAnimation(aSceneGraphAnimation);
		
		// Raised only after registration, so listeners already see the new animation in the scene
		// graph.
		if (EventAnimationAdded != null)
		{
			EventAnimationAdded(theNodeID);
		}
	}
	
	/// <summary>
	/// Advances animations first, adapts rigs to the layer transforms next, and then runs the timed
	/// sync; the rig step therefore works on values this call has just updated.
	/// </summary>
	public void UpdateMethod()
	{
		Dictionary<Guid, TTSceneGraphAnimation> aSceneGraphAnimations = itsSceneGraph.GetSceneGraphAnimations();
		foreach (KeyValuePair<Guid, TTSceneGraphAnimation> aPair in aSceneGraphAnimations)
		{
			aPair.Value.UpdateAnimations();
		}
		
		Dictionary<Guid, TTSceneGraphLayer> aLayers = itsSceneGraph.GetSceneGraphLayers();
		foreach (KeyValuePair<Guid, TTSceneGraphLayer> aLayerPair in aLayers)
		{
			TTSceneGraphCloneManager.AdaptRigTransformToLayerTransform(aLayerPair.Value);
		}
		
		// itsSyncInterval is an int added to the float time; itsLastSyncTime is reset whether or
		// not anything is sent.
		if (Time.time > itsLastSyncTime + itsSyncInterval)
		{
			itsLastSyncTime = Time.time;
			
			//only clients (=unity plugin) sends the sync messages, not the received clients (=ipads)
			if (itsNetwork.GetNetworkType() == TTNetwork.eNetworkType.eClient && itsNetwork.GetIsClientConnected())
			{
				Dictionary<Guid, TTSceneGraphAnimation> aSceneGraphAnimationsDict = itsSceneGraph.GetSceneGraphAnimations();
				itsNetworkClient.SendAnimationsTimeSync(aSceneGraphAnimationsDict);	
			}
		}
	}
	
	void HandleEventReceivedAnimationsTimeSync(TTNetworkMessageAnimationsSyncTime theMessage)
	{
		foreach(KeyValuePair<string, float> aPair in theMessage.itsAnimationTimes)
		{
			// new Guid(string) throws a FormatException for a key that is not a valid GUID.
			TTSceneGraphAnimation aSceneGraphAnimation = itsSceneGraph.GetSceneGraphAnimation(new Guid(aPair.Key));
			if (aSceneGraphAnimation != null)
			{
				// Animate applies the received time at once instead of waiting for the next
				// UpdateMethod.
				aSceneGraphAnimation.SetAnimationTimeCurrent(aPair.Value);
				aSceneGraphAnimation.Animate();
			}
		}
	}
	
	void HandleEventReceivedAnimationsPlayPause(TTNetworkMessageAnimationsPlayPause theMessage)
	{
		foreach(KeyValuePair<string, bool> aPair in theMessage.itsPlayPauseValues)
		{
			// Keys are node ids, looked up through GetSceneGraphAnimationsNode rather than the
			// per-animation dictionary.
			var aSceneGraphAnimations = itsSceneGraph.GetSceneGraphAnimationsNode(new System.Guid(aPair.Key));
			if (aSceneGraphAnimations != null)
			{
				// A message value of true means playing, so SetPaused receives its negation.
				aSceneGraphAnimations.SetPaused(!aPair.Value);
			}
		}	
	}
	
	void HandleEventReceivedAnimationsOffset(TTNetworkMessageAnimationsOffset theMessage)
	{
		foreach(KeyValuePair<string, float> aPair in theMessage.itsOffsets)
		{
			var aSceneGraphAnimations = itsSceneGraph.GetSceneGraphAnimationsNode(new System.Guid(aPair.Key));
			if (aSceneGraphAnimations != null)
			{
				// The offset applies to the node's whole animation set.
				aSceneGraphAnimations.SetAnimationOffset(aPair.Value);
			}
		}	
	}
	
	void HandleEventReceivedAnimationManualControl(TTNetworkMessageAnimationsManualControl theMessage)
	{
		foreach(KeyValuePair<string, bool> aPair in theMessage.itsManualControls)
		{
			var aSceneGraphAnimations = itsSceneGraph.GetSceneGraphAnimationsNode(new System.Guid(aPair.Key));
			if (aSceneGraphAnimations != null)
			{
				// Same path as SetAnimationIsControlledManually, but an unknown id is skipped
				// silently instead of logged.
				aSceneGraphAnimations.SetManualControlEnabled(aPair.Value);
			}
		}	
	}
	
	void HandleEventAnimationPause(Guid theNodeID)
	{
		// Also called directly by HandleEventNodeEdit; a node id with no node is ignored.
		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
		if (aNode != null)
		{
			TTSceneGraphAnimations aAnimations = aNode.GetNodeAnimations();
			aAnimations.SetPaused(true);
		}
	}
	
	void HandleEventAnimationContinue(Guid theNodeID)
	{
		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
		if (aNode != null)
		{
			TTSceneGraphAnimations aAnimations = aNode.GetNodeAnimations();
			aAnimations.SetPaused(false);
		}
	}
	
	public void DeleteAnimation(System.Guid theNodeID)
	{
		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
		TTSceneGraphAnimations aNodeAnimation = aNode.GetNodeAnimations();
		// Removal goes through the node's animation set, and EventAnimationDeleted fires after it.
		aNodeAnimation.RemoveAnimation();
		
		if (EventAnimationDeleted != null)
		{
			EventAnimationDeleted(theNodeID);
		}
	}
	
	void HandleEventAnimationManualControlEnable(Guid theNodeID)
	{
		// The enable and disable handlers differ only in the flag they pass on.
		SetAnimationIsControlledManually(theNodeID, true);
	}
	
	void HandleEventAnimationManualControlDisable(Guid theNodeID)
	{
		SetAnimationIsControlledManually(theNodeID, false);
	}
	
}
