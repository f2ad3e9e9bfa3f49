// Stand-in for Unity's UnityAction delegates: the callbacks UnityEvent listeners take.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
}
