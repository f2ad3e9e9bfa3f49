/*
 * Writes a 1024 by 1024 grayscale gradient to hsl.png in the data folder when the object starts.
 */
using System.IO;
using UnityEngine;

public class HSLTextureGenerator : MonoBehaviour
{
	private int itsTextureSize = 1024;

	private void Start()
	{
		Texture2D aTexture = new Texture2D(itsTextureSize, itsTextureSize);

		for(int i = 0; i < itsTextureSize; i++)
		{
			for(int j = 0; j < itsTextureSize; j++)
			{
				// Brightness depends only on row j, so the image runs from black at bottom row 0
				// up to 1023/1024 at the top row.
				float aV = j / (float) itsTextureSize;
				
				Color aColor = new Color(aV, aV, aV);
				aTexture.SetPixel(i, j, aColor);	
			}
		}

        byte[] bytes = aTexture.EncodeToPNG();
        File.WriteAllBytes(Application.dataPath + "/hsl.png", bytes);
	}	
}
