// Stand-in for Unity's Rendering.BlendMode: the values the scripts pass to Material.SetInt.
namespace UnityEngine.Rendering
{
	public enum BlendMode
	{
		SrcAlpha = 5,
		OneMinusSrcAlpha = 10
	}
}
