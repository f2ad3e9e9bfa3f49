// Stand-in for Unity's Texture: the base of Texture2D and RenderTexture, with their size and sampling settings.
namespace UnityEngine
{
	public abstract class Texture : Object
	{
		public abstract int width { get; }
		public abstract int height { get; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;

		// The pixels, row by row from the bottom left; null while there are none.
		internal abstract Color32[] GetPixelData();
	}
}
