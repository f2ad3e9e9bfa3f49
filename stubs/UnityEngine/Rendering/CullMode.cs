// Stand-in for Unity's Rendering.CullMode: the values the scripts pass to Material.SetInt.
namespace UnityEngine.Rendering
{
	public enum CullMode
	{
		Off = 0
	}
}
