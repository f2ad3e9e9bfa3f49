/*
 * Stores a node's Guid together with its string form, which Unity can serialize and show.
 */
using System;
using UnityEngine;

public class TTSceneGraphNodeComponent : MonoBehaviour 
{
	public System.Guid itsGuid;
	public string itsIDString;
	
	public void SetID(System.Guid theID)
	{
		itsGuid = theID;
		itsIDString = theID.ToString();
	}
	
	public System.Guid GetID()
	{
		return itsGuid;
	}
}
