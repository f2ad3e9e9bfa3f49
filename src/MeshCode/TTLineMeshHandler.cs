/*
 * Builds and updates the Unity meshes that draw one line stroke under an original Transform and,
 * as copies, under each clone Transform. While the stroke grows, RebuildLineSubMeshes fills
 * fixed-size triangle-strip submeshes and moves a separate half-disc end cap to the newest point.
 * FinishMesh then replaces these with one final mesh (strip plus embedded cap) or, for a single
 * point, a 32-segment disc, and destroys the submeshes. Each Mesh is shared by the original's
 * GameObject and the clone GameObjects, so one vertex update shows on all of them. SetIsLine must
 * run before the rebuild calls, because it creates the caps they write into, and
 * SetNumberOfPointsToDisplay later trims the finished mesh for partial display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/*
 * This script and its GameObject and the form:
 *   Mesh->Original->Clone1
 *                 ->Clone2
 *                 ->Clone3
 * Does:
 *   Create Lines
 * Line dependencies:
 *   Previous meshes or lines (to read from cache for example)
 */
public class TTLineMeshHandler : UnityEngine.Object
{
	/// <summary>
	/// Every per-clone array gets three slots, indexed by clone; the per-clone submesh lists start
	/// empty and grow in step with itsSubMeshes.
	/// </summary>
	public TTLineMeshHandler(Material theInitialMaterial, Transform theOriginal, Transform[] theClones, int theRenderLayer, bool theHasStartEnding)
	{
		itsMaterial = theInitialMaterial;
		itsOriginal = theOriginal;
		itsClones = theClones;
		itsRenderLayer = theRenderLayer;
		itsCloneSubMeshGameObjects = new List<GameObject>[3];
		itsCloneSubMeshRenderers = new List<MeshRenderer>[3];

		itsCloneEndCapGameObjects = new GameObject[3];
		itsCloneEndCapMeshRenderers = new MeshRenderer[3];
		itsCloneStartCapGameObjects = new GameObject[3];
		itsCloneStartCapMeshRenderers = new MeshRenderer[3];

		itsCloneFinalGameObjects = new GameObject[3];
		itsCloneFinalMeshRenderers = new MeshRenderer[3];
	

		for (int i = 0; i < 3; i++)
		{
			itsCloneSubMeshGameObjects[i] = new List<GameObject>();
			itsCloneSubMeshRenderers[i] = new List<MeshRenderer>();
		}
		itsHasStartEnding = theHasStartEnding;
	}

	/// <summary>
	/// Once a final mesh exists, only it and the clone final objects are relabelled, and the method
	/// returns before reaching the submeshes. Before that, the original submesh objects get the
	/// original layer. The original end cap is relabelled in both cases.
	/// </summary>
	public void SetRenderLayer(int theRenderLayerOriginal, int theRenderLayerClones)
	{
		itsRenderLayer = theRenderLayerOriginal;
		if (itsEndCapGameObject != null)
			itsEndCapGameObject.layer = itsRenderLayer;
		if (itsFinalMeshGameObject != null)
		{
			itsFinalMeshGameObject.layer = itsRenderLayer;

            foreach (GameObject c in itsCloneFinalGameObjects)
            {                                
                c.layer = theRenderLayerClones;
            }
            return;
		}		
		foreach(GameObject subMeshGameObject in itsSubMeshGameObjects)
		{
			subMeshGameObject.layer = itsRenderLayer;
		}
	}

	/// <summary>
	/// In loading mode no first submesh is created here. RebuildLineSubMeshes then creates one on
	/// its first call, because the capacity check against zero submeshes fails.
	/// </summary>
	public void SetIsLine(bool theIsLine, bool theLoadingMode)
	{
		itsIsLine = theIsLine;

		if (itsIsLine)
		{
			if (!theLoadingMode)
				CreateNewLineSubMesh(itsPointsPerSubMesh);
			
			CreateNewEndCapMesh(
				itsPointsPerEndCap, 
				out itsEndCapMesh,
				out itsEndCapGameObject,
				out itsEndCapMeshRenderer,
				ref itsCloneEndCapGameObjects,
				ref itsCloneEndCapMeshRenderers,
				"endcap");
			// Only the original cap's name gets the trailing underscore; its clone copies keep the
			// plain name.
			itsEndCapMeshRenderer.gameObject.name += "_";
			if (itsHasStartEnding)
			{
				CreateNewEndCapMesh(
					itsPointsPerEndCap, 
					out itsStartCapMesh,
					out itsStartCapGameObject,
					out itsStartCapMeshRenderer,
					ref itsCloneStartCapGameObjects,
					ref itsCloneStartCapMeshRenderers,
					"startcap");
				itsStartCapMeshRenderer.gameObject.name += "_";
			}
		}
	}
	public bool GetIsLine()
	{
		return itsIsLine;
	}

