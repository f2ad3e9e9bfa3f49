// Stand-in for Unity's TransparencySortMode: kept as a camera setting, nothing is sorted.
namespace UnityEngine
{
	public enum TransparencySortMode
	{
		Orthographic = 2
	}
}
