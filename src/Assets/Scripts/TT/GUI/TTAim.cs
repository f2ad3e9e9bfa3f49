/*
 * Keeps one mesh-drawn trail for each pair of network id and finger id, in two dictionaries under
 * the same string key: one holds the GameObject, the other its last positions. CreateTrail builds
 * the object with its own mesh and material copy. SetTrailPosition appends a point, drops the
 * oldest beyond the limit and rebuilds the whole mesh from the list. DestroyTrail frees mesh,
 * material and object. Position and destroy calls for a key that was never created, or is already
 * gone, do nothing, so the calls for a key start with CreateTrail.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Aim trails ("laser pointer"): one short fading ribbon per device and finger, following the aim marker.
/// Local trails come from TTGuiHUD, the trails of other devices from the network messages TTNetworkClient receives.
/// </summary>
public class TTAim : DORRATECObject
{
	#region member
	/// <summary>
	/// Template only: each trail gets its own copy, which DestroyTrail destroys again.
	/// </summary>
	public Material itsMaterialTrail;

	/// <summary>
	/// Most points a trail keeps; the width and alpha ramp is spread over however many points are
	/// held.
	/// </summary>
	private const int itsTrailLength = 20;

	private TTNetworkClient itsNetworkClient;
	/// <summary>
	/// Both dictionaries always hold the same keys: they are filled together on creation and
	/// emptied together on destroy.
	/// </summary>
	private Dictionary<string, GameObject> itsTrailObjects = new Dictionary<string, GameObject>();
	private Dictionary<string, List<Vector3>> itsTrailPoints = new Dictionary<string, List<Vector3>>();
	#endregion

	#region monobehaviour events
	private void Start()
	{
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
		itsNetworkClient.EventReceivedMessageAimTrailCreate += HandleEventReceivedMessageAimTrailCreate;
		itsNetworkClient.EventReceivedMessageAimTrailDestroy += HandleEventReceivedMessageAimTrailDestroy;
		itsNetworkClient.EventReceivedMessageAimTrailSetPosition += HandleEventReceivedMessageAimTrailSetPosition;
	}
	#endregion

	#region public
	public void CreateTrail(string theNetworkID, int theFingerID)
	{
		string aKey = GetKey(theNetworkID, theFingerID);
		// A repeated create keeps the existing trail and its points.
		if (itsTrailObjects.ContainsKey(aKey))
		{
			return;
		}

		GameObject aTrailObject = new GameObject("aimtrail_" + aKey);
		aTrailObject.transform.SetParent(transform);
		aTrailObject.transform.ResetLocal();
		aTrailObject.layer = TTSceneGraphLayerManager.itsRenderLayerMain;

		MeshFilter aMeshFilter = aTrailObject.AddComponent<MeshFilter>();
		aMeshFilter.mesh = new Mesh();
		MeshRenderer aMeshRenderer = aTrailObject.AddComponent<MeshRenderer>();
		aMeshRenderer.shadowCastingMode = ShadowCastingMode.Off;
		aMeshRenderer.receiveShadows = false;
		aMeshRenderer.sharedMaterial = new Material(itsMaterialTrail);

		itsTrailObjects[aKey] = aTrailObject;
		itsTrailPoints[aKey] = new List<Vector3>();
	}

	public void DestroyTrail(string theNetworkID, int theFingerID)
	{
		string aKey = GetKey(theNetworkID, theFingerID);
		if (!itsTrailObjects.ContainsKey(aKey))
		{
			return;
		}

		GameObject aTrailObject = itsTrailObjects[aKey];
		// The mesh and the material copy are objects of their own and are not freed with the
		// GameObject.
		Object.Destroy(aTrailObject.GetComponent<MeshFilter>().mesh);
		Object.Destroy(aTrailObject.GetComponent<MeshRenderer>().sharedMaterial);
		Object.Destroy(aTrailObject);
		itsTrailObjects.Remove(aKey);
		itsTrailPoints.Remove(aKey);
	}

	/// <summary>
	/// Moves the head of a trail to a world position. theColor is HSLA like the brush colour, theSize the brush size times pressure.
	/// </summary>
	public void SetTrailPosition(string theNetworkID, int theFingerID, Vector3 thePosition, Color theColor, float theSize)
	{
		string aKey = GetKey(theNetworkID, theFingerID);
		if (!itsTrailObjects.ContainsKey(aKey))
		{
			return;
		}

		List<Vector3> aPoints = itsTrailPoints[aKey];
		// With the limit of 20, the 21st position pushes out the first, so the list holds
		// positions 2 to 21.
		aPoints.Add(thePosition);
		if (aPoints.Count > itsTrailLength)
		{
			aPoints.RemoveAt(0);
		}

		RebuildTrailMesh(itsTrailObjects[aKey].GetComponent<MeshFilter>().mesh, aPoints, DORRATECUtility.HSL_to_RGB(theColor), theSize);
	}
	#endregion

	#region private
	private static string GetKey(string theNetworkID, int theFingerID)
	{
		// For id "abc" and finger 2 the key is "abc_2".
		return theNetworkID + "_" + theFingerID;
	}

	/// <summary>
	/// A strip with two vertices per point, thin and transparent at the tail, full size at the head.
	/// A single point is drawn as a short segment of the brush width.
	/// </summary>
	private static void RebuildTrailMesh(Mesh theMesh, List<Vector3> thePoints, Color theColor, float theSize)
	{
		// Works on a copy so the padding point added for a single position never enters the stored
		// list.
		List<Vector3> aPoints = new List<Vector3>(thePoints);
		if (aPoints.Count == 1)
		{
			// For size 10 and a point at (5,0,0), the added point is (0,0,0); the list is never
			// empty, as SetTrailPosition adds before it calls.
			aPoints.Insert(0, aPoints[0] - new Vector3(theSize / 2f, 0f, 0f));
		}

		int aPointCount = aPoints.Count;
		Vector3[] aVertices = new Vector3[aPointCount * 2];
		Color[] aColors = new Color[aPointCount * 2];
		// Two triangles per segment: 20 points give 40 vertices and 19 * 6 = 114 indices.
		int[] aTriangles = new int[(aPointCount - 1) * 6];

		for (int i = 0; i < aPointCount; i++)
		{
			// Every point but the last takes the direction to the next one, the last the direction
			// from the one before; a repeated position gives a zero direction, which collapses
			// that point's two vertices onto it.
			Vector3 aDirection = (i < aPointCount - 1) ? aPoints[i + 1] - aPoints[i] : aPoints[i] - aPoints[i - 1];
			Vector3 aNormal = Vector3.Cross(aDirection, Vector3.forward).normalized;
			// With 20 points the factor runs from 0.05 at the oldest point to 1 at the newest,
			// scaling both half width and alpha.
			float aFactor = (i + 1f) / aPointCount;
			float aHalfWidth = theSize / 2f * aFactor;

			aVertices[i * 2] = aPoints[i] + aNormal * aHalfWidth;
			aVertices[i * 2 + 1] = aPoints[i] - aNormal * aHalfWidth;

			Color aColor = theColor;
			aColor.a = theColor.a * aFactor;
			aColors[i * 2] = aColor;
			aColors[i * 2 + 1] = aColor;
		}

		for (int i = 0; i < aPointCount - 1; i++)
		{
			int j = i * 6;
			int v = i * 2;
			// Point i has vertices v and v + 1, point i + 1 has v + 2 and v + 3; the two triangles
			// share the edge from v + 2 to v + 1.
			aTriangles[j + 0] = v + 0;
			aTriangles[j + 1] = v + 2;
			aTriangles[j + 2] = v + 1;
			aTriangles[j + 3] = v + 2;
			aTriangles[j + 4] = v + 3;
			aTriangles[j + 5] = v + 1;
		}

		// The old indices are cleared first so they never refer past the end of a shorter vertex
		// array while it is being set.
		theMesh.triangles = new int[0];
		theMesh.vertices = aVertices;
		theMesh.colors = aColors;
		theMesh.triangles = aTriangles;
		theMesh.RecalculateBounds();
	}

	private void HandleEventReceivedMessageAimTrailCreate(TTNetworkMessageAimTrailCreate theMessage)
	{
		CreateTrail(theMessage.itsNetworkID, theMessage.itsFingerID);
	}

	private void HandleEventReceivedMessageAimTrailDestroy(TTNetworkMessageAimTrailDestroy theMessage)
	{
		DestroyTrail(theMessage.itsNetworkID, theMessage.itsFingerID);
	}

	private void HandleEventReceivedMessageAimTrailSetPosition(TTNetworkMessageAimTrailSetPosition theMessage)
	{
		SetTrailPosition(theMessage.itsNetworkID, theMessage.itsFingerID, theMessage.GetPosition(), theMessage.GetColor(), theMessage.itsBrushSizeTimesPressure);
	}
	#endregion
}