	/// <summary>
	/// Builds a filled disc around a single point: vertex 0 is the centre and vertices 1..N lie on
	/// a circle of radius thickness/2 in the XY plane. With N=32 there are 33 vertices and 96
	/// triangle indices, which is 32 triangles.
	/// </summary>
	void CreateFinalMeshPoint(
		int theVerticesPerPoint,
		TTLinePoint thePoint,
		out Mesh theMesh, 
		out GameObject theGameObject, 
		out MeshRenderer theMeshRenderer,
		String theMeshName)
	{
		theMesh = new Mesh();
		theMesh.MarkDynamic();
		theMesh.vertices = new Vector3[theVerticesPerPoint+1];
		theMesh.triangles = new int[(theMesh.vertices.Length-1)*3];
		theMesh.colors = new Color[theMesh.vertices.Length];

		int[] triangles = theMesh.triangles;
		int j = 0;
		// This loop runs for ii from 0 to 30 and emits fan triangles (0, ii+2, ii+1), which is 31
		// triangles.
		for (int ii = 0; ii < theMesh.vertices.Length-2; ii+=1)
		{
			triangles[j+0] = 0;
			triangles[j+1] = ii+2;
			triangles[j+2] = ii+1;
			j += 3;
		}
		// The closing triangle (0, 1, 32) joins the last rim vertex back to the first, completing
		// the 32nd triangle.
		triangles[j+0] = 0;
		triangles[j+1] = 1;
		triangles[j+2] = theMesh.vertices.Length-1;
		theMesh.triangles = triangles;

		Vector3[] vertices = theMesh.vertices;
		Color[] colors = theMesh.colors;
		vertices[0] = thePoint.itsPosition;
		colors[0] =	new Color(thePoint.itsColor.r, thePoint.itsColor.g, thePoint.itsColor.b, thePoint.itsColor.a);

		// With 32 vertices per point the step is 11.25 degrees, so rim vertex 32 sits at 360
		// degrees, the same direction as angle 0.
		float stepSize = (360.0f/theVerticesPerPoint) * Mathf.Deg2Rad;
		for (int ii = 1; ii < theMesh.vertices.Length; ii += 1)
		{
			float y = Mathf.Sin(ii * stepSize) * thePoint.itsThickness/2.0f;
			float x = Mathf.Cos(ii * stepSize) * thePoint.itsThickness/2.0f;
			vertices[ii] = new Vector3(x, y, 0f) + thePoint.itsPosition;
			colors[ii] = new Color(thePoint.itsColor.r, thePoint.itsColor.g, thePoint.itsColor.b, thePoint.itsColor.a);
		}
		theMesh.vertices = vertices;
		theMesh.colors = colors;

		CreateRenderGameObject(theMesh, out theGameObject, out theMeshRenderer, theMeshName, itsOriginal, itsRenderLayer);		
		
		for(int i=0;i<3;i++)
		{
			GameObject cloneGameObject;
			MeshRenderer cloneMeshRenderer;
			CreateRenderGameObject(theMesh, out cloneGameObject, out cloneMeshRenderer, theMeshName, itsClones[i], TTSceneGraphLayerManager.itsRenderLayerClonesInProgress);
			itsCloneFinalGameObjects[i] = cloneGameObject;
			itsCloneFinalMeshRenderers[i] = cloneMeshRenderer;
		}

		// In FinishMeshAsPoint the out parameter theMesh is itsFinalMesh itself, so the newly
		// built disc is the mesh whose bounds are recalculated here.
		itsFinalMesh.RecalculateBounds();

		// The mesh already holds its own copy of the arrays, so clearing these locals does not
		// change the geometry.
		Array.Clear(vertices, 0, vertices.Length);
		Array.Clear(colors, 0, colors.Length);
	}	

	/// <summary>
	/// Creates a triangle fan anchored at vertex 0: N vertices give N-2 triangles (0, ii+2, ii+1).
	/// With 12 points that is 10 triangles. Vertex positions stay at zero until RebuildEndCap fills
	/// them. The same Mesh is attached to the original and to each clone.
	/// </summary>
	void CreateNewEndCapMesh(
		int thePoinsPerEndCap,
		out Mesh theMesh,
		out GameObject theGameObject,
		out MeshRenderer theMeshRenderer,
		ref GameObject[] theCloneGameObjects,
		ref MeshRenderer[] theCloneMeshRenderers,
		String theMeshName)
	{
		theMesh = new Mesh();
		theMesh.MarkDynamic();
		theMesh.vertices = new Vector3[thePoinsPerEndCap];
		theMesh.triangles = new int[(theMesh.vertices.Length-2)*3];
		theMesh.colors = new Color[theMesh.vertices.Length];

		int[] triangles = theMesh.triangles;
		int j = 0;
		for (int ii=0;ii<theMesh.vertices.Length-2;ii+=1)
		{
			triangles[j+0] = 0;
			triangles[j+1] = ii+2;
			triangles[j+2] = ii+1;
			j += 3;
		}
		theMesh.triangles = triangles;
		
		CreateRenderGameObject(theMesh, out theGameObject, out theMeshRenderer, theMeshName, itsOriginal, itsRenderLayer);

		for(int i=0;i<itsClones.Length;i++)
		{
			GameObject cloneGameObject;
			MeshRenderer cloneMeshRenderer;
			CreateRenderGameObject(theMesh, out cloneGameObject, out cloneMeshRenderer, theMeshName, itsClones[i], TTSceneGraphLayerManager.itsRenderLayerClonesInProgress);
			theCloneGameObjects[i] = cloneGameObject;
			theCloneMeshRenderers[i] = cloneMeshRenderer;
		}
	}

