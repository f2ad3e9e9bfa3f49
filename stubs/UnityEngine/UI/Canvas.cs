// Stand-in for Unity's Canvas: the root of a UI tree and the camera it is seen through (plain data, nothing drawn).
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public float planeDistance = 100.0f;
		public float scaleFactor = 1.0f;
		public int sortingOrder;
		public bool overrideSorting;
		public bool pixelPerfect;

		public bool isRootCanvas
		{
			get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
		}
	}
}
