// Stand-in for Unity's MeshCollider: the box around its mesh (by default the mesh of the MeshFilter beside it); the trigger check
// tests its mesh's triangles.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		private Mesh itsSharedMesh;

		public Mesh sharedMesh
		{
			// Follows later MeshFilter changes. Unity sets this once, when the collider is added.
			get
			{
				if (itsSharedMesh != null)
				{
					return itsSharedMesh;
				}
				MeshFilter aFilter = GetComponent<MeshFilter>();
				return aFilter != null ? aFilter.sharedMesh : null;
			}
			set { itsSharedMesh = value; }
		}

		public override Bounds bounds
		{
			get
			{
				Mesh aMesh = sharedMesh;
				if (aMesh == null)
				{
					return base.bounds;
				}
				return Renderer.ToWorld(transform, aMesh.bounds);
			}
		}
	}
}