	/// <summary>
	/// Creates a strip with two vertices per point. Every consecutive pair of points forms a quad
	/// made of two triangles. For example, 3 points give 6 vertices and the triangles (0,2,1),
	/// (2,3,1), (2,4,3) and (4,5,3).
	/// </summary>
	void CreateNewLineSubMesh(
		int thePointsToHold,
		out Mesh theMesh,
		out GameObject theGameObject,
		out MeshRenderer theMeshRenderer,
		String theMeshName)
	{
		theMesh = new Mesh();
		theMesh.MarkDynamic();
		theMesh.vertices = new Vector3[thePointsToHold*2];

		int vertexCount = theMesh.vertices.Length;
		theMesh.triangles = new int[(vertexCount-2)*3];
		theMesh.colors = new Color[vertexCount];

		int[] triangles = theMesh.triangles;
		int j = 0;
		for (int ii=0;ii<vertexCount-2;ii+=2)
		{
			triangles[j+0] = ii+0;
			triangles[j+1] = ii+2;
			triangles[j+2] = ii+1;
			triangles[j+3] = ii+2;
			triangles[j+4] = ii+3;
			triangles[j+5] = ii+1;
			j += 6;
		}
		theMesh.triangles = triangles;

		CreateRenderGameObject(theMesh, out theGameObject, out theMeshRenderer, theMeshName, itsOriginal, itsRenderLayer);

		for(int i=0;i<itsClones.Length;i++)
		{
			GameObject cloneGameObject;
			MeshRenderer cloneMeshRenderer;
			CreateRenderGameObject(theMesh, out cloneGameObject, out cloneMeshRenderer, theMeshName, itsClones[i], TTSceneGraphLayerManager.itsRenderLayerClonesInProgress);
			// Each clone list gets its entry at the same index as the original submesh, which
			// EnableAllSubmeshes and DestroyAllSubMeshes rely on.
			itsCloneSubMeshGameObjects[i].Add(cloneGameObject);
			itsCloneSubMeshRenderers[i].Add(cloneMeshRenderer);
		}
	}

	/// <summary>
	/// Creates a child at zero local position, zero rotation and unit scale, so the mesh's vertex
	/// positions are interpreted in the parent's local space. Because the same Mesh object is
	/// passed for the original and each clone, rewriting its vertices once updates every copy.
	/// Shadows are off, and the material in use at creation time is applied.
	/// </summary>
	void CreateRenderGameObject(Mesh theMesh, out GameObject theGameObject, out MeshRenderer theMeshRenderer,
		String theMeshName, Transform theParent, int theLayer)
	{
		theGameObject = new GameObject(theMeshName);
		theGameObject.transform.parent = theParent;
		theGameObject.transform.localPosition = Vector3.zero;
		theGameObject.transform.localEulerAngles = Vector3.zero;
		theGameObject.transform.localScale = Vector3.one;
		theGameObject.layer = theLayer;
		MeshFilter meshFilter = theGameObject.AddComponent<MeshFilter>();
		meshFilter.mesh = theMesh;

		theMeshRenderer = theGameObject.AddComponent<MeshRenderer>();
		theMeshRenderer.shadowCastingMode = ShadowCastingMode.Off;
		theMeshRenderer.receiveShadows = false;
        theMeshRenderer.sharedMaterial = itsMaterial;		
	}

	/// <summary>
	/// For zero points the result is an empty mesh. Otherwise the mesh holds 2*count strip vertices
	/// followed by itsPointsPerEndCap cap vertices. For example, 3 points and 12 cap vertices give
	/// 18 vertices and 12+30=42 triangle indices. Positions and colours are filled later by
	/// FinishMeshAsLine.
	/// </summary>
	void CreateFinalMeshLine(List<TTLinePoint> thePoints, int thePointCount)
	{
		int lineVertexCount = thePointCount;
		if(lineVertexCount==0)
		{
			itsFinalMesh = new Mesh();
			itsFinalMesh.MarkDynamic();
			itsFinalMesh.vertices = new Vector3[0];
			itsFinalMesh.triangles = new int[0];
			itsFinalMesh.colors = new Color[0];
		}
		else
		{
			int lineVertexCount2 = lineVertexCount*2;
			int endVertexCount = itsPointsPerEndCap;
			int lineTriangleCount = (lineVertexCount2-2)*3;
			int endTriangleCount = (endVertexCount-2)*3;
			itsFinalMesh = new Mesh();
			itsFinalMesh.MarkDynamic();
			itsFinalMesh.vertices = new Vector3[lineVertexCount2+endVertexCount];
			itsFinalMesh.triangles = new int[lineTriangleCount+endTriangleCount];
			itsFinalMesh.colors = new Color[itsFinalMesh.vertices.Length];
			int[] triangles = itsFinalMesh.triangles;
			int j = 0;
			for(int ii=0;ii<lineVertexCount2-2;ii+=2)
			{
				triangles[j+0]=ii+0;
				triangles[j+1]=ii+2;
				triangles[j+2]=ii+1;
				triangles[j+3]=ii+2;
				triangles[j+4]=ii+3;
				triangles[j+5]=ii+1;
				j += 6;
			}
			// The cap fan is anchored at the first vertex after the strip (index
			// lineVertexCount2), not at 0, so its indices are offset past the strip.
			for(int ii=lineVertexCount2;ii<lineVertexCount2+endVertexCount-2;ii+=1)
			{
				triangles[j+0] = lineVertexCount2;
				triangles[j+1] = ii+2;
				triangles[j+2] = ii+1;
				j += 3;
			}
			itsFinalMesh.triangles = triangles;
			// The triangles have already been given to the mesh, so clearing the local array does
			// not affect it.
			Array.Clear(triangles, 0, triangles.Length);
		}

		CreateRenderGameObject(itsFinalMesh, out itsFinalMeshGameObject, out itsFinalMeshRenderer, "finalmesh", itsOriginal, itsRenderLayer);

		for(int i=0;i<3;i++)
		{
			GameObject cloneGameObject;
			MeshRenderer cloneMeshRenderer;
			CreateRenderGameObject(itsFinalMesh, out cloneGameObject, out cloneMeshRenderer, "finalmesh", itsClones[i], TTSceneGraphLayerManager.itsRenderLayerClonesInProgress);
			itsCloneFinalGameObjects[i] = cloneGameObject;
			itsCloneFinalMeshRenderers[i] = cloneMeshRenderer;
		}
	}

	
	public int GetVertexCount()
	{
		if (itsFinalMesh==null)
			return 10000; // A decent amount of vertices in doubt until itsFinalMesh is made
		return itsFinalMesh.vertices.Length;
	}
	public bool HasFinalMesh()
	{
		if (itsFinalMesh!=null)
			return true;
		return false;
	}
	/// <summary>
	/// This requires the caps created by SetIsLine; if it is called before they exist, the original
	/// cap reference is null.
	/// </summary>
	void SetEndCapsActive(bool theActive)
	{
		itsEndCapGameObject.SetActive(theActive);
		for(int i=0;i<itsCloneEndCapGameObjects.Length;i++)
			itsCloneEndCapGameObjects[i].SetActive(theActive);		
	}
	// Returns true when the original endcap is active
	public bool GetEndCapsActive()
	{
		// activeInHierarchy is also false when a parent is inactive, not only when the cap itself
		// is switched off.
		if (itsEndCapGameObject!=null)
				return itsEndCapGameObject.activeInHierarchy;				
		return false;
	}
	void SetStartCapsActive(bool theActive)
	{
		if (itsHasStartEnding)
		{			
			itsStartCapGameObject.SetActive(theActive);
			for(int i=0;i<itsCloneStartCapGameObjects.Length;i++)
				itsCloneStartCapGameObjects[i].SetActive(theActive);
		}
	}

