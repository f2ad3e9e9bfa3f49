// Stand-in for Unity's MeshFilter: holds the mesh its renderer and collider use (mesh and sharedMesh are the same here).
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}
}
