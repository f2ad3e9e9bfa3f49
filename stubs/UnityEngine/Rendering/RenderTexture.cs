// Stand-in for Unity's RenderTexture: a camera target whose RGBA pixels are kept in memory (bottom row first); nothing is drawn into it.
using System;

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		private int itsWidth;
		private int itsHeight;
		private Color32[] itsPixels;

		#region Constructors
		public RenderTexture(int theWidth, int theHeight, int theDepth) : this(theWidth, theHeight, theDepth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int theWidth, int theHeight, int theDepth, RenderTextureFormat theFormat)
		{
			itsWidth = Math.Max(0, theWidth);
			itsHeight = Math.Max(0, theHeight);
			format = theFormat;
		}
		#endregion

		#region Properties
		public override int width
		{
			get { return itsWidth; }
		}

		public override int height
		{
			get { return itsHeight; }
		}

		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public bool autoGenerateMips { get; set; } = true;
		public bool useMipMap { get; set; }
		#endregion

		public bool Create()
		{
			GetPixelData();
			return true;
		}

		public void Release()
		{
			itsPixels = null;
		}

		public void DiscardContents()
		{
		}

		// The pixels, made (transparent black) on first use like the GPU texture Unity makes on demand.
		internal override Color32[] GetPixelData()
		{
			if (itsPixels == null)
			{
				itsPixels = new Color32[itsWidth * itsHeight];
			}
			return itsPixels;
		}
	}
}