	/* If it has interpolated points, we have to count them as well */
	int GetNumberOfRealPoints(List<TTLinePoint> thePointsInterpolated, int theNumberOfPointsToRender)
	{
		// Converts a count of real points into a count of list entries, so that interpolated
		// points lying between them are included. Zero returns 0. A target larger than the number
		// of real points, or a negative target, returns the whole list length.
		int numberOfPointsToRender = theNumberOfPointsToRender;
		if (numberOfPointsToRender == 0)
			return 0;
		int realPointCount = 0;
		int pointCount = 0;
		// For example, with entries [real, interp, interp, real, interp, real] and a target of 2,
		// the second real point is entry 4, so the method returns 4.
		for (int i = 0; i < thePointsInterpolated.Count; i++)
		{
			pointCount++;
			if (!thePointsInterpolated[i].itsIsInterPolated)
				realPointCount++;

			if (realPointCount == numberOfPointsToRender)
				return pointCount;
		}
		// This line is only hit when the number of rendered vertices is larger then the positions we have in this part of the line (so we have to return the max of the line then)
		return thePointsInterpolated.Count;
	}
	
	/// <summary>
	/// For lines, this shows the first N real points of an already finished mesh. The final mesh
	/// must exist, because its vertex buffer is rewritten in place. For single points, the disc is
	/// simply hidden when the count is 0 and shown otherwise.
	/// </summary>
	public void SetNumberOfPointsToDisplay(List<TTLinePoint> thePointsInterpolated, int theNumberOfPointsToRender)
	{
		if (GetIsLine())
		{
			itsFinalMeshGameObject.SetActive(true);
			SetEndCapsActive(true);
			SetStartCapsActive(true);

			// Fewer than two points cannot form a strip segment, so the mesh and both caps are
			// hidden.
			if (theNumberOfPointsToRender < 2)
			{
				itsFinalMeshGameObject.SetActive(false);
				SetEndCapsActive(false);
				SetStartCapsActive(false);
				return;
			}

			/* If it has interpolated points, we have to count them as well */
			int theNumberOfRealPoints = GetNumberOfRealPoints(thePointsInterpolated, theNumberOfPointsToRender);

			// Only positions are rewritten here; the colours set by FinishMeshAsLine stay as they
			// are.
			Vector3[] vertices = itsFinalMesh.vertices;
			int j=0;
			for (int i=0; i<theNumberOfRealPoints; i++) 
			{				
				vertices[j+0]=thePointsInterpolated[i].itsVertex2;
				vertices[j+1]=thePointsInterpolated[i].itsVertex1;
				j += 2;
			}
			Vector3 thelastPosition;
			// j-2 is the even slot holding itsVertex2 of the last visible point.
			if(j>=2)
				thelastPosition = vertices[j-2];
			else
				thelastPosition = vertices[0];

			// Every vertex after the visible part is moved onto one position, which turns the
			// remaining triangles into zero-area triangles. This includes the cap embedded in the
			// final mesh, so the separate end cap is rebuilt at the new end instead.
			for (int i=j; i<vertices.Length; i++)
			{
				vertices[i] = thelastPosition;
			}
			itsFinalMesh.vertices = vertices;

			Array.Clear(vertices, 0, vertices.Length);
			vertices = null;

			// The index is that of the last visible list entry, so the separate cap sits at the
			// trimmed end.
			RebuildEndCap(thePointsInterpolated, ref itsEndCapMesh, theNumberOfRealPoints-1);
		} 
		else if (theNumberOfPointsToRender == 0)
			itsFinalMeshGameObject.SetActive(false);
		else
			itsFinalMeshGameObject.SetActive(true);
	}

