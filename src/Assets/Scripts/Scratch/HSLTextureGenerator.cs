using System.IO;
using UnityEngine;

public class HSLTextureGenerator : MonoBehaviour
{
	private int aTextureSize = 1024;

	private void Start()
	{
		Texture2D aTexture = new Texture2D(aTextureSize, aTextureSize);

		for(int i = 0; i < aTextureSize; i++)
		{
			for(int j = 0; j < aTextureSize; j++)
			{
				float aV = j / (float) aTextureSize;
				
				Color aColor = new Color(aV, aV, aV);
				aTexture.SetPixel(i, j, aColor);	
			}
		}

        byte[] bytes = aTexture.EncodeToPNG();
        File.WriteAllBytes(Application.dataPath + "/hsl.png", bytes);
	}	
}
