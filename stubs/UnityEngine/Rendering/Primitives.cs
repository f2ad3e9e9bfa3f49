// Stand-in for the part of Unity's GameObject.CreatePrimitive that builds the object: MeshFilter with a quad mesh, MeshRenderer, MeshCollider.
namespace UnityEngine
{
	internal static class Primitives
	{
		// Only PrimitiveType.Quad is used by the scripts; every type gets the quad here.
		internal static GameObject Create(PrimitiveType theType)
		{
			GameObject aGameObject = new GameObject(theType.ToString());
			aGameObject.AddComponent<MeshFilter>().sharedMesh = CreateQuad();
			aGameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			aGameObject.AddComponent<MeshCollider>();
			return aGameObject;
		}

		// The mesh GameObject.CreatePrimitive(PrimitiveType.Quad) gives: a unit square in the XY plane facing -Z.
		private static Mesh CreateQuad()
		{
			Mesh aMesh = new Mesh();
			aMesh.name = "Quad";
			aMesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
			aMesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
			aMesh.normals = new Vector3[] { new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f) };
			aMesh.triangles = new int[] { 0, 3, 1, 3, 0, 2 };
			return aMesh;
		}
	}
}
