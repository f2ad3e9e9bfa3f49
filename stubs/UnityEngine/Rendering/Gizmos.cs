// Stand-in for Unity's Gizmos: editor drawing, which draws nothing here; the colour is kept.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawSphere(Vector3 theCenter, float theRadius)
		{
		}

		public static void DrawLine(Vector3 theFrom, Vector3 theTo)
		{
		}

		public static void DrawCube(Vector3 theCenter, Vector3 theSize)
		{
		}

		public static void DrawWireCube(Vector3 theCenter, Vector3 theSize)
		{
		}
	}
}