	/// <summary>
	/// Names the submeshes mesh1, mesh2 and so on, based on how many already exist.
	/// </summary>
	void CreateNewLineSubMesh(int thePointsToHold)
	{
		Mesh	xMesh;
		GameObject xGameObject;
		MeshRenderer xMeshRenderer;
		string	xMeshName;
		xMeshName = "mesh" + (itsSubMeshGameObjects.Count+1);

		CreateNewLineSubMesh(
			thePointsToHold, 
			out xMesh,
			out xGameObject,
			out xMeshRenderer,
			xMeshName);

		itsSubMeshes.Add(xMesh);
		itsSubMeshGameObjects.Add(xGameObject);
		itsSubMeshRenderers.Add(xMeshRenderer);
	}
	/// <summary>
	/// Rewrites only the last submesh, from its first covered point up to the newest point; earlier
	/// submeshes keep the contents they last received. The first submesh holds 160 points and each
	/// later one holds 161.
	/// </summary>
	public void RebuildLineSubMeshes(List<TTLinePoint> thePoints)
	{
		if (!GetIsLine())
			return;
		int nPoints = thePoints.Count;
		// A new submesh is added once the points exceed 160 times the submesh count, and only one
		// is added per call.
		if(nPoints>itsPointsPerSubMesh*itsSubMeshes.Count)
			CreateNewLineSubMesh(itsPointsPerSubMesh+1);

		int subMeshesCount = itsSubMeshes.Count - 1;
		Vector3[] vertices	= itsSubMeshes[subMeshesCount].vertices;
		Color[] colors		= itsSubMeshes[subMeshesCount].colors;
		
		// Each submesh after the first starts one point back, repeating the previous submesh's
		// last point so the strips join without a gap. For example, with 170 points and 2
		// submeshes, points 159..169 are written as 22 vertices, and the rest collapse onto vertex
		// 20.
		int index = itsPointsPerSubMesh * (itsSubMeshes.Count - 1);
		if (index!=0)
			index -= 1;

		int v=0;
		for (int i=index; i<nPoints;i++) 
		{
			vertices[v+0] = thePoints[i].itsVertex2;
			vertices[v+1] = thePoints[i].itsVertex1;
			Color xColor = thePoints[i].itsColor;
			colors[v+0] = xColor;
			colors[v+1] = xColor;
			v += 2;
		}
		// Unused slots are collapsed onto the last written vertex so their triangles have no area.
		if(v!=0)
		{
			Vector3 lastVertex = vertices[v-2];
			for(int i=v;i<vertices.Length;i+=1)
				vertices[i] = lastVertex;
		}

		itsSubMeshes[subMeshesCount].vertices = vertices;
		itsSubMeshes[subMeshesCount].colors = colors;
		itsSubMeshes[subMeshesCount].RecalculateBounds();

		Array.Clear(vertices, 0, vertices.Length);
		vertices = null;
		Array.Clear(colors, 0, colors.Length);
		colors = null;

		RebuildEndCap(thePoints, ref itsEndCapMesh, thePoints.Count-1);
	}	
	/// <summary>
	/// Shapes a fan that starts at one edge vertex of the chosen point, arcs in a half circle
	/// around the midpoint of that edge, and ends at the other edge vertex. The whole cap takes
	/// that point's colour. The end cap needs an index of at least 1, while the start cap is called
	/// with 0.
	/// </summary>
	public void RebuildEndCap(List<TTLinePoint> thePoints, ref Mesh theMesh, int theLastPointIndex)
	{
		
		if (!GetIsLine())
			return;

		if (theLastPointIndex < 1 && theMesh == itsEndCapMesh)
			return;
		
		Vector3[] vertices	= theMesh.vertices;
		Color[] colors		= theMesh.colors;
		
		TTLinePoint tempPoint = thePoints[theLastPointIndex];
		Vector3 first, second;

		// The start cap swaps the two edge vertices, so its arc bulges to the opposite side from
		// the end cap.
		if (theMesh == itsStartCapMesh) {
			first = tempPoint.itsVertex2;
			second = tempPoint.itsVertex1;
		} else {
			first = tempPoint.itsVertex1;
			second = tempPoint.itsVertex2;
		}

		// v is perpendicular to the edge in the XY plane and 0.1 long. Subtracting it from the
		// target only decides which side the nearly 180-degree rotation passes through; the arc's
		// radius comes from vLow, because a magnitude delta of 0 keeps the length.
		Vector3 v = Vector3.Cross(new Vector3(0, 0, 1), second - first).normalized * 0.1f;
		Vector3 difPoint = (first + second) / 2;
		vertices[0] = first;

		// With 12 cap points, r runs from 1 to 10 at 180*r/11 degrees, that is from about 16.4 to
		// 163.6 degrees. Vertex 0 and vertex 11 are the edge vertices themselves.
		for (int r = 1; r < itsPointsPerEndCap - 1; r++) {
			float angle = 180.0f * (r / (itsPointsPerEndCap - 1.0f));
			float angleRad = (Mathf.Deg2Rad) * angle;

			Vector3 vLow = (first - difPoint);
			Vector3 vHigh = (second - difPoint - v);
			Vector3 vFinal = difPoint + Vector3.RotateTowards(
				vLow,
				vHigh,
				angleRad,
				0);
			vertices[r] = vFinal;			
		}
		vertices[vertices.Length - 1] = second;
		Color c = tempPoint.itsColor;
		for (int i=0; i<vertices.Length; i++)
		{
			colors[i] = new Color(c.r, c.g, c.b, c.a);
		}
		theMesh.vertices = vertices;
		theMesh.colors = colors;			
		theMesh.RecalculateBounds();
		
		Array.Clear(vertices, 0, vertices.Length);
		vertices = null;
		Array.Clear(colors, 0, colors.Length);
		colors = null;
	}

