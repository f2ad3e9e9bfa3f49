/*
 * Connects scene graph nodes to two event sources wired up in Start: network messages from peers,
 * and local change events from TTData. Incoming messages look a node up by Guid, ignore unknown
 * IDs and apply the value locally without sending it back. Local speed, flip and duplicate changes
 * are applied and then broadcast, and alpha is broadcast only on request. On both sides
 * duplication runs through the data store, keyed by an old-to-new ID map.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TTSceneGraphNodeManager : DORRATECObject 
{
	private TTSceneGraph itsSceneGraph;
	private TTData itsData;
	private TTAnimationManager itsAnimationManager;
	private TTDataStore itsDataStore;
	private TTGuiWorkspace itsGuiWorkspace;
	private TTGuiWorkspaceTransform itsGuiWorkspaceTransform;
	private TTNetworkClient itsNetworkClient;

	void Start ()
	{
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph> ();
		itsDataStore = DORRATECAccessor.GetObject<TTDataStore> ();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient> ();
		itsNetworkClient.EventReceivedMessageNodeSyncTransform += HandleEventNodeSyncTransform;
		itsNetworkClient.EventReceivedMessageNodeSyncDepth += HandleEventNodeSyncDepth;
		itsNetworkClient.EventReceivedMessageNodeSyncAlpha += HandleEventNodeSyncAlpha;
		itsNetworkClient.EventReceivedMessageAnimationSpeed += HandleEventNodeAnimationSpeed;
		itsNetworkClient.EventReceivedMessageAnimationStrength += HandleEventNodeAnimationStrength;
		itsNetworkClient.EventReceivedMessageNodeDuplicate += HandleEventNodeDuplicate;

		itsData = DORRATECAccessor.GetObject<TTData> ();
		itsData.EventNodeAlphaChanged += SetNodeAlpha;
		itsData.EventNodeAnimationSpeedChanged += SetNodeAnimationSpeed; 
		itsData.EventNodeAnimationOffsetChanged += SetNodeAnimationOffset;
		itsData.EventNodeLinearAnimationStrengthChanged += SetNodeLinearAnimationStrength;
		itsData.EventNodeFlip += HandleEventNodeFlip;
		itsData.EventDuplicateLayer += NodeDuplicate;

		itsAnimationManager = DORRATECAccessor.GetObject<TTAnimationManager> ();

		itsGuiWorkspace = DORRATECAccessor.GetObject<TTGuiWorkspace> ();
		itsGuiWorkspaceTransform = DORRATECAccessor.GetObject<TTGuiWorkspaceTransform> ();
	}

	private void HandleEventNodeSyncTransform(TTNetworkMessageNodeSyncTransform theMessage)
	{
		Guid theNodeID = new Guid (theMessage.itsNodeID);
		TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (theNode == null)
			return;
		// Only x and y come from the message, and the node keeps its current local z.
		Vector3 thePosition = theNode.GetPositionLocal ();
		Vector3 thePositionNew = new Vector3 (theMessage.itsPositionX, theMessage.itsPositionY, thePosition.z);
		theNode.SetPositionLocal (thePositionNew);
		// Quaternion's constructor takes x, y, z, w in that order, so the four message fields are
		// used directly with no conversion.
		Quaternion theRotation = new Quaternion (theMessage.itsRotationX, theMessage.itsRotationY, theMessage.itsRotationZ, theMessage.itsRotationW);
		theNode.SetRotationLocal (theRotation);
		theNode.SetScaleLocal (theMessage.itsScale);
	}

	private void HandleEventNodeSyncAlpha(TTNetworkMessageNodeSyncAlpha theMessage)
	{
		Guid theNodeID = new Guid (theMessage.itsNodeID);
		TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (theNode == null)
			return;
		theNode.SetAlphaLocal (theMessage.itsAlpha);
	}

	private void HandleEventNodeSyncDepth(TTNetworkMessageNodeSyncDepth theMessage)
	{
		Guid theNodeID = new Guid (theMessage.itsNodeID);
		TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (theNode == null)
			return;
		theNode.SetDepth(theMessage.itsDepth, false);
	}

	private void HandleEventNodeAnimationSpeed(TTNetworkMessageNodeSyncAnimationSpeed theMessage)
	{
		Guid theNodeID = new Guid (theMessage.itsNodeID);
		TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (theNode == null)
			return;
		theNode.SetAnimationSpeedLocal (theMessage.itsAnimationSpeed);
	}

	private void HandleEventNodeAnimationStrength(TTNetworkMessageLinearAnimationStrength theMessage)
	{
		// The local strength path reaches the animations through the node, but this handler looks
		// them up directly by the animation node ID carried in the message.
		Guid theNodeID = new Guid (theMessage.itsAnimationNodeID);
		TTSceneGraphAnimations theAnimations = itsSceneGraph.GetSceneGraphAnimationsNode (theNodeID);
		if (theAnimations == null)
			return;
		theAnimations.SetLinearAnimationStrength(theMessage.itsStrength);
	}

	/// <summary>
	/// Passes the sender's old-to-new ID map into DuplicateNode in place of the null that the local
	/// path uses, then refreshes the selection.
	/// </summary>
	private void HandleEventNodeDuplicate(Guid theNodeID, Dictionary<Guid, Guid> theNewIDs)
	{
		DuplicateNode (theNodeID, theNewIDs);
		itsSceneGraph.SelectionChanged ();
	}

	/// <summary>
	/// When theSendToNetwork is false, the alpha changes only locally, and an unknown node ID does
	/// nothing.
	/// </summary>
	public void SetNodeAlpha(Guid theNodeID, float theAlpha, bool theSendToNetwork)
	{
		TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (theNode != null) 
		{
			theNode.SetAlphaLocal (theAlpha);
			if (theSendToNetwork == true) 
			{
				itsNetworkClient.SendNodeSyncAlpha (theNode);
			}
		}
	}

	private void SetNodeAnimationSpeed(Guid theNodeID, float theSpeed)
	{
		TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (theNode != null) 
		{
			theNode.SetAnimationSpeedLocal(theSpeed);
			itsNetworkClient.SendNodeSyncAnimationSpeed (theNode);
		}
	}

	/// <summary>
	/// Offset and linear strength changes from TTData are applied locally only, and neither method
	/// sends anything over the network.
	/// </summary>
	private void SetNodeAnimationOffset(Guid theNodeID, float theOffsetNormalized)
	{
		TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (theNode != null) 
		{
			TTSceneGraphAnimations theAnimations = theNode.GetNodeAnimations ();
			theAnimations.SetAnimationOffsetNormalized(theOffsetNormalized);
		}
	}

	private void SetNodeLinearAnimationStrength(Guid theNodeID, float theStrength)
	{
		TTSceneGraphNode theNode = itsSceneGraph.GetSceneGraphNode (theNodeID);
		if (theNode != null) 
		{
			TTSceneGraphAnimations theAnimations = theNode.GetNodeAnimations ();
			theAnimations.SetLinearAnimationStrength(theStrength);
		}
	}

	void HandleEventNodeFlip ()
	{
		NodeFlip ();
	}

	/// <summary>
	/// Flips each selected root node around the cursor position, or, when no pointers are down,
	/// around that node's own bounds center, so with two nodes and no pointers each one mirrors in
	/// place. The direction between two pointers is passed to every flip, and recording into
	/// animations happens only while TTData reports eRecording.
	/// </summary>
	public void NodeFlip()
	{
		List<TTSceneGraphNode> theNodes = itsSceneGraph.GetSceneGraphRootNodesSelected ();
		Vector3 theCenter = itsGuiWorkspace.GetCursorPosition();
		Vector3 theCenterNormalized = itsGuiWorkspace.GetDirectionBetweenTwoPointers ();
		bool theRecord = itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eRecording;
		itsAnimationManager.RecordAnimations (true);
		foreach (TTSceneGraphNode theNode in theNodes) 
		{
			if (itsGuiWorkspace.GetPointerCount () == 0) 
			{
				theCenter = theNode.GetBoundsCenter ();
			}

			theNode.Flip (theCenter, theCenterNormalized, theRecord);
			itsNetworkClient.SendNodeSyncTransform (theNode);
		}
		itsGuiWorkspaceTransform.RecreateDummyTransforms ();
		itsAnimationManager.RecordAnimations (true);
	}

	public void NodeDuplicate()
	{
		// Copies the selected roots so the loop enumerates its own list, because enumerating the
		// scene graph's list directly would throw if that list changed during duplication.
		List<TTSceneGraphNode> theNodes = new List<TTSceneGraphNode> (itsSceneGraph.GetSceneGraphRootNodesSelected());
		foreach (TTSceneGraphNode theNode in theNodes) 
		{
			Guid theNodeID = theNode.GetID ();
			Dictionary<Guid, Guid> theNewIDs = DuplicateNode (theNodeID, null);
			// Both lists are filled in one pass over the same dictionary, so index i of the old
			// IDs pairs with index i of the new ones.
			List<string> theOldIDs = new List<string> ();
			List<string> theNewIDValues = new List<string> ();
			foreach (var theKeyValue in theNewIDs) 
			{
				theOldIDs.Add (theKeyValue.Key.ToString());
				theNewIDValues.Add (theKeyValue.Value.ToString());
			}

			itsNetworkClient.SendNodeDuplicate (theNodeID.ToString(), theOldIDs, theNewIDValues);
			// A depth update coroutine is started for each duplicated node, while the selection is
			// refreshed only once after the loop.
			StartCoroutine (itsDataStore.UpdateNodeDepthOverNetwork ());
		}
		itsSceneGraph.SelectionChanged ();
	}

	/// <summary>
	/// Returns the old-to-new ID map produced by the data store; theNewIDs is null for local
	/// duplication and holds the received map for network duplication.
	/// </summary>
	private Dictionary<Guid, Guid> DuplicateNode(Guid theNodeID, Dictionary<Guid, Guid> theNewIDs)
	{
		//add to datastore
		List<TTDrawCommandBase> theDrawCommands = itsDataStore.GetNodeDrawCommands (theNodeID);
		itsDataStore.GetLayerDrawCommandsDependencies (theDrawCommands);
		Dictionary<Guid, Guid> theNewIDsResult = null;
		itsDataStore.LoadCommandsDuplicate (theNodeID, theDrawCommands, out theNewIDsResult, theNewIDs);
		return theNewIDsResult;
	}
}
