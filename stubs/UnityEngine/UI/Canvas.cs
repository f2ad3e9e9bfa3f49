// Stand-in for Unity's Canvas: the root of a UI tree and the camera it is seen through (plain data, nothing drawn).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera;
		public float planeDistance = 100.0f;
	}
}
