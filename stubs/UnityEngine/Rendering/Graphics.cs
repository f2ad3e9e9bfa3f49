// Stand-in for Unity's Graphics: Blit copies the source pixels (nearest sample, no shader) into the target.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture theSource, RenderTexture theDest, Material theMaterial)
		{
			if (theSource == null || theDest == null)
			{
				return;
			}
			Color32[] aSource = theSource.GetPixelData();
			Color32[] aDest = theDest.GetPixelData();
			if (aSource == null || theSource.width == 0 || theSource.height == 0)
			{
				return;
			}
			for (int y = 0; y < theDest.height; y++)
			{
				int aSy = y * theSource.height / theDest.height;
				for (int x = 0; x < theDest.width; x++)
				{
					int aSx = x * theSource.width / theDest.width;
					aDest[y * theDest.width + x] = aSource[aSy * theSource.width + aSx];
				}
			}
		}
	}
}
