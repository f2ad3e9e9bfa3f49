// Stand-in for Unity's RaycastResult: what a pointer was over (the player names the object instead of raycasting).
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject;
		public float distance;
		public Vector3 worldPosition;
		public Vector3 worldNormal;
		public Vector2 screenPosition;

		public bool isValid { get { return gameObject != null; } }

		public void Clear()
		{
			gameObject = null;
			distance = 0;
			worldPosition = Vector3.zero;
			worldNormal = Vector3.zero;
			screenPosition = Vector2.zero;
		}
	}
}
