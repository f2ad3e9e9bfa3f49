// Stand-in for Unity's Renderer: materials and settings kept as data; bounds is the world box of the MeshFilter's mesh.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material itsMaterial;
		private bool itsMaterialIsOwn;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;

		#region Materials
		public Material sharedMaterial
		{
			get { return itsMaterial; }
			set
			{
				itsMaterial = value;
				itsMaterialIsOwn = false;
			}
		}

		// Like Unity, the first read copies a shared material so that changes stay with this renderer.
		public Material material
		{
			get
			{
				if (itsMaterial != null && !itsMaterialIsOwn)
				{
					itsMaterial = new Material(itsMaterial);
					itsMaterialIsOwn = true;
				}
				return itsMaterial;
			}
			set
			{
				itsMaterial = value;
				itsMaterialIsOwn = true;
			}
		}
		#endregion

		public Bounds bounds
		{
			get
			{
				MeshFilter aFilter = GetComponent<MeshFilter>();
				if (aFilter == null || aFilter.sharedMesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				return ToWorld(transform, aFilter.sharedMesh.bounds);
			}
		}

		// The world axis-aligned box around theLocalBounds (in theTransform's space).
		internal static Bounds ToWorld(Transform theTransform, Bounds theLocalBounds)
		{
			Vector3 aMin = theLocalBounds.min;
			Vector3 aMax = theLocalBounds.max;
			Vector3 aWorldMin = Vector3.zero;
			Vector3 aWorldMax = Vector3.zero;
			for (int i = 0; i < 8; i++)
			{
				Vector3 aCorner = new Vector3((i & 1) == 0 ? aMin.x : aMax.x, (i & 2) == 0 ? aMin.y : aMax.y, (i & 4) == 0 ? aMin.z : aMax.z);
				Vector3 aWorld = theTransform.TransformPoint(aCorner);
				aWorldMin = i == 0 ? aWorld : Vector3.Min(aWorldMin, aWorld);
				aWorldMax = i == 0 ? aWorld : Vector3.Max(aWorldMax, aWorld);
			}
			return new Bounds((aWorldMin + aWorldMax) * 0.5f, aWorldMax - aWorldMin);
		}
	}
}