	/// <summary>
	/// Builds a separate strip mesh that has only a MeshFilter and no renderer, replacing any
	/// previous one. At least two points are needed, because the last segment's direction is read.
	/// </summary>
	void CalculateLowPolyGeometry(List<TTLinePoint> thePoints)
	{
		if (itsFinalLoPolyMesh!=null)
		{
			UnityEngine.Object.Destroy(itsFinalLoPolyMesh);
			UnityEngine.Object.Destroy(itsFinalLoPolyMeshFilter);
			UnityEngine.Object.Destroy(itsFinalLoPolyMeshGameObject);
		}

		itsFinalLoPolyMesh = new Mesh();
		itsFinalLoPolyMesh.MarkDynamic();
		itsFinalLoPolyMesh.vertices = new Vector3[thePoints.Count*2];
		itsFinalLoPolyMesh.triangles = new int[(itsFinalLoPolyMesh.vertices.Length-2)*3];

		Vector3[] vertices = itsFinalLoPolyMesh.vertices;
		int[] triangles = itsFinalLoPolyMesh.triangles;
		
		int j = 0;
		for (int ii = 0; ii < vertices.Length-2; ii+=2)
		{
			triangles[j+0] = ii+0;
			triangles[j+1] = ii+2;
			triangles[j+2] = ii+1;
			triangles[j+3] = ii+2;
			triangles[j+4] = ii+3;
			triangles[j+5] = ii+1;
			j += 6;
		}

		// The last point's edge vertices are pushed forward along the last segment by half the
		// thickness. This is written back into the caller's list, so that point stays moved.
		Vector3 lastPositionOffset = thePoints[thePoints.Count-1].itsPosition-thePoints[thePoints.Count-2].itsPosition;
		TTLinePoint lastPoint = thePoints[thePoints.Count-1];
		lastPoint.itsVertex1 = thePoints[thePoints.Count-1].itsVertex1 + lastPositionOffset.normalized * thePoints[thePoints.Count-1].itsThickness/2.0f;
		lastPoint.itsVertex2 = thePoints[thePoints.Count-1].itsVertex2 + lastPositionOffset.normalized * thePoints[thePoints.Count-1].itsThickness/2.0f;
		thePoints[thePoints.Count-1] = lastPoint;

		int k=0;
		for (int i=0; i<thePoints.Count; i++) 
		{
			vertices[k+0]=thePoints[i].itsVertex2;
			vertices[k+1]=thePoints[i].itsVertex1;
			k += 2;
		}		
		itsFinalLoPolyMesh.vertices = vertices;		
		itsFinalLoPolyMesh.triangles = triangles;	
		itsFinalLoPolyMeshGameObject = new GameObject("finalmeshlopoly");
		itsFinalLoPolyMeshGameObject.transform.parent = itsOriginal;
		itsFinalLoPolyMeshGameObject.transform.localPosition = Vector3.zero;
		itsFinalLoPolyMeshGameObject.transform.localEulerAngles = Vector3.zero;
		itsFinalLoPolyMeshGameObject.transform.localScale = Vector3.one;
		itsFinalLoPolyMeshGameObject.layer = itsRenderLayer;
		itsFinalLoPolyMeshFilter = itsFinalLoPolyMeshGameObject.AddComponent<MeshFilter>();
		itsFinalLoPolyMeshFilter.mesh = itsFinalLoPolyMesh;
	}

	/* A negative theNumberOfPointsToRender keeps all points of the line */
	public void FinishMesh(List<TTLinePoint> thePoints, int theNumberOfPointsToRender)
	{
		// A count of zero only logs an error, but the submeshes are destroyed in every branch.
		if (thePoints.Count == 0)
		{
			Debug.LogError ("Cannot finish mesh with 0 points!");
		} 
		else if (thePoints.Count == 1)
		{
			FinishMeshAsPoint(thePoints, theNumberOfPointsToRender);
		} 
		else
		{
			FinishMeshAsLine(thePoints, theNumberOfPointsToRender);
		}

		// Submeshes are no longer needed. Destroy them, their existence takes up way too much vertices.
		DestroyAllSubMeshes();
	}

	/// <summary>
	/// Only lines can be unfinished; a single-point disc stays as it is.
	/// </summary>
	public void UnFinishMesh()
	{
		if (itsIsLine)
			UnFinishMeshAsLine();
	}

	/// <summary>
	/// Fills the final mesh created by CreateFinalMeshLine with strip vertices and colours for the
	/// chosen points, then places the cap vertices after them using the same half-circle
	/// construction as RebuildEndCap.
	/// </summary>
	void FinishMeshAsLine(List<TTLinePoint> thePoints, int theNumberOfPointsToRender)
	{
		if (!GetIsLine())
			return;
		
		int edgePointCount = GetNumberOfRealPoints(thePoints, theNumberOfPointsToRender);
		// A negative request keeps every list entry, including interpolated ones.
		if(theNumberOfPointsToRender<0)
			edgePointCount = thePoints.Count;

		int nLineVertex = edgePointCount*2;
		int nEndVertex = itsPointsPerEndCap;

		CreateFinalMeshLine(thePoints, edgePointCount);

		if(edgePointCount>0)
		{
			Vector3[] vertices = itsFinalMesh.vertices;
			Color[] colors = itsFinalMesh.colors;
			
			int j=0;
			for (int i=0; i<edgePointCount; i++) 
			{				
				vertices[j+0]=thePoints[i].itsVertex2;
				vertices[j+1]=thePoints[i].itsVertex1;
				Color xColor = thePoints[i].itsColor;
				colors[j+0]=xColor;
				colors[j+1]=xColor;
				j += 2;
			}		
		
			// The embedded cap is built on the last included point, so a trimmed mesh ends with a
			// rounded end.
			TTLinePoint tempPoint = thePoints[edgePointCount-1];
			Vector3 first = tempPoint.itsVertex1;
			Vector3 second = tempPoint.itsVertex2;
			Vector3 v = Vector3.Cross(new Vector3(0, 0, 1), second - first).normalized * 0.1f;
			Vector3 difPoint = (first + second) / 2;

			vertices[nLineVertex] = first;
		
			for (int r = nLineVertex+1; r < nLineVertex + nEndVertex-1; r++) {
				float angle = 180.0f * ((r - nLineVertex) / (itsPointsPerEndCap - 1.0f));
				float angleRad = (Mathf.Deg2Rad) * angle;

				Vector3 vLow = (first - difPoint);
				Vector3 vHigh = (second - difPoint - v);
				Vector3 vFinal = difPoint + Vector3.RotateTowards(
					vLow,
					vHigh,
					angleRad,
					0);
				vertices[r] = vFinal;
			}
			vertices[nLineVertex + nEndVertex - 1] = second;
			Color c = tempPoint.itsColor;
			for (int i = nLineVertex; i < nLineVertex + nEndVertex; i++)
			{
				colors[i] = new Color(c.r, c.g, c.b, c.a);
			}
			itsFinalMesh.vertices = vertices;
			itsFinalMesh.colors = colors;
	
			// The start cap stays a separate mesh and remains active; only its shape is refreshed
			// at point 0.
			if (itsHasStartEnding)
				RebuildEndCap(thePoints, ref itsStartCapMesh, 0);

			itsFinalMesh.RecalculateBounds();

			Array.Clear(vertices, 0, vertices.Length);
			Array.Clear(colors, 0, colors.Length);
		}

	
		// The final mesh now contains its own end cap and the whole strip, so the separate end cap
		// and the submeshes are hidden.
		SetEndCapsActive(false);
		EnableAllSubmeshes(false);
	}

