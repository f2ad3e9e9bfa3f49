// Stand-in for Unity's Mesh: vertex data kept as arrays (copied in and out like Unity) and the local bounds of the vertices.
using System;

namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] itsVertices = new Vector3[0];
		private Vector3[] itsNormals = new Vector3[0];
		private Color[] itsColors = new Color[0];
		private Vector2[] itsUv = new Vector2[0];
		private Vector2[] itsUv2 = new Vector2[0];
		private Vector2[] itsUv3 = new Vector2[0];
		private int[] itsTriangles = new int[0];

		public Mesh()
		{
		}

		#region Data
		public Vector3[] vertices
		{
			get { return Copy(itsVertices); }
			set
			{
				itsVertices = Copy(value);
				RecalculateBounds();
			}
		}

		public int vertexCount
		{
			get { return itsVertices.Length; }
		}

		public int[] triangles
		{
			get { return Copy(itsTriangles); }
			// No check that indices lie within the vertices or come in threes; Unity refuses such
			// an array with an error.
			set
			{
				itsTriangles = Copy(value);
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get { return Copy(itsNormals); }
			set { itsNormals = Copy(value); }
		}

		public Color[] colors
		{
			get { return Copy(itsColors); }
			set { itsColors = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return Copy(itsUv); }
			set { itsUv = Copy(value); }
		}

		public Vector2[] uv2
		{
			get { return Copy(itsUv2); }
			set { itsUv2 = Copy(value); }
		}

		public Vector2[] uv3
		{
			get { return Copy(itsUv3); }
			set { itsUv3 = Copy(value); }
		}

		public Bounds bounds { get; set; }
		#endregion

		#region Methods
		public void MarkDynamic()
		{
		}

		public void RecalculateBounds()
		{
			if (itsVertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 aMin = itsVertices[0];
			Vector3 aMax = itsVertices[0];
			foreach (Vector3 aVertex in itsVertices)
			{
				aMin = Vector3.Min(aMin, aVertex);
				aMax = Vector3.Max(aMax, aVertex);
			}
			bounds = new Bounds((aMin + aMax) * 0.5f, aMax - aMin);
		}
		#endregion

		private static T[] Copy<T>(T[] theArray)
		{
			return theArray == null ? new T[0] : (T[])theArray.Clone();
		}
	}
}
