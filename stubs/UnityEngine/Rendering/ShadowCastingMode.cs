// Stand-in for Unity's Rendering.ShadowCastingMode: kept as a renderer setting.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}
}
