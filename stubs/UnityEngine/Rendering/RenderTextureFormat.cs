// Stand-in for Unity's RenderTextureFormat: the formats the scripts name; pixels are always kept as RGBA bytes.
namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7
	}
}