	/// <summary>
	/// Destroys the original final mesh, renderer and object, and restores the cap and submesh
	/// visibility that FinishMeshAsLine switched off.
	/// </summary>
	void UnFinishMeshAsLine()
	{

		UnityEngine.Object.Destroy(itsFinalMesh);
		UnityEngine.Object.Destroy(itsFinalMeshRenderer);
		UnityEngine.Object.Destroy(itsFinalMeshGameObject);
	
		SetEndCapsActive(true);
		EnableAllSubmeshes(true);


	}
	
	/// <summary>
	/// These are the strip capacity in points and the original submesh lists. The three lists share
	/// indices.
	/// </summary>
	int itsPointsPerSubMesh = 160;
	List<GameObject>	itsSubMeshGameObjects = new List<GameObject>();
	List<Mesh>			itsSubMeshes = new List<Mesh>();
	List<MeshRenderer>	itsSubMeshRenderers = new List<MeshRenderer>();

	/// <summary>
	/// The requested count is not used here; a single point is always drawn as a 32-segment disc.
	/// </summary>
	void FinishMeshAsPoint(List<TTLinePoint> thePoints, int theNumberOfPointsToRender)
	{
		CreateFinalMeshPoint(32, thePoints[0], out itsFinalMesh, out itsFinalMeshGameObject, out itsFinalMeshRenderer, "finalmesh");
	}

	/// <summary>
	/// This requires each clone's submesh list to be as long as itsSubMeshes.
	/// </summary>
	void EnableAllSubmeshes(bool theEnable)
	{
		for (int i=0; i<itsSubMeshes.Count; i++) 
		{
			itsSubMeshGameObjects[i].SetActive(theEnable);			
			for (int j = 0; j < itsClones.Length; j++)
			{
				itsCloneSubMeshGameObjects[j][i].SetActive(theEnable);
			}
		}
	}

	/// <summary>
	/// The material chosen here is applied to every existing renderer. Caps are updated only if
	/// their meshes exist, and clone final renderers are updated only where they are non-null.
	/// </summary>
	public void SetUseDesaturatedMaterial(bool theIsDesaturated)
	{
        Material xMat = itsMaterial;
        if (theIsDesaturated)
            xMat = itsMaterialDesaturated;
        
		if (itsStartCapMesh!=null)
		{
            itsStartCapMeshRenderer.sharedMaterial = xMat;
            for (int i = 0; i < itsCloneStartCapMeshRenderers.Length; i++)
			{
                itsCloneStartCapMeshRenderers[i].sharedMaterial = xMat;
			}
		}
		if (itsEndCapMesh!=null)
		{
            itsEndCapMeshRenderer.sharedMaterial = xMat;
            for (int i = 0; i < itsCloneEndCapMeshRenderers.Length; i++)
			{
                itsCloneEndCapMeshRenderers[i].sharedMaterial = xMat;
			}
		}
		if (itsFinalMeshRenderer!=null)
		{
			itsFinalMeshRenderer.sharedMaterial = xMat;
		}
		// The clone final slots stay null until a final mesh has been created, hence the per-slot
		// check.
		for (int i = 0; i < itsCloneFinalMeshRenderers.Length;i++)
		{
            if (itsCloneFinalMeshRenderers[i] != null)
                itsCloneFinalMeshRenderers[i].sharedMaterial = xMat;				
		}
		if (!GetIsLine())
			return;
		
		for (int i=0; i<itsSubMeshes.Count; i++) 
		{
            itsSubMeshRenderers[i].sharedMaterial = xMat;

			for (int j=0; j<itsClones.Length; j++) 
			{
                itsCloneSubMeshRenderers[j][i].sharedMaterial = xMat;				
			}			
		}		
	}

