// Stand-in for Unity's RaycastResult: what a pointer was over (the player names the object instead of raycasting).
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}
