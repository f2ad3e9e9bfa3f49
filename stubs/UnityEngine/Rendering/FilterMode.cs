// Stand-in for Unity's FilterMode: kept as a texture setting.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}
}
