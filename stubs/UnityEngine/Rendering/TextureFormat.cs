// Stand-in for Unity's TextureFormat: the formats the scripts name; pixels are always kept as RGBA bytes.
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}
}
