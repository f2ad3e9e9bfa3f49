// Stand-in for Unity's Texture2D: RGBA pixels kept in memory (bottom row first, like Unity); PNG through StbImageWriteSharp/StbImageSharp.
using System;
using System.IO;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private int itsWidth;
		private int itsHeight;
		private Color32[] itsPixels;

		#region Constructors
		public Texture2D(int theWidth, int theHeight) : this(theWidth, theHeight, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// The format and mip-chain arguments are ignored: pixels are always held as Color32 at one
		/// level, unlike Unity.
		/// </summary>
		public Texture2D(int theWidth, int theHeight, TextureFormat theFormat, bool theMipChain)
		{
			Resize(theWidth, theHeight);
		}
		#endregion

		public override int width
		{
			get { return itsWidth; }
		}

		public override int height
		{
			get { return itsHeight; }
		}

		internal override Color32[] GetPixelData()
		{
			return itsPixels;
		}

		#region Pixels
		public Color GetPixel(int theX, int theY)
		{
			if (itsWidth == 0 || itsHeight == 0)
			{
				return new Color(0f, 0f, 0f, 0f);
			}
			return itsPixels[Wrap(theY, itsHeight) * itsWidth + Wrap(theX, itsWidth)];
		}

		public void SetPixel(int theX, int theY, Color theColor)
		{
			if (theX < 0 || theY < 0 || theX >= itsWidth || theY >= itsHeight)
			{
				return;
			}
			itsPixels[theY * itsWidth + theX] = theColor;
		}

		public Color[] GetPixels()
		{
			Color[] aResult = new Color[itsPixels.Length];
			for (int i = 0; i < itsPixels.Length; i++)
			{
				aResult[i] = itsPixels[i];
			}
			return aResult;
		}

		public void SetPixels(Color[] theColors)
		{
			// A short array fills only its own length with no error, where Unity reports an array
			// that is too small.
			for (int i = 0; i < itsPixels.Length && i < theColors.Length; i++)
			{
				itsPixels[i] = theColors[i];
			}
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])itsPixels.Clone();
		}

		public Color GetPixelBilinear(float theU, float theV)
		{
			if (itsWidth == 0 || itsHeight == 0)
			{
				return new Color(0f, 0f, 0f, 0f);
			}
			float aX = theU * itsWidth - 0.5f;
			float aY = theV * itsHeight - 0.5f;
			int aX0 = (int)Math.Floor(aX);
			int aY0 = (int)Math.Floor(aY);
			float aFx = aX - aX0;
			float aFy = aY - aY0;
			Color aBottom = Color.Lerp(GetPixel(aX0, aY0), GetPixel(aX0 + 1, aY0), aFx);
			Color aTop = Color.Lerp(GetPixel(aX0, aY0 + 1), GetPixel(aX0 + 1, aY0 + 1), aFx);
			return Color.Lerp(aBottom, aTop, aFy);
		}

		/// <summary>
		/// Does nothing here, since reads and writes go straight to the memory pixels; in Unity it
		/// uploads the changes to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		// Copies from RenderTexture.active: theSource in its pixels (origin bottom left) to (theDestX, theDestY) here.
		public void ReadPixels(Rect theSource, int theDestX, int theDestY, bool theRecalculateMipMaps = true)
		{
			RenderTexture aActive = RenderTexture.active;
			// With no active RenderTexture nothing is copied here; Unity then reads from the
			// screen.
			if (aActive == null)
			{
				return;
			}
			Color32[] aSource = aActive.GetPixelData();
			int aX0 = (int)theSource.x;
			int aY0 = (int)theSource.y;
			int aWidth = (int)theSource.width;
			int aHeight = (int)theSource.height;
			for (int y = 0; y < aHeight; y++)
			{
				for (int x = 0; x < aWidth; x++)
				{
					int aSx = aX0 + x;
					int aSy = aY0 + y;
					int aDx = theDestX + x;
					int aDy = theDestY + y;
					if (aSx < 0 || aSy < 0 || aSx >= aActive.width || aSy >= aActive.height
						|| aDx < 0 || aDy < 0 || aDx >= itsWidth || aDy >= itsHeight)
					{
						continue;
					}
					itsPixels[aDy * itsWidth + aDx] = aSource[aSy * aActive.width + aSx];
				}
			}
		}
		#endregion

		#region PNG
		public byte[] EncodeToPNG()
		{
			byte[] aData = new byte[itsWidth * itsHeight * 4];
			for (int y = 0; y < itsHeight; y++)
			{
				int aRow = (itsHeight - 1 - y) * itsWidth;
				for (int x = 0; x < itsWidth; x++)
				{
					Color32 aPixel = itsPixels[y * itsWidth + x];
					int i = (aRow + x) * 4;
					aData[i + 0] = aPixel.r;
					aData[i + 1] = aPixel.g;
					aData[i + 2] = aPixel.b;
					aData[i + 3] = aPixel.a;
				}
			}
			using (MemoryStream aStream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(aData, itsWidth, itsHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, aStream);
				return aStream.ToArray();
			}
		}

		public bool LoadImage(byte[] theData, bool theMarkNonReadable = false)
		{
			StbImageSharp.ImageResult aImage;
			try
			{
				aImage = StbImageSharp.ImageResult.FromMemory(theData, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			if (aImage == null)
			{
				return false;
			}
			Resize(aImage.Width, aImage.Height);
			for (int y = 0; y < itsHeight; y++)
			{
				int aRow = (itsHeight - 1 - y) * itsWidth;
				for (int x = 0; x < itsWidth; x++)
				{
					int i = (aRow + x) * 4;
					itsPixels[y * itsWidth + x] = new Color32(aImage.Data[i + 0], aImage.Data[i + 1], aImage.Data[i + 2], aImage.Data[i + 3]);
				}
			}
			return true;
		}
		#endregion

		#region Helpers
		private void Resize(int theWidth, int theHeight)
		{
			itsWidth = Math.Max(0, theWidth);
			itsHeight = Math.Max(0, theHeight);
			itsPixels = new Color32[itsWidth * itsHeight];
		}

		private int Wrap(int theValue, int theSize)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				int aValue = theValue % theSize;
				return aValue < 0 ? aValue + theSize : aValue;
			}
			return Math.Max(0, Math.Min(theSize - 1, theValue));
		}
		#endregion
	}
}
