/*
 * Draws gizmos for every scene graph mesh while the application is playing, using the scene graph
 * fetched once in Start.
 */
using UnityEngine;

public class TTSceneGraphMeshManager : DORRATECObject 
{
	private TTSceneGraph itsSceneGraph;

	void Start ()
	{
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph> ();
	}

	void OnDrawGizmos()
	{
		if (Application.isPlaying == true && itsSceneGraph != null) 
		{
			foreach (var theValue in itsSceneGraph.GetSceneGraphMeshes().Values) 
			{
				theValue.DrawGizmos ();
			}
		}
	}
}