	/// <summary>
	/// Each part is destroyed only when its mesh or renderer reference is set, so this can run
	/// whether the stroke was finished or not.
	/// </summary>
	public void DestroyAllMeshes()
	{
		// Destroy Start Cap
		if (itsStartCapMesh!=null)
		{
			UnityEngine.Object.Destroy(itsStartCapMesh);
			UnityEngine.Object.Destroy(itsStartCapMeshRenderer);
			for (int i=0; i<itsCloneStartCapMeshRenderers.Length; i++) 
			{
				UnityEngine.Object.Destroy(itsCloneStartCapMeshRenderers[i]);
				UnityEngine.Object.Destroy(itsCloneStartCapGameObjects[i]);
			}
		}

		// Destroy EndCap
		if (itsEndCapMesh!=null)
		{
			UnityEngine.Object.Destroy(itsEndCapMesh);
			UnityEngine.Object.Destroy(itsEndCapMeshRenderer);
			for (int i=0; i<itsCloneEndCapMeshRenderers.Length; i++) 
			{
				UnityEngine.Object.Destroy(itsCloneEndCapMeshRenderers[i]);
				UnityEngine.Object.Destroy(itsCloneEndCapGameObjects[i]);
			}
		}
		
		// Destroy Final Mesh
		UnityEngine.Object.Destroy(itsFinalMesh);
		if (itsFinalMeshRenderer!=null)
			UnityEngine.Object.Destroy(itsFinalMeshRenderer);
		for (int i=0; i<itsCloneFinalMeshRenderers.Length; i++)
		{
			if (itsCloneFinalMeshRenderers[i] != null)
			{
				UnityEngine.Object.Destroy(itsCloneFinalMeshRenderers[i]);
				UnityEngine.Object.Destroy(itsCloneFinalGameObjects[i]);
			}
		}
	}

	/// <summary>
	/// Destroys the renderer, mesh and object of every submesh and its clone copies, and nulls each
	/// slot.
	/// </summary>
	public void DestroyAllSubMeshes()
	{
		if (!GetIsLine())
			return;
		
		for (int i=0; i<itsSubMeshes.Count; i++) 
		{
			UnityEngine.Object.Destroy(itsSubMeshRenderers[i]);
			itsSubMeshRenderers[i] = null;
			
			UnityEngine.Object.Destroy(itsSubMeshes[i]);
			itsSubMeshes[i] = null;
			UnityEngine.Object.Destroy(itsSubMeshGameObjects[i]);
			itsSubMeshGameObjects[i] = null;
			
			for (int j=0; j<itsClones.Length; j++) 
			{
				UnityEngine.Object.Destroy(itsCloneSubMeshRenderers[j][i]);
				itsCloneSubMeshRenderers[j][i] = null;

				UnityEngine.Object.Destroy(itsCloneSubMeshGameObjects[j][i]);
				itsCloneSubMeshGameObjects[j][i] = null;
			}			
		}
		// Clearing the lists restarts submesh numbering and capacity from zero for any later
		// RebuildLineSubMeshes call.
		itsSubMeshRenderers.Clear();
		itsSubMeshes.Clear();
		itsSubMeshGameObjects.Clear();
		
		for (int i = 0; i < itsClones.Length; i++)
		{
			itsCloneSubMeshRenderers[i].Clear();
			itsCloneSubMeshGameObjects[i].Clear();
		}
	}


	public Mesh GetMesh()
	{
		return itsFinalMesh;
	}

	public Mesh GetMeshStartCap()
	{
		return itsStartCapMesh;
	}

	/// <summary>
	/// Renderer.bounds is in world space. Before a final mesh exists, an empty Bounds at the origin
	/// is returned.
	/// </summary>
	public Bounds GetBounds()
	{
		if (itsFinalMeshRenderer!=null)
			return itsFinalMeshRenderer.bounds;
		else
			return new Bounds();
	}	
	
	/// <summary>
	/// Only objects created afterwards use this material directly; existing renderers change only
	/// through SetUseDesaturatedMaterial.
	/// </summary>
	public void SetMaterial(Material theMaterial)
	{
		itsMaterial = theMaterial;
	}

    public void SetMaterialDesaturated(Material theMaterial)
	{
		itsMaterialDesaturated = theMaterial;
	}

    bool itsIsLine;

	/** Meshes and their gameobjects and renderers */

	Material itsMaterial = null;
    Material itsMaterialDesaturated = null;
    Transform itsOriginal;
    Transform[] itsClones;

	int itsRenderLayer; 
	
	/// <summary>
	/// Indexed as [clone][submesh], with each inner list parallel to itsSubMeshes.
	/// </summary>
	List<GameObject>	[]itsCloneSubMeshGameObjects = null;
	List<MeshRenderer>	[]itsCloneSubMeshRenderers = null;
	/* GameObject for the final mesh */
	private GameObject   itsFinalMeshGameObject = null;
	/* Final merged mesh of the line */
	private Mesh itsFinalMesh = null;
	private MeshRenderer itsFinalMeshRenderer = null;
	/// <summary>
	/// These slots are shared by the disc and the line final meshes, whichever was created last.
	/// </summary>
	private GameObject[] itsCloneFinalGameObjects;
	private MeshRenderer[] itsCloneFinalMeshRenderers;
	/// <summary>
	/// This is the number of fan vertices per cap: two edge vertices plus 10 arc points.
	/// </summary>
	private int itsPointsPerEndCap = 12;
	/* GameObject for the final low poly mesh */
	private GameObject		itsFinalLoPolyMeshGameObject = null;
	/* Low Poly Mesh object */
	private Mesh			itsFinalLoPolyMesh = null;
   	/* MeshFilter for the low poly mesh */
	private MeshFilter		itsFinalLoPolyMeshFilter = null;

	/* Cap meshes */
	private GameObject		itsEndCapGameObject = null;
	private Mesh			itsEndCapMesh = null;
    private MeshRenderer	itsEndCapMeshRenderer = null;
	
	private GameObject		itsStartCapGameObject = null;
	private Mesh			itsStartCapMesh = null;
    private MeshRenderer	itsStartCapMeshRenderer = null;
	
	private GameObject[]	itsCloneEndCapGameObjects = null;
    private MeshRenderer[]	itsCloneEndCapMeshRenderers = null;
	
	private GameObject[]	itsCloneStartCapGameObjects = null;
    private MeshRenderer[]  itsCloneStartCapMeshRenderers = null;	
	
	/// <summary>
	/// When false, no start cap is created, rebuilt or toggled.
	/// </summary>
	private bool itsHasStartEnding = false;
}
