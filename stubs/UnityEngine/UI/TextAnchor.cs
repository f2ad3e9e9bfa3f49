// Stand-in for Unity's TextAnchor: the alignment Text holds.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1
	}
}
