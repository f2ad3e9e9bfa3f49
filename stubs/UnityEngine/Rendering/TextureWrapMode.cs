// Stand-in for Unity's TextureWrapMode: how Texture2D.GetPixel/GetPixelBilinear treat coordinates outside the texture.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}
}
