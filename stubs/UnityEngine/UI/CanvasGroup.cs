// Stand-in for Unity's CanvasGroup: alpha and interaction flags held as data.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1.0f;
		public bool interactable = true;
	}
}
